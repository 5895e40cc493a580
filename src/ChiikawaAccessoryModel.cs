/*
 * Builds one procedural 3D accessory for a character from an equipment item's variant, then keeps
 * hand-held or face-mounted pieces aligned with the rig every frame. Build creates the holder
 * object, adds this component, finds the wearer and its left arm, fills the shared material fields
 * through Palette, and then calls exactly one builder chosen by the clamped variant. Builders
 * place geometry in one of three ways: against an approximated torso surface (Body, Surface,
 * Mount, Ribbon), in the left hand through Held, or on the head through RudolphNose. They record
 * their targets in fields that UpdateHeldPose reads once at the end of Build and again in each
 * LateUpdate, which also sways any wings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChiikawaAdventure
{
    public sealed class ChiikawaAccessoryModel : ChiikawaGearPiece
    {
        /// <summary>
        /// Wearer found above the parent; when absent, Body, Surface and NoseHeight fall back to
        /// built-in constants.
        /// </summary>
        Chiikawa3DCharacter avatar;
        /// <summary>
        /// Direct child "ArmLeft" of the pose transform; when null, a held item gets a fixed local
        /// placement and is never re-posed.
        /// </summary>
        Transform leftHand;
        /// <summary>
        /// Set only by Held; together with heldOffset and heldRotation, which are expressed in
        /// leftHand's local space, it drives UpdateHeldPose.
        /// </summary>
        Transform held;
        /// <summary>
        /// Set only by AngelWings; LateUpdate animates a wing only when its field is non-null.
        /// </summary>
        Transform leftWing;
        Transform rightWing;
        /// <summary>
        /// headJoint and redNose are set only by RudolphNose and are re-posed together in
        /// UpdateHeldPose.
        /// </summary>
        Transform headJoint;
        Transform redNose;
        Vector3 heldOffset;
        Quaternion heldRotation;

        /// <summary>
        /// Created once per instance by Palette, before any builder runs, because every builder
        /// reads these fields.
        /// </summary>
        Material cocoa;
        Material cream;
        Material pink;
        Material rose;
        Material tan;
        Material wood;
        Material darkWood;
        Material black;
        Material silver;
        Material gold;
        Material blue;
        Material glass;
        Material feather;

        /// <summary>
        /// Returns null for a missing parent or a null item. The variant is clamped to 0..6, so a
        /// negative value builds the bear bag and any value of 6 or more falls to the default case;
        /// for example, 9 clamps to 6 and builds the nose.
        /// </summary>
        public static GameObject Build(Transform parent, EquipmentItem item)
        {
            if (!parent || item == null) return null;
            var group = new GameObject("Photo-modelled accessory · " + item.Name);
            group.transform.SetParent(parent, false);
            var asset = group.AddComponent<ChiikawaAccessoryModel>();
            asset.avatar = parent.GetComponentInParent<Chiikawa3DCharacter>();
            // Limbs and the head are looked up as direct children of the parent's parent when
            // there is one, otherwise of the parent itself.
            var pose = parent.parent ? parent.parent : parent;
            asset.leftHand = pose.Find("ArmLeft");
            // Must precede the switch because every builder reads the material fields that Palette
            // fills.
            asset.Palette();
            switch (Mathf.Clamp(item.Variant, 0, 6))
            {
                case 0: asset.BearBag(); break;
                case 1: asset.Guitar(); break;
                case 2: asset.BeerCan(); break;
                case 3: asset.Camera(); break;
                case 4: asset.AngelWings(); break;
                case 5: asset.StrawberryLollipop(); break;
                default: asset.RudolphNose(pose); break;
            }
            // Aligns a held item or the nose immediately, so the object is already placed before
            // the first LateUpdate runs.
            asset.UpdateHeldPose();
            return group;
        }

        void Palette()
        {
            cocoa = Fabric("Cocoa accessory seams", new Color(.25f, .15f, .10f), .18f);
            cream = Fabric("Warm cotton ivory", new Color(1f, .97f, .87f), .22f);
            pink = Fabric("Strawberry bear bag canvas", new Color(1f, .62f, .74f), .2f);
            rose = Fabric("Rose piping and candy", new Color(.87f, .28f, .46f), .38f);
            tan = Fabric("Soft woven shoulder cord", new Color(.84f, .68f, .46f), .18f);
            wood = Fabric("Honey acoustic soundboard", new Color(.79f, .52f, .25f), .28f);
            darkWood = Fabric("Walnut instrument sides", new Color(.38f, .20f, .10f), .26f);
            black = Fabric("Black camera leather", new Color(.16f, .17f, .18f), .24f);
            silver = MakeMaterial("Brushed aluminium", new Color(.73f, .79f, .80f), .62f, .72f);
            gold = MakeMaterial("Small warm brass fittings", new Color(.95f, .74f, .33f), .46f, .66f);
            blue = Fabric("Blue cotton camera strap", new Color(.36f, .72f, .85f), .18f);
            glass = MakeMaterial("Deep blue lens glass", new Color(.085f, .22f, .27f), .9f, .34f);
            feather = Fabric("Soft white feather satin", new Color(1f, 1f, .985f), .3f);
        }

        /// <summary>
        /// Returns the torso's half-width (x) and half-depth (y) at height y. Without an avatar it
        /// is an ellipsoid profile centred at y = .93 with a vertical half-extent of .79: y = .93
        /// gives (.76, .48), and any y outside .14..1.72 gives zero because of the Max(0, …) clamp.
        /// </summary>
        Vector2 Body(float y) =>
            avatar ? avatar.TorsoSurfaceRadii(y) :
            new Vector2(.76f, .48f) * Mathf.Sqrt(Mathf.Max(0, 1 - ((y - .93f) / .79f) * ((y - .93f) / .79f)));

        /// <summary>
        /// Projects a front-view point (x, y) onto the torso's front, or its back when back is set,
        /// and returns the point with that surface depth as z. lift inflates both radii so parts
        /// float off the body. The cross-section is a superellipse with the avatar's exponent, or 1
        /// without one. Example without an avatar: y = .93 and lift .055 give radii (.815, .535),
        /// so x = 0 yields z = .535 and x = .815 yields z = 0. Any |x| past the radius clamps to
        /// the edge and returns z = 0.
        /// </summary>
        Vector3 Surface(float x, float y, float lift = .055f, bool back = false)
        {
            var realRadii = Body(y);
            var radii = realRadii + Vector2.one * lift;
            float power = avatar ? avatar.TorsoSectionPower(y) : 1f;
            // The Max guards keep the division and the exponent finite when a radius or the power
            // is near zero.
            float side = Mathf.Pow(Mathf.Clamp01(Mathf.Abs(x) / Mathf.Max(.01f, radii.x)), 1 / Mathf.Max(.1f, power));
            float sideDepth = radii.y * Mathf.Pow(Mathf.Sqrt(Mathf.Max(0, 1 - side * side)), power);
            return new Vector3(x, y, (back ? -1 : 1) * sideDepth);
        }

        /// <summary>
        /// Samples a 3×3 grid across the item's footprint (centre ± half extents) at a small lift,
        /// keeps the farthest-forward surface z, and adds depth, so a flat item clears every bulge
        /// beneath it. Because z starts at 0, the result is never less than depth. Example:
        /// Mount(-.45, .43, .2, .17, .075) samples x in {-.65, -.45, -.25} and y in {.26, .43, .6}.
        /// </summary>
        float Mount(float x, float y, float halfWidth, float halfHeight, float depth)
        {
            float z = 0;
            for (int r = -1; r <= 1; r++)
                for (int c = -1; c <= 1; c++)
                    z = Mathf.Max(z, Surface(x + c * halfWidth, y + r * halfHeight, .025f).z);
            return z + depth;
        }

        /// <summary>
        /// Builds an ellipse in the local XY plane from 49 points, with the first and last both at
        /// angle 0, so the tube path closes on itself. rx and ry are the ellipse radii, and radius
        /// is the thickness passed to Tube.
        /// </summary>
        void Ring(Transform parent, string name, Vector3 center, float rx, float ry, float radius, Material material)
        {
            var points = new List<Vector3>();
            for (int i = 0; i <= 48; i++)
            {
                var angle = i * Mathf.PI * 2 / 48;
                points.Add(center + new Vector3(Mathf.Cos(angle) * rx, Mathf.Sin(angle) * ry, 0));
            }
            Tube(parent, name, points, radius, material, 10);
        }

        void Line(Transform parent, string name, Vector3 a, Vector3 b, float radius, Material material) =>
            Tube(parent, name, new[] { a, b }, radius, material, 8);

        /// <summary>
        /// Resamples a closed polygon with uniform Catmull-Rom segments, taking 5 samples per edge
        /// at t = 0, .2, .4, .6 and .8, so 16 input points become 80. The shoelace sum that follows
        /// gives twice the signed area, and a negative value reverses the list, so Solid always
        /// receives a counter-clockwise outline and its fixed triangle winding faces outward.
        /// </summary>
        List<Vector2> SmoothContour(Vector2[] source)
        {
            var points = new List<Vector2>();
            for (int i = 0; i < source.Length; i++)
            {
                for (int step = 0; step < 5; step++)
                {
                    // Adding source.Length before the modulo keeps the index non-negative when i
                    // is 0.
                    Vector2 previous = source[(i + source.Length - 1) % source.Length];
                    Vector2 a = source[i];
                    Vector2 b = source[(i + 1) % source.Length];
                    Vector2 next = source[(i + 2) % source.Length];
                    float t = step / 5f;
                    points.Add(.5f * (2 * a + (b - previous) * t + (2 * previous - 5 * a + 4 * b - next) * t * t +
                        (-previous + 3 * a - 3 * b + next) * t * t * t));
                }
            }
            float area = 0;
            for (int i = 0; i < points.Count; i++)
            {
                var a = points[i]; var b = points[(i + 1) % points.Count];
                area += a.x * b.y - b.x * a.y;
            }
            if (area < 0) points.Reverse();
            return points;
        }

        /// <summary>
        /// Extrudes the smoothed outline along z into a slab of thickness depth. Four rings of
        /// vertices are built: the outer two sit at ±depth/2 and are shrunk to 91% toward the
        /// centroid, forming a bevel, and the inner two sit at ±.38·depth at full size. Three
        /// strips of quads join neighbouring rings, and each face is closed by a triangle fan from
        /// a centroid vertex, which assumes every outline point is visible from the centroid.
        /// </summary>
        GameObject Solid(Transform parent, string name, Vector2[] contour, float depth, Material material)
        {
            var outline = SmoothContour(contour);
            int count = outline.Count;
            Vector2 centroid = Vector2.zero;
            foreach (var point in outline) centroid += point;
            centroid /= count;
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            // Example: depth .145 gives ring z values of -.0725, -.0551, .0551 and .0725.
            float[] z = { -depth * .5f, -depth * .38f, depth * .38f, depth * .5f };
            float[] scale = { .91f, 1, 1, .91f };
            for (int ring = 0; ring < 4; ring++)
                for (int i = 0; i < count; i++)
                {
                    Vector2 p = centroid + (outline[i] - centroid) * scale[ring];
                    vertices.Add(new Vector3(p.x, p.y, z[ring]));
                }
            for (int strip = 0; strip < 3; strip++)
                for (int i = 0; i < count; i++)
                {
                    int next = (i + 1) % count;
                    // Ring vertices are laid out as ring * count + i, so the same outline index on
                    // the next ring is always count further on.
                    int lowA = strip * count + i, lowB = strip * count + next;
                    int highA = lowA + count, highB = lowB + count;
                    triangles.AddRange(new[] { lowA, lowB, highA, lowB, highB, highA });
                }
            // The two centre vertices come after the 4·count ring vertices. The back fan uses ring
            // 0 and the front fan uses ring 3 (count * 3 + i), in opposite index orders, so each
            // cap faces away from the slab.
            int backCenter = vertices.Count, frontCenter = backCenter + 1;
            vertices.Add(new Vector3(centroid.x, centroid.y, -depth * .5f));
            vertices.Add(new Vector3(centroid.x, centroid.y, depth * .5f));
            for (int i = 0; i < count; i++)
            {
                int next = (i + 1) % count;
                triangles.AddRange(new[] { backCenter, next, i, frontCenter, count * 3 + i, count * 3 + next });
            }
            return MeshObject(name, parent, vertices, triangles, material, true);
        }

        /// <summary>
        /// Lays a band of the given width along a 2D path, draped over the torso by passing each
        /// edge point through Surface. It has two layers, the second lifted a further .005, and
        /// they are stitched into a thin closed strip. The tangent uses neighbours clamped at the
        /// ends, giving one-sided differences at the first and last points. The path needs at least
        /// two points, and repeated consecutive points give a zero tangent that collapses the width
        /// there.
        /// </summary>
        void Ribbon(string name, IList<Vector2> center, float width, Material material, bool back = false,
            float padding = .065f)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int depth = 0; depth < 2; depth++)
                for (int i = 0; i < center.Count; i++)
                {
                    Vector2 tangent = (center[Mathf.Min(i + 1, center.Count - 1)] -
                        center[Mathf.Max(0, i - 1)]).normalized;
                    Vector2 normal = new Vector2(-tangent.y, tangent.x) * (width * .5f);
                    for (int side = 0; side < 2; side++)
                    {
                        Vector2 p = center[i] + (side == 0 ? -normal : normal);
                        // Vertex index is layer * count * 2 + i * 2 + side, with side 0 on the
                        // left of the path and side 1 on the right.
                        vertices.Add(Surface(p.x, p.y, padding + depth * .005f, back));
                    }
                }
            // second is the index offset from a layer-0 vertex to its twin on layer 1.
            int second = center.Count * 2;
            for (int i = 0; i < center.Count - 1; i++)
            {
                int o = i * 2;
                // For each segment this adds the outer face of layer 0, the reversed face of layer
                // 1, and the two side walls that join the layers along each edge.
                triangles.AddRange(new[] { o, o + 2, o + 1, o + 1, o + 2, o + 3,
                                           o + second, o + 1 + second, o + 2 + second, o + 1 + second, o + 3 + second, o + 2 + second,
                                           o, o + second, o + 2, o + 2, o + second, o + 2 + second,
                                           o + 1, o + 3, o + 1 + second, o + 3, o + 3 + second, o + 1 + second });
            }
            // These triangles cap the band's first and last cross-sections so the strip is closed
            // at both ends.
            int end = second - 2;
            triangles.AddRange(new[] { 0, 1, second, 1, second + 1, second, end, end + second, end + 1,
                                       end + 1, end + second, end + second + 1 });
            // Parented to the accessory root, because Surface returns coordinates in that same
            // space.
            MeshObject(name, transform, vertices, triangles, material, false);
        }

        /// <summary>
        /// Produces segments + 1 evenly spaced points on a straight line; the default of 28 gives
        /// 29 points. The drape over the body comes from Ribbon's Surface projection, not from this
        /// path.
        /// </summary>
        List<Vector2> StrapPath(Vector2 from, Vector2 to, int segments = 28)
        {
            var path = new List<Vector2>();
            for (int i = 0; i <= segments; i++) path.Add(Vector2.Lerp(from, to, i / (float)segments));
            return path;
        }

        /// <summary>
        /// The 180° turn about Y makes the text read from the +z side, which is the side that
        /// Surface and Mount treat as the front.
        /// </summary>
        void TinyText(Transform parent, string text, Vector3 position, float characterSize, Color color)
        {
            var child = new GameObject(text);
            child.transform.SetParent(parent, false);
            child.transform.localPosition = position;
            child.transform.localRotation = Quaternion.Euler(0, 180, 0);
            var textMesh = child.AddComponent<TextMesh>();
            textMesh.text = text;
            textMesh.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            textMesh.fontSize = 70; textMesh.characterSize = characterSize;
            textMesh.anchor = TextAnchor.MiddleCenter; textMesh.alignment = TextAlignment.Center;
            textMesh.color = color;
            // Uses the font's own material so the glyph atlas that TextMesh generates is the
            // texture actually rendered.
            child.GetComponent<MeshRenderer>().sharedMaterial = textMesh.font.material;
        }

        void BearBag()
        {
            // The strap runs from the right shoulder at (.55, .82) down to the left hip at (-.46,
            // .46), next to where the purse is mounted.
            var strap = StrapPath(new Vector2(.55f, .82f), new Vector2(-.46f, .46f));
            Ribbon("Brown-edged crossbody cord", strap, .030f, cocoa);
            // Narrower, with padding .072 against the default .065, so the tan cord sits just in
            // front of the cocoa edge and leaves a brown border on both sides.
            Ribbon("Cream woven crossbody cord", strap, .018f, tan, false, .072f);
            // The same path laid with back set places this copy on the rear of the torso.
            Ribbon("Crossbody cord behind the back", strap, .026f, tan, true);

            float z = Mount(-.45f, .43f, .2f, .17f, .075f);
            var purse = Group(transform, "Little pink bear purse", new Vector3(-.45f, .43f, z));
            Sphere(purse, "Plump pink bear bag", Vector3.zero, new Vector3(.39f, .335f, .16f), pink, true);
            // Here and below, side takes only -1 and 1, mirroring each paired part across x = 0.
            for (int side = -1; side <= 1; side += 2)
            {
                Sphere(purse, "Round bear bag ear", new Vector3(side * .128f, .142f, 0), new Vector3(.135f, .14f, .12f), pink, true);
                Sphere(purse, "Bear ear lining", new Vector3(side * .128f, .155f, .062f), new Vector3(.065f, .067f, .014f), rose);
                Sphere(purse, "Small embroidered bag eye", new Vector3(side * .067f, .015f, .082f), new Vector3(.024f, .028f, .015f), cocoa);
                Ring(purse, "Brass strap eyelet", new Vector3(side * .166f, .1f, 0), .023f, .031f, .006f, gold);
            }
            Sphere(purse, "Cream bear muzzle", new Vector3(0, -.038f, .084f), new Vector3(.14f, .1f, .022f), cream);
            Sphere(purse, "Tiny embroidered bear nose", new Vector3(0, -.015f, .102f), new Vector3(.029f, .021f, .014f), cocoa);
            for (int side = -1; side <= 1; side += 2)
            {
                var smile = new List<Vector3>();
                // Angles run from π to 2π, tracing the lower half of a small ellipse in 17 points;
                // offsetting the two arcs by ±.021 joins them into one mouth.
                for (int i = 0; i <= 16; i++)
                {
                    float angle = Mathf.PI + i * Mathf.PI / 16;
                    smile.Add(new Vector3(side * .021f + Mathf.Cos(angle) * .022f, -.035f + Mathf.Sin(angle) * .018f, .104f));
                }
                Tube(purse, "Stitched bear smile", smile, .005f, cocoa, 6);
            }
            Ring(purse, "Rounded rose front piping", new Vector3(0, -.005f, .065f), .179f, .147f, .006f, rose);
            Line(purse, "Top zipper seam", new Vector3(-.09f, .135f, .032f), new Vector3(.09f, .135f, .032f), .008f, rose);
            // Nine teeth spaced .018 apart cover x from -.075 to .069, inside the seam's ±.09.
            for (int i = 0; i < 9; i++)
                Box(purse, "Tiny zipper tooth", new Vector3(-.075f + i * .018f, .139f, .042f), new Vector3(.009f, .015f, .008f), gold);
            Ring(purse, "Dangling zipper pull", new Vector3(.09f, .104f, .06f), .015f, .03f, .005f, gold);
        }

        void Guitar()
        {
            var strap = StrapPath(new Vector2(.52f, .84f), new Vector2(-.31f, .43f));
            Ribbon("Soft guitar shoulder strap", strap, .041f, darkWood);
            Ribbon("Guitar strap woven center", strap, .024f, tan, false, .074f);

            // Mount samples a .27 × .25 half-extent footprint so the whole instrument clears the
            // torso.
            var instrument = Group(transform, "Small honey-wood guitar", new Vector3(.1f, .47f, Mount(.02f, .48f, .27f, .25f, .09f)));
            // The 70° roll around z lays the instrument diagonally across the chest.
            instrument.localRotation = Quaternion.Euler(0, -4, 70);
            var outline = new[]
            {
                new Vector2(0,-.300f), new Vector2(-.15f,-.270f), new Vector2(-.235f,-.18f), new Vector2(-.24f,-.07f),
                new Vector2(-.18f,.045f), new Vector2(-.13f,.10f), new Vector2(-.16f,.19f), new Vector2(-.12f,.28f),
                new Vector2(0,.300f), new Vector2(.12f,.28f), new Vector2(.16f,.19f), new Vector2(.13f,.10f),
                new Vector2(.18f,.045f), new Vector2(.24f,-.07f), new Vector2(.235f,-.18f), new Vector2(.15f,-.270f)
            };
            Solid(instrument, "Rounded acoustic guitar body", outline, .145f, darkWood);
            // The thin soundboard moves forward .078, just past the body's front face at .0725,
            // and shrinks to 97.5% so its bevelled rim tucks inside the body's outline.
            var soundboard = Solid(instrument, "Honey wood soundboard", outline, .018f, wood);
            soundboard.transform.localPosition = Vector3.forward * .078f;
            soundboard.transform.localScale = new Vector3(.975f, .975f, 1);
            Primitive(instrument, "Recessed dark sound hole", new Vector3(0,.055f,.094f), new Vector3(.166f,.012f,.166f),
                black, PrimitiveType.Cylinder, false).transform.localRotation=Quaternion.Euler(90,0,0);
            Ring(instrument, "Cream sound hole rosette", new Vector3(0,.055f,.103f), .093f, .093f, .009f, cream);
            Ring(instrument, "Walnut rosette detail", new Vector3(0,.055f,.106f), .104f, .104f, .004f, darkWood);
            Box(instrument, "Walnut neck", new Vector3(0,.50f,0), new Vector3(.095f,.48f,.085f), darkWood);
            Box(instrument, "Dark fingerboard", new Vector3(0,.50f,.05f), new Vector3(.086f,.47f,.025f), black);
            Box(instrument, "Rounded tuning head", new Vector3(0,.83f,.005f), new Vector3(.145f,.20f,.075f), wood, true)
                .transform.localRotation = Quaternion.Euler(-7, 0, 0);

            Box(instrument, "Bridge", new Vector3(0, -.145f, .105f), new Vector3(.19f,.047f,.026f), darkWood);
            Box(instrument, "Ivory bridge saddle", new Vector3(0, -.127f, .125f), new Vector3(.15f,.012f,.014f), cream);
            for (int i = 0; i < 4; i++)
            {
                // Spacing of .0167 from -.025 centres the four strings: x ≈ -.025, -.008, .008,
                // .025.
                float x = -.025f + i * .0167f;
                // Each string runs from the bridge, at z .132, to the head, at y .88 and z .085,
                // slanting back to follow the neck.
                Line(instrument, "Four actual guitar strings", new Vector3(x, -.13f, .132f), new Vector3(x, .88f, .085f), .0018f, silver);
                Sphere(instrument, "Small bridge pin", new Vector3(x, -.16f, .124f), Vector3.one * .012f, cream);
            }
            // Nine frets step .047 apart from y .30 to about .676 along the fingerboard.
            for (int i = 0; i < 9; i++) Line(instrument,"Silver fret",new Vector3(-.043f,.30f+i*.047f,.067f),new Vector3(.043f,.30f+i*.047f,.067f),.003f,silver);
            for (int side = -1; side <= 1; side += 2)
                for (int i = 0; i < 2; i++)
                {
                    Line(instrument, "Tuning peg shaft", new Vector3(side*.055f,.79f+i*.082f,.008f), new Vector3(side*.104f,.79f+i*.082f,.008f), .01f, silver);
                    Sphere(instrument, "Cream tuning key", new Vector3(side * .11f, .79f + i * .082f, .008f),
                        new Vector3(.035f,.047f,.022f), cream);
                }
        }

        /// <summary>
        /// Creates the holder and stores the offset and rotation for UpdateHeldPose to apply in the
        /// hand's local space. Without a left hand, the holder is placed once at a fixed point on
        /// the left side plus the offset, and it is never moved again. Only one held object is
        /// tracked, so a second call would replace the stored fields.
        /// </summary>
        Transform Held(string name, Vector3 offset, Quaternion rotation)
        {
            held = Group(transform, name, Vector3.zero);
            heldOffset = offset; heldRotation = rotation;
            if (!leftHand)
            {
                held.localPosition = new Vector3(-.62f, .43f, .1f) + offset;
                held.localRotation = rotation;
            }
            return held;
        }

        void BeerCan()
        {
            var can = Held("Small held aluminium beer can", new Vector3(-.025f, -.065f, .29f), Quaternion.Euler(-8, 0, -9));
            Lathe(can, "Rolled aluminium can", new[]
            {
                new Vector2(0,0), new Vector2(.105f,0), new Vector2(.132f,.026f), new Vector2(.141f,.065f),
                new Vector2(.141f,.365f), new Vector2(.127f,.411f), new Vector2(.112f,.426f), new Vector2(0,.426f)
            }, silver, 48, false);
            // The sleeve and stripe profiles step outward from .141 to .142 to .143, so each layer
            // sits just outside the one beneath instead of sharing a surface with it.
            Lathe(can, "Ivory printed can sleeve", new[] { new Vector2(.142f, .065f), new Vector2(.142f, .357f) },
                cream, 48, false);
            Lathe(can, "Warm beer label stripe", new[] { new Vector2(.143f, .075f), new Vector2(.143f, .099f) },
                gold, 48, false);

            // Sits at .428, just above the profile's top at .426.
            var top = Group(can, "Stamped top and pull tab", new Vector3(0, .428f, 0));
            Primitive(top, "Inset silver lid", Vector3.zero, new Vector3(.224f,.006f,.224f),
                silver, PrimitiveType.Cylinder, false);
            Sphere(top, "Dark drinking opening", new Vector3(0,.009f,.043f), new Vector3(.05f,.008f,.065f), black);
            var tab = Group(top, "Oval pull tab", new Vector3(0,.013f,-.018f));
            tab.localRotation = Quaternion.Euler(90, 0, 0);
            Ring(tab,"Actual ring-pull",Vector3.zero,.027f,.043f,.009f,silver);
            Sphere(top, "Tab rivet", new Vector3(0, .016f, -.008f), Vector3.one * .014f, silver);
            // z .144 puts the text just in front of the label layers so it is not hidden by them.
            TinyText(can, "BEER", new Vector3(0, .245f, .144f), .010f, cocoa.color);
            TinyText(can, "· · ·", new Vector3(0, .17f, .144f), .008f, gold.color);
            Ring(can, "Beer label medallion", new Vector3(0, .303f, .143f), .025f, .022f, .004f, gold);
        }

        void Camera()
        {
            // The camera's footprint is ±.31 by ±.17 around (0, .5), and it stands .11 off the
            // deepest sampled point.
            float z = Mount(0,.50f,.31f,.17f,.11f);
            var camera = Group(transform, "Little memory camera", new Vector3(0,.5f,z));
            Box(camera, "Rounded black leather camera body", Vector3.zero, new Vector3(.63f, .35f, .205f), black, true);
            Box(camera, "Brushed silver top plate", new Vector3(0, .135f, .006f), new Vector3(.625f,.075f,.22f), silver);
            Box(camera, "Bottom aluminium rim", new Vector3(0,-.155f,.005f), new Vector3(.61f,.035f,.21f), silver);
            // Textured front grip
            Box(camera, "Textured left-hand grip", new Vector3(.247f,-.018f,.119f), new Vector3(.087f,.225f,.065f), cocoa);
            for (int i = 0; i < 6; i++) Line(camera, "Grip leather grooves", new Vector3(.212f+i*.012f,-.105f,.155f), new Vector3(.212f+i*.012f,.083f,.155f),.0025f, black);

            var lensGroup = Group(camera, "Projecting camera lens", new Vector3(-.052f,-.018f,.110f));
            // Turning 90° about X maps the group's +y axis onto +z, so geometry built along y
            // projects forward from the camera front.
            lensGroup.localRotation = Quaternion.Euler(90,0,0);
            Lathe(lensGroup, "Stepped optical barrel", new[]
            {
                new Vector2(0,0), new Vector2(.145f,0), new Vector2(.145f,.025f), new Vector2(.127f,.034f),
                new Vector2(.127f,.105f), new Vector2(.114f,.128f), new Vector2(.083f,.128f), new Vector2(.083f,.106f)
            }, black, 48, false);
            Lathe(lensGroup, "Silver focus ring", new[] { new Vector2(.130f,.070f),new Vector2(.132f,.077f),new Vector2(.132f,.097f),new Vector2(.129f,.104f) }, silver, 48, false);
            Sphere(lensGroup, "Deep lens glass", new Vector3(0, .118f, 0), new Vector3(.163f, .018f, .163f), glass);
            Sphere(lensGroup, "Soft cyan lens reflection", new Vector3(-.023f,.13f,.022f), new Vector3(.046f,.006f,.027f), blue);

            Box(camera, "Black viewfinder window", new Vector3(.19f,.139f,.125f), new Vector3(.094f,.040f,.016f), black);
            Box(camera, "Little viewfinder glass", new Vector3(.19f,.139f,.135f), new Vector3(.061f,.023f,.007f), glass);
            Primitive(camera, "Silver shutter button", new Vector3(.22f,.192f,0), new Vector3(.066f,.022f,.066f),
                silver, PrimitiveType.Cylinder, false);
            Box(camera, "Hot shoe", new Vector3(-.12f,.19f,-.018f), new Vector3(.12f,.017f,.087f), silver);
            // Narrow blue strap flowing from camera lugs to both shoulders, dark edge beneath it.
            for (int side = -1; side <= 1; side += 2)
            {
                // The eyelet at (±.319, .082) in camera space lands at (±.319, .582, z) in root
                // space, because the camera group sits at (0, .5, z). That is exactly the lug
                // point where each strap ends.
                Ring(camera, "Camera strap eyelet", new Vector3(side * .319f, .082f, 0), .016f, .024f, .005f, silver);
                var strap = new List<Vector3>();
                for (int i = 0; i <= 20; i++)
                {
                    float t = i / 20f;
                    var shoulder = Surface(side * .47f, .83f, .068f);
                    var lug = new Vector3(side * .319f, .582f, z);
                    // Each strap takes 21 points from a shoulder point on the torso surface to the
                    // lug. The sine term pulls the middle back by up to .02 toward the body, while
                    // the ends stay exact.
                    strap.Add(Vector3.Lerp(shoulder, lug, t) + Vector3.back * (Mathf.Sin(t * Mathf.PI) * .020f));
                }
                // Parented to the root rather than the camera, because the strap points are
                // computed in root space.
                Tube(transform, "Dark-edged camera neck cord", strap, .017f, cocoa, 10);
                // The blue copy moves .006 forward with a thinner radius, so the cocoa tube shows
                // only as a dark edge behind it.
                for (int i = 0; i < strap.Count; i++) strap[i] += Vector3.forward * .006f;
                Tube(transform, "Blue camera neck strap", strap, .011f, blue, 10);
            }
            TinyText(camera, "MEMORY", new Vector3(.185f,-.105f,.153f), .010f, silver.color);
        }

        /// <summary>
        /// Builds a tapered, arched vane from the local origin to end: 17 rings of 13 vertices
        /// each, with the seam duplicated so each ring joins the next at index offset 13. The
        /// radius is sin(tπ)^.65 · width, floored at .004, so it narrows to a thin point at both
        /// ends and is widest, equal to width, at the middle. The cross-section is flattened to 36%
        /// in z, and the vane bows up by .028 and forward by .04 at mid-length.
        /// </summary>
        void Feather(Transform parent, string name, Vector3 end, float width, Material material)
        {
            var vertices=new List<Vector3>(); var triangles=new List<int>();
            // across is perpendicular to end within the XY plane, and the vane's width is laid
            // along it.
            var tip=end.normalized; var across=new Vector3(-tip.y,tip.x,0).normalized;
            for (int along=0; along<=16; along++)
                for (int around=0; around<=12; around++)
                {
                    float t=along/16f, a=around*Mathf.PI*2/12,
                        taper=Mathf.Max(.004f,Mathf.Pow(Mathf.Max(0,Mathf.Sin(t*Mathf.PI)),.65f)*width);
                    Vector3 local=end*t+new Vector3(0,Mathf.Sin(t*Mathf.PI)*.028f,Mathf.Sin(t*Mathf.PI)*.04f);
                    vertices.Add(local+across*(Mathf.Cos(a)*taper)+Vector3.forward*(Mathf.Sin(a)*taper*.36f));
                    if (along<16 && around<12)
                    {
                        int o=along*13+around;
                        triangles.AddRange(new[]{o,o+1,o+13,o+1,o+14,o+13});
                    }
                }
            MeshObject(name,parent,vertices,triangles,material,false);
            var rachis = new List<Vector3>();
            for (int i = 0; i <= 15; i++)
            {
                float t = i / 15f;
                // The shaft follows the vane's arch but sits .012 further forward and bows .047
                // rather than .04, so it stays visible on top of the vane.
                rachis.Add(end * t + new Vector3(0, Mathf.Sin(t * Mathf.PI) * .028f, .012f + Mathf.Sin(t * Mathf.PI) * .047f));
            }
            Tube(parent, "Soft ivory feather shaft", rachis, .0045f, cream, 6);
        }

        void AngelWings()
        {
            // The wings sit behind the shoulders at z -.36, mirrored at x = ±.4.
            leftWing = Group(transform, "Left small angel wing", new Vector3(-.4f, .85f, -.36f));
            rightWing = Group(transform, "Right small angel wing", new Vector3(.4f, .85f, -.36f));
            foreach (var wing in new[] { leftWing, rightWing })
            {
                int side = wing == leftWing ? -1 : 1;
                Sphere(wing, "Soft downy wing root", new Vector3(side * .10f, 0, 0), new Vector3(.28f, .32f, .17f), cream);
                for (int i = 0; i < 6; i++)
                {
                    // Each long feather's tip steps .052 inward and .12 down, fanning from (±.7,
                    // .4) to about (±.44, -.2).
                    Feather(wing, "Long layered angel feather", new Vector3(side * (.7f - i * .052f), .4f - i * .12f, -.015f), .074f, feather);
                }
                for (int i = 0; i < 4; i++)
                {
                    // Each covert gets its own group, shifted forward .035 so it overlaps the long
                    // feathers from in front.
                    var coverts = Group(wing, "Small overlapping covert", new Vector3(side * .025f, .025f, .035f));
                    Feather(coverts, "Rounded soft cover feather", new Vector3(side * (.39f - i * .025f), .25f - i * .115f, .012f), .073f, cream);
                }
            }
        }

        void StrawberryLollipop()
        {
            // The tilt mirrors the beer can's z roll, here +11° instead of -9°.
            var lollipop = Held("Held strawberry swirl lollipop", new Vector3(-.08f, -.09f, .29f), Quaternion.Euler(-8, 0, 11));
            Line(lollipop, "Ivory candy stick", new Vector3(0, -.11f, 0), new Vector3(0, .48f, 0), .018f, cream);
            var candy = Group(lollipop, "Rounded strawberry candy", new Vector3(0, .54f, 0));
            // The 90° turn about X stands the lathed disc upright, facing forward.
            candy.localRotation = Quaternion.Euler(90, 0, 0);
            Lathe(candy, "Thick pink lollipop disc", new[]
            {
                new Vector2(0, -.043f), new Vector2(.120f,-.041f), new Vector2(.162f,-.022f), new Vector2(.171f,0),
                new Vector2(.162f,.025f), new Vector2(.120f,.045f), new Vector2(0,.049f)
            }, pink, 64, true);
            var coil = new List<Vector3>();
            for (int step = 0; step <= 160; step++)
            {
                // 160 steps over 5.5π radians give 2.75 turns. The radius grows linearly to .147,
                // and the height drops from .050 to .038, staying just over the disc's domed top.
                float t = step / 160f, angle = t * Mathf.PI * 5.5f;
                coil.Add(new Vector3(Mathf.Cos(angle) * t * .147f, .050f - .012f * t, Mathf.Sin(angle) * t * .147f));
            }
            Tube(candy, "Actual strawberry spiral candy ridge", coil, .013f, rose, 10);
            Sphere(candy, "Sugar shine", new Vector3(-0.070f,.052f,.080f), new Vector3(.033f,.006f,.014f), cream);

            var ribbon = Group(lollipop, "Pink candy ribbon", new Vector3(0, .35f, .012f));
            Sphere(ribbon, "Ribbon knot", Vector3.zero, Vector3.one * .035f, rose);
            for (int side = -1; side <= 1; side += 2)
            {
                Sphere(ribbon, "Satin ribbon loop", new Vector3(side * .035f, .008f, 0), new Vector3(.065f,.040f,.022f), rose)
                    .transform.localRotation = Quaternion.Euler(0,0,side*20);
                Line(ribbon, "Short ribbon tail", new Vector3(side*.012f,0,0), new Vector3(side*.035f,-.064f,-.005f),.008f,pink);
            }
        }

        /// <summary>
        /// Converts the stored offsets into world space every call, so attached parts follow arm
        /// and head animation rather than keeping their build-time placement.
        /// </summary>
        void UpdateHeldPose()
        {
            if (held && leftHand)
            {
                held.position = leftHand.TransformPoint(heldOffset);
                held.rotation = leftHand.rotation * heldRotation;
            }
            if (redNose && headJoint)
            {
                // Recomputes the same height and surface depth that RudolphNose used, but applies
                // them in the head joint's space.
                float height = NoseHeight(), depth = Body(1 + height).y + .055f;
                redNose.position = headJoint.TransformPoint(new Vector3(0, height, depth));
                redNose.rotation = headJoint.rotation;
            }
        }

        /// <summary>
        /// Without an avatar the index is taken as 0. Index 5 gives .030, 4 gives -.040, 3 gives
        /// .025, and every other value gives -.060.
        /// </summary>
        float NoseHeight() =>
            (avatar ? avatar.CharacterIndex : 0) == 5 ? .030f : ((avatar ? avatar.CharacterIndex : 0) == 4 ? -.040f :
            ((avatar ? avatar.CharacterIndex : 0) == 3 ? .025f : -.060f));

        void RudolphNose(Transform torso)
        {
            // Looked up as a direct child of the pose transform; if no head is found, the nose
            // keeps its initial root-space position.
            headJoint = torso.Find("Head");
            float height = NoseHeight();
            // The initial depth is the torso's half-depth at that height plus .055, the same
            // default lift that Surface applies.
            redNose = Group(transform, "Soft red Rudolph nose", new Vector3(0, 1f + height, Body(1 + height).y + .055f));
            // This material is made here rather than in Palette, because only this variant uses
            // it.
            var red = Fabric("Warm glossy Rudolph red", new Color(.92f, .12f, .16f), .61f);
            Sphere(redNose, "Round red Christmas nose", Vector3.zero, new Vector3(.20f, .165f, .145f), red, true);
            Sphere(redNose, "Soft white nose reflection", new Vector3(-.038f, .036f, .062f), new Vector3(.045f, .029f, .012f), cream);
            Sphere(redNose, "Tiny nose glint", new Vector3(.013f, .048f, .064f), new Vector3(.017f, .013f, .008f), feather);
        }

        void LateUpdate()
        {
            UpdateHeldPose();
            // Tiny continuous angel-wing motion, independent of the wearer's sit/step animation.
            if (leftWing) leftWing.localRotation = Quaternion.Euler(0, -8 - Mathf.Sin(Time.time * 2.7f) * 5, -8);
            // Both wings share one sine of period 2π/2.7, about 2.33 s, swinging ±5° in yaw around
            // a mirrored base of ∓8°.
            if (rightWing) rightWing.localRotation = Quaternion.Euler(0, 8 + Mathf.Sin(Time.time * 2.7f) * 5, 8);
        }
    }
}
