// Stand-in for Unity's rendering types: plain code so the game builds and runs without the engine.
// Nothing is drawn; meshes, materials, textures and sprites keep their data, and bounds are computed.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }

    public sealed class Mesh : Object
    {
        Vector3[] vertexData = new Vector3[0];
        Vector3[] normalData = new Vector3[0];
        readonly Dictionary<int, Vector2[]> uvData = new Dictionary<int, Vector2[]>();
        readonly List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true in this stub; in Unity a mesh imported without read/write access reports
        /// false.
        /// </summary>
        public bool isReadable => true;

        public Vector3[] vertices
        {
            get => (Vector3[])vertexData.Clone();
            set => SetVertexData(value == null ? new Vector3[0] : (Vector3[])value.Clone());
        }
        public Vector3[] normals
        {
            get => (Vector3[])normalData.Clone();
            set => normalData = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }
        public Vector2[] uv
        {
            get => uvData.TryGetValue(0, out Vector2[] found) ? (Vector2[])found.Clone() : new Vector2[0];
            set => uvData[0] = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }
        // All submeshes' triangles, one after another; setting them makes a single submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] part in subMeshes) all.AddRange(part);
                return all.ToArray();
            }
            set
            {
                subMeshes.Clear();
                subMeshes.Add(new int[0]);
                SetTriangleData(value ?? new int[0], 0);
            }
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                while (subMeshes.Count > value) subMeshes.RemoveAt(subMeshes.Count - 1);
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
            }
        }

        public void SetVertices(List<Vector3> inVertices) => SetVertexData(inVertices == null ? new Vector3[0] : inVertices.ToArray());
        public void SetNormals(List<Vector3> inNormals) => normalData = inNormals == null ? new Vector3[0] : inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel < 0 || channel > 7) throw new ArgumentOutOfRangeException(nameof(channel));
            uvData[channel] = uvs == null ? new Vector2[0] : uvs.ToArray();
        }
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangleData(triangles == null ? new int[0] : triangles.ToArray(), submesh);

        void SetVertexData(Vector3[] data)
        {
            // Other per-vertex channels only survive while they still match the vertex count.
            if (data.Length != vertexData.Length)
            {
                normalData = new Vector3[0];
                uvData.Clear();
            }
            vertexData = data;
        }

        void SetTriangleData(int[] data, int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (data.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }
            foreach (int index in data)
                if (index < 0 || index >= vertexData.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            subMeshes[submesh] = data;
            RecalculateBounds();
        }

        /// <summary>
        /// Bounds are derived from every vertex, including those that no triangle uses.
        /// </summary>
        public void RecalculateBounds()
        {
            if (vertexData.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = vertexData[0], max = vertexData[0];
            foreach (Vector3 v in vertexData)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each triangle adds its face normal, whose length is twice its area, to its three
        // vertices; the sums are then normalized, so larger faces weigh more.
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertexData.Length];
            foreach (int[] part in subMeshes)
                for (int i = 0; i + 2 < part.Length; i += 3)
                {
                    int a = part[i], b = part[i + 1], c = part[i + 2];
                    Vector3 face = Vector3.Cross(vertexData[b] - vertexData[a], vertexData[c] - vertexData[a]);
                    sums[a] += face; sums[b] += face; sums[c] += face;
                }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            normalData = sums;
        }

        internal override Object CloneObject()
        {
            var copy = new Mesh { name = name, bounds = bounds };
            copy.vertexData = (Vector3[])vertexData.Clone();
            copy.normalData = (Vector3[])normalData.Clone();
            foreach (var entry in uvData) copy.uvData[entry.Key] = (Vector2[])entry.Value.Clone();
            copy.subMeshes.Clear();
            foreach (int[] part in subMeshes) copy.subMeshes.Add((int[])part.Clone());
            return copy;
        }

        // One shared mesh per primitive, as the engine's built-in meshes are shared; rebuilt if destroyed.
        static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();

        /// <summary>
        /// These meshes are built in code, so their vertex counts and UV layout need not match
        /// Unity's built-in primitive meshes.
        /// </summary>
        internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
        {
            if (primitives.TryGetValue(type, out Mesh shared) && shared) return shared;
            var builder = new PrimitiveBuilder();
            switch (type)
            {
                case PrimitiveType.Sphere: builder.Round(0f, 0f); break;
                case PrimitiveType.Capsule: builder.Round(0.5f, -0.5f); break;
                case PrimitiveType.Cylinder: builder.Cylinder(); break;
                case PrimitiveType.Cube: builder.Cube(); break;
                case PrimitiveType.Plane: builder.Plane(); break;
                case PrimitiveType.Quad:
                    builder.Quad(new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), Vector3.back);
                    break;
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.SetVertices(builder.Vertices);
            mesh.SetNormals(builder.Normals);
            mesh.SetUVs(0, builder.Uvs);
            mesh.SetTriangles(builder.Triangles, 0);
            primitives[type] = mesh;
            return mesh;
        }

        // Builds the primitives at the engine's unit sizes: sphere diameter 1, capsule and
        // cylinder radius 0.5 and height 2, cube 1, plane 10 x 10 at y = 0, quad 1 x 1 facing -z.
        // Triangles are wound so their face normal points along the outward normal.
        sealed class PrimitiveBuilder
        {
            internal readonly List<Vector3> Vertices = new List<Vector3>(), Normals = new List<Vector3>();
            internal readonly List<Vector2> Uvs = new List<Vector2>();
            internal readonly List<int> Triangles = new List<int>();
            const int Around = 24, Rings = 16;

            int Add(Vector3 position, Vector3 normal, Vector2 uv)
            {
                Vertices.Add(position); Normals.Add(normal); Uvs.Add(uv);
                return Vertices.Count - 1;
            }

            void Triangle(int a, int b, int c)
            {
                Vector3 face = Vector3.Cross(Vertices[b] - Vertices[a], Vertices[c] - Vertices[a]);
                if (face.sqrMagnitude < 1e-12f) return;
                if (Vector3.Dot(face, Normals[a] + Normals[b] + Normals[c]) < 0f) { int t = b; b = c; c = t; }
                Triangles.Add(a); Triangles.Add(b); Triangles.Add(c);
            }

            internal void Quad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 normal)
            {
                int a = Add(p0, normal, new Vector2(0f, 0f)), b = Add(p1, normal, new Vector2(0f, 1f));
                int c = Add(p2, normal, new Vector2(1f, 1f)), d = Add(p3, normal, new Vector2(1f, 0f));
                Triangle(a, b, c); Triangle(a, c, d);
            }

            // A UV sphere of radius 0.5; the upper half is raised by top and the lower half moved
            // by bottom, which with 0.5 / -0.5 gives the capsule and its straight middle band.
            internal void Round(float top, float bottom)
            {
                var ringStarts = new List<int>();
                for (int ring = 0; ring <= Rings; ring++)
                {
                    float theta = (float)Math.PI * ring / Rings;
                    bool upper = ring < Rings / 2;
                    // The equator ring appears twice when the halves are apart.
                    int copies = ring == Rings / 2 && top != bottom ? 2 : 1;
                    for (int copy = 0; copy < copies; copy++)
                    {
                        float offset = ring == Rings / 2 ? (copy == 0 ? top : bottom) : upper ? top : bottom;
                        ringStarts.Add(Vertices.Count);
                        for (int i = 0; i <= Around; i++)
                        {
                            float phi = 2f * (float)Math.PI * i / Around;
                            var normal = new Vector3((float)(Math.Sin(theta) * Math.Cos(phi)), (float)Math.Cos(theta), (float)(Math.Sin(theta) * Math.Sin(phi)));
                            Vector3 position = normal * 0.5f + new Vector3(0f, offset, 0f);
                            float v = (position.y - bottom + 0.5f) / (top - bottom + 1f);
                            Add(position, normal, new Vector2((float)i / Around, v));
                        }
                    }
                }
                for (int r = 0; r + 1 < ringStarts.Count; r++)
                    for (int i = 0; i < Around; i++)
                    {
                        int a = ringStarts[r] + i, b = ringStarts[r + 1] + i;
                        Triangle(a, a + 1, b);
                        Triangle(a + 1, b + 1, b);
                    }
            }

            internal void Cylinder()
            {
                int bottomStart = Vertices.Count;
                for (int i = 0; i <= Around; i++)
                {
                    float phi = 2f * (float)Math.PI * i / Around;
                    var normal = new Vector3((float)Math.Cos(phi), 0f, (float)Math.Sin(phi));
                    Add(normal * 0.5f + Vector3.down, normal, new Vector2((float)i / Around, 0f));
                    Add(normal * 0.5f + Vector3.up, normal, new Vector2((float)i / Around, 1f));
                }
                for (int i = 0; i < Around; i++)
                {
                    int a = bottomStart + i * 2;
                    Triangle(a, a + 2, a + 1);
                    Triangle(a + 1, a + 2, a + 3);
                }
                foreach (float y in new[] { -1f, 1f })
                {
                    var normal = new Vector3(0f, y, 0f);
                    int center = Add(normal, normal, new Vector2(0.5f, 0.5f));
                    for (int i = 0; i <= Around; i++)
                    {
                        float phi = 2f * (float)Math.PI * i / Around;
                        float cx = (float)Math.Cos(phi), cz = (float)Math.Sin(phi);
                        Add(new Vector3(cx * 0.5f, y, cz * 0.5f), normal, new Vector2(0.5f + cx * 0.5f, 0.5f + cz * 0.5f));
                    }
                    for (int i = 0; i < Around; i++) Triangle(center, center + 1 + i, center + 2 + i);
                }
            }

            internal void Cube()
            {
                foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                {
                    // Two axes across the face; corners go round the face in order.
                    Vector3 u = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                    Vector3 v = Vector3.Cross(n, u);
                    Vector3 c = n * 0.5f;
                    Quad(c - u * 0.5f - v * 0.5f, c - u * 0.5f + v * 0.5f, c + u * 0.5f + v * 0.5f, c + u * 0.5f - v * 0.5f, n);
                }
            }

            internal void Plane()
            {
                const int cells = 10;
                for (int z = 0; z <= cells; z++)
                    for (int x = 0; x <= cells; x++)
                        Add(new Vector3(5f - x, 0f, 5f - z), Vector3.up, new Vector2((float)x / cells, (float)z / cells));
                for (int z = 0; z < cells; z++)
                    for (int x = 0; x < cells; x++)
                    {
                        int a = z * (cells + 1) + x, b = a + cells + 1;
                        Triangle(a, a + 1, b);
                        Triangle(a + 1, b + 1, b);
                    }
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh instance;
        public Mesh sharedMesh { get; set; }
        // Like the engine, the first read makes this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (instance && ReferenceEquals(instance, sharedMesh)) return instance;
                Mesh source = sharedMesh;
                instance = source ? (Mesh)source.CloneObject() : new Mesh();
                instance.name = (source ? source.name : "") + " Instance";
                sharedMesh = instance;
                return instance;
            }
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        Material instanced;
        bool boundsOverridden;
        Bounds boundsOverride;

        /// <summary>
        /// Only stored: a renderer draws nothing in this stub whether it is enabled or not.
        /// </summary>
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new[] { value };
                else materials[0] = value;
            }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value == null ? new Material[0] : (Material[])value.Clone();
        }
        // Reading material gives this renderer its own copy of the shared material, once.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (!shared) return null;
                if (ReferenceEquals(shared, instanced)) return instanced;
                instanced = new Material(shared) { name = shared.name + " (Instance)" };
                sharedMaterial = instanced;
                return instanced;
            }
            set => sharedMaterial = value;
        }

        // The world box of the local bounds carried through the transform (all eight corners).
        public Bounds bounds
        {
            get
            {
                if (boundsOverridden) return boundsOverride;
                if (!LocalBounds(out Bounds local)) return new Bounds(transform.position, Vector3.zero);
                return WorldBounds(transform, local);
            }
            set { boundsOverride = value; boundsOverridden = true; }
        }

        internal virtual bool LocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter && filter.sharedMesh) { local = filter.sharedMesh.bounds; return true; }
            local = default;
            return false;
        }

        internal static Bounds WorldBounds(Transform transform, Bounds local)
        {
            Bounds world = default;
            for (int corner = 0; corner < 8; corner++)
            {
                var sign = new Vector3((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f);
                Vector3 point = transform.TransformPoint(local.center + Vector3.Scale(local.extents, sign));
                if (corner == 0) world = new Bounds(point, Vector3.zero);
                else world.Encapsulate(point);
            }
            return world;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        internal override bool LocalBounds(out Bounds local)
        {
            if (sprite) { local = sprite.bounds; return true; }
            local = default;
            return false;
        }
    }

    public sealed class Shader : Object
    {
        // The render pipeline's and engine's built-in shaders that the game looks up, with the
        // properties each declares, its main colour property and its render queue.
        static readonly string[] urpLit = { "_BaseColor", "_BaseMap", "_Color", "_MainTex", "_Smoothness", "_Metallic", "_Surface", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite", "_Cull", "_EmissionColor" };
        static readonly string[] urpSimpleLit = { "_BaseColor", "_BaseMap", "_Color", "_MainTex", "_Smoothness", "_Surface", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite", "_Cull", "_EmissionColor" };
        static readonly string[] standard = { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_EmissionColor" };
        static readonly string[] sprite = { "_MainTex", "_Color" };
        static readonly Dictionary<string, (string[] properties, string mainColor, int queue)> builtIn = new Dictionary<string, (string[], string, int)>
        {
            ["Universal Render Pipeline/Lit"] = (urpLit, "_BaseColor", 2000),
            ["Universal Render Pipeline/Simple Lit"] = (urpSimpleLit, "_BaseColor", 2000),
            ["Universal Render Pipeline/2D/Sprite-Unlit-Default"] = (sprite, "_Color", 3000),
            ["Sprites/Default"] = (sprite, "_Color", 3000),
            ["Standard"] = (standard, "_Color", 2000),
        };
        static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

        internal readonly HashSet<string> Properties;
        internal readonly string MainColor;
        internal readonly int RenderQueue;

        Shader(string name, string[] properties, string mainColor, int queue)
        {
            this.name = name;
            Properties = new HashSet<string>(properties);
            MainColor = mainColor;
            RenderQueue = queue;
        }

        /// <summary>
        /// Only the five names in builtIn are found; any other shader that Unity would find, such
        /// as its Unlit ones, gives null here.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null || !builtIn.TryGetValue(name, out var info)) return null;
            if (loaded.TryGetValue(name, out Shader shader) && shader) return shader;
            return loaded[name] = new Shader(name, info.properties, info.mainColor, info.queue);
        }

        // The engine's text shader, used by font materials; the game never looks it up by name.
        static Shader text;
        internal static Shader Text => text ? text : text = new Shader("GUI/Text Shader", sprite, "_Color", 3000);
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        int queueOverride = -1;

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            shader = source.shader;
            foreach (var e in source.colors) colors[e.Key] = e.Value;
            foreach (var e in source.floats) floats[e.Key] = e.Value;
            foreach (var e in source.tags) tags[e.Key] = e.Value;
            keywords.UnionWith(source.keywords);
            queueOverride = source.queueOverride;
            enableInstancing = source.enableInstancing;
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public int renderQueue
        {
            get => queueOverride >= 0 ? queueOverride : shader ? shader.RenderQueue : 2000;
            set => queueOverride = value;
        }

        // The main colour is the shader's main colour property; setting it writes both _Color and
        // _BaseColor, so either pipeline's shaders see it.
        public Color color
        {
            get => GetColor(shader ? shader.MainColor : "_Color");
            set { SetColor("_Color", value); SetColor("_BaseColor", value); }
        }

        /// <summary>
        /// Unlike Unity, which asks the shader alone, a name counts as a property once any colour
        /// or float has been set under it, even if the shader does not declare it.
        /// </summary>
        public bool HasProperty(string name) =>
            colors.ContainsKey(name) || floats.ContainsKey(name) || (shader && shader.Properties.Contains(name));

        public void SetColor(string name, Color value) => colors[name] = value;
        /// <summary>
        /// Unset colours come from fixed defaults (white for the two main colours, black for
        /// emission, clear otherwise) rather than from the shader's declared defaults as in Unity.
        /// </summary>
        public Color GetColor(string name)
        {
            if (colors.TryGetValue(name, out Color value)) return value;
            if (name == "_Color" || name == "_BaseColor") return Color.white;
            return name == "_EmissionColor" ? Color.black : Color.clear;
        }

        /// <summary>
        /// Floats are only stored, and nothing reads them back; in Unity they would change how the
        /// material renders.
        /// </summary>
        public void SetFloat(string name, float value) => floats[name] = value;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public void SetOverrideTag(string tag, string val)
        {
            if (string.IsNullOrEmpty(val)) tags.Remove(tag);
            else tags[tag] = val;
        }
    }

    public class Texture : Object
    {
        internal int pixelWidth, pixelHeight;
        public virtual int width { get => pixelWidth; set => throw new NotSupportedException("A texture's width can't be set."); }
        public virtual int height { get => pixelHeight; set => throw new NotSupportedException("A texture's height can't be set."); }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    // Pixels are kept as Color32, row 0 at the bottom, until Apply(.., makeNoLongerReadable: true)
    // releases them.
    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain arguments are ignored: pixels are always one Color32 per texel
        /// with no mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Failed to create texture because of invalid parameters.");
            pixelWidth = width;
            pixelHeight = height;
            pixels = new Color32[width * height];
        }

        public bool isReadable => pixels != null;

        Color32[] Readable()
        {
            if (pixels == null)
                throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
            return pixels;
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Math.Clamp(x, 0, pixelWidth - 1);
                y = Math.Clamp(y, 0, pixelHeight - 1);
            }
            else
            {
                x = ((x % pixelWidth) + pixelWidth) % pixelWidth;
                y = ((y % pixelHeight) + pixelHeight) % pixelHeight;
            }
            return y * pixelWidth + x;
        }

        public void SetPixel(int x, int y, Color color) => Readable()[Index(x, y)] = color;

        public void SetPixels(Color[] colors)
        {
            Color32[] target = Readable();
            if (colors == null || colors.Length != target.Length) throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            for (int i = 0; i < target.Length; i++) target[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors)
        {
            Color32[] target = Readable();
            if (colors == null || colors.Length != target.Length) throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            Array.Copy(colors, target, target.Length);
        }

        public Color32[] GetPixels32() => (Color32[])Readable().Clone();

        public void Apply() => Apply(true, false);
        /// <summary>
        /// Nothing is uploaded, because nothing is drawn: Apply only checks that the pixels are
        /// still readable and drops them when asked to.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            Readable();
            if (makeNoLongerReadable) pixels = null;
        }

        // Used by Resources.Load: the pixels of a decoded image, bottom row first.
        internal Texture2D(int width, int height, Color32[] bottomUpPixels) : this(width, height, TextureFormat.RGBA32, true)
        {
            pixels = bottomUpPixels;
        }
    }

    public class RenderTexture : Texture
    {
        bool created;
        internal readonly int depth;
        internal readonly RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            pixelWidth = width;
            pixelHeight = height;
            this.depth = depth;
            this.format = format;
        }

        public override int width { get => pixelWidth; set { NotCreated(); pixelWidth = value; } }
        public override int height { get => pixelHeight; set { NotCreated(); pixelHeight = value; } }
        void NotCreated()
        {
            if (created) throw new InvalidOperationException("Setting the size of an already created render texture is not supported.");
        }

        /// <summary>
        /// Nothing is allocated: Create only marks the texture as created and always returns true,
        /// and Release only clears that mark.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() => created = false;
        internal override void OnDestroyedByEngine() => Release();
    }

    // A rectangle of a texture; pivot is kept in pixels from the rect's bottom-left corner.
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        // In local units: size is the rect over pixels per unit, centred so the pivot sits at the origin.
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size / 2f - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        /// <summary>
        /// The extrude and meshType arguments are ignored here; no sprite mesh is built, and bounds
        /// come from the rect and pivot alone.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (pixelsPerUnit <= 0f) throw new ArgumentException("Sprite pixels per unit must be positive.");
            if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height || rect.width <= 0f || rect.height <= 0f)
            {
                Debug.LogError("Could not create sprite (" + rect.xMin + ", " + rect.yMin + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = Vector2.Scale(pivot, rect.size),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
            };
        }
    }

    public sealed class Font : Object
    {
        public string[] fontNames { get; set; }
        public Material material { get; set; }

        internal Font(string name, string[] names)
        {
            this.name = name;
            fontNames = names;
            material = new Material(Shader.Text) { name = "Font Material" };
        }

        /// <summary>
        /// The size argument is ignored; the font is named after the first name in the list.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            if (fontnames == null || fontnames.Length == 0) throw new ArgumentException("At least one font name is needed.", nameof(fontnames));
            return new Font(fontnames[0], (string[])fontnames.Clone());
        }
    }

    // A text drawn in the world; it needs a MeshRenderer, whose material should be the font's.
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        /// <summary>
        /// Every property is only stored: no text mesh is generated, so the MeshRenderer has
        /// nothing to show and its bounds come from no mesh.
        /// </summary>
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public Color color { get; set; } = Color.white;
    }

    public sealed class Light : Behaviour
    {
        /// <summary>
        /// Type and colour are only stored; this stub lights nothing.
        /// </summary>
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
    }
}
