/*
 * Builds a stylised 3D character from generated meshes and Unity primitives, then animates it each
 * frame. The static Create factory sets the character index and calls Build. Build creates
 * materials and a joint hierarchy, then the body shell, crown, ears, face and species extras, and
 * last the equipment slots. Almost every surface is placed through BodyRadii, one analytic profile
 * shared by the body shell, the face strokes and the add-ons, so they stay on one skin. Generated
 * meshes and materials go into the owned lists and are destroyed in OnDestroy. RefreshEquipment
 * rebuilds slot children only when the equipped set changes, and LateUpdate poses joints from
 * player speed and the current action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ChiikawaAdventure
{
    /// <summary>
    /// The component holds every joint it creates. Build must run before LateUpdate,
    /// SetCoveredEarPose or RefreshEquipment can do anything, and each of these returns early while
    /// the joints it needs are missing.
    /// </summary>
    public sealed class Chiikawa3DCharacter : MonoBehaviour
    {
        /// <summary>
        /// Animated joints. Torso and head are chained (head sits 1 unit above torso); feet hang
        /// directly off the root so torso bobbing never lifts them.
        /// </summary>
        private Transform torso, head, leftArm, rightArm, leftFoot, rightFoot;
        /// <summary>
        /// Ear joints are re-posed by both LateUpdate and SetCoveredEarPose; eye joints are only
        /// scaled vertically for blinking.
        /// </summary>
        private Transform leftEar, rightEar, leftEye, rightEye;
        /// <summary>
        /// Empty attachment joints whose children are wiped and rebuilt by RefreshEquipment;
        /// speciesScarf is only set for index 5.
        /// </summary>
        private Transform clothes, hat, weapon, accessories, capeSlot, speciesScarf;
        /// <summary>
        /// Found in a parent during Build; when absent, LateUpdate treats speed as zero.
        /// </summary>
        private ChiikawaPlayer player;
        /// <summary>
        /// Filled in Build before any geometry is made; primary may be the same object as white
        /// when the index has no own fur colour.
        /// </summary>
        private Material white, ink, blush, cheekInk, primary, blue, pink, gold, wood;
        /// <summary>
        /// Every material made by ColorMaterial, so OnDestroy can release it; the shared outline
        /// material is not added here.
        /// </summary>
        private readonly List<Material> owned = new();
        /// <summary>
        /// Every mesh generated at runtime, released in OnDestroy together with the materials.
        /// </summary>
        private readonly List<Mesh> meshes = new();
        /// <summary>
        /// actionUntil is an absolute Time.time deadline; gait is an unbounded phase in radians;
        /// blink counts down the current blink and nextBlink counts down to the next one, the first
        /// coming after 3 seconds.
        /// </summary>
        private float actionUntil, gait, blink, nextBlink = 3f;
        /// <summary>
        /// Hash of the last equipment set that was built; int.MinValue forces the next
        /// RefreshEquipment to rebuild.
        /// </summary>
        private int equippedHash = int.MinValue;
        /// <summary>
        /// While true, LateUpdate holds both ears at identity rotation so the pose fitted by
        /// SetCoveredEarPose is not wobbled away.
        /// </summary>
        private bool coveredEarPose;
        /// <summary>
        /// Ear transforms captured right after Ears() in Build; SetCoveredEarPose restores them
        /// before fitting, so repeated calls do not compound.
        /// </summary>
        private Vector3 leftEarRestPosition, rightEarRestPosition;
        private Vector3 leftEarRestScale, rightEarRestScale;
        /// <summary>
        /// Head-local heights of the five control sections of the lower body, in ascending order;
        /// index i pairs with SilhouetteRadii[i] and SilhouetteSlopes[i]. The last level equals
        /// FaceCenter, where the head cap takes over.
        /// </summary>
        private static readonly float[] SilhouetteLevels =
        {
            -0.5f, -0.42f, -0.30f, -0.10f, 0.10f
        };
        /// <summary>
        /// Base (x, z) radii at each silhouette level, before the per-species scale in BodyRadii.
        /// The first entry is also hard-coded as the hip-cap radius, and the last matches the base
        /// face radii (0.76, 0.48).
        /// </summary>
        private static readonly Vector2[] SilhouetteRadii =
        {
            new Vector2(0.43f, 0.29f), new Vector2(0.45f, 0.30f),
            new Vector2(0.60f, 0.39f), new Vector2(0.735f, 0.465f),
            new Vector2(0.76f, 0.48f)
        };
        // Cubic Hermite tangents expressed in radius per unit height.
        private static readonly Vector2[] SilhouetteSlopes =
        {
            Vector2.zero, new Vector2(0.50f, 0.30f),
            new Vector2(1.00f, 0.65f), new Vector2(0.28f, 0.16f), Vector2.zero
        };
        /// <summary>
        /// Head-local height of the lowest body point; MochiMesh starts here and BodyNormal returns
        /// straight down at it.
        /// </summary>
        private const float BodyBottom = -0.86f;   // rounded lower hip pole
        /// <summary>
        /// Head-local height where the lower-body spline ends and the elliptical head cap begins;
        /// also the default eye and foot height.
        /// </summary>
        private const float FaceCenter = 0.10f;    // hand-drawn white chest boundary
        /// <summary>
        /// When true, EquipmentForSlot ignores the real inventory for every slot except as
        /// previewKeepOtherEquipment allows.
        /// </summary>
        private bool previewOnly;
        private bool previewKeepOtherEquipment;
        private EquipmentItem previewItem;

        /// <summary>
        /// Selects every per-species branch; set by Create before Build, and never changed
        /// afterwards in this code.
        /// </summary>
        public int CharacterIndex { get; private set; }
        /// <summary>
        /// Read by LateUpdate to pick a pose; it falls back to "idle" once Time.time passes
        /// actionUntil.
        /// </summary>
        public string CurrentAction { get; private set; } = "idle";
        /// <summary>
        /// Head-local top of the head, where BodyRadii shrinks to zero; the crown, the ear cover
        /// target and the hat slot are placed relative to it.
        /// </summary>
        private float CrownHeight => CharacterIndex == 4 ? 0.66f : CharacterIndex == 5 ? 0.75f : 0.72f;
        // One shared section equation keeps the face ellipses and plush cross
        // section identical; species still differ in their true 3D radii.
        private Vector2 FaceRadii => CharacterIndex == 3 ? new(0.79f, 0.48f) :
            CharacterIndex == 4 ? new(0.78f, 0.475f) :
            CharacterIndex == 5 ? new(0.72f, 0.46f) : new(0.76f, 0.48f);
        /// <summary>
        /// Converts a torso-local height to head-local by subtracting the head joint's 1-unit
        /// offset, so callers working in torso space get the same profile.
        /// </summary>
        public Vector2 TorsoSurfaceRadii(float y) => BodyRadii(y - 1f);
        /// <summary>
        /// Same torso-to-head conversion as TorsoSurfaceRadii, for the section exponent.
        /// </summary>
        public float TorsoSectionPower(float y) => SectionPower(y - 1f);

        /// <summary>
        /// Creates the character object under parent, assigns the index and builds it at once, so
        /// every per-species branch in Build sees the right index.
        /// </summary>
        public static GameObject Create(Transform parent, int index)
        {
            // The name combines a fixed prefix with the roster name of the index.
            var go = new GameObject("3D · " + ChiikawaRoster.Name(index));
            go.transform.SetParent(parent, false);
            var character = go.AddComponent<Chiikawa3DCharacter>();
            character.CharacterIndex = index;
            character.Build();
            return go;
        }

        /// <summary>
        /// Makes a flat-coloured material, trying a custom toon shader first and then two URP
        /// shaders. Colour is set both through material.color and _BaseColor so either property
        /// naming works, and each result is registered in owned.
        /// </summary>
        private Material ColorMaterial(string name, Color color, float gloss = 0.12f)
        {
            Shader shader = Shader.Find("Chiikawa/PastelToon");
            if (!shader) shader = Shader.Find("Universal Render Pipeline/Simple Lit");
            if (!shader) shader = Shader.Find("Universal Render Pipeline/Lit");
            // Created from whichever shader lookup succeeded last.
            var material = new Material(shader) { name = name, color = color };
            material.SetColor("_BaseColor", color);
            material.SetFloat("_Smoothness", gloss);
            owned.Add(material);
            return material;
        }

        private Transform Joint(string name, Transform parent, Vector3 position)
        {
            var joint = new GameObject(name).transform;
            joint.SetParent(parent, false);
            joint.localPosition = position;
            return joint;
        }

        /// <summary>
        /// Creates a scaled Unity primitive under parent, strips its collider so character geometry
        /// never takes part in physics, assigns material and optionally adds an outline shell.
        /// </summary>
        private GameObject Shape(string name, Transform parent, Vector3 position, Vector3 size,
            Material material, PrimitiveType primitive = PrimitiveType.Sphere, bool border = true)
        {
            var go = GameObject.CreatePrimitive(primitive);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localScale = size;
            var collider = go.GetComponent<Collider>();
            // Destroy only takes effect at the end of the frame in play mode, so the collider is
            // disabled first to stop it acting until then; edit mode uses DestroyImmediate.
            collider.enabled = false;
            if (Application.isPlaying) Destroy(collider);
            else DestroyImmediate(collider);
            go.GetComponent<MeshRenderer>().sharedMaterial = material;
            if (border) Outline(go);
            return go;
        }

        /// <summary>
        /// Loaded from Resources once and cached for all instances; if it cannot be loaded, Outline
        /// adds nothing.
        /// </summary>
        private static Material outline;
        /// <summary>
        /// Adds a child that reuses the source mesh at 1.04 times its scale with the outline
        /// material on every submesh, so it surrounds the source as a slightly larger copy.
        /// </summary>
        private void Outline(GameObject source)
        {
            // The contour is the actual fur silhouette. Do not intersect the
            // discrete marking mesh with a separate border: that is what keeps
            // the Chestnut/Chiikawa and Hachiware/Usagi boundaries undashing.
            if (!outline) outline = Resources.Load<Material>("Characters/ChiikawaOutline");
            if (!outline) return;
            // SetCoveredEarPose finds these shells by this exact name to leave them out of its
            // bounds, so the name must stay in step with that check.
            var shell = new GameObject("Cocoa contour");
            shell.transform.SetParent(source.transform, false);
            shell.transform.localScale = Vector3.one * 1.040f;
            Mesh sourceMesh = source.GetComponent<MeshFilter>().sharedMesh;
            shell.AddComponent<MeshFilter>().sharedMesh = sourceMesh;
            var renderer = shell.AddComponent<MeshRenderer>();
            // One slot per submesh so every part of a multi-submesh source gets the outline
            // material.
            var materials = new Material[sourceMesh.subMeshCount];
            for (int i = 0; i < materials.Length; i++) materials[i] = outline;
            renderer.sharedMaterials = materials;
            // The shell only adds a contour, so it casts no shadow of its own.
            renderer.shadowCastingMode = ShadowCastingMode.Off;
        }

        /// <summary>
        /// Builds one plush ear from a fixed seven-point outline at the ear joint origin, 0.29
        /// deep, in blue unless another material is passed.
        /// </summary>
        private void CatEar(Transform parent, Material material = null)
        {
            // One rounded strip makes both sides of the ear connected to the
            // head; do not leave a flat joint where the ear meets the face.
            PlushPiece(parent, "Rounded cloth-like cat ear", new[]
            {
                new Vector2(-0.20f, -0.12f), new Vector2(-0.17f, 0.020f),
                new Vector2(-0.07f, 0.250f), new Vector2(-0.025f, 0.285f),
                new Vector2(0.035f, 0.265f), new Vector2(0.14f, 0.080f),
                new Vector2(0.20f, -0.12f)
            }, Vector3.zero, Vector3.one, 0.29f, material ? material : blue);
        }
        /// <summary>
        /// Turns a closed 2D outline into a pillow-shaped mesh: the outline is made
        /// counter-clockwise, smoothed and densified, then swept from a back pole to a front pole.
        /// The mesh is registered in meshes and the object is placed at position and scale under
        /// parent.
        /// </summary>
        private GameObject PlushPiece(Transform parent, string name,
            Vector2[] outlinePoints, Vector3 position, Vector3 scale,
            float depth, Material material, bool border = true)
        {
            // Convert the hand-drawn flat outline into a rounded 3D surface.
            var outline = new List<Vector2>(outlinePoints);
            // Shoelace sum: twice the signed area, negative for a clockwise outline.
            float area = 0f;
            for (int i = 0; i < outline.Count; i++)
            {
                Vector2 a = outline[i], b = outline[(i + 1) % outline.Count];
                area += a.x * b.y - b.x * a.y;
            }
            // Reversing clockwise outlines gives every piece the same winding, so triangle facing
            // is consistent whichever way the points were listed.
            if (area < 0f) outline.Reverse();
            // Centroid of the outline points, used as the point both poles collapse to; for a
            // strongly concave outline it may lie outside the shape.
            var center = Vector2.zero;
            foreach (var p in outline) center += p;
            center /= outline.Count;
            // Uniform Catmull-Rom sampling, 5 points per edge with wrap-around neighbours, so a
            // 7-point ear becomes 35 points, 9 pincer points become 45, and the smooth curve still
            // passes through every original point.
            var dense = new List<Vector2>();
            for (int i = 0; i < outline.Count; i++)
                for (int j = 0; j < 5; j++)
                {
                    Vector2 p0 = outline[(i + outline.Count - 1) % outline.Count];
                    Vector2 p1 = outline[i], p2 = outline[(i + 1) % outline.Count],
                        p3 = outline[(i + 2) % outline.Count];
                    float t = j / 5f;
                    dense.Add(0.5f * (2f * p1 + (-p0 + p2) * t
                        + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t
                        + (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t));
                }
            // Points per ring; each row stores ring + 1 vertices, the last a copy of the first, so
            // the seam can carry its own welded normal.
            int ring = dense.Count;
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            const int rings = 14;
            for (int r = 0; r <= rings; r++)
                for (int i = 0; i <= ring; i++)
                {
                    // Both poles collapse onto the centre; the middle has one
                    // wide convex lobe. The back is curved like the front so a
                    // temple turn shows a rounded side instead of a cut plane.
                    float u = -1.5707963f + Mathf.PI * r / rings;
                    // Scale toward the centre follows cos(u) raised to 0.32: rows 0 and 14 sit on
                    // the centre, and row 7 (u = 0) lies on the full outline. The low exponent
                    // keeps most rows near full width for a rounded, puffy side.
                    float falloff = r == 0 || r == rings ? 0f : Mathf.Pow(Mathf.Max(0f, Mathf.Cos(u)), 0.32f);
                    Vector2 p = center + (dense[i % ring] - center) * falloff;
                    // Depth follows sin(u): z runs from -depth/2 at the back pole to +depth/2 at
                    // the front pole, and is zero at the full-width middle row.
                    vertices.Add(new Vector3(p.x, p.y, Mathf.Sin(u) * depth * 0.5f));
                    if (r == rings || i == ring) continue;
                    // a is this row's vertex and b the same column one row forward; the two
                    // triangles form one quad.
                    int a = r * (ring + 1) + i, b = a + ring + 1;
                    triangles.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
                }
            var plush = new Mesh { name = name };
            plush.SetVertices(vertices);
            plush.SetTriangles(triangles, 0);
            // Weld the normals along the wrap-around seam and point the poles
            // straight back and forward, so the fur shading stays continuous.
            plush.RecalculateNormals();
            var normals = plush.normals;
            for (int level = 0; level <= rings; level++)
            {
                // start and seam are the first and duplicate-last vertex of a row, at the same
                // position.
                int start = level * (ring + 1);
                int seam = start + ring;
                Vector3 welded = (normals[start] + normals[seam]).normalized;
                normals[start] = normals[seam] = welded;
                // Pole rows are a single point, so their averaged normals are arbitrary; they are
                // forced to point straight back or forward, matching the sin(u) sign.
                if (level == 0 || level == rings)
                    for (int i = 0; i <= ring; i++)
                        normals[start + i] = level == 0
                            ? Vector3.back : Vector3.forward;
            }
            plush.normals = normals;
            plush.RecalculateBounds();
            meshes.Add(plush);
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = plush;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            if (border) Outline(go);
            return go;
        }

        /// <summary>
        /// Sweeps a circle of the given radius along a polyline to make an ink line; each path
        /// point gets an 11-vertex ring (10 segments plus a duplicate), and consecutive rings are
        /// joined into quads. The ends stay open.
        /// </summary>
        private void TubeStroke(Transform parent, string name, IList<Vector3> path,
            float radius, Material material)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int i = 0; i < path.Count; i++)
            {
                // Central-difference tangent; at the ends it falls back to a one-sided difference
                // so every point has a direction.
                Vector3 tangent = (path[Mathf.Min(i + 1, path.Count - 1)] -
                    path[Mathf.Max(0, i - 1)]).normalized;
                Vector3 side = Vector3.Cross(tangent,
                    Mathf.Abs(Vector3.Dot(tangent, Vector3.up)) > .94f ? Vector3.forward : Vector3.up).normalized;
                Vector3 outward = Vector3.Cross(side, tangent).normalized;
                for (int j = 0; j <= 10; j++)
                {
                    float angle = j * Mathf.PI * 2f / 10f;
                    vertices.Add(path[i] + (side * Mathf.Cos(angle) + outward * Mathf.Sin(angle)) * radius);
                    if (i == path.Count - 1 || j == 10) continue;
                    // Ring i starts at vertex i * 11, so a + 11 is the same angle on the next
                    // ring.
                    int a=i*11+j;
                    triangles.AddRange(new[] { a, a + 10 + 1, a + 1, a + 1, a + 10 + 1, a + 10 + 2 });
                }
            }
            var tube = new Mesh { name = name };
            tube.SetVertices(vertices); tube.SetTriangles(triangles, 0);
            tube.RecalculateNormals(); tube.RecalculateBounds(); meshes.Add(tube);
            var go = new GameObject(name); go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = tube;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
        }

        /// <summary>
        /// Draws an ink line between two face-plane points, sampling 9 points and lifting each onto
        /// the curved head surface with Front so the stroke follows the head instead of cutting
        /// straight through it.
        /// </summary>
        private void SurfaceStroke(Vector2 a, Vector2 b, float radius, Material material, float lift = .018f)
        {
            var path = new List<Vector3>();
            for (int i = 0; i <= 8; i++)
            {
                Vector2 p = Vector2.Lerp(a, b, i / 8f);
                path.Add(Front(p.x, p.y, lift));
            }
            TubeStroke(head, "Sculpted facial ink", path, radius, material);
        }

        /// <summary>
        /// Draws a partial ellipse in face-plane coordinates between angles from and to, projected
        /// onto the head with Front through 29 samples; angles from pi to 2 pi give the lower half
        /// used for smiles.
        /// </summary>
        private void SurfaceArc(Vector2 center, float rx, float ry, float from,
            float to, Material material, float radius = .012f, float lift = .018f)
        {
            var path = new List<Vector3>();
            for (int i = 0; i <= 28; i++)
            {
                float a = Mathf.Lerp(from, to, i / 28f);
                path.Add(Front(center.x + Mathf.Cos(a) * rx, center.y + Mathf.Sin(a) * ry, lift));
            }
            TubeStroke(head, "Curved facial expression", path, radius, material);
        }

        /// <summary>
        /// Builds a filled oval on the face surface as two polar discs of 8 rings by 49 spokes: a
        /// front disc that bulges slightly outward and a back disc sitting flat at 0.005 lift.
        /// Their rims are stitched into one closed patch.
        /// </summary>
        private void FacePatch(string name, float x, float y, float rx, float ry, Material material)
        {
            var vertices = new List<Vector3>(); var triangles = new List<int>();
            // Tessellated polar disc, not one radial rectangle per point. The
            // outer rings intentionally vanish at the same sculpted contour.
            for (int shell = 0; shell < 2; shell++)
                for (int r = 0; r <= 7; r++)
                    for (int a = 0; a <= 48; a++)
                    {
                        float t = r / 7f, angle = a * Mathf.PI * 2f / 48f;
                        vertices.Add(Front(x + rx * t * Mathf.Cos(angle), y + ry * t * Mathf.Sin(angle),
                            shell == 0 ? .012f + .004f * (1f - t * t) : .005f));
                        if (r == 7 || a == 48) continue;
                        int i = shell * 8 * 49 + r * 49 + a;
                        // The two discs use opposite winding so each faces outward from the closed
                        // patch.
                        if (shell == 0) triangles.AddRange(new[] { i, i + 49, i + 1, i + 1, i + 49, i + 50 });
                        else triangles.AddRange(new[] { i, i + 1, i + 49, i + 1, i + 50, i + 49 });
                    }
            // Each disc has 8 * 49 = 392 vertices, so adding 392 moves from the front disc to the
            // same vertex on the back disc.
            int border = 392;
            for (int a = 0; a < 48; a++)
            {
                // 343 = 7 * 49 is the first vertex of the outer rim (r = 7) of the front disc;
                // these quads join it to the back disc's rim.
                int i = 343 + a;
                triangles.AddRange(new[] { i, i + border, i + 1, i + 1, i + border, i + border + 1 });
            }
            var mesh = new Mesh { name = name }; mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals(); mesh.RecalculateBounds(); meshes.Add(mesh);
            var go = new GameObject(name); go.transform.SetParent(head, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
        }

        /// <summary>
        /// Makes a cylinder from a to b in parent space; the built-in cylinder is 2 units tall, so
        /// a y scale of half the length spans exactly |b - a|. Not outlined.
        /// </summary>
        private void Stroke(Transform parent, Vector3 a, Vector3 b, float radius, Material material)
        {
            Vector3 d = b - a;
            var go = Shape("Drawn contour", parent, (a + b) * .5f,
                new Vector3(radius * 2f, d.magnitude * .5f, radius * 2f), material,
                PrimitiveType.Cylinder, false);
            go.transform.localRotation = Quaternion.FromToRotation(Vector3.up, d.normalized);
        }

        /// <summary>
        /// Draws a partial ellipse in the parent's local XY plane from 27 samples, with no
        /// projection onto a surface, so the arc stays flat at the given z.
        /// </summary>
        private void Arc(Transform parent, Vector3 center, float rx, float ry,
            float from, float to, Material material, float radius = .012f)
        {
            var path = new List<Vector3>();
            for (int i = 0; i <= 26; i++)
            {
                float a = Mathf.Lerp(from, to, i / 26f);
                path.Add(center + new Vector3(Mathf.Cos(a) * rx, Mathf.Sin(a) * ry, 0));
            }
            TubeStroke(parent, "Rounded expression line", path, radius, material);
        }

        /// <summary>
        /// Assembles the whole character in a fixed order: materials, then joints and the body
        /// shell, then limbs, ears, face, species extras and finally the equipment slots. Later
        /// steps read joints and materials made earlier, and RefreshEquipment does nothing until
        /// all five slots exist.
        /// </summary>
        private void Build()
        {
            player = GetComponentInParent<ChiikawaPlayer>();
            // One light neutral fur family makes every guardian readable as
            // part of the same warm Cream Town world; color stamps remain the
            // characters' marking, not the initial-pop color.
            white = ColorMaterial("Vanilla fur",
                new Color(1f, .995f, .980f), .12f);
            // Index 5 gets a darker, near-neutral ink; every other index uses the warm brown.
            ink = ColorMaterial("Cocoa", CharacterIndex == 5 ?
                new Color(.14f, .12f, .10f) : new Color(.29f, .155f, .065f), .080f);
            blush = ColorMaterial("Strawberry cheeks",
                new Color(1f, .69f, .78f), .12f);
            blue = ColorMaterial("Blue fur and squirrel nose",
                CharacterIndex == 3 ? new Color(.60f, .82f, .91f) : new Color(.48f, .70f, .80f), .12f);
            cheekInk = ColorMaterial("Pink cheek hatching",
                new Color(.94f, .39f, .56f), .12f);
            pink = ColorMaterial("Kani pink", new Color(.97f, .60f, .68f), .12f);
            gold = ColorMaterial("Honey gold", new Color(.97f, .73f, .23f), .12f);
            wood = ColorMaterial("Tool wood", new Color(.66f, .43f, .25f), .12f);
            // Indices 2, 4, 5, 6 and 7 get their own fur tint; any other index reuses white, so
            // primary and white may be the same material.
            primary = CharacterIndex == 2 ? ColorMaterial("Usagi custard", new Color(1f, .94f, .73f), .12f)
                : CharacterIndex == 4 ? ColorMaterial("Chestnut warm beige fur", new Color(.98f, .90f, .75f), .12f)
                : CharacterIndex == 5 ? ColorMaterial("Otter warm cream fur", new Color(1f, .955f, .82f), .12f)
                : CharacterIndex == 6 ? ColorMaterial("Cream fur", new Color(1f, .955f, .80f), .12f)
                : CharacterIndex == 7 ? ColorMaterial("Kani pale peach fur", new Color(1f, .94f, .92f), .12f) : white;

            torso = Joint("Articulated torso", transform, Vector3.zero);
            // Head-local y = 0 is 1 unit above the torso origin; all head geometry below uses
            // head-local coordinates.
            head = Joint("Head", torso, new Vector3(0, 1f, 0));
            // Keep the three semantic hand-drawn shapes continuous. A separate
            // hemisphere poking through a flat bottom cap creates the seam seen
            // at the neck. The renderer fills the colored samples on their true
            // continuous spherical skin; the body remains one shell.
            var skinShell = new GameObject("Continuous mochi silhouette");
            skinShell.transform.SetParent(head, false);
            // The body shell comes from MochiMesh and is registered for cleanup; it belongs to the
            // head joint, so the whole body turns with the head.
            var skinMesh = MochiMesh(); meshes.Add(skinMesh);
            skinShell.AddComponent<MeshFilter>().sharedMesh = skinMesh;
            // Crown colour only matters for indices 1, 4 and 7, the only ones that get a crown
            // below.
            Material marking = CharacterIndex == 1 ? blue :
                CharacterIndex == 4 ? ColorMaterial("Small chestnut crown", new Color(.59f, .38f, .25f), .12f) :
                CharacterIndex == 7 ? pink : primary;
            // Do not add an uninterrupted mesh silhouette under the hand-drawn
            // boundary; its stepping normals can leak through every pink stamp.
            // Each guardian's visible artwork is a closed analytic mask on the
            // continuous spherical head, stamped by the renderer below.
            skinShell.AddComponent<MeshRenderer>().sharedMaterial = primary;
            Outline(skinShell);
            if (CharacterIndex == 1 || CharacterIndex == 4 || CharacterIndex == 7)
                Crown(marking);

            // Head-local y = -0.57 equals torso-local 0.43, the arm joint height, so the arms sit
            // 0.02 inside the body's side at that level.
            float armX = BodyRadii(-0.57f).x - 0.02f;
            leftArm = Joint("ArmLeft", torso, new Vector3(-armX, 0.43f, 0.09f));
            rightArm = Joint("ArmRight", torso, new Vector3( armX, 0.43f, 0.09f));
            Vector3 handSize = CharacterIndex == 3 ? new Vector3(.15f, .18f, .16f) :
                CharacterIndex == 4 ? new Vector3(.155f, .18f, .17f) :
                new Vector3(.175f, .205f, .19f);
            Shape("Left paw", leftArm, new Vector3(0,-.035f,.025f), handSize, primary, PrimitiveType.Sphere, true);
            Shape("Right paw", rightArm, new Vector3(0,-.035f,.025f), handSize, primary, PrimitiveType.Sphere, true);

            // Feet attach to the root, not the torso, so LateUpdate's torso bob and rest crouch
            // leave them planted.
            float footX = CharacterIndex == 3 ? .17f : .20f;
            float footY = CharacterIndex == 3 ? .075f : FaceCenter;
            leftFoot = Joint("FootLeft", transform, new Vector3(-footX, footY, .045f));
            rightFoot = Joint("FootRight", transform, new Vector3( footX, footY, .045f));
            Vector3 footSize = CharacterIndex == 3 ? new Vector3(.15f, .13f, .18f) :
                CharacterIndex == 4 ? new Vector3(.18f, .15f, .21f) :
                CharacterIndex == 5 ? new Vector3(.14f, .16f, .17f) : new Vector3(.2f, .17f, .235f);
            Shape("Left foot", leftFoot, Vector3.zero, footSize,
                CharacterIndex == 5 ? ink : primary, PrimitiveType.Sphere, true);
            Shape("Right foot", rightFoot, Vector3.zero, footSize,
                CharacterIndex == 5 ? ink : primary, PrimitiveType.Sphere, true);
            // Ear rest transforms must be captured right after Ears() and before anything moves
            // them; SetCoveredEarPose restores from these values.
            Ears();
            leftEarRestPosition = leftEar.localPosition;
            rightEarRestPosition = rightEar.localPosition;
            leftEarRestScale = leftEar.localScale;
            rightEarRestScale = rightEar.localScale;
            Face();
            SpeciesDetails();
            clothes = Joint("Outfit slot", torso, Vector3.zero);
            // The hat slot sits at CrownHeight, the head shell's top point.
            hat = Joint("Hat slot", head, new Vector3(0, CrownHeight, 0));
            accessories = Joint("Accessory slot", torso, Vector3.zero);
            capeSlot = Joint("Cape slot", torso, Vector3.zero);
            // Weapon slot hangs off the right arm, so weapons follow the attack swing in
            // LateUpdate.
            weapon = Joint("Weapon slot", rightArm, new Vector3(.08f,-.10f,.14f));
            weapon.localRotation = Quaternion.Euler(-15, 0, -60);
            // Builds initial equipment; all slot joints now exist, so the early-return guard
            // passes.
            RefreshEquipment();
        }

        /// <summary>
        /// Generates the body skin as a 113 x 85 latitude-longitude grid from BodyBottom to
        /// CrownHeight. Positions and normals come analytically from BodyPoint and BodyNormal
        /// instead of RecalculateNormals, so the duplicated seam column at angle 0 and 2 pi gets
        /// identical normals.
        /// </summary>
        private Mesh MochiMesh()
        {
            var vertices = new List<Vector3>(); var normals = new List<Vector3>();
            var uv = new List<Vector2>(); var triangles = new List<int>();
            const int longitude = 112, latitude = 84;
            for (int j = 0; j <= latitude; j++)
                for (int i = 0; i <= longitude; i++)
                {
                    // Cluster vertices polar, not equatorially. This keeps the
                    // shoulder sections dense enough for smooth seam shading.
                    float elevation = Mathf.Lerp(BodyBottom, CrownHeight,
                        .5f - .5f * Mathf.Cos(Mathf.PI * j / latitude));
                    float angle = Mathf.PI * 2f * i / longitude;
                    vertices.Add(BodyPoint(elevation, angle));
                    normals.Add(BodyNormal(elevation, angle));
                    // UVs run 0..1 around and 0..1 bottom to top.
                    uv.Add(new Vector2(i / (float)longitude, j / (float)latitude));
                    if (i == longitude || j == latitude) continue;
                    int a = j * (longitude + 1) + i;
                    triangles.AddRange(new[] { a, a + longitude + 1, a + 1, a + 1,
                        a + longitude + 1, a + longitude + 2 });
                }
            var mesh = new Mesh { name = "Round continuous mochi skin with smooth welded normals" };
            mesh.SetVertices(vertices); mesh.SetUVs(0, uv); mesh.SetTriangles(triangles, 0);
            mesh.SetNormals(normals); mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Section exponent for BodyPoint and Front; at 1 the horizontal sections are plain
        /// ellipses.
        /// </summary>
        private static float SectionPower(float y) => 1f;

        /// <summary>
        /// Raises the magnitude to a power but keeps the sign, so cos and sin of any angle map
        /// symmetrically across each axis.
        /// </summary>
        private static float SignedPower(float value, float power)
            => Mathf.Sign(value) * Mathf.Pow(Mathf.Abs(value), power);

        /// <summary>
        /// Returns the (x, z) half-widths of the body's horizontal section at a head-local height.
        /// Above FaceCenter it is an elliptical cap closing at CrownHeight; below the first
        /// silhouette level an elliptical hip cap closes at BodyBottom; in between it is a cubic
        /// Hermite spline through the silhouette tables.
        /// </summary>
        private Vector2 BodyRadii(float y)
        {
            // The hand-drawn drawings are a sparse front contour; the third
            // dimension must be an attached shell, not a deeper mirror copy.
            // Start at the white boundary and taper every guardian's back to a
            // closed cap. Every hand-drawn section exactly reaches its
            // orthographic photo-derived outline; the natural height of the
            // newly skinned body remains generated from that silhouette.
            if (y >= FaceCenter)
            {
                // For index 0 (crown 0.72) at y = 0.41: v = 0.5, sqrt(0.75) = 0.866, radii (0.658,
                // 0.416). At y = CrownHeight both radii reach 0.
                float v = (y - FaceCenter) / (CrownHeight - FaceCenter);
                return FaceRadii * Mathf.Sqrt(Mathf.Max(0f, 1f - v * v));
            }

            // An ellipsoidal hip pole gives each batch one identical flattened
            // foot point and removes the rounded floor seen on a flat cap.
            var speciesScale = new Vector2(FaceRadii.x / .76f, FaceRadii.y / .48f);
            if (y <= SilhouetteLevels[0])
            {
                // v runs from 0 at level -0.5 to 1 at BodyBottom -0.86, so the hip cap starts at
                // the first silhouette radius and shrinks to a point at the bottom.
                float v = (y - SilhouetteLevels[0]) / (BodyBottom - SilhouetteLevels[0]);
                float h = Mathf.Sqrt(Mathf.Max(0f, 1f - v * v));
                return new Vector2(0.43f * speciesScale.x, 0.29f * speciesScale.y) * h;
            }

            // Picks the segment whose upper level is at or above y, capped at the last of four.
            // For y = -0.2: it passes -0.42 and -0.30 but not -0.10, giving segment 2, span 0.2
            // and s = 0.5.
            int segment = 0;
            while (segment < SilhouetteLevels.Length - 2 && y > SilhouetteLevels[segment + 1]) segment++;
            float span = SilhouetteLevels[segment + 1] - SilhouetteLevels[segment];
            // Clamping keeps heights above the last level, which the cap branch already handles,
            // from extrapolating.
            float s = Mathf.Clamp01((y - SilhouetteLevels[segment]) / span);
            float s2 = s * s, s3 = s2 * s;
            // Monotone cubic Hermite interpolation through the five hand-drawn
            // orthographic sections. Natural cubic splines overshoot at the
            // adjacent short lower section; this interpolant cannot.
            var r = (2f * s3 - 3f * s2 + 1f) * SilhouetteRadii[segment]
                + (s3 - 2f * s2 + s) * span * SilhouetteSlopes[segment]
                + (-2f * s3 + 3f * s2) * SilhouetteRadii[segment + 1]
                + (s3 - s2) * span * SilhouetteSlopes[segment + 1];
            // Scaling both axes keeps the shared silhouette proportions while matching each
            // species' face width and depth.
            return Vector2.Scale(r, speciesScale);
        }

        /// <summary>
        /// Maps a head-local height and an angle around the vertical axis to a surface point: with
        /// SectionPower at 1 this is x = rx cos(angle), z = rz sin(angle), so angle pi/2 points to
        /// the front (+z).
        /// </summary>
        private Vector3 BodyPoint(float y, float angle)
        {
            Vector2 r = BodyRadii(y);
            float power = SectionPower(y);
            return new Vector3(r.x * SignedPower(Mathf.Cos(angle), power), y,
                r.y * SignedPower(Mathf.Sin(angle), power));
        }

        /// <summary>
        /// Surface normal as the gradient of x^2/rx(y)^2 + z^2/rz(y)^2 = 1; the y term comes from
        /// how fast the radii change with height, found by a central difference of step 0.0002. The
        /// exact poles return straight down or up because the radii are zero there.
        /// </summary>
        private Vector3 BodyNormal(float y, float angle)
        {
            // Only the sparse, discrete hip cap keeps its exact true normal.
            // The continuous spherical cap remains smooth all the way to y=1.
            if (y <= BodyBottom + .00001f) return Vector3.down;
            if (y >= CrownHeight - .00001f) return Vector3.up;
            Vector2 r = BodyRadii(y);
            Vector2 slope = (BodyRadii(y + .0002f) - BodyRadii(y - .0002f)) / .0004f;
            float c = Mathf.Cos(angle), s = Mathf.Sin(angle);
            return (new Vector3(c / Mathf.Max(.00001f, r.x),
                -slope.x / r.x * c * c - slope.y / r.y * s * s,
                s / Mathf.Max(.00001f, r.y))).normalized;
        }

        /// <summary>
        /// Projects a face-plane point (x, y) forward onto the body surface plus lift. For index 0
        /// at y = 0.10 (radii 0.76, 0.48) and x = 0.245: n = 0.322, so z = 0.48 * 0.947 + 0.012,
        /// about 0.467. Points beyond the section edge clamp to z = lift.
        /// </summary>
        private Vector3 Front(float x, float y, float lift = .012f)
        {
            Vector2 r = BodyRadii(y);
            float power = SectionPower(y);
            float n = Mathf.Pow(Mathf.Clamp01(Mathf.Abs(x) / Mathf.Max(.001f, r.x)), 1f / power);
            return new Vector3(x, y, r.y * Mathf.Pow(Mathf.Sqrt(Mathf.Max(0f, 1f - n * n)), power) + lift);
        }

        /// <summary>
        /// Normal of the front height field from central differences of Front's z over 0.002 in x
        /// and y; used to aim facial joints along the surface.
        /// </summary>
        private Vector3 FrontNormal(float x, float y)
        {
            float dx = (Front(x + .001f, y, 0).z - Front(x - .001f, y, 0).z) / .002f;
            float dy = (Front(x, y + .001f, 0).z - Front(x, y - .001f, 0).z) / .002f;
            return new Vector3(-dx, -dy, 1f).normalized;
        }

        /// <summary>
        /// Height of the crown's lower edge as a function of face-plane x. Index 1: 0.52 at the
        /// centre, easing to 0.40 at the sides; index 4: 0.34 at the centre, rising to 0.50 at |x|
        /// &gt;= 0.54; otherwise 0.47 at the centre, falling to 0.40 at |x| &gt;= 0.75.
        /// </summary>
        private float ColorBoundary(float x)
        {
            if (CharacterIndex == 1)
                return .40f + .12f * Mathf.Exp(-Mathf.Pow(x / .30f, 2f));
            if (CharacterIndex == 4)
                return .34f + .16f * Mathf.Pow(Mathf.Clamp01(Mathf.Abs(x) / .54f), 2f);
            return .40f + .07f * (1f - Mathf.Pow(Mathf.Clamp01(Mathf.Abs(x) / .75f), 2f));
        }

        /// <summary>
        /// The boundary height depends on x, and x on the surface depends on the height, so five
        /// fixed-point steps settle a consistent height, starting from a guess of x = 0.7
        /// cos(angle).
        /// </summary>
        private float CrownBottom(float angle)
        {
            // Resolve the back/side-dependent crown elevation without iterating
            // the whole body search every vertex.
            float elevation = ColorBoundary(.7f * Mathf.Cos(angle));
            for (int i = 0; i < 5; i++) elevation = ColorBoundary(BodyPoint(elevation, angle).x);
            return elevation;
        }

        /// <summary>
        /// Builds a 25 x 129 grid shell from the crown boundary up to CrownHeight, pushed 0.022 out
        /// along the body normal so it floats just above the skin. At the top row the radii are
        /// zero, so every column meets at one point with an upward normal.
        /// </summary>
        private void Crown(Material material)
        {
            const int levels = 24, columns = 128;
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            for (int j = 0; j <= levels; j++)
                for (int i = 0; i <= columns; i++)
                {
                    float angle = i * Mathf.PI * 2f / columns;
                    // CrownBottom runs per vertex, so each of the 129 columns repeats its 5-step
                    // boundary search at every level.
                    float elevation = Mathf.Lerp(CrownBottom(angle), CrownHeight, j / (float)levels);
                    Vector3 normal = BodyNormal(elevation, angle);
                    vertices.Add(BodyPoint(elevation, angle) + normal * .022f);
                    normals.Add(normal);
                    if (j == levels || i == columns) continue;
                    int a = j * (columns + 1) + i;
                    triangles.AddRange(new[] { a, a + columns + 1, a + 1,
                        a + 1, a + columns + 1, a + columns + 2 });
                }
            var mesh = new Mesh { name = "Smooth analytic fur marking boundary" };
            mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.SetNormals(normals);
            mesh.RecalculateBounds(); meshes.Add(mesh);
            var go = new GameObject(CharacterIndex == 1 ? "Soft blue parted crown" :
                CharacterIndex == 4 ? "Rounded chestnut crown" : "Pink crab headband crown");
            go.transform.SetParent(head, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            // The crab headband has no edge stroke; the other crowns get a
            // hand-drawn edge along the front half of their boundary.
            if (CharacterIndex != 7)
            {
            var boundary = new List<Vector3>();
            for (int i = 0; i <= 80; i++)
            {
                // Angles 0 to pi give z = rz sin(angle) >= 0, the front half; the stroke sits at
                // 0.031, outside the crown's 0.022 offset so it is not covered.
                float angle = i * Mathf.PI / 80f;
                float elevation = CrownBottom(angle);
                boundary.Add(BodyPoint(elevation, angle) + BodyNormal(elevation, angle) * .031f);
            }
            TubeStroke(head, "Hand-drawn curved crown edge", boundary, .010f, ink);
            }
        }

        /// <summary>
        /// Places two mirrored ear joints at per-species head-local positions, then builds ear
        /// geometry per index. The defaults (0.49, 0.64) apply to indices 0 and 6; indices 1, 3, 4,
        /// 5 and 7 override both values.
        /// </summary>
        private void Ears()
        {
            float x = CharacterIndex == 2 ? .23f : .49f;
            float y = CharacterIndex == 2 ? .84f : .64f;
            if (CharacterIndex == 1) { x = .47f; y = .61f; }
            if (CharacterIndex == 3) { x = .48f; y = .66f; }
            if (CharacterIndex == 4) { x = .65f; y = .45f; }
            if (CharacterIndex == 5) { x = .65f; y = .48f; }
            if (CharacterIndex == 7) { x = .46f; y = .70f; }
            leftEar = Joint("Left ear spring", head, new Vector3(-x, y, 0));
            rightEar = Joint("Right ear spring", head, new Vector3( x, y, 0));
            foreach (var ear in new[] { leftEar, rightEar })
            {
                // side is -1 for the left ear and +1 for the right, used to mirror offsets.
                int side = ear == leftEar ? -1 : 1;
                if (CharacterIndex == 2)
                {
                    Shape("Long rounded rabbit ear", ear, new Vector3(0,.22f,0), new Vector3(.31f,.99f,.27f), primary);
                    Shape("Long strawberry inner ear", ear, new Vector3(0,.24f,.128f), new Vector3(.17f,.79f,.035f), blush, PrimitiveType.Sphere, false);
                }
                else if (CharacterIndex == 1)
                    CatEar(ear);
                else if (CharacterIndex == 7)
                {
                    // Large blunt pincers that tuck into the papers; they read
                    // as Kanihanya's crab traits without turning into claw blades.
                    var blunt = new Vector2[]
                    {
                        new Vector2(-.18f,-.13f), new Vector2(-.25f,.05f),
                        new Vector2(-.23f,.28f), new Vector2(-.10f,.23f),
                        new Vector2(-.045f,.36f), new Vector2(.13f,.27f),
                        new Vector2(.23f,.13f), new Vector2(.20f,-.055f),
                        new Vector2(.075f,-.16f)
                    };
                    // The array literal is recreated on every loop pass, so negating x for the
                    // right pincer never flips the left one twice.
                    if (side > 0) for (int i = 0; i < blunt.Length; i++) blunt[i].x = -blunt[i].x;
                    PlushPiece(ear, "Rounded crab pincer headband", blunt,
                        Vector3.zero, new Vector3(.88f, .9f, 1f), .27f, pink);
                }
                else if (CharacterIndex == 6)
                {
                    // The lion's ear is a rounded tufted clay tile, not a crab
                    // claw. Its generous three-quarter silhouette remains clean.
                    PlushPiece(ear, "Little guardian lion ear", new[]
                    {
                        new Vector2(-.16f,-.08f), new Vector2(-.17f,.18f),
                        new Vector2(-.07f,.15f), new Vector2(.04f,.20f),
                        new Vector2(.17f,.12f), new Vector2(.16f,-.08f)
                    }, Vector3.zero, Vector3.one, .24f, primary);
                    // Use a real lobe above the sculpted fur; opposing curve
                    // depths made a subtraction/intersection shell.
                    Arc(ear, new Vector3(side * -.015f, .055f, .123f), .055f, .035f, .30f, 2.70f, ink, .012f);
                }
                else
                {
                    // Index 3's base ear is large (0.5 x 0.54) and covered by the lining shapes
                    // below; indices 4 and 5 get very small ears, and index 5's is pushed back
                    // 0.08.
                    Vector3 size = CharacterIndex == 3 ? new Vector3(.5f,.54f,.3f) :
                        CharacterIndex == 4 ? new Vector3(.14f,.11f,.13f) :
                        CharacterIndex == 5 ? new Vector3(.10f,.09f,.10f) : new Vector3(.26f,.265f,.23f);
                    Shape("Rounded small ear", ear,
                        new Vector3(0, 0, CharacterIndex == 5 ? -.08f : 0), size,
                        CharacterIndex == 5 ? ink : primary, PrimitiveType.Sphere, true);
                    if (CharacterIndex == 3)
                    {
                        // The Usagi-Chiikawa reference: a soft blue outer ear
                        // with the white edge curled over its front corner.
                        Shape("Wide blue curled ear lining", ear, new Vector3(0,.035f,.149f),
                            new Vector3(.29f,.36f,.035f), blue, PrimitiveType.Sphere, false);
                        Shape("Ivory ear lining curl", ear,
                            new Vector3(side*.045f,.055f,.168f), new Vector3(.19f,.29f,.032f),
                            white, PrimitiveType.Sphere, false);
                        Arc(ear, new Vector3(side*.035f,.045f,.186f), .067f,.11f,
                            -1.10f,1.80f, ink, .011f);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a head joint on the face surface whose local +z follows the surface normal, so
        /// shapes flattened in z lie tangent to the head.
        /// </summary>
        private Transform FacialJoint(string name, float x, float y, float lift = .012f)
        {
            var joint = Joint(name, head, Front(x, y, lift));
            joint.localRotation = Quaternion.LookRotation(FrontNormal(x, y), Vector3.up);
            return joint;
        }

        /// <summary>
        /// Builds eyes, cheeks, brows, nose and mouth from per-index constants, placed on the
        /// curved face with FacialJoint, SurfaceStroke, SurfaceArc and FacePatch.
        /// </summary>
        private void Face()
        {
            float eyeY = CharacterIndex == 5 ? .125f : FaceCenter;
            float eyeX = CharacterIndex == 3 ? .27f : .245f;
            leftEye = FacialJoint("EyeLeft", -eyeX, eyeY);
            rightEye = FacialJoint("EyeRight", eyeX, eyeY);
            // Index 5's eyes are tilted 7 degrees in opposite directions.
            if (CharacterIndex == 5)
            { leftEye.localRotation *= Quaternion.Euler(0,0,-7); rightEye.localRotation *= Quaternion.Euler(0,0,7); }
            foreach (var eye in new[] { leftEye, rightEye })
            {
                // Soft round eyes like the references - slightly oval so they
                // read expressive but still cute, each with one gentle sparkle.
                Vector3 eyeSize = CharacterIndex == 3 ? new(.25f,.205f,.055f) :
                    CharacterIndex == 4 ? new(.16f,.14f,.055f) :
                    CharacterIndex == 5 ? new(.195f,.135f,.055f) : new(.182f,.202f,.075f);
                Shape("Large cocoa oval eye", eye, Vector3.zero, eyeSize, ink,
                    PrimitiveType.Sphere, false);
                // Half the eye's depth plus 0.002 places highlights just in front of the flattened
                // eye ellipsoid so they are not hidden inside it.
                float reflectionDepth = eyeSize.z * .5f + .002f;
                Shape("Bright upper eye reflection", eye, new Vector3(.018f, CharacterIndex == 4 ? .023f : .030f, reflectionDepth),
                    new Vector3(CharacterIndex == 3 ? .090f : CharacterIndex == 4 ? .040f : .065f,
                        CharacterIndex == 4 ? .030f : .042f, .012f), white, PrimitiveType.Sphere, false);
                Arc(eye, new Vector3(-.006f, CharacterIndex == 4 ? -.025f : -.032f, reflectionDepth),
                    CharacterIndex == 4 ? .025f : .040f, .012f, Mathf.PI * 1.12f,
                    Mathf.PI * 1.88f, white, .0055f);
            }
            // Rounded pink cheeks: a blush patch following the cheek curvature
            // with three short hatching strokes on top.
            foreach (int side in new[] { -1, 1 })
            {
                // Cheek centres sit at x = ±0.43 to ±0.45, near the face edge, so blush wraps onto
                // the side of the head through Front.
                float cheekX = side * (CharacterIndex == 5 ? .43f : CharacterIndex == 4 ? .45f : .44f);
                float cheekY = CharacterIndex == 5 ? -.015f : -.065f;
                float rx = CharacterIndex == 5 ? .12f : (CharacterIndex == 3 || CharacterIndex == 4) ? .14f : .155f;
                float ry = CharacterIndex == 5 ? .055f : (CharacterIndex == 3 || CharacterIndex == 4) ? .075f : .095f;
                FacePatch("Blush following cheek curvature", cheekX, cheekY, rx, ry, blush);
                for (int stroke = 0; stroke < 3; stroke++)
                {
                    // The three hatch lines sit at offsets -1, 0 and +1 times the spacing; with
                    // the default 0.057 and cheekX 0.44 they fall at 0.383, 0.44 and 0.497.
                    float tx = cheekX + (stroke - 1) * (CharacterIndex == 5 ? .046f : .057f);
                    // Each line slants slightly and spans 53 percent of the blush height above and
                    // below its centre.
                    SurfaceStroke(new Vector2(tx - .012f, cheekY - ry * .53f),
                        new Vector2(tx + .014f, cheekY + ry * .53f),
                        CharacterIndex == 5 ? .009f : .012f, cheekInk, .023f);
                }
                if (CharacterIndex == 0)
                    SurfaceArc(new Vector2(side*.25f,.33f), .08f,.024f, .30f,
                        2.70f, ink, .014f, .018f);
                else if (CharacterIndex == 5)
                    SurfaceStroke(new Vector2(side*.215f,.265f), new Vector2(side*.28f,.307f),
                        .013f, ink, .018f);
                else if (CharacterIndex == 1 || CharacterIndex == 3)
                    SurfaceStroke(new Vector2(side*(CharacterIndex==3?.27f:.25f)-.025f,.30f+side*.004f),
                        new Vector2(side*(CharacterIndex==3?.27f:.25f)+.025f,.30f-side*.004f), .011f, ink, .018f);
                else if (CharacterIndex == 7)
                {
                    // A shell-like dash complementing Kanihanya's pink patch
                    // against its cool pale-peach fur.
                    SurfaceStroke(new Vector2(side*.25f-.030f,.365f),
                        new Vector2(side*.25f+.030f,.378f), .013f, ink, .018f);
                    SurfaceStroke(new Vector2(side*.25f-.030f,.405f),
                        new Vector2(side*.25f+.030f,.418f), .013f, ink, .018f);
                }
            }
            if (CharacterIndex == 2)
            {
                SurfaceArc(new Vector2(-.23f,.28f),.22f,.20f,Mathf.PI*.38f,
                    Mathf.PI*.98f, ink, .017f, .018f);
                SurfaceArc(new Vector2(.23f,.28f),.22f,.20f,Mathf.PI*.02f,
                    Mathf.PI*.62f, ink, .017f, .018f);
            }

            if (CharacterIndex == 3) // Usagi-Chiikawa original ahiru/duck-inspired nose
            {
                var noseJoint = FacialJoint("Blue squirrel nose", 0f, .025f, .020f);
                Shape("Blue nose cushion", noseJoint,
                    Vector3.zero, new Vector3(.17f,.145f,.045f), blue, PrimitiveType.Sphere, false);
                foreach (int side in new[]{-1,1})
                    Shape("Tiny dark squirrel nostril", noseJoint,
                        new Vector3(side*.025f,.013f,.025f), new Vector3(.017f,.025f,.012f),
                        ink, PrimitiveType.Sphere, false);
            }
            else if (CharacterIndex == 4) // Chestnut: small warm mouth
            {
                foreach (int side in new[] { -1, 0, 1 })
                    SurfaceStroke(new Vector2(side * .030f, -.025f), new Vector2(side * .030f, -.050f), .009f, ink, .018f);
            }
            else if (CharacterIndex == 5)
            {
                Shape("Small otter nose", FacialJoint("Otter nose", 0f, .030f),
                    Vector3.zero, new Vector3(.065f, .045f, .027f), ink, PrimitiveType.Sphere, false);
                foreach (float x in new[] { -.023f, .023f })
                    Shape("Two tiny otter muzzle dots", FacialJoint("Otter muzzle dot", x, .190f),
                        Vector3.zero, new Vector3(.013f, .018f, .014f), ink, PrimitiveType.Sphere, false);
            }
            else
                Shape("Tiny nose", FacialJoint("Little nose", 0f, -.06f), Vector3.zero,
                    new Vector3(.04f,.027f,.027f), ink, PrimitiveType.Sphere, false);

            // Two soft arcs form the upper lip; cheerful guardians get an open
            // smile with a tongue, and a small arc closes the mouth below.
            float smileHalf = CharacterIndex == 3 ? .036f : CharacterIndex == 5 ? .037f : .045f;
            float mouthY = CharacterIndex == 5 ? -.045f : -.120f;
            float smileRx = CharacterIndex == 3 ? .038f : CharacterIndex == 5 ? .040f : .047f;
            float smileRy = CharacterIndex == 5 ? .028f : .036f;
            // Two lower half-ellipses side by side: with smileHalf 0.045 and rx 0.047 the left arc
            // runs from x = -0.092 to 0.002, so both arcs touch near the centre line.
            SurfaceArc(new Vector2(-smileHalf, mouthY),
                smileRx, smileRy, Mathf.PI, Mathf.PI * 2f, ink, .013f);
            SurfaceArc(new Vector2(smileHalf, mouthY),
                smileRx, smileRy, Mathf.PI, Mathf.PI * 2f,
                ink, .013f);
            // Only indices 2 and 6 get the open mouth and tongue, and their closing arc drops to
            // -0.375 to sit below it.
            bool openMouth = CharacterIndex == 2 || CharacterIndex == 6;
            if (openMouth)
            {
                var mouth = FacialJoint("Happy open mouth", 0f, -.23f, .017f);
                Shape("Open cocoa smile", mouth, Vector3.zero,
                    new Vector3(.125f, .185f, .043f), ink, PrimitiveType.Sphere, false);
                Shape("Strawberry tongue", mouth, new Vector3(0f, -.025f, .025f),
                    new Vector3(.08f, .115f, .018f), blush, PrimitiveType.Sphere, false);
            }
            SurfaceArc(new Vector2(0f, openMouth ? -.375f : CharacterIndex == 5 ? -.125f : -.22f),
                .027f, .010f, Mathf.PI, Mathf.PI * 2f, ink, .010f);
        }

        /// <summary>
        /// Builds a thick curled tail as a tube swept along a Catmull-Rom curve through seven spine
        /// points, with a radius profile that is zero at both ends so the tube closes to points.
        /// Fur strokes are then drawn on its front surface.
        /// </summary>
        private void SquirrelTail()
        {
            Vector3[] spine =
            {
                new Vector3(-.30f,.27f,-.40f), new Vector3(-.69f,.48f,-.48f),
                new Vector3(-1.00f,.88f,-.46f), new Vector3(-.99f,1.28f,-.40f),
                new Vector3(-.76f,1.61f,-.34f), new Vector3(-.49f,1.65f,-.24f),
                new Vector3(-.36f,1.45f,-.14f)
            };
            float[] radii = { 0f, .25f, .30f, .31f, .29f, .20f, 0f }; // thick curl
            // Uniform Catmull-Rom over t in 0..1, with the first and last spine points reused as
            // their own outer neighbours.
            Vector3 Center(float t)
            {
                t = Mathf.Clamp01(t) * (spine.Length - 1);
                int i = Mathf.Min(spine.Length - 2, Mathf.FloorToInt(t)); t -= i;
                Vector3 p0 = spine[Mathf.Max(0, i - 1)], p1 = spine[i], p2 = spine[i + 1], p3 = spine[Mathf.Min(spine.Length - 1, i + 2)];
                return .5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t + (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t);
            }
            float Width(float t)
            {
                t = Mathf.Clamp01(t) * (radii.Length - 1);
                int i = Mathf.Min(radii.Length - 2, Mathf.FloorToInt(t)); t -= i;
                float p0 = radii[Mathf.Max(0, i - 1)], p1 = radii[i], p2 = radii[i + 1], p3 = radii[Mathf.Min(radii.Length - 1, i + 2)];
                // Interpolates the radius table the same way; the clamp at zero stops the spline
                // dipping negative near the zero-radius ends.
                return Mathf.Max(0f, .5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t + (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t));
            }
            // Unit vector perpendicular to the tangent within the XY plane, the in-plane width
            // direction of the cross-section.
            Vector3 Side(float t) { Vector3 d = (Center(Mathf.Min(1, t + .001f)) - Center(Mathf.Max(0, t - .001f))).normalized; return new Vector3(-d.y, d.x, 0).normalized; }
            // A centripetal Catmull curve can brush its own flattened tube.
            // Keep a slightly open C-curl whose surface also forms one mochi.
            var vertices = new List<Vector3>(); var triangles = new List<int>();
            // Vertices are stored relative to this point and the object is then placed at it, so
            // its pivot sits on the curl while the tail lands where the spine points describe.
            Vector3 attachment = new Vector3(-.65f,.95f,-.35f);
            const int span = 96, around = 40;
            for (int i = 0; i <= span; i++)
                for (int j = 0; j <= around; j++)
                {
                    float t = i / (float)span, a = j * Mathf.PI * 2f / around;
                    float w = Width(t);
                    // Cross-section is an ellipse: full width along Side and 80 percent of it
                    // along z.
                    vertices.Add(Center(t) - attachment + Side(t) * (Mathf.Cos(a) * w) +
                        Vector3.forward * (Mathf.Sin(a) * w * .8f));
                    if (i == span || j == around) continue;
                    int r = i * (around + 1) + j;
                    triangles.AddRange(new[]{r,r+1,r+around+1,r+1,r+around+2,r+around+1});
                }
            var tube = new Mesh { name = "Rounded curled squirrel tail sweep" };
            tube.SetVertices(vertices); tube.SetTriangles(triangles, 0);
            tube.RecalculateNormals();
            var normals = tube.normals;
            for (int i = 0; i <= span; i++)
            {
                // start and end are the duplicate first and last vertices of a ring, at the same
                // position.
                int start = i * (around + 1), end = start + around;
                Vector3 welded = (normals[start] + normals[end]).normalized;
                normals[start] = normals[end] = welded;
                // End rings collapse to a point, so their normals are set along the spine:
                // backward at the start and forward at the end.
                if (i != 0 && i != span) continue;
                float t = i / (float)span;
                Vector3 direction = (Center(Mathf.Min(1, t + .001f)) - Center(Mathf.Max(0, t - .001f))).normalized *
                    (i == 0 ? -1f : 1f);
                for (int j = 0; j <= around; j++) normals[start + j] = direction;
            }
            tube.normals = normals;
            tube.RecalculateBounds(); meshes.Add(tube);
            var go = new GameObject("Thick curled blue squirrel tail"); go.transform.SetParent(torso, false);
            go.transform.localPosition = attachment;
            go.AddComponent<MeshFilter>().sharedMesh = tube;
            go.AddComponent<MeshRenderer>().sharedMaterial = blue;
            Outline(go);
            // Hand-drawn cocoa hair strokes on the tail.
            for (int i = 0; i < 9; i++)
            {
                // Nine strokes from t = 0.22 to 0.74 in steps of 0.065, away from the thin ends.
                float t = .22f + i * .065f;
                float width = Width(t);
                Vector3 side = Side(t);
                var stroke = new List<Vector3>();
                for (int j = 0; j <= 8; j++)
                {
                    // angle is a fraction of the width along Side; z = sqrt(1 - angle^2) * w * 0.8
                    // lands on the elliptic section's front, plus 0.010. At 0.77 the depth factor
                    // is 0.638, at 0.98 it is 0.199.
                    float angle = Mathf.Lerp(.77f,.98f,j/8f);
                    stroke.Add(Center(t)-attachment+side*(width*angle)+Vector3.forward*(width*.8f*Mathf.Sqrt(1-angle*angle)+.010f));
                }
                TubeStroke(go.transform,"Short squirrel tail fur",stroke,.009f,ink);
            }
        }

        /// <summary>
        /// Adds one mirrored pair of three-tuft plush pieces to the head at ±x, y, scaled by size
        /// in x and y and set 0.035 back.
        /// </summary>
        private void CheekFringe(Material fur, float size, float x, float y)
        {
            // Repeated circles read as opposed stone spikes. Use only three
            // non-overlapping curved tufts on each side and keep their free
            // silhouettes inside the little guardian's head.
            foreach (int side in new[] { -1, 1 })
            {
                var outline = new[]
                {
                    new Vector2(-.14f,.26f), new Vector2(.025f,.24f),
                    new Vector2(.15f,.16f), new Vector2(.095f,.10f),
                    new Vector2(.20f,.035f), new Vector2(.115f,-.025f),
                    new Vector2(.18f,-.10f), new Vector2(.045f,-.15f),
                    new Vector2(-.12f,-.24f)
                };
                // A fresh outline array is built each pass, so mirroring x for one side never
                // affects the other.
                for (int i = 0; i < outline.Length; i++) outline[i].x *= side;
                PlushPiece(head, "One rounded three-tuft cheek", outline,
                    new Vector3(side*x,y,-.035f), new Vector3(size,size,1f), .52f, fur);
            }
        }

        /// <summary>
        /// Builds a closed ring scarf around the body at the throat, plus seams, a knot and a
        /// hanging end, all under a dedicated joint that RefreshEquipment moves and widens when an
        /// outfit is worn.
        /// </summary>
        private void OtterScarf()
        {
            // A real low seam at the throat with a small folded fabric rim.
            speciesScarf = Joint("Otter scarf fitting group", torso, Vector3.zero);
            // Head-local -0.305 equals torso-local 0.695, the scarf's top edge, so the ring uses
            // the body's true width there and sits 0.025 and 0.040 outside it.
            Vector2 throat = BodyRadii(-.305f);
            float rx = throat.x + .025f, rz = throat.y + .040f;
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            const int segments = 96;
            // Four rings of 97 vertices: 0 outer top, 1 outer bottom, 2 inner top, 3 inner bottom.
            // The inner pair is inset 0.030, and all drop by up to 0.045 toward the front where
            // sin(a) > 0.
            for (int r = 0; r < 4; r++)
                for (int i = 0; i <= segments; i++)
                {
                    float a = i * Mathf.PI * 2f / segments;
                    float inset = r >= 2 ? .030f : 0f;
                    float lower = .045f * Mathf.Max(0f, Mathf.Sin(a));
                    vertices.Add(new Vector3((rx-inset)*Mathf.Cos(a),
                        (r%2==0?.695f:.525f)-lower,
                        (rz-inset)*Mathf.Sin(a)+.025f));
                }
            // Joins two rings with quads; reverse flips winding so each wall faces outward from
            // the scarf's solid volume.
            void Link(int r0, int r1, bool reverse)
            {
                for (int i = 0; i < segments; i++)
                {
                    int a=r0*(segments+1)+i, b=r1*(segments+1)+i;
                    if (reverse) triangles.AddRange(new[]{a,b,a+1,a+1,b,b+1});
                    else triangles.AddRange(new[]{a,a+1,b,a+1,b+1,b});
                }
            }
            // Outer wall, inner wall, top rim and bottom rim, making the ring a closed band.
            Link(0,1,false); Link(2,3,true); Link(0,2,true); Link(1,3,false);
            var mesh = new Mesh { name = "White otter scarf with real folded rim" };
            mesh.SetVertices(vertices); mesh.SetTriangles(triangles,0);
            mesh.RecalculateNormals(); mesh.RecalculateBounds(); meshes.Add(mesh);
            var scarf = new GameObject("Visible white otter neck scarf");
            scarf.transform.SetParent(speciesScarf,false);
            scarf.AddComponent<MeshFilter>().sharedMesh=mesh;
            scarf.AddComponent<MeshRenderer>().sharedMaterial=white;
            // Cocoa seams along the lower and upper rim of the scarf front.
            foreach (float y in new[]{.528f,.692f})
            {
                var seam=new List<Vector3>();
                // Angles 0 to pi cover the front half; the seam follows the same droop and sits
                // 0.003 outside the outer wall.
                for (int i=0;i<=60;i++) { float a=i*Mathf.PI/60f;
                    seam.Add(new Vector3((rx+.003f)*Mathf.Cos(a),y-.045f*Mathf.Sin(a),(rz+.003f)*Mathf.Sin(a)+.025f)); }
                TubeStroke(speciesScarf,"Scarf folded cocoa seam",seam,.010f,ink);
            }
            foreach (int side in new[]{-1,1})
                Shape("Soft dark otter scarf knot", speciesScarf,
                    new Vector3(side*.042f,.555f+side*.007f,.500f),
                    new Vector3(.160f,.105f,.055f), ink, PrimitiveType.Sphere, false)
                    .transform.localRotation=Quaternion.Euler(0,0,side*12);
            // One draping fabric end, as in the white scarves worn by the
            // otter and marmot references, flowing behind their shoulder.
            PlushPiece(speciesScarf, "White scarf end flowing behind shoulder",
                new[]{new Vector2(-.32f,.18f),new Vector2(.02f,.24f),
                    new Vector2(.16f,.12f),new Vector2(.10f,-.12f),
                    new Vector2(-.07f,-.20f),new Vector2(-.39f,-.16f),
                    new Vector2(-.25f,-.02f)}, new Vector3(-.48f,.51f,-.12f),
                new Vector3(.8f,.75f,1f), .10f, white);
        }

        /// <summary>
        /// Adds per-index extras: a tail for index 1; tail and whiskers for 3; scar, scarf, side
        /// marks and top tufts for 5; mane, tail and forehead spirals for 6. Other indices get
        /// nothing here.
        /// </summary>
        private void SpeciesDetails()
        {
            if (CharacterIndex == 1) // Ramen Cat's short back tail.
            {
                Shape("Short curved blue tail", torso, new Vector3(-.38f,.28f,-.36f),
                    new Vector3(.55f,.22f,.24f), blue, PrimitiveType.Sphere, true)
                    .transform.localRotation=Quaternion.Euler(0,12,-17);
                Shape("Rounded tail tip", torso, new Vector3(-.62f,.34f,-.31f),
                    new Vector3(.20f,.20f,.22f), blue);
            }
            if (CharacterIndex == 3)
            {
                SquirrelTail();
                foreach (int side in new[]{-1,1})
                    for (int whisker=0; whisker<3; whisker++)
                    {
                        // Whiskers at y = -0.13, -0.015 and 0.10, starting at the body's edge
                        // width and reaching 0.055 inward, so they appear at the sides of the
                        // face.
                        float y=-.13f+whisker*.115f, x=side*BodyRadii(y).x;
                        SurfaceStroke(new Vector2(x-side*.055f,y-.016f),
                            new Vector2(x+side*.008f,y+.012f),.010f,ink,.018f);
                    }
            }
            if (CharacterIndex == 5)
            {
                // One hand-drawn diagonal scar on Mashimaro's visible right
                // cheek, drawn as a closed zigzag of cocoa stitches.
                var scar=new List<Vector3>();
                // The first and last points nearly coincide, so the stitched line closes on
                // itself.
                var points=new[]{new Vector2(.08f,.17f),new Vector2(.025f,.045f),
                    new Vector2(.105f,.025f),new Vector2(.045f,-.005f),
                    new Vector2(.095f,-.055f),new Vector2(.005f,-.045f),
                    new Vector2(-.085f,-.16f),new Vector2(-.04f,-.035f),
                    new Vector2(-.11f,.025f),new Vector2(-.025f,.055f),
                    new Vector2(.080f,.170f)};
                // Points are mirrored in x around 0.36 and shifted up by 0.39 onto one cheek.
                foreach (var p in points) scar.Add(Front(.36f-p.x,.39f+p.y,.022f));
                TubeStroke(head,"Asymmetric diagonal otter scar",scar,.012f,ink);
                OtterScarf();
                // Short dark fur marks down both sides of the body.
                foreach (int side in new[]{-1,1})
                    for (int stitch=0; stitch<6; stitch++)
                    {
                        // Six marks at y from -0.20 to 0.45 in steps of 0.13, hugging each side
                        // edge.
                        float y=-.20f+stitch*.13f, x=side*BodyRadii(y).x;
                        SurfaceStroke(new Vector2(x-side*.035f,y-.010f),
                            new Vector2(x+side*.010f,y+.010f),.009f,ink,.015f);
                    }
                // Its short top is a row of small fur strokes, not a hat.
                for (int tuft=-5; tuft<=5; tuft++)
                {
                    // Eleven tufts at pi/2 ± up to 0.675 radians, along the head's front outline
                    // ellipse between FaceCenter and CrownHeight.
                    float angle=Mathf.PI*.5f+tuft*.135f;
                    float x=FaceRadii.x*Mathf.Cos(angle);
                    float y=FaceCenter+(CrownHeight-FaceCenter)*Mathf.Sin(angle);
                    // Each tuft runs from 3 percent inside the outline and 0.027 below it to the
                    // outline itself.
                    SurfaceStroke(new Vector2(x*.97f,y-.027f),new Vector2(x,y+.004f),
                        .009f,ink,.015f);
                }
            }

            if (CharacterIndex == 6)
            {
                // One shade richer than the pink curls so both separate clearly
                // on the cream quilted lion.
                var mane = ColorMaterial("Caramel lion curls", new Color(.92f,.51f,.25f), .12f);
                for (int i = 0; i < 12; i++)
                {
                    // Twelve angles at 30-degree steps; the sin test skips 60, 90, 120, 240, 270
                    // and 300 degrees, leaving six puffs at 0, 30, 150, 180, 210 and 330.
                    float a = i * Mathf.PI * 2f / 12f;
                    // Leave visible cream seams between the three front puffs.
                    if (Mathf.Sin(a) > .67f || Mathf.Sin(a) < -.79f) continue;

                    // At a 12 cm camera the detached front curls read as stray
                    // mochi crumbs. Keep substantial puffs attached to the same
                    // sculpted crown and outline every caramel curl in cocoa.
                    var puffCenter = new Vector3(Mathf.Cos(a)*.71f, .19f + Mathf.Sin(a)*.47f, -.075f);
                    Shape("Plump guardian lion mane curl", head, puffCenter,
                        new Vector3(.37f,.38f,.29f), mane, PrimitiveType.Sphere, true);
                    var tuft = new List<Vector3>();
                    for (int j = 0; j <= 24; j++)
                    {
                        // Each spiral turns 1.75 pi while its radius shrinks from 0.090 to 0.012,
                        // drawn 0.150 in front of the puff centre.
                        float step=j/24f; float twirl=step*Mathf.PI*1.75f;
                        float radius=Mathf.Lerp(.090f,.012f,step);
                        tuft.Add(puffCenter+new Vector3(Mathf.Cos(twirl)*radius,
                            Mathf.Sin(twirl)*radius,.150f));
                    }
                    TubeStroke(head,"Mane cocoa curl",tuft,.013f,ink);
                }

                // The characteristic lion tail reaches beyond the body.
                Shape("Curled lion tail", torso, new Vector3(.46f,.32f,-.36f),
                    new Vector3(.38f,.38f,.28f), mane, PrimitiveType.Sphere, true);
                Arc(torso, new Vector3(.49f,.34f,-.205f), .105f,.105f, .20f, Mathf.PI*1.80f, ink, .015f);

                // A thick caramel spiral directly on the forehead: more mane than
                // a hat ribbon, motionless with the sculpted head.
                foreach (int side in new[] { -1, 1 })
                {
                    var spiralOutline = new List<Vector3>();
                    var spiralInner = new List<Vector3>();
                    for (int i = 0; i <= 38; i++)
                    {
                        // A 1.8 pi spiral shrinking from 0.135 to 0.027, mirrored per side by
                        // multiplying the cos term by side.
                        float t = i / 38f; float a = -.35f + t * Mathf.PI * 1.8f;
                        float r = Mathf.Lerp(.135f,.027f,t);
                        var p = Front(side*.255f+Mathf.Cos(a)*r*side, .405f+Mathf.Sin(a)*r, .032f);
                        // The caramel copy sits 0.012 in front of the ink copy and is thinner
                        // (0.025 against 0.037), so it shows inside a dark rim.
                        spiralOutline.Add(p); spiralInner.Add(p + Vector3.forward * .012f);
                    }
                    TubeStroke(head,"Large outlined guardian forehead spiral",spiralOutline,.037f,ink);
                    TubeStroke(head,"Large caramel guardian forehead spiral",spiralInner,.025f,mane);
                }
            }
        }

        /// <summary>
        /// Adds two stacked layers of mirrored plush fur on each side of the head, the second 0.18
        /// lower than the first.
        /// </summary>
        private void CheekFur(Material material, float x, float y, float size)
        {
            foreach (int s in new[]{-1,1}) for (int t=0;t<2;t++) {
                var outline=new[]{new Vector2(-.07f,-.13f),new Vector2(-.12f,.015f),
                    new Vector2(.055f,.18f),new Vector2(.15f,.13f),new Vector2(.10f,.055f),
                    new Vector2(.235f,.015f),new Vector2(.17f,-.055f),new Vector2(.25f,-.12f),
                    new Vector2(.08f,-.17f)};
                for (int i=0;i<outline.Length;i++) outline[i].x*=s;
                PlushPiece(head,"Soft layered cheek fur",outline,
                    new Vector3(s*x,y-t*.18f,-.02f),new Vector3(size,size,.95f),.25f,
                    material);
            }
        }

        /// <summary>
        /// Removes every child of root, walking backward so indices stay valid. Children are
        /// deactivated first because Destroy is deferred in play mode.
        /// </summary>
        private void Empty(Transform root)
        {
            for (int i=root.childCount-1;i>=0;i--) {
                var child=root.GetChild(i).gameObject; child.SetActive(false);
                if (Application.isPlaying) Destroy(child); else DestroyImmediate(child);
            }
        }

        /// <summary>
        /// Shows one item in its slot without touching the inventory; with keepOtherEquipment false
        /// the other slots go empty. Resetting the hash forces RefreshEquipment to rebuild even
        /// when the item ids are unchanged.
        /// </summary>
        public void PreviewEquipment(EquipmentItem item, bool keepOtherEquipment = false)
        {
            previewOnly = true; previewItem = item;
            previewKeepOtherEquipment = keepOtherEquipment;
            equippedHash = int.MinValue; // attachment-local preview version
            RefreshEquipment();
        }

        /// <summary>
        /// Chooses what a slot shows: the preview item when its kind matches, nothing for other
        /// slots in an exclusive preview, and otherwise the idle state's equipped item, or nothing
        /// when there is no state.
        /// </summary>
        private EquipmentItem EquipmentForSlot(ItemKind kind, ChiikawaIdleState state)
        {
            if (previewOnly && previewItem != null && previewItem.Kind == kind) return previewItem;
            if (previewOnly && !previewKeepOtherEquipment) return null;
            return state ? state.Equipped(kind) : null;
        }

        /// <summary>
        /// Resets both ears to their rest transform and, when covered, shrinks and moves each ear
        /// so its visible meshes fit a fixed head-local box, so a hat can sit over them. LateUpdate
        /// then holds their rotation at identity while the flag is set.
        /// </summary>
        public void SetCoveredEarPose(bool covered)
        {
            if (!leftEar || !rightEar) return;
            coveredEarPose = covered;
            Transform[] ears = { leftEar, rightEar };
            Vector3[] positions = { leftEarRestPosition, rightEarRestPosition };
            Vector3[] scales = { leftEarRestScale, rightEarRestScale };
            for (int i = 0; i < ears.Length; i++)
            {
                Transform ear = ears[i];
                ear.localPosition = positions[i]; ear.localScale = scales[i];
                ear.localRotation = Quaternion.identity;
                if (!covered) continue;

                // Bound only the visible fur volume. Internal contour meshes
                // would unnecessarily pull the cover toward their own centers.
                Bounds local=new Bounds();
                bool valid=false;
                foreach (var filter in ear.GetComponentsInChildren<MeshFilter>(true))
                {
                    if (filter.sharedMesh == null || filter.gameObject.name == "Cocoa contour") continue;
                    Bounds bounds=filter.sharedMesh.bounds;
                    for (int corner=0; corner<8; corner++)
                    {
                        Vector3 sign=new Vector3((corner&1)==0?-1:1,(corner&2)==0?-1:1,(corner&4)==0?-1:1);
                        Vector3 world=filter.transform.TransformPoint(bounds.center + Vector3.Scale(bounds.extents,sign));
                        Vector3 p=ear.InverseTransformPoint(world);
                        if (!valid) { local=new Bounds(p,Vector3.zero); valid=true; }
                        else local.Encapsulate(p);
                    }
                }
                // An ear with no usable meshes keeps its rest transform.
                if (!valid) continue;
                Vector3 size=local.size;
                // A small shrink only when the ear is mathematically too wide.
                Vector3 fit=new Vector3(
                    Mathf.Min(1f,.27f/Mathf.Max(.001f,size.x)),
                    Mathf.Min(1f,.14f/Mathf.Max(.001f,size.y)),
                    Mathf.Min(1f,.20f/Mathf.Max(.001f,size.z)));
                ear.localScale=Vector3.Scale(scales[i],fit);
                // One absolute target shared by ears parented to different bone
                // transforms. Aligning the local mesh center prevents one-sided
                // snapping or tiny palm intersections through each true head arc.
                Vector3 target=new Vector3(i==0?-.22f:.22f,CrownHeight-.13f,-.03f);
                // With identity rotation, a point p in the ear lands at localPosition + scale * p
                // in head space, so subtracting the scaled centre puts the fitted bounds' centre
                // exactly on target.
                ear.localPosition=target-Vector3.Scale(local.center,ear.localScale);
            }
        }

        /// <summary>
        /// Rebuilds the five equipment slots from the current or previewed items, skipping all work
        /// when the combined item ids hash the same as last time. Empty slots contribute fixed
        /// words such as "none" to the key.
        /// </summary>
        public void RefreshEquipment()
        {
            // Guards calls made before Build has created the slots.
            if (!clothes||!hat||!weapon||!accessories||!capeSlot) return;
            var state=ChiikawaIdleState.Instance;
            EquipmentItem outfit=EquipmentForSlot(ItemKind.Outfit,state), headgear=EquipmentForSlot(ItemKind.Hat,state),
                weaponItem=EquipmentForSlot(ItemKind.Weapon,state), prop=EquipmentForSlot(ItemKind.Accessory,state),
                cape=EquipmentForSlot(ItemKind.Cape,state);
            int hash=((outfit?.Id??"none")+"|"+(headgear?.Id??"hat")+"|"+(weaponItem?.Id??"bear")+"|"+(prop?.Id??"prop")+"|"+(cape?.Id??"cape")).GetHashCode();
            if (hash==equippedHash) return;
            equippedHash=hash;
            // Ears return to rest before hats are rebuilt; code that fits ears to headgear must
            // call SetCoveredEarPose after this.
            SetCoveredEarPose(false);
            if (speciesScarf)
            {
                // With an outfit, the scarf rises 0.18 and widens to sit over the clothing.
                speciesScarf.localPosition = outfit != null ? Vector3.up * .18f : Vector3.zero;
                speciesScarf.localScale = outfit != null ? new Vector3(1.07f,1f,1.10f) : Vector3.one;
            }
            Empty(clothes); Empty(hat); Empty(weapon); Empty(accessories); Empty(capeSlot);
            if (outfit != null) ChiikawaOutfitModel.Build(clothes,outfit);
            if (headgear != null) ChiikawaHatModel.Build(hat,headgear);
            // The weapon builder is always called, even when weaponItem is null.
            ChiikawaWeaponModel.Build(weapon,weaponItem);
            if (prop != null) ChiikawaAccessoryModel.Build(accessories,prop);
            if (cape != null) ChiikawaCapeModel.Build(capeSlot,cape);
        }

        /// <summary>
        /// Starts a timed action; "drink" is stored as "rest" and "serve" as "work", which are the
        /// names LateUpdate checks. The action lasts duration seconds.
        /// </summary>
        public void SetAction(string action, float duration=1f)
        { CurrentAction=action == "drink" ? "rest" : action == "serve" ? "work" : action; actionUntil=Time.time+duration; }

        /// <summary>
        /// Poses the joints every frame after other updates: arm and foot swing from speed,
        /// action-specific arm and torso poses, bobbing, head sway, ear wobble and blinking. Most
        /// rotations ease toward their targets, while head, torso position, ears and eyes are set
        /// directly.
        /// </summary>
        private void LateUpdate()
        {
            if (!torso) return;
            // Capping the step at 0.05 s keeps a long frame from jumping the gait phase or the
            // smoothing.
            float dt=Mathf.Min(Time.deltaTime,.05f);
            float speed=player?player.Speed:0f;
            // Gait frequency rises from 3 to 14 radians per second as speed goes from 0 to 8.
            gait += dt*Mathf.Lerp(3f,14f,Mathf.Clamp01(speed/8f));
            // walk reaches 1 at speed 3.5; arm and foot swing peak at 32 degrees.
            float walk=Mathf.Clamp01(speed/3.5f), swing=Mathf.Sin(gait)*32f*walk;
            if (Time.time>actionUntil) CurrentAction="idle";
            bool attack=CurrentAction=="attack", weed=CurrentAction=="weed", work=CurrentAction=="work", rest=CurrentAction=="rest";
            // pulse is sin(pi * remaining / 0.65); with more than 0.65 s left the fraction clamps
            // to 1 and the pulse is 0. At 0.325 s left it is 1, raising the right arm 120 degrees.
            float pulse=attack?Mathf.Sin(Mathf.Clamp01((actionUntil-Time.time)/.65f)*Mathf.PI):0;
            // Frame-rate independent easing: at 60 fps dt is 1/60 and follow is about 0.26 of the
            // remaining gap per frame.
            float follow=1-Mathf.Exp(-18*dt);
            leftArm.localRotation=Quaternion.Slerp(leftArm.localRotation,Quaternion.Euler(swing+(work?Mathf.Sin(Time.time*8)*35:0),0,-10),follow);
            rightArm.localRotation=Quaternion.Slerp(rightArm.localRotation,Quaternion.Euler(-swing-(attack?pulse*120:weed?55+Mathf.Sin(Time.time*9)*20:work?Mathf.Sin(Time.time*8+Mathf.PI)*35:rest?65+Mathf.Sin(Time.time*1.5f)*8:0),0,12),follow);
            leftFoot.localRotation=Quaternion.Slerp(leftFoot.localRotation,Quaternion.Euler(-swing,0,0),follow);
            rightFoot.localRotation=Quaternion.Slerp(rightFoot.localRotation,Quaternion.Euler(swing,0,0),follow);
            float lean=weed?18:attack?pulse*12:rest?-8:0;
            torso.localRotation=Quaternion.Slerp(torso.localRotation,Quaternion.Euler(lean,work?Mathf.Sin(Time.time*4)*5:0,Mathf.Sin(gait)*1.3f*walk),follow);
            // Bob peaks at 0.035 when walking, plus a constant 0.006 breathing sway, and rest
            // lowers the torso by 0.12.
            torso.localPosition=Vector3.up*(Mathf.Abs(Mathf.Sin(gait))*.035f*walk+Mathf.Sin(Time.time*2.4f)*.006f-(rest?.12f:0));
            head.localRotation=Quaternion.Euler(-lean*.35f,Mathf.Sin(Time.time*.9f)*1.5f,Mathf.Sin(Time.time*1.5f)*1.3f);
            // Resting ear tilt in degrees per index; ears mirror it in opposite directions.
            float earLift=CharacterIndex==2?2.5f:CharacterIndex==1?5:CharacterIndex==7?10:0;
            if (leftEar) leftEar.localRotation=coveredEarPose ? Quaternion.identity :
                Quaternion.Euler(Mathf.Sin(gait-.5f)*10f*walk,0,-earLift-Mathf.Sin(gait)*4f*walk);
            if (rightEar) rightEar.localRotation=coveredEarPose ? Quaternion.identity :
                Quaternion.Euler(Mathf.Sin(gait+.5f)*10f*walk,0,earLift+Mathf.Sin(gait)*4f*walk);
            // A blink lasts 0.18 s; the integer overload of Random.Range excludes its maximum, so
            // blinks come every 3, 4 or 5 seconds.
            nextBlink-=dt; if (nextBlink<0) { blink=.18f; nextBlink=Random.Range(3,6); }
            // Eyes are squashed to 0.2 height while resting and 0.12 during a blink.
            blink=Mathf.Max(0,blink-dt); float eye=rest?.2f:blink>0?.12f:1;
            if (leftEye) leftEye.localScale=new Vector3(1,eye,1);
            if (rightEye) rightEye.localScale=new Vector3(1,eye,1);
        }

        /// <summary>
        /// Releases every generated material and mesh; edit mode needs DestroyImmediate because
        /// deferred destruction does not happen there.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var m in owned) if (m) { if (Application.isPlaying) Destroy(m); else DestroyImmediate(m); }
            foreach (var m in meshes) if (m) { if (Application.isPlaying) Destroy(m); else DestroyImmediate(m); }
        }
    }
}
