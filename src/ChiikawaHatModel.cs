/*
 * Builds procedural hat meshes for equipment items and hangs them under a character transform.
 * Build creates a root object, adds this component and calls Initialize, which picks exactly one
 * builder from the item's rarity and variant. Each builder composes its hat from local shape
 * helpers such as Surface, ThickSheet, Profile, Star, Gem and Moon, plus inherited helpers like
 * Sphere, Tube and Group. Two paths reach into the owning character. The legendary crown and
 * wreath rescale so their ring clears the character's ear meshes, and most themed hoods clone the
 * ear meshes into cloth pockets. Those pockets are stored in two parallel lists that LateUpdate
 * reads every frame to keep them aligned with the ears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChiikawaAdventure
{
    /// <summary>
    /// Original hats at every quality.  Common: six-direction fitted cap, chef hat and woven straw hat.
    /// Rare: French beret, stitched bucket hat and sculpted strawberry bonnet.  Epic: tapered magician hat,
    /// plumed knight helmet and cotton nightcap.  Legendary: a jewelled crown, a woven plush
    /// flower wreath that rests on the ears, and the large-star hat with floating constellations.
    /// </summary>
    public sealed class ChiikawaHatModel : ChiikawaGearPiece
    {
        /// <summary>
        /// Shared palette, assigned at the start of Initialize before any builder runs, so builders
        /// and helpers such as Flower, Bow and CoverOriginalEars can read cream, thread, rose,
        /// gold, dark and leaf directly.
        /// </summary>
        Material cream; Material thread; Material rose; Material gold; Material dark; Material leaf;
        /// <summary>
        /// Returns null without building anything when parent is missing or destroyed, or item is
        /// null. The root is parented with worldPositionStays false so it takes parent's local
        /// frame. Initialize must run after AddComponent because its builders and ear lookups work
        /// from this component's transform under the character.
        /// </summary>
        public static GameObject Build(Transform parent, EquipmentItem item)
        {
            if (!parent || item == null) return null;
            // The character is looked up from parent upward; if none is found, no ear pose is set
            // and the hat is still built.
            Chiikawa3DCharacter character = parent.GetComponentInParent<Chiikawa3DCharacter>();
            if (character) character.SetCoveredEarPose(CoversOriginalEars(item));
            GameObject root = new GameObject("Tailored hat · " + item.Name);
            root.transform.SetParent(parent, false);
            ChiikawaHatModel model = root.AddComponent<ChiikawaHatModel>();
            model.Initialize(item);
            // Legendary variants below 2 are not ear-covering (see CoversOriginalEars), so their
            // open ring is widened around the ear meshes. Variant 0 tests a taller band, y -0.31
            // to 0.34, than the other case, y -0.31 to 0.06, and the two use different inner
            // ellipses.
            if (item.Rarity == ItemRarity.Legendary && item.Variant < 2)
                model.FitOpenOrnamentAroundEars(item.Variant == 0 ? 0.565f : 0.625f,
                    item.Variant == 0 ? 0.39f : 0.445f, -0.31f, item.Variant == 0 ? 0.34f : 0.06f);
            return root;
        }
        /// <summary>
        /// True only for non-null hats that are neither Common themed designs (Variant 3 and up)
        /// nor Legendary variants other than 2. Examples: Rare Variant 1 gives true, Legendary
        /// Variant 0 gives false, Legendary Variant 2 gives true, and Common Variant 4 gives false;
        /// that last design instead wraps the ears itself through CoverOriginalEars.
        /// </summary>
        public static bool CoversOriginalEars(EquipmentItem item)
        {
            return item != null && item.Kind == ItemKind.Hat && !(item.Rarity == ItemRarity.Common && item.Variant >= 3)
                && (item.Rarity != ItemRarity.Legendary || item.Variant == 2);
        }

        /// <summary>
        /// Grows the hat's X and Z scale until every ear-mesh vertex inside the height band
        /// [bottom, top], padded outward by 0.035, falls inside an ellipse with semi-axes innerX
        /// and innerZ.
        /// </summary>
        void FitOpenOrnamentAroundEars(float innerX, float innerZ, float bottom, float top)
        {
            Chiikawa3DCharacter character = GetComponentInParent<Chiikawa3DCharacter>();
            if (!character) return;
            // Starts at 1 so the Max below can only enlarge the hat, never shrink it; with no
            // qualifying vertex the scale stays 1.
            float radius = 1f;
            foreach (Transform t in character.GetComponentsInChildren<Transform>(true))
            {
                // Ears are matched by exact transform name, and the true argument also includes
                // inactive transforms.
                if (t.name != "Left ear spring" && t.name != "Right ear spring") continue;
                foreach (MeshFilter meshFilter in t.GetComponentsInChildren<MeshFilter>(true))
                {
                    Mesh mesh = meshFilter.sharedMesh;
                    // Meshes without CPU-readable data are skipped because their vertices cannot
                    // be read at runtime.
                    if (!mesh || !mesh.isReadable) continue;
                    foreach (Vector3 raw in mesh.vertices)
                    {
                        // Converts from the ear mesh's local space to world and then into this
                        // hat's local space, so the band and ellipse are measured in hat units.
                        Vector3 p = transform.InverseTransformPoint(meshFilter.transform.TransformPoint(raw));
                        if (p.y < bottom || p.y > top) continue;
                        // Worked example with the variant 0 values: a vertex at hat-local (0.60,
                        // 0.1, 0.0) gives x = 0.635 / 0.565 ≈ 1.124 and z = 0.035 / 0.39 ≈ 0.090,
                        // so radius ≈ 1.128 and the hat widens about 13%.
                        float x = (Mathf.Abs(p.x) + 0.035f) / innerX;
                        float z = (Mathf.Abs(p.z) + 0.035f) / innerZ;
                        radius = Mathf.Max(radius, Mathf.Sqrt(x * x + z * z));
                    }
                }
            }
            // Only X and Z are scaled, so the hat keeps its height.
            transform.localScale = new Vector3(radius, 1f, radius);
        }

        /// <summary>
        /// Assigns the palette, then dispatches to one builder. Common Variant 3 and above go to
        /// the themed designs with Variant − 3 clamped to 0..9, so Variant 12 and Variant 40 both
        /// give design 9. Every other case clamps Variant to 0..2. A rarity that is not Common,
        /// Rare or Epic falls through to the legendary trio, and StarHat(true) is reached when v ==
        /// 2.
        /// </summary>
        void Initialize(EquipmentItem item)
        {
            cream = Fabric("Warm white cotton", new Color(1.000f, 0.985f, 0.930f));
            thread = Fabric("Fine ivory stitching", new Color(1.000f, 0.910f, 0.810f));
            rose = Fabric("Rose cotton ribbon", new Color(0.960f, 0.430f, 0.560f));
            gold = MakeMaterial("Brushed jewelry gold", new Color(1.000f, 0.720f, 0.200f), 0.48f, 0.64f);
            dark = Fabric("Warm dark seams", new Color(0.340f, 0.220f, 0.200f));
            leaf = Fabric("Sage leaves", new Color(0.390f, 0.620f, 0.360f));
            if (item.Rarity == ItemRarity.Common && item.Variant >= 3) { BuildThemed(Mathf.Clamp(item.Variant - 3, 0, 9)); return; }
            // Example: Epic Variant 5 clamps to 2 and builds the nightcap; Rare Variant -1 clamps
            // to 0 and builds the beret.
            int v = Mathf.Clamp(item.Variant, 0, 2);
            if (item.Rarity == ItemRarity.Common && v == 0) { FlowerCap(); return; }
            if (item.Rarity == ItemRarity.Common && v == 1) { ChefHat(); return; }
            if (item.Rarity == ItemRarity.Common && v == 2) { StrawHat(); return; }
            if (item.Rarity == ItemRarity.Rare && v == 0) { Beret(); return; }
            if (item.Rarity == ItemRarity.Rare && v == 1) { BucketHat(); return; }
            if (item.Rarity == ItemRarity.Rare && v == 2) { StrawberryBonnet(); return; }
            if (item.Rarity == ItemRarity.Epic && v == 0) { StarHat(false); return; }
            if (item.Rarity == ItemRarity.Epic && v == 1) { Helmet(); return; }
            if (item.Rarity == ItemRarity.Epic && v == 2) { Nightcap(); return; }
            if (v == 0) { RoyalCrown(); return; }
            if (v == 1) { FlowerWreath(); return; }
            StarHat(true);
        }

        void FlowerCap()
        {
            Material pinkCanvas = Fabric("Strawberry pink canvas", new Color(1.0f, 0.48f, 0.62f));
            Material visor = Fabric("Soft rose visor underside", new Color(0.84f, 0.35f, 0.47f));
            // The crown is a half ellipsoid with rim radii 0.675 by 0.475 at y -0.25, rising 0.455
            // to its apex.
            Dome(transform, "Six-panel fitted cap crown", 0.675f, 0.475f, -0.25f, 0.455f, pinkCanvas);
            Visor(transform, pinkCanvas, visor);
            Ring(transform, "Sewn cap lower binding", 0.675f, 0.475f, -0.247f, 0.012f, visor);
            // Each seam is a quarter ellipse from the rim to the apex at one of six 60° azimuths.
            // Its semi-axes (0.680, 0.480, 0.461) are a few thousandths larger than the dome's
            // (0.675, 0.475, 0.455), so the tube rides on the surface instead of sinking into it.
            for (int panel = 0; panel < 6; panel++)
            {
                float angle = panel * Mathf.PI / 3f; var seam = new List<Vector3>();
                for (int i = 0; i <= 19; i++)
                {
                    // t runs from 0 to π/2 over 20 points; at t = π/2 the seam reaches y = -0.248
                    // + 0.461 = 0.213, just under the button centred at 0.215.
                    float t = i * Mathf.PI * 0.5f / 19f;
                    seam.Add(new Vector3(Mathf.Sin(angle) * 0.680f * Mathf.Cos(t), -0.248f + 0.461f * Mathf.Sin(t), Mathf.Cos(angle) * 0.480f * Mathf.Cos(t)));
                }
                Tube(transform, "Raised panel seam", seam, 0.005f, thread, 6);
            }
            Sphere(transform, "Covered top button", new Vector3(0, 0.215f, 0), new Vector3(0.083f, 0.035f, 0.075f), pinkCanvas);
            Flower(transform, new Vector3(0f, -0.005f, 0.427f), Quaternion.Euler(-24f, 0f, 0f), 0.105f, cream, gold);
            // Seventeen short stitches are spaced evenly from -1.18 to 1.18 rad, inside the
            // visor's ±1.34 rad span. Each spans 0.032 rad at 89% of the way to the visor tip and
            // is lifted 0.008 so it sits above the top surface.
            for (int i = 0; i < 17; i++)
            {
                float lerp = i / 16f, angle0 = Mathf.Lerp(-1.18f, 1.18f, lerp), angle1 = angle0 + 0.032f;
                Vector3 p0 = VisorPoint(angle0, 0.89f) + Vector3.up * 0.008f;
                Vector3 p1 = VisorPoint(angle1, 0.89f) + Vector3.up * 0.008f;
                Tube(transform, "Individual visor stitch", new Vector3[] { p0, p1 }, 0.0032f, thread, 5);
            }
            // The strap group sits at z = -0.474, against the back of the crown, whose rz is
            // 0.475.
            Transform adjust = Group(transform, "Adjustable back strap", new Vector3(0f, -0.160f, -0.474f));
            RoundedBox(adjust, "Canvas adjustment strap", Vector3.zero, new Vector3(0.25f, 0.065f, 0.035f), visor);
            RoundedBox(adjust, "Little brass buckle", new Vector3(0.090f, 0f, -0.020f), new Vector3(0.055f, 0.074f, 0.022f), gold);
        }

        void ChefHat()
        {
            Material linen = Fabric("Pleated chef linen", new Color(1.000f, 1.000f, 0.985f));
            // Straight band from y -0.25 to -0.03, narrowing slightly at its last entry where the
            // pleated dome begins.
            Profile(transform, "Fitted chef band", new Vector4[]
            {
                new Vector4(0f,-0.250f,0.630f,0.450f), new Vector4(0f,-0.030f,0.630f,0.450f), new Vector4(0f,0.035f,0.590f,0.430f)
            }, linen);
            // Quarter ellipsoid whose radius is modulated by cos(9a). The sin(1.7p) factor is 0 at
            // the rim, so the pleats vanish where the dome meets the band and swell to about ±7.5%
            // partway up. Height runs from 0.015 to 0.545.
            Surface(transform, "Nine soft pleats of toque", (u, v) => {
                float a = u * Mathf.PI * 2f, p = v * Mathf.PI * 0.5f;
                float outward = Mathf.Cos(p) * (1f + 0.075f * Mathf.Cos(a * 9f) * Mathf.Sin(p * 1.7f));
                return new Vector3(Mathf.Sin(a) * 0.730f * outward, 0.015f + 0.530f * Mathf.Sin(p), Mathf.Cos(a) * 0.530f * outward);
            }, 64, 24, linen);
            Ring(transform, "Chef band hem", 0.637f, 0.456f, -0.235f, 0.009f, thread);
            Ring(transform, "Chef band upper hem", 0.630f, 0.453f, -0.025f, 0.008f, thread);
            for (int k = 0; k < 9; k++)
            {
                // The pleat lines sit at a = k·2π/9, where cos(9a) = 1, on the outermost ridge of
                // each pleat.
                float a = k * Mathf.PI * 2f / 9f;
                Tube(transform, "Pressed linen pleat", new Vector3[] { new Vector3(Mathf.Sin(a) * 0.700f, 0.090f, Mathf.Cos(a) * 0.510f), new Vector3(Mathf.Sin(a) * 0.640f, 0.320f, Mathf.Cos(a) * 0.460f), new Vector3(Mathf.Sin(a) * 0.430f, 0.470f, Mathf.Cos(a) * 0.310f) }, 0.0045f, thread, 5);
            }
            Transform emblem = Group(transform, "Embroidered ramen badge", new Vector3(0f, -0.145f, 0.459f));
            Sphere(emblem, "Tiny red ramen bowl", Vector3.zero, new Vector3(0.16f, 0.07f, 0.024f), rose);
            Tube(emblem, "Bowl rim", new Vector3[] { new Vector3(-0.085f, 0.025f, 0.016f), new Vector3(0.085f, 0.025f, 0.016f) }, 0.008f, dark, 10);
            for (int i = -1; i <= 1; i++) Tube(emblem, "Embroidered steam", new Vector3[] { new Vector3(i * 0.040f, 0.050f, 0.015f), new Vector3(i * 0.040f + 0.012f, 0.085f, 0.015f) }, 0.004f, rose, 5);
        }

        void StrawHat()
        {
            Material straw = Fabric("Honey woven straw", new Color(0.910f, 0.720f, 0.390f));
            Material lightStraw = Fabric("Light braided straw", new Color(1.000f, 0.870f, 0.560f));
            // Profile entries are (x offset, y, radius x, radius z); the last entry's zero radii
            // close the crown at its top, as in the other profiles below.
            Profile(transform, "Rounded woven straw crown", new Vector4[]
            {
                new Vector4(0f,-0.220f,0.610f,0.440f), new Vector4(0f,0.060f,0.550f,0.400f), new Vector4(0f,0.180f,0.480f,0.350f), new Vector4(0f,0.240f,0.350f,0.260f), new Vector4(0f,0.255f,0f,0f)
            }, straw);
            // Inner edge 0.57 by 0.41 at y -0.20 out to 0.96 by 0.70 at y -0.26, 0.028 thick, with
            // a 0.025 four-lobe wave.
            Brim(transform, "Wide curved woven brim", 0.570f, 0.410f, 0.960f, 0.700f, -0.200f, -0.260f, 0.028f, straw, straw, 0.025f);
            // Eight braids interpolate from near the brim's inner edge (0.62 by 0.45) to near its
            // outer edge (0.948 by 0.69), each 0.006 lower than the last to follow the brim's
            // downward slope.
            for (int i = 0; i < 8; i++)
                Ring(transform, "Concentric straw braid", Mathf.Lerp(0.620f, 0.948f, i / 7f), Mathf.Lerp(0.450f, 0.690f, i / 7f), -0.210f - i * 0.006f, 0.0045f, lightStraw);
            for (int k = 0; k < 26; k++)
            {
                float a = k * Mathf.PI * 2f / 26f;
                // The outer end adds sin(4a)·0.022 in height, close to the brim's own
                // sin(4a)·0.025 wave at its rim, so the radial strands follow the waves.
                Tube(transform, "Radial straw weave", new Vector3[] { new Vector3(Mathf.Sin(a) * 0.630f, -0.212f, Mathf.Cos(a) * 0.460f), new Vector3(Mathf.Sin(a + 0.015f) * 0.940f, -0.255f + Mathf.Sin(a * 4f) * 0.022f, Mathf.Cos(a + 0.015f) * 0.686f) }, 0.0030f, lightStraw, 5);
            }
            Band(transform, 0.605f, 0.440f, -0.190f, 0.115f, rose);
            Bow(transform, new Vector3(0.450f, -0.080f, 0.340f), Quaternion.Euler(0f, 35f, -10f), 0.190f, rose);
        }

        void Beret()
        {
            Material fabric = Fabric("Sakura wool felt", new Color(0.990f, 0.630f, 0.720f));
            // Every beret piece is built under this group so all of them share the 3° and -9°
            // tilt.
            Transform group = Group(transform, "Jaunty tilted French beret", new Vector3(0f, -0.025f, 0f));
            group.localRotation = Quaternion.Euler(3f, 0f, -9f);
            // The x offsets grow to 0.08 toward the top so the crown leans to one side; the stalk
            // below starts at that same x = 0.08 apex.
            Profile(group, "Soft asymmetric beret crown", new Vector4[] {
                new Vector4(0f,-0.200f,0.600f,0.430f), new Vector4(0.025f,-0.090f,0.730f,0.520f), new Vector4(0.055f,0.045f,0.770f,0.540f), new Vector4(0.070f,0.155f,0.570f,0.410f), new Vector4(0.080f,0.215f,0f,0f)
            }, fabric);
            Ring(group, "Folded beret binding", 0.600f, 0.435f, -0.190f, 0.025f, rose);
            Tube(group, "Beret stalk", new Vector3[] { new Vector3(0.080f, 0.205f, 0f), new Vector3(0.080f, 0.270f, 0.010f) }, 0.027f, fabric, 10);
            Tube(group, "Sakura twig", new Vector3[] { new Vector3(-0.430f, -0.040f, 0.390f), new Vector3(-0.290f, 0.040f, 0.460f), new Vector3(-0.120f, 0.110f, 0.430f) }, 0.012f, dark, 10);
            Flower(group, new Vector3(-0.370f, 0.020f, 0.440f), Quaternion.Euler(-18f, -18f, 0f), 0.095f, cream, gold);
            Flower(group, new Vector3(-0.190f, 0.100f, 0.450f), Quaternion.Euler(-25f, -12f, 15f), 0.075f, rose, gold);
            Leaf(group, new Vector3(-0.440f, 0.100f, 0.400f), Quaternion.Euler(0f, -20f, 35f), 0.120f, leaf);
        }

        void BucketHat()
        {
            Material canvas = Fabric("Sky expedition twill", new Color(0.430f, 0.690f, 0.750f));
            Material leather = Fabric("Expedition leather", new Color(0.530f, 0.370f, 0.230f));
            Profile(transform, "Sewn flat-top bucket crown", new Vector4[] {
                new Vector4(0f,-0.230f,0.640f,0.460f), new Vector4(0f,0.110f,0.550f,0.400f), new Vector4(0f,0.160f,0.510f,0.370f), new Vector4(0f,0.165f,0f,0f)
            }, canvas);
            // The brim drops from y -0.22 to -0.34 so it hangs downward; the stitched edge ring
            // sits just inside its outer rim.
            Brim(transform, "Downturned stitched bucket brim", 0.620f, 0.450f, 0.840f, 0.620f, -0.220f, -0.340f, 0.035f, canvas, canvas, 0.016f);
            Band(transform, 0.630f, 0.455f, -0.210f, 0.080f, leather);
            Ring(transform, "Bucket brim stitched edge", 0.820f, 0.605f, -0.326f, 0.006f, thread);
            // Two eyelets on each side at x = ±0.51, mirrored by side = -1 and 1.
            for (int side = -1; side <= 1; side += 2)
                for (int i = 0; i < 2; i++)
                    Sphere(transform, "Brass ventilation eyelet", new Vector3(side * 0.510f, -0.025f, 0.240f - i * 0.140f), new Vector3(0.027f, 0.027f, 0.015f), gold);
            Transform patch = Group(transform, "Canvas compass patch", new Vector3(0f, -0.065f, 0.446f));
            RoundedBox(patch, "Sewn leather patch", Vector3.zero, new Vector3(0.180f, 0.130f, 0.028f), leather);
            Gem(patch, new Vector3(0f, 0.005f, 0.027f), new Vector3(0.037f, 0.043f, 0.012f), gold);
            // A single tube runs from one side of the band, down under the chin at y -0.86, and
            // back up to the other side.
            Tube(transform, "Hanging soft chin cord", new Vector3[] { new Vector3(-0.610f, -0.210f, 0.040f), new Vector3(-0.590f, -0.650f, 0.200f), new Vector3(-0.250f, -0.860f, 0.260f), new Vector3(0.250f, -0.860f, 0.260f), new Vector3(0.590f, -0.650f, 0.200f), new Vector3(0.610f, -0.210f, 0.040f) }, 0.010f, leather, 7);
        }

        void StrawberryBonnet()
        {
            Material bonnet = Fabric("Strawberry bonnet cotton", new Color(1.000f, 0.660f, 0.720f));
            Material strawberry = Fabric("Strawberry red embroidery", new Color(0.910f, 0.220f, 0.360f));
            Dome(transform, "Rounded bonnet crown", 0.690f, 0.490f, -0.245f, 0.440f, bonnet);
            // The lerp from -1.57 to 1.57 rad covers only the front half (cos ≥ 0, so z ≥ 0),
            // giving a scalloped lace edge on the face side only.
            for (int k = 0; k < 15; k++)
            {
                float a = Mathf.Lerp(-1.57f, 1.57f, k / 14f);
                Sphere(transform, "Scalloped white bonnet lace", new Vector3(Mathf.Sin(a) * 0.690f, -0.245f, Mathf.Cos(a) * 0.490f), new Vector3(0.105f, 0.095f, 0.075f), cream);
            }
            for (int side = -1; side <= 1; side += 2)
            {
                Tube(transform, "Soft bonnet tie", new Vector3[] { new Vector3(side * 0.630f, -0.230f, 0.170f), new Vector3(side * 0.630f, -0.480f, 0.300f), new Vector3(side * 0.530f, -0.680f, 0.350f) }, 0.024f, cream, 10);
                Bow(transform, new Vector3(side * 0.560f, -0.590f, 0.360f), Quaternion.Euler(0f, side * 25f, side * -12f), 0.130f, bonnet);
            }
            Transform berry = Group(transform, "Plush strawberry bonnet brooch", new Vector3(0.280f, 0.100f, 0.340f));
            berry.localRotation = Quaternion.Euler(-20f, 10f, -18f);
            // Starts at a near-point (radius 0.005) at the bottom, is widest around y 0.02, and
            // closes at the top where the leaves attach.
            Profile(berry, "Heart-shaped strawberry", new Vector4[] {
                new Vector4(0f,-0.110f,0.005f,0.005f), new Vector4(0f,-0.055f,0.065f,0.043f), new Vector4(0f,0.020f,0.090f,0.055f), new Vector4(0f,0.075f,0.060f,0.038f), new Vector4(0f,0.085f,0f,0f)
            }, strawberry);
            for (int k = 0; k < 5; k++)
            {
                float a = k * Mathf.PI * 2f / 5f;
                // Five calyx leaves at 72° steps, each tipped 70° on X and rolled about Z to match
                // its slot.
                Leaf(berry, new Vector3(Mathf.Sin(a) * 0.035f, 0.085f, Mathf.Cos(a) * 0.020f), Quaternion.Euler(70f, 0f, k * 72f), 0.070f, leaf);
            }
            // Seeds step 2.4 rad through sin() while rising 0.015 each, so they scatter left and
            // right across the berry's front at z 0.053.
            for (int k = 0; k < 7; k++)
                Sphere(berry, "Tiny embroidered strawberry seed", new Vector3(Mathf.Sin(k * 2.4f) * 0.054f, -0.043f + k * 0.015f, 0.053f), new Vector3(0.009f, 0.015f, 0.008f), thread, false);
        }

        /// <summary>
        /// Shared by the Epic star hat (galaxy false) and the Legendary galaxy hat (galaxy true).
        /// The flag changes the felt colour, brim size, band material and star colour, and adds
        /// either constellation stitches, a crescent and brim pearls, or a dangling star.
        /// </summary>
        void StarHat(bool galaxy)
        {
            Material velvet = Fabric(galaxy ? "Midnight galaxy velvet" : "Lavender star felt", galaxy ? new Color(0.230f, 0.230f, 0.530f) : new Color(0.580f, 0.430f, 0.790f));
            Material lining = Fabric("Periwinkle silk lining", new Color(0.680f, 0.730f, 0.970f));
            // The galaxy brim reaches 0.96 by 0.70 instead of 0.84 by 0.62; both carry a 0.045
            // wave.
            Brim(transform, "Thick waved magician brim", 0.520f, 0.380f, galaxy ? 0.960f : 0.840f, galaxy ? 0.700f : 0.620f, -0.200f, -0.250f, 0.040f, velvet, lining, 0.045f);
            // The x offsets rise to 0.49 at the top so the tip bends sideways; the moon and the
            // dangling cord are both placed at that bent tip near (0.49–0.50, 1.0).
            Profile(transform, "Curved tailored wizard crown", new Vector4[] {
                new Vector4(0f,-0.200f,0.560f,0.410f), new Vector4(0f,0.040f,0.460f,0.340f), new Vector4(0.025f,0.320f,0.330f,0.245f), new Vector4(0.100f,0.600f,0.220f,0.160f), new Vector4(0.220f,0.850f,0.120f,0.090f), new Vector4(0.390f,1.010f,0.045f,0.035f), new Vector4(0.490f,1.005f,0f,0f)
            }, velvet);
            Band(transform, 0.551f, 0.405f, -0.170f, 0.100f, galaxy ? lining : rose);
            Star(transform, new Vector3(0f, -0.105f, 0.425f), 0.110f, gold);
            for (int i = 0; i < 7; i++)
            {
                // Seven stars climb the front. Height is 0.05 + 0.1i; x zigzags with shrinking
                // amplitude and, above 0.3, leans 0.22 per unit of height to follow the bent
                // crown; z is a lerp toward 0.1 plus 0.02 to stay in front of the surface. For i =
                // 4: height 0.45, x ≈ 0.854·0.176 + 0.033 ≈ 0.183, z ≈ 0.207 + 0.02 = 0.227.
                float height = 0.050f + i * 0.100f, x = Mathf.Sin(i * 2.1f) * (0.280f - i * 0.026f) + Mathf.Max(0f, height - 0.300f) * 0.22f, radius = Mathf.Lerp(0.350f, 0.100f, i / 7f);
                Star(transform, new Vector3(x, height, radius + 0.020f), i % 2 == 0 ? 0.042f : 0.026f, galaxy ? cream : gold);
                // Each star after the first gets a short gold stitch ending at its centre,
                // starting 0.05 to the left and 0.04 below.
                if (galaxy && i > 0) Tube(transform, "Stitched constellation", new Vector3[] { new Vector3(x - 0.050f, height - 0.040f, radius + 0.018f), new Vector3(x, height, radius + 0.020f) }, 0.0038f, gold, 5);
            }
            if (galaxy)
            {
                Moon(transform, new Vector3(0.50f, 0.99f, 0.01f), 0.105f, gold);
                // Twelve pearls follow the galaxy brim's outer edge, with sin(4a)·0.04 added to
                // their height so they ride the brim's four waves.
                for (int i = 0; i < 12; i++)
                {
                    float a = i * Mathf.PI * 2f / 12f;
                    Sphere(transform, "Celestial brim pearl", new Vector3(Mathf.Sin(a) * 0.910f, -0.230f + Mathf.Sin(a * 4f) * 0.040f, Mathf.Cos(a) * 0.660f), Vector3.one * 0.026f, gold);
                }
            }
            else { Tube(transform, "Dangling star cord", new Vector3[] { new Vector3(0.490f, 1.0f, 0f), new Vector3(0.560f, 0.850f, 0.010f) }, 0.009f, gold, 10); Star(transform, new Vector3(0.560f, 0.800f, 0.020f), 0.075f, gold); }
        }

        void Helmet()
        {
            Material steel = MakeMaterial("Pearl blue polished steel", new Color(0.640f, 0.770f, 0.810f), 0.43f, 0.63f);
            Material cloth = Fabric("Forest knight plume", new Color(0.310f, 0.550f, 0.470f));
            Dome(transform, "Forged open-face helmet shell", 0.700f, 0.500f, -0.270f, 0.470f, steel);
            Ring(transform, "Helmet rolled golden rim", 0.700f, 0.500f, -0.265f, 0.018f, gold);
            // side is -1 and then 1; the cheek guard's position, yaw and roll are all multiplied
            // by side so the two plates mirror each other.
            for (int side = -1; side <= 1; side += 2)
            {
                Transform cheek = Group(transform, "Sculpted cheek guard", new Vector3(side * 0.620f, -0.400f, 0.080f));
                cheek.localRotation = Quaternion.Euler(0f, side * 14f, side * 8f);
                RoundedBox(cheek, "Face-framing steel plate", Vector3.zero, new Vector3(0.150f, 0.400f, 0.300f), steel);
                Sphere(cheek, "Cheek plate brass rivet", new Vector3(0f, 0.140f, 0.160f), Vector3.one * 0.038f, gold);
            }
            Tube(transform, "Raised central helmet ridge", new Vector3[] { new Vector3(0, -0.130f, 0.470f), new Vector3(0, 0.150f, 0.250f), new Vector3(0, 0.240f, 0f), new Vector3(0, 0.130f, -0.300f) }, 0.026f, gold, 10);
            // Seven plume leaves run from z -0.25 to 0.20. Their height arches through sin(t·π) to
            // a peak of 0.26 in the middle; each is yawed 90° so the blade faces sideways and
            // rolled from -28° to 35° to fan along the crest.
            for (int i = 0; i < 7; i++)
            {
                float t = i / 6f, z = -0.25f + i * 0.075f, height = 0.140f + Mathf.Sin(t * Mathf.PI) * 0.120f;
                Transform layer = Group(transform, "Layered cloth crest", new Vector3(0f, height, z));
                Leaf(layer, Vector3.zero, Quaternion.Euler(0f, 90f, Mathf.Lerp(-28f, 35f, t)), 0.28f, cloth);
            }
            for (int i = 0; i < 7; i++)
            {
                // Seven rivets are spread across the front rim from -1.2 to 1.2 rad, just inside
                // the 0.70 by 0.50 shell.
                float a = Mathf.Lerp(-1.2f, 1.2f, i / 6f);
                Sphere(transform, "Helmet front rim rivet", new Vector3(Mathf.Sin(a) * 0.690f, -0.260f, Mathf.Cos(a) * 0.500f), Vector3.one * 0.026f, gold);
            }
        }

        void Nightcap()
        {
            Material fabric = Fabric("Cloud blue brushed flannel", new Color(0.570f, 0.760f, 0.920f));
            // The x offsets curve out to 0.75 while y falls back to 0.23, so the cap droops to one
            // side; the pompom at (0.77, 0.21) sits on that drooped tip.
            Profile(transform, "Bent soft sleeping cap", new Vector4[] {
                new Vector4(0f,-0.220f,0.640f,0.460f), new Vector4(0.015f,0.020f,0.500f,0.370f), new Vector4(0.150f,0.240f,0.330f,0.250f), new Vector4(0.400f,0.380f,0.180f,0.150f), new Vector4(0.640f,0.340f,0.080f,0.075f), new Vector4(0.750f,0.230f,0f,0f)
            }, fabric);
            Band(transform, 0.640f, 0.460f, -0.230f, 0.120f, cream);
            for (int i = 0; i < 15; i++)
            {
                float a = i * Mathf.PI * 2f / 15f;
                Sphere(transform, "Fluffy cloud hem", new Vector3(Mathf.Sin(a) * 0.640f, -0.150f, Mathf.Cos(a) * 0.460f), new Vector3(0.160f, 0.105f, 0.100f), cream);
            }
            Sphere(transform, "Soft hanging pompom", new Vector3(0.770f, 0.210f, 0f), new Vector3(0.230f, 0.240f, 0.220f), cream);
            // Four cloud motifs march across the front, alternating 0.08 up and down through i % 2
            // and moving 0.025 back per step to stay on the curving crown.
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = new Vector3(-0.260f + i * 0.170f, 0.040f + (i % 2) * 0.080f, 0.340f - i * 0.025f);
                Sphere(transform, "Cloud embroidery center", p, new Vector3(0.115f, 0.044f, 0.016f), cream);
                Sphere(transform, "Cloud embroidery puff", p + new Vector3(-0.026f, 0.025f, 0f), new Vector3(0.058f, 0.057f, 0.018f), cream);
            }
            Moon(transform, new Vector3(0.300f, 0.240f, 0.240f), 0.061f, gold);
        }

        /// <summary>
        /// The crown wall is built from three surfaces: an outer face, an inward-facing inner face
        /// inset 0.035, and a top strip joining their upper edges, so the points read as solid
        /// metal.
        /// </summary>
        void RoyalCrown()
        {
            Material velvet = Fabric("Royal rose velvet", new Color(0.700f, 0.220f, 0.360f));
            Band(transform, 0.580f, 0.425f, -0.250f, 0.140f, velvet);
            // raise = max(0, cos 6a)^1.5 is 1 at a = k·60° and 0 in the gaps between, so the top
            // edge peaks at 0.015 + 0.26 = 0.275 six times. The flare widens the wall by 6% at the
            // top.
            Surface(transform, "Six raised gold crown points", (u, v) => { float a = u * Mathf.PI * 2f, raise = Mathf.Pow(Mathf.Max(0f, Mathf.Cos(a * 6f)), 1.5f), y = Mathf.Lerp(-0.230f, 0.015f + raise * 0.260f, v), flare = 1f + v * 0.06f; return new Vector3(Mathf.Sin(a) * 0.605f * flare, y, Mathf.Cos(a) * 0.445f * flare); }, 72, 12, gold);
            // Same curve as the outer wall but inset by 0.035 and built with flip so its faces
            // point inward.
            Surface(transform, "Solid crown inner gold wall", (u, v) => { float a = u * Mathf.PI * 2f, raise = Mathf.Pow(Mathf.Max(0f, Mathf.Cos(a * 6f)), 1.5f), flare = 1f + v * 0.06f, inset = 0.035f; return new Vector3(Mathf.Sin(a) * (0.605f * flare - inset), Mathf.Lerp(-0.230f, 0.015f + raise * 0.260f, v), Mathf.Cos(a) * (0.445f * flare - inset)); }, 72, 12, gold, true);
            // 0.6413 and 0.4717 are 0.605 × 1.06 and 0.445 × 1.06, the outer wall's flared top
            // radii. v steps the radius inward by the inset, bridging the two walls along the
            // raised edge.
            Surface(transform, "Thickness along sculpted crown points", (u, v) => { float a = u * Mathf.PI * 2f, raise = Mathf.Pow(Mathf.Max(0f, Mathf.Cos(a * 6f)), 1.5f), inset = 0.035f; return new Vector3(Mathf.Sin(a) * (0.641300f - inset * v), 0.015f + raise * 0.260f, Mathf.Cos(a) * (0.471700f - inset * v)); }, 72, 2, gold);
            Ring(transform, "Crown lower gold molding", 0.610f, 0.451f, -0.220f, 0.025f, gold);
            Ring(transform, "Crown pearl molding", 0.620f, 0.460f, -0.140f, 0.012f, cream);
            Material ruby = MakeMaterial("Rose cut ruby", new Color(0.950f, 0.220f, 0.400f), 0.72f, 0.18f);
            Material sapphire = MakeMaterial("Sky cut sapphire", new Color(0.260f, 0.700f, 0.960f), 0.75f, 0.16f);
            // Jewels and pearls use the same i·60° angles as the crown points. Each setting is
            // yawed i·60° to face outward, the jewels alternate ruby and sapphire, and each pearl
            // sits at y 0.28, just above the 0.275 peak.
            for (int i = 0; i < 6; i++)
            {
                float angle = i * Mathf.PI / 3f; Vector3 center = new Vector3(Mathf.Sin(angle) * 0.630f, -0.045f, Mathf.Cos(angle) * 0.465f);
                Transform setting = Group(transform, "Bezel-set crown jewel", center);
                setting.localRotation = Quaternion.Euler(0f, i * 60f, 0f);
                Sphere(setting, "Golden gem bezel", Vector3.zero, new Vector3(0.140f, 0.160f, 0.045f), gold);
                Gem(setting, new Vector3(0f, 0f, 0.032f), new Vector3(0.055f, 0.069f, 0.024f), i % 2 == 0 ? ruby : sapphire);
                Sphere(transform, "Pearl at crown point", new Vector3(Mathf.Sin(angle) * 0.642f, 0.280f, Mathf.Cos(angle) * 0.472f), Vector3.one * 0.065f, cream);
            }
        }

        void FlowerWreath()
        {
            Material lilac = Fabric("Lilac silk flowers", new Color(0.760f, 0.620f, 0.910f));
            Material bluebell = Fabric("Powder blue silk flowers", new Color(0.610f, 0.840f, 0.950f));
            // The three strands share one loop but shift the phase of their nine-wave wobble by 2
            // rad each, so they twist around one another. Each loop has 81 points and the last
            // equals the first, which closes it.
            for (int braid = 0; braid < 3; braid++)
            {
                var points = new List<Vector3>();
                for (int i = 0; i <= 80; i++)
                {
                    float a = i * Mathf.PI * 2f / 80f;
                    points.Add(new Vector3(Mathf.Sin(a) * (0.650f + 0.012f * Mathf.Sin(a * 9f + braid * 2)), -0.210f + 0.018f * Mathf.Cos(a * 9f + braid * 2), Mathf.Cos(a) * (0.470f + 0.012f * Mathf.Sin(a * 9f + braid * 2))));
                }
                Tube(transform, "Braided living wreath", points, 0.014f, leaf, 7);
            }
            // Ten flowers sit every 36°. i % 3 == 0 (0, 3, 6, 9) gets the larger 0.14 size, and
            // colours cycle rose, cream, lilac, powder blue by i % 4.
            for (int i = 0; i < 10; i++)
            {
                float a = i * Mathf.PI * 2f / 10f;
                Vector3 p = new Vector3(Mathf.Sin(a) * 0.660f, -0.170f, Mathf.Cos(a) * 0.480f);
                Quaternion facing = Quaternion.Euler(-28f, i * 36f, 0f);
                Flower(transform, p, facing, i % 3 == 0 ? 0.140f : 0.110f, i % 4 == 0 ? rose : (i % 4 == 1 ? cream : (i % 4 == 2 ? lilac : bluebell)), gold);
                // (cos a, -sin a) is the loop's tangent direction at this angle, so each leaf is
                // pushed along the wreath beside its flower.
                Leaf(transform, p + new Vector3(Mathf.Cos(a) * 0.100f, -0.015f, -Mathf.Sin(a) * 0.070f), Quaternion.Euler(-25f, i * 36f, -45f), 0.130f, leaf);
            }
            // The bow sits at the back (z -0.49), turned 180° to face outward there.
            Bow(transform, new Vector3(0f, -0.240f, -0.490f), Quaternion.Euler(0f, 180f, 0f), 0.16f, rose);
        }

        /// <summary>
        /// Upper half of an ellipsoid. u sweeps around and v runs from the rim (radii rx, rz at y =
        /// bottom) to the apex at bottom + height, sampled as 64 × 24 cells.
        /// </summary>
        void Dome(Transform parent, string name, float rx, float rz, float bottom, float height, Material material)
        {
            Surface(parent, name, (u, v) => {
                float a = u * Mathf.PI * 2f, p = v * Mathf.PI * 0.5f;
                return new Vector3(Mathf.Sin(a) * rx * Mathf.Cos(p), bottom + height * Mathf.Sin(p), Mathf.Cos(a) * rz * Mathf.Cos(p));
            }, 64, 24, material);
        }
        /// <summary>
        /// Lathes a Catmull-Rom curve through the profile entries around Y, with rows = max(16, 5 ×
        /// entries). The first and last entries are repeated as outside control points so the curve
        /// passes through both ends; at least two entries are needed. Example with five entries and
        /// v = 0.5: s = 2, i = 2, t = 0, so that row equals entry 2 exactly.
        /// </summary>
        void Profile(Transform parent, string name, Vector4[] profile, Material material)
        {
            Surface(parent, name, (u, v) => {
                // i is capped at Length − 2, so v = 1 gives t = 1 and lands on the last entry
                // instead of indexing past it.
                float s = v * (profile.Length - 1); int i = Mathf.Min(profile.Length - 2, Mathf.FloorToInt(s)); float t = s - i;
                Vector4 p0 = profile[Mathf.Max(0, i - 1)], p1 = profile[i], p2 = profile[i + 1], p3 = profile[Mathf.Min(profile.Length - 1, i + 2)];
                Vector4 p = 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t + (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t);
                float a = u * Mathf.PI * 2f;
                // Radii are clamped at 0 because the spline can dip below zero next to a closing
                // zero-radius entry. The x offset shifts only X, which leans the shape sideways.
                return new Vector3(p.x + Mathf.Sin(a) * Mathf.Max(0f, p.z), p.y, Mathf.Cos(a) * Mathf.Max(0f, p.w));
            }, 64, Mathf.Max(16, profile.Length * 5), material);
        }
        /// <summary>
        /// Samples point(u, v) on a (columns + 1) × (rows + 1) grid with u and v in [0, 1], row by
        /// row, and emits two triangles per cell. flip reverses the winding so the same shape faces
        /// the other way; ThickSheet and the crown's inner wall rely on this.
        /// </summary>
        void Surface(Transform parent, string name, Func<float, float, Vector3> point, int columns, int rows, Material material, bool flip = false)
        {
            var pts = new List<Vector3>(); var tris = new List<int>();
            for (int j = 0; j <= rows; j++) for (int i = 0; i <= columns; i++) pts.Add(point((float)i / columns, (float)j / rows));
            for (int j = 0; j < rows; j++) for (int i = 0; i < columns; i++)
            {
                // a is the current vertex, b its right neighbour, c the vertex one row above and d
                // the one above-right. The row stride is columns + 1 because each row repeats its
                // first column at u = 1.
                int a = j * (columns + 1) + i, b = a + 1, c = a + columns + 1, d = c + 1;
                if (!flip) tris.AddRange(new[] { a, b, c, b, d, c }); else tris.AddRange(new[] { a, c, b, b, c, d });
            }
            MeshObject(name, parent, pts, tris, material, false);
        }
        /// <summary>
        /// Maps an angle around the front (0 = straight ahead) and a position across the visor (0
        /// at the crown edge, 1 at the tip) to a visor point. The c² terms make the centre reach
        /// further forward and droop more than the sides, and sin(across·π) sags the middle of the
        /// span. Example: angle 0 and across 1 give (0, -0.317, 0.895); across 0.5 gives (0,
        /// -0.299, 0.68).
        /// </summary>
        Vector3 VisorPoint(float angle, float across)
        {
            float c = Mathf.Cos(angle), s = Mathf.Sin(angle);
            return new Vector3(Mathf.Lerp(0.660f, 0.770f, across) * s,
                -0.245f - 0.072f * c * c * across + 0.035f * s * s * across - 0.018f * Mathf.Sin(across * Mathf.PI),
                0.465f * c + 0.430f * c * c * across);
        }
        void Visor(Transform parent, Material top, Material underside)
        {
            // Spans ±1.34 rad around the front with 40 × 9 cells and is 0.035 thick; FlowerCap's
            // stitches reuse VisorPoint so they land on this same surface.
            ThickSheet(parent,"Curved padded baseball visor",(u,v)=>VisorPoint(Mathf.Lerp(-1.34f,1.34f,u),v),40,9,0.035f,top,underside);
        }
        void Brim(Transform parent,string name,float ix,float iz,float ox,float oz,float innerY,float outerY,float thickness,Material top,Material under,float wave)
        {
            // Annulus from the inner ellipse (ix, iz) at innerY to the outer ellipse (ox, oz) at
            // outerY. The four-lobe wave is scaled by v so the inner edge stays level where it
            // meets the crown.
            ThickSheet(parent,name,(u,v)=>{float a=u*Mathf.PI*2f;return new Vector3(Mathf.Sin(a)*Mathf.Lerp(ix,ox,v),Mathf.Lerp(innerY,outerY,v)+Mathf.Sin(a*4f)*wave*v,Mathf.Cos(a)*Mathf.Lerp(iz,oz,v));},64,8,thickness,top,under);
        }
        /// <summary>
        /// Turns an open parametric sheet into a solid. The top surface is flipped, the underside
        /// is the same shape moved straight down by thickness rather than along the normal, and
        /// walls close all four borders.
        /// </summary>
        void ThickSheet(Transform parent,string name,Func<float,float,Vector3> shape,int columns,int rows,float thickness,Material top,Material underside)
        {
            Surface(parent,name+" · upper fabric",shape,columns,rows,top,true);
            Surface(parent,name+" · lined underside",(u,v)=>shape(u,v)-Vector3.up*thickness,columns,rows,underside);
            var points=new List<Vector3>();var tris=new List<int>();
            // Edges 0 and 1 walk the v = 0 and v = 1 borders, and edges 2 and 3 walk u = 0 and u =
            // 1; all four use columns steps. For a sheet whose u wraps around, such as Brim, the u
            // = 0 and u = 1 walls lie on the same seam.
            for(int edge=0;edge<4;edge++)
            for(int i=0;i<=columns;i++)
            {
                float t=(float)i/columns;
                Vector3 q=edge==0?shape(t,0):edge==1?shape(t,1):edge==2?shape(0,t):shape(1,t);
                // Each sample adds a top and bottom vertex pair, so the current pair starts at b
                // and the next pair at b + 2.
                int b=points.Count;points.Add(q);points.Add(q-Vector3.up*thickness);
                // The last sample of each edge adds no quad, so the walls of consecutive edges are
                // never stitched to each other.
                if(i<columns)
                {
                    // Edges 0 and 3 are walked in the direction of a loop around the border (along
                    // v = 0, then up u = 1), while edges 1 and 2 are walked against it. Their
                    // triangle order is therefore reversed to keep all the walls wound alike.
                    var order=(edge==0||edge==3)?new[]{b,b+1,b+2,b+2,b+1,b+3}:new[]{b,b+2,b+1,b+2,b+3,b+1};
                    tris.AddRange(order);
                }
            }
            MeshObject(name+" · sewn solid edge",parent,points,tris,top);
        }
        void Ring(Transform parent, string name, float rx, float rz, float y, float radius, Material material)
        {
            var pts = new List<Vector3>();
            // A closed ellipse at height y as 65 points, with the last point repeating the first,
            // passed to Tube as its path.
            for (int i = 0; i <= 64; i++) { float a = i * Mathf.PI * 2f / 64f; pts.Add(new Vector3(Mathf.Sin(a) * rx, y, Mathf.Cos(a) * rz)); }
            Tube(parent, name, pts, radius, material, 7);
        }
        void Band(Transform parent, float rx, float rz, float y, float height, Material material)
        {
            // With two entries the spline repeats each end as its own neighbour, so all control
            // points are collinear and the band runs straight; the top is 1% narrower than the
            // base.
            Profile(parent, "Fitted fabric hat band", new Vector4[] {
                new Vector4(0f, y, rx, rz), new Vector4(0f, y + height, rx * 0.990f, rz * 0.990f)
            }, material);
        }
        void Flower(Transform parent,Vector3 center,Quaternion rotation,float radius,Material petals,Material middle)
        {
            Transform flower=Group(parent,"Five-petal stitched flower",center);flower.localRotation=rotation;
            for(int i=0;i<5;i++)
            {
                // Each petal sits at 52% of radius at a 72° step and is rolled by -i·72° so its
                // long Y axis points outward from the centre.
                float a=i*Mathf.PI*2f/5f;Transform p=Sphere(flower,"Padded silk petal",new Vector3(Mathf.Sin(a)*radius*0.52f,Mathf.Cos(a)*radius*0.52f,0.006f),new Vector3(radius*0.61f,radius*0.95f,radius*0.24f),petals).transform;
                p.localRotation=Quaternion.Euler(0,0,-i*72);
            }
            // The heart sits 0.16·radius in front of the petals so it shows over them.
            Sphere(flower,"Golden daisy heart",new Vector3(0,0,radius*0.160f),new Vector3(radius*0.55f,radius*0.55f,radius*0.29f),middle);
        }
        void Bow(Transform parent,Vector3 center,Quaternion rotation,float scale,Material material)
        {
            // The loops and tails capture the loop variable side; this works because Surface and
            // ThickSheet evaluate the lambdas immediately, before side changes.
            Transform bow=Group(parent,"Tailored tied ribbon",center);bow.localRotation=rotation;
            for(int side=-1;side<=1;side+=2)
            {
                // Each loop is a tube that reaches out along X from 0.18 to 0.93 scale, its
                // cross-section growing from 0.12 by 0.08 to 0.36 by 0.24 scale.
                Surface(bow,"Folded bow loop",(u,v)=>{float a=u*Mathf.PI*2f;return new Vector3(side*(0.18f+v*0.75f)*scale,Mathf.Sin(a)*(0.12f+v*0.24f)*scale,Mathf.Cos(a)*(0.08f+v*0.16f)*scale);},20,6,material);
                // Each tail hangs 0.87 scale down while drifting outward, bowed 0.08 scale forward
                // at mid-length.
                ThickSheet(bow,"Cut ribbon tail",(u,v)=>new Vector3(side*(0.12f+v*0.31f)*scale+(u-0.5f)*scale*0.24f,-v*scale*0.87f,0.015f+Mathf.Sin(v*Mathf.PI)*scale*0.08f),8,8,0.012f,material,material);
            }
            Sphere(bow,"Tied ribbon center",Vector3.zero,new Vector3(scale*0.4f,scale*0.44f,scale*0.35f),material);
        }
        void Leaf(Transform parent,Vector3 center,Quaternion rotation,float size,Material material)
        {
            Transform leaf=Group(parent,"Shaped silk leaf",center);leaf.localRotation=rotation;
            // Lens-shaped blade: the width (u − 0.5)·sin(vπ) is zero at both tips and widest at
            // mid-length, and the same sine bows it forward by 0.13·size.
            ThickSheet(leaf,"Curved leaf",(u,v)=>new Vector3((u-0.5f)*Mathf.Sin(v*Mathf.PI)*size*0.7f,v*size,Mathf.Sin(v*Mathf.PI)*size*0.13f),8,10,0.008f,material,material);
        }
        void Star(Transform parent,Vector3 center,float radius,Material material)
        {
            // Vertices 0 and 1 are the front and back centres. Each of the ten rim points then
            // adds a front and back copy, alternating full radius and 44% radius and starting
            // straight up at π/2, for a star 0.036 thick.
            var points=new List<Vector3>{center+Vector3.forward*0.018f,center-Vector3.forward*0.018f};
            for(int i=0;i<10;i++){float a=Mathf.PI/2f+i*Mathf.PI/5f,r=i%2==0?radius:radius*0.44f;points.Add(center+new Vector3(Mathf.Cos(a)*r,Mathf.Sin(a)*r,0.018f));points.Add(center+new Vector3(Mathf.Cos(a)*r,Mathf.Sin(a)*r,-0.018f));} 
            var tris=new List<int>();
            // Each rim step adds a front fan triangle, a back fan triangle in reversed order and
            // two side triangles; (i + 1) % 10 wraps the last step back to the first rim point.
            for(int i=0;i<10;i++){int a=2+i*2,b=2+((i+1)%10)*2;tris.AddRange(new[]{0,a,b,1,b+1,a+1,a,a+1,b,b,a+1,b+1});}
            MeshObject("Embroidered three-dimensional star",parent,points,tris,material);
        }
        void Gem(Transform parent,Vector3 center,Vector3 size,Material material)
        {
            // Octahedron with a top vertex, four equator points on ±X and ±Z, and a bottom vertex;
            // the eight triangles are four around the top and four around the bottom.
            Vector3[] p={center+Vector3.up*size.y,center+Vector3.right*size.x,center+Vector3.forward*size.z,center-Vector3.right*size.x,center-Vector3.forward*size.z,center-Vector3.up*size.y};
            MeshObject("Faceted cut gemstone",parent,p,new[]{0,2,1,0,3,2,0,4,3,0,1,4,5,1,2,5,2,3,5,3,4,5,4,1},material);
        }
        /// <summary>
        /// Crescent 0.024 thick. The outer arc has radius size, and the inner arc has radius
        /// 0.75·size with its centre shifted 0.36·size toward +X. Both are sampled from 55° to
        /// 305°, so the open side faces +X.
        /// </summary>
        void Moon(Transform parent, Vector3 center, float size, Material material)
        {
            List<Vector3> points = new List<Vector3>(); List<int> tris = new List<int>();
            for (int i = 0; i <= 28; i++)
            {
                float angle = Mathf.Lerp(55f, 305f, i / 28f) * Mathf.Deg2Rad;
                Vector3 outer = center + new Vector3(Mathf.Cos(angle) * size, Mathf.Sin(angle) * size, 0f);
                Vector3 inner = center + new Vector3(0.36f * size + Mathf.Cos(angle) * size * 0.75f, Mathf.Sin(angle) * size * 0.75f, 0f);
                // Each of the 29 samples adds four vertices (outer front, inner front, outer back,
                // inner back), so sample i starts at index 4i.
                points.Add(outer + Vector3.forward * 0.012f); points.Add(inner + Vector3.forward * 0.012f);
                points.Add(outer - Vector3.forward * 0.012f); points.Add(inner - Vector3.forward * 0.012f);
                if (i == 28) continue;
                // Between neighbouring samples the code adds the front face, back face, outer wall
                // and inner wall, two triangles each.
                int a = i * 4; tris.AddRange(new[] {
                    a,a+4,a+1, a+1,a+4,a+5, a+2,a+3,a+6, a+3,a+7,a+6,
                    a,a+2,a+4, a+2,a+6,a+4, a+1,a+5,a+3, a+3,a+5,a+7 });
            }
            // End caps close the first sample (vertices 0–3) and the last one; 112 is 28 × 4, so
            // it has to change together with the sample count.
            tris.AddRange(new[]{0,1,2,1,3,2,112,114,113,113,114,115});
            MeshObject("Solid golden crescent pendant", parent, points, tris, material);
        }

        void BuildThemed(int design)
        {
            // Colour by design: 0 and 5 pink, 1 and 6 sky, 2 and 7 yellow, 8 red, 3 mint, and 4
            // and 9 brown.
            Color fabric=design==0||design==5?new Color(1f,.67f,.75f):design==1||design==6?new Color(.57f,.8f,.9f):design==2||design==7?new Color(1f,.88f,.51f):design==8?new Color(.84f,.19f,.25f):design==3?new Color(.63f,.85f,.69f):new Color(.69f,.45f,.28f);
            Material cloth=Fabric("Themed soft hood cloth",fabric);
            // Designs 5–7 build a fairy tuft (feathered on 7) and design 9 a reindeer headband.
            // The rest (0–4 and 8) become an open-face hood with cloth ear pockets; design 8 gets
            // a cream fluffy binding. Example: Common Variant 7 gives design 4, a brown hood with
            // a leaf.
            if(design>=5&&design<=7){FairyTuft(cloth,design==7);return;}
            if(design==9){ReindeerHeadband(cloth);return;}
            OpenFaceHood(cloth,design==8?cream:thread,design==8);
            CoverOriginalEars(cloth);
            // Design 4 adds a large leaf tilted on the crown with a dark midrib tube drawn over
            // it.
            if(design==4){Leaf(transform,new Vector3(-.03f,.10f,.16f),Quaternion.Euler(32,0,-38),.30f,leaf);Tube(transform,"Raccoon leaf midrib",new[]{new Vector3(-.04f,.115f,.18f),new Vector3(.06f,.29f,.23f)},.009f,dark,7);}
            // Design 3 adds three leafy lobes. The centre one is highest, at y 0.23, the outer
            // ones sit at 0.16, and the outer pair are rolled outward by ∓28°.
            if(design==3)for(int i=-1;i<=1;i++)Sphere(transform,"Mint pajama leafy crown",new Vector3(i*.23f,.13f+(.10f-Mathf.Abs(i)*.07f),0),new Vector3(.19f,.34f,.18f),cloth).transform.localRotation=Quaternion.Euler(0,0,-i*28);
        }
        void OpenFaceHood(Material cloth,Material binding,bool fluffy)
        {
            // Hood ellipsoid centred at y -0.58; cutoffAngle is the polar angle, measured from +Z,
            // where the face opening begins.
            const float halfWidth=.83f,halfHeight=.72f,outerExtra=.028f,centerY=-.58f,cutoffAngle=.93f;
            const int shellRows=26,columns=88;
            List<Vector3> points=new List<Vector3>();List<int> tris=new List<int>();
            for(int layer=0;layer<2;layer++)
            for(int row=0;row<=shellRows;row++)
            for(int column=0;column<=columns;column++)
            {
                // down runs from cutoffAngle to π across the rows; at π the sine is 0, so the back
                // row shrinks to a point. offset is 0 for the first layer and 0.028 for the
                // second, which is smaller on every semi-axis.
                float az=column*Mathf.PI*2f/columns,down=Mathf.Lerp(cutoffAngle,Mathf.PI,row/(float)shellRows),offset=layer*outerExtra;
                points.Add(new Vector3((halfWidth-offset)*Mathf.Sin(down)*Mathf.Cos(az),centerY+(halfHeight-offset)*Mathf.Sin(down)*Mathf.Sin(az),(.56f-offset)*Mathf.Cos(down)));
                // Quads are added only from cells below the last row and column. Indices are
                // offset by a whole layer's vertex count, and the two layers use opposite winding
                // so they face opposite ways.
                if(row!=shellRows&&column!=columns){int a=layer*(shellRows+1)*(columns+1)+row*(columns+1)+column,b=a+columns+1;tris.AddRange(layer==0?new[]{a,b,a+1,a+1,b,b+1}:new[]{a,a+1,b,a+1,b+1,b});}
            }
            // edge is the vertex count of one layer, so column + edge is the same opening vertex
            // on the second layer; the strip joins the two walls around the face opening.
            int edge=(shellRows+1)*(columns+1);
            for(int column=0;column<columns;column++)tris.AddRange(new[]{column,column+1,column+edge,column+1,column+edge+1,column+edge});
            MeshObject("Double-wall hood with open oval face",transform,points,tris,cloth);
            var edgeRing=new List<Vector3>();
            // Face-opening oval: radii 0.83·sin 0.93 ≈ 0.665 and 0.72·sin 0.93 ≈ 0.577, at z =
            // 0.56·cos 0.93 ≈ 0.335 plus 0.012 so the binding sits just in front of the rim.
            for(int i=0;i<=columns;i++){float a=i*Mathf.PI*2f/columns;edgeRing.Add(new Vector3(halfWidth*Mathf.Sin(cutoffAngle)*Mathf.Cos(a),centerY+halfHeight*Mathf.Sin(cutoffAngle)*Mathf.Sin(a),.56f*Mathf.Cos(cutoffAngle)+.012f));}
            Tube(transform,"Thick sewn oval face binding",edgeRing,fluffy?.035f:.018f,binding,10);
            // Every fourth of the first 88 ring points gets a tuft, 22 in all; the 89th point
            // repeats the first and is skipped.
            if(fluffy)for(int i=0;i<edgeRing.Count-1;i+=4)Sphere(transform,"Santa soft face trim tuft",edgeRing[i],new Vector3(.08f,.08f,.065f),cream,false);
            foreach(int side in new[]{-1,1})
            {
                // Drawstrings hang below the face from y -1.09 to -1.29; their end knots are
                // larger on the fluffy design.
                Tube(transform,"Dangling hood drawstring",new[]{new Vector3(side*.100f,-1.090f,.370f),new Vector3(side*.130f,-1.210f,.430f),new Vector3(side*.100f,-1.290f,.430f)},.010f,binding,8);
                Sphere(transform,"Soft hood string end",new Vector3(side*.100f,-1.29f,.43f),Vector3.one*(fluffy?.065f:.033f),binding,false);
                // az 0.69 and 2.45 mirror each other about the vertical (2.45 ≈ π − 0.69). Each
                // seam runs from the opening to down = 2.65 and sits 0.007 outside the full-size
                // layer.
                var seam=new List<Vector3>();float az=side<0?2.45f:.69f;
                for(int s=0;s<=20;s++){float down=Mathf.Lerp(cutoffAngle,2.65f,s/20f);seam.Add(new Vector3((halfWidth+outerExtra*.25f)*Mathf.Sin(down)*Mathf.Cos(az),centerY+(halfHeight+outerExtra*.25f)*Mathf.Sin(down)*Mathf.Sin(az),(.56f+outerExtra*.25f)*Mathf.Cos(down)));}
                Tube(transform,"Hood curved panel seam",seam,.0045f,binding,6);
            }
        }
        void FairyTuft(Material cloth,bool feathered)
        {
            Transform tuft=Group(transform,"Fairy soft crown tuft",new Vector3(0,.015f,.03f));
            Sphere(tuft,"Large central cloud tuft",new Vector3(0,.12f,0),new Vector3(.29f,.34f,.22f),cloth);
            Sphere(tuft,"Left smaller cloud lobe",new Vector3(-.18f,.025f,.01f),new Vector3(.24f,.21f,.19f),cloth);
            Sphere(tuft,"Right smaller cloud lobe",new Vector3(.17f,.035f,.01f),new Vector3(.23f,.23f,.19f),cloth);
            // The feathered variant adds two long side feathers, mirrored by side and rolled ∓12°.
            if(feathered)foreach(int side in new[]{-1,1})Sphere(tuft,"Long soft fairy side feather",new Vector3(side*.32f,-.015f,0),new Vector3(.43f,.105f,.13f),cloth).transform.localRotation=Quaternion.Euler(0,0,-side*12);
            Tube(tuft,"Fairy tuft curled tip",new[]{new Vector3(0,.24f,0),new Vector3(.025f,.31f,0),new Vector3(.07f,.29f,.01f)},.012f,cloth,8);
        }
        void ReindeerHeadband(Material cloth)
        {
            Material antlerMaterial=Fabric("Soft brown reindeer antlers",new Color(.48f,.28f,.16f));
            // Headband ring at y -0.22, just outside a typical crown base.
            Ring(transform,"Reindeer velvet headband",.64f,.45f,-.22f,.025f,cloth);
            foreach(int side in new[]{-1,1})
            {
                Sphere(transform,"Reindeer pointed plush ear",new Vector3(side*.65f,-.14f,0),new Vector3(.35f,.17f,.16f),cloth).transform.localRotation=Quaternion.Euler(0,0,side*13);
                Sphere(transform,"Reindeer cream inner ear",new Vector3(side*.65f,-.125f,.075f),new Vector3(.22f,.075f,.025f),cream);
                // The main antler beam rises from the headband to y 0.49. The branches start at
                // main[1] and main[2] so they grow out of the beam.
                var main=new[]{new Vector3(side*.36f,-.09f,-.02f),new Vector3(side*.39f,.13f,-.01f),new Vector3(side*.46f,.31f,0),new Vector3(side*.45f,.49f,0)};
                Tube(transform,"Curved reindeer main antler",main,.048f,antlerMaterial,12);
                Tube(transform,"Outer reindeer antler branch",new[]{main[1],new Vector3(side*.62f,.24f,0),new Vector3(side*.67f,.39f,.01f)},.040f,antlerMaterial,12);
                Tube(transform,"Inner reindeer antler branch",new[]{main[2],new Vector3(side*.27f,.40f,0),new Vector3(side*.25f,.52f,.01f)},.036f,antlerMaterial,12);
                // A sphere caps the free end of each of the three antler tubes; the two literal
                // points repeat the branch endpoints above.
                foreach(Vector3 tip in new[]{main[3],new Vector3(side*.67f,.39f,.01f),new Vector3(side*.25f,.52f,.01f)})Sphere(transform,"Rounded antler tip",tip,Vector3.one*.090f,antlerMaterial);
            }
        }
        /// <summary>
        /// For each ear-spring transform on the owning character, builds a pocket group matching
        /// the ear's position, rotation and local scale, fills it with enlarged cloth copies of the
        /// ear meshes, and sews a ring at its base. Each pocket and ear pair is appended to the two
        /// lists that LateUpdate reads. Nothing is added when no character is found.
        /// </summary>
        void CoverOriginalEars(Material cloth)
        {
            Chiikawa3DCharacter character=GetComponentInParent<Chiikawa3DCharacter>();
            if(!character)return;
            foreach(Transform ear in character.GetComponentsInChildren<Transform>(true))
            {
                if(ear.name!="Left ear spring"&&ear.name!="Right ear spring")continue;
                Transform pocket=Group(transform,"Sewn cloth pocket over "+ear.name,transform.InverseTransformPoint(ear.position));
                pocket.rotation=ear.rotation;pocket.localScale=ear.localScale;coveredEarRoots.Add(pocket);coveredEarTargets.Add(ear);
                foreach(MeshFilter meshFilter in ear.GetComponentsInChildren<MeshFilter>(true))
                {
                    // Meshes whose name contains "contour", in any letter case, are not copied.
                    if(meshFilter.name.IndexOf("contour",StringComparison.OrdinalIgnoreCase)>=0)continue;
                    Mesh source=meshFilter.sharedMesh;if(!source||!source.isReadable)continue;
                    // The copy keeps the source's submeshes and other data; only the vertex
                    // positions are replaced below.
                    Mesh copied=Own(UnityEngine.Object.Instantiate(source));copied.name="Padded opaque ear fabric · "+meshFilter.name;Vector3[] vertices=source.vertices;
                    // Vertices go from mesh-local to world to ear-local, then grow 13%, 10% and
                    // 16% on X, Y and Z so the cloth surrounds the ear. Normals and bounds are
                    // recomputed for the new positions.
                    for(int i=0;i<vertices.Length;i++)vertices[i]=Vector3.Scale(ear.InverseTransformPoint(meshFilter.transform.TransformPoint(vertices[i])),new Vector3(1.13f,1.10f,1.16f));
                    copied.vertices=vertices;copied.RecalculateNormals();copied.RecalculateBounds();
                    GameObject coveredEar=new GameObject("Solid tailored ear pocket");coveredEar.transform.SetParent(pocket,false);coveredEar.AddComponent<MeshFilter>().sharedMesh=copied;
                    // One cloth entry per submesh, so every submesh of the copy draws in the hood
                    // cloth.
                    MeshRenderer renderer=coveredEar.AddComponent<MeshRenderer>();Material[] materials=new Material[copied.subMeshCount];for(int i=0;i<materials.Length;i++)materials[i]=cloth;renderer.sharedMaterials=materials;
                }
                var ring=new List<Vector3>();Bounds bounds=default;bool hasBounds=false;
                // Bounds of the copied meshes in pocket space; each copy is parented at identity
                // under the pocket. If nothing was copied, the ring is skipped.
                foreach(MeshFilter filter in pocket.GetComponentsInChildren<MeshFilter>())foreach(Vector3 v in filter.sharedMesh.vertices)if(!hasBounds){bounds=new Bounds(v,Vector3.zero);hasBounds=true;}else bounds.Encapsulate(v);
                if(!hasBounds)continue;
                // 49-point closed oval at 92% of the pocket's X and Z extents, 0.025 above its
                // lowest point, where the pocket meets the hood.
                for(int i=0;i<=48;i++){float a=i*Mathf.PI*2f/48f;ring.Add(new Vector3(bounds.center.x+Mathf.Cos(a)*bounds.extents.x*.92f,bounds.min.y+.025f,bounds.center.z+Mathf.Sin(a)*bounds.extents.z*.92f));}
                Tube(pocket,"Ear pocket sewn attachment",ring,.005f,thread,7);
            }
        }
        /// <summary>
        /// Every frame, copies the world position, world rotation and local scale of each ear onto
        /// its pocket so the pockets follow the ears. LateUpdate runs after Update, so ear poses
        /// set there are already applied. Pairs where either side has been destroyed are skipped.
        /// </summary>
        void LateUpdate()
        {
            for(int i=0;i<coveredEarRoots.Count;i++)if(coveredEarRoots[i]&&coveredEarTargets[i]){coveredEarRoots[i].position=coveredEarTargets[i].position;coveredEarRoots[i].rotation=coveredEarTargets[i].rotation;coveredEarRoots[i].localScale=coveredEarTargets[i].localScale;}
        }
        /// <summary>
        /// Parallel lists: entry i of coveredEarRoots is the pocket built for entry i of
        /// coveredEarTargets, and both are appended together only in CoverOriginalEars.
        /// </summary>
        readonly List<Transform> coveredEarRoots=new List<Transform>(), coveredEarTargets=new List<Transform>();
    }
}
