/*
 * Builds a procedural weapon model for an equipment item. Build creates a holder GameObject under
 * the given parent, attaches this component, stores the holder as root and creates the shared
 * materials. It then picks one of twelve builder methods from the item's rarity and variant. Each
 * builder assembles the weapon from reusable shapes (a handle, tubes along straight, Bezier or
 * circular paths, ribbons, leaves, gems, stars, hearts, blades and a crescent), all parented to
 * root, with the grip around the origin and the head rising along +Y. Hand-built meshes pass their
 * triangle lists through Outward before reaching MeshObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChiikawaAdventure
{
    /// <summary>
    /// Handcrafted weapon sculpture library.
    /// One complete high-detail hero for each weapon tier and style.
    /// </summary>
    public sealed class ChiikawaWeaponModel : ChiikawaGearPiece
    {
        /// <summary>
        /// Shared materials assigned by Palette. Every builder reads these fields, so they stay
        /// null until Palette has run.
        /// </summary>
        Material cocoa, cream, wood, darkWood, leather, pink, rose, green, mint;
        Material blue, navy, violet, gold, goldLight, silver, steelLight, steelDark, red;
        /// <summary>
        /// Parent transform of every generated part, set by Build before any shape is created.
        /// </summary>
        Transform root;

        public static ChiikawaWeaponModel Build(Transform parent, EquipmentItem item)
        {
            // A null item gives the holder a fixed default name, and rarity and variant both fall
            // back to 0, so the result is BearClub.
            var holder = new GameObject(item != null ? item.Name : "기본 곰돌이봉");
            holder.transform.SetParent(parent, false);
            var model = holder.AddComponent<ChiikawaWeaponModel>();
            model.root = holder.transform;
            model.Palette();
            // The rarity enum is taken as its integer value; variant is clamped to 0–2 so each
            // rarity owns exactly three slots.
            int rarity = item != null ? (int)item.Rarity : 0;
            int variant = item != null ? Mathf.Clamp(item.Variant, 0, 2) : 0;
            // Example: rarity 2 and variant 1 give 2 * 3 + 1 = 7, which selects ForestSword. A
            // variant of 5 clamps to 2, so rarity 1 gives id 5, RamenLadle.
            int id = rarity * 3 + variant;
            switch (id)
            {
                case 0: model.BearClub(); break;       // Common: little carved teddy bear club
                case 1: model.WoodTrident(); break;    // Common: carved wooden three-tine trident
                case 2: model.BristleBroom(); break;   // Common: woven straw broom

                case 3: model.BlossomStaff(); break;   // Rare: cherry blossom ribbon staff
                case 4: model.BlueSword(); break;      // Rare: blue fantasy sword with jewelled guard
                case 5: model.RamenLadle(); break;     // Rare: hollow, bent silver ramen ladle

                case 6: model.StarSpear(); break;      // Epic: star-topped star-charm spear
                case 7: model.ForestSword(); break;    // Epic: natural branch-guard greatsword
                case 8: model.CloudHammer(); break;    // Epic: padded cloud ribbon hammer

                case 9: model.RoyalSword(); break;     // Legendary: ornate winged royal sword
                case 10: model.RainbowTrident(); break;// Legendary: crown trident with pastel arcs
                // Catches id 11 and also any id outside 0–10, such as a rarity value above 3 or a
                // negative one.
                default: model.GalaxyStaff(); break;   // Legendary: cosmic orb staff
            }
            return model;
        }

        /// <summary>
        /// Creates one set of materials per model instance. Build calls this after root is set and
        /// before the selected builder, which depends on these fields being assigned.
        /// </summary>
        void Palette()
        {
            cocoa = Fabric("Warm cocoa detail", new Color(.25f, .14f, .085f), .2f);
            cream = Fabric("Warm ivory", new Color(1f, .95f, .84f), .32f);
            wood = Fabric("Honey carved wood", new Color(.67f, .41f, .22f), .27f);
            darkWood = Fabric("Dark wooden grain", new Color(.36f, .2f, .11f), .22f);
            leather = Fabric("Saddle leather", new Color(.43f, .25f, .16f), .18f);
            pink = Fabric("Soft strawberry", new Color(1f, .66f, .76f), .35f);
            rose = Fabric("Deep rose enamel", new Color(.83f, .29f, .47f), .45f, .15f);
            green = Fabric("Forest green enamel", new Color(.2f, .47f, .31f), .45f, .3f);
            mint = Fabric("Jade leaf highlight", new Color(.56f, .85f, .61f), .52f, .22f);
            blue = Fabric("Sky blue enamel", new Color(.27f, .61f, .87f), .57f, .36f);
            navy = Fabric("Midnight leather", new Color(.15f, .24f, .4f), .22f);
            violet = Fabric("Royal violet", new Color(.47f, .3f, .69f), .46f, .23f);
            gold = Fabric("Warm brushed gold", new Color(.92f, .64f, .23f), .55f, .72f);
            goldLight = Fabric("Gold edge highlight", new Color(1f, .85f, .48f), .6f, .65f);
            silver = Fabric("Tempered silver", new Color(.66f, .79f, .88f), .66f, .77f);
            steelLight = Fabric("Steel bevel light", new Color(.88f, .96f, 1f), .71f, .64f);
            steelDark = Fabric("Steel bevel shade", new Color(.32f, .46f, .59f), .58f, .7f);
            red = Fabric("Ruby enamel", new Color(.89f, .25f, .37f), .64f, .45f);
        }

        // Core sculpted parts are reused by many complete weapons.
        void Rod(string name, Vector3 a, Vector3 b, float radius, Material material)
        {
            // Straight segment: a two-point path handed to Tube with the same last argument, 12,
            // that Curve uses.
            Tube(root, name, new[] { a, b }, radius, material, 12);
        }

        /// <summary>
        /// Samples a cubic Bezier at 21 points, t = 0, 0.05 … 1, and tubes the polyline. The tube
        /// starts exactly at a and ends at d; b and c only pull the path toward themselves. At t =
        /// 0.5 the point is (a + 3b + 3c + d) / 8.
        /// </summary>
        void Curve(string name, Vector3 a, Vector3 b, Vector3 c, Vector3 d, float radius, Material material)
        {
            var points = new List<Vector3>();
            for (int i = 0; i <= 20; i++)
            {
                float t = i / 20f;
                float u = 1f - t;
                points.Add(u * u * u * a + 3f * u * u * t * b + 3f * u * t * t * c + t * t * t * d);
            }
            Tube(root, name, points, radius, material, 12);
        }

        /// <summary>
        /// Traces a circle of the given radius in the local XZ plane and applies rotation before
        /// offsetting by center. Identity gives a horizontal band around the Y axis; Euler(90, 0,
        /// 0) stands it upright facing Z. Point 40 repeats point 0 at angle 2π, so the tube path
        /// closes.
        /// </summary>
        void Ring(string name, Vector3 center, float radius, float thickness, Material material, Quaternion rotation)
        {
            var points = new List<Vector3>();
            for (int i = 0; i <= 40; i++)
            {
                float angle = i * Mathf.PI * 2f / 40f;
                points.Add(center + rotation * new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius));
            }
            Tube(root, name, points, thickness, material, 10);
        }

        /// <summary>
        /// Shared grip used by every weapon. top sets the height where the shaft profile ends, and
        /// the final point at x = 0 sits 0.025 above it to close the cap. metalBands switches the
        /// binding to goldLight and the ferrules to gold instead of darkWood and wood.
        /// </summary>
        void Handle(Material shaft, Material grip, float top = .78f, bool metalBands = false)
        {
            Lathe(root, "Turned shaft", new[] {
                new Vector2(0f,-.18f), new Vector2(.036f,-.17f), new Vector2(.04f,-.12f),
                new Vector2(.032f,.38f), new Vector2(.029f,top), new Vector2(0f,top+.025f) }, shaft, 24, false);
            // The grip profile spans y −0.12 to 0.31, the same heights where the two ferrule rings
            // are placed below.
            Lathe(root, "Rounded hand grip", new[] {
                new Vector2(.037f,-.12f), new Vector2(.048f,-.09f), new Vector2(.046f,.27f), new Vector2(.038f,.31f) }, grip, 24, false);
            var spiral = new List<Vector3>();
            // 73 samples with the angle running to 10π give five full turns from y −0.075 to 0.27,
            // at radius 0.047 so the binding sits on the grip surface, whose profile radius is
            // 0.046–0.048.
            for (int i = 0; i <= 72; i++) { float f = i / 72f, a = f * Mathf.PI * 10f; spiral.Add(new Vector3(Mathf.Cos(a) * .047f, Mathf.Lerp(-.075f, .27f, f), Mathf.Sin(a) * .047f)); }
            Tube(root, "Actual spiral grip binding", spiral, .006f, metalBands ? goldLight : darkWood, 8);
            Ring("Pommel ferrule", new Vector3(0f, -.12f, 0f), .042f, .009f, metalBands ? gold : wood, Quaternion.identity);
            Ring("Upper ferrule", new Vector3(0f, .31f, 0f), .039f, .009f, metalBands ? gold : wood, Quaternion.identity);
        }

        /// <summary>
        /// Bow made of a knot and two mirrored halves (side −1 and +1). scale multiplies every
        /// offset, size and tail radius, so the whole bow grows or shrinks around at.
        /// </summary>
        void Ribbon(Vector3 at, Material material, float scale = 1f)
        {
            Sphere(root, "Ribbon knot", at, new Vector3(.07f, .065f, .05f) * scale, material, false);
            for (int side = -1; side <= 1; side += 2)
            {
                // Each loop tilts by side * 22 degrees, so the two loops lean in opposite
                // directions.
                Sphere(root, "Rounded bow loop", at + new Vector3(side * .075f, .016f, 0f) * scale, new Vector3(.13f, .075f, .035f) * scale, material, false).transform.localRotation = Quaternion.Euler(0f, 0f, side * 22f);
                Curve("Hanging cloth ribbon", at + new Vector3(side * .02f, -.01f, 0f) * scale, at + new Vector3(side * .04f, -.07f, .015f) * scale, at + new Vector3(side * .12f, -.11f, .015f) * scale, at + new Vector3(side * .09f, -.17f, 0f) * scale, .014f * scale, material);
            }
        }

        /// <summary>
        /// Teddy-bear head on a short shaft (top 0.65); the body sphere at y 0.66 covers the shaft
        /// end.
        /// </summary>
        void BearClub()
        {
            Handle(wood, leather, .65f);
            Sphere(root, "Little bear body", new Vector3(0f,.66f,0f), new Vector3(.26f,.29f,.2f), wood, true);
            Sphere(root, "Bear head", new Vector3(0f,.9f,0f), new Vector3(.46f,.46f,.25f), wood, true);
            for (int side = -1; side <= 1; side += 2)
            {
                Sphere(root, "Round teddy ear", new Vector3(side*.165f,1.075f,-.005f), new Vector3(.15f,.16f,.13f), wood, true);
                Sphere(root, "Teddy inner ear", new Vector3(side*.165f,1.075f,.063f), new Vector3(.082f,.084f,.018f), cream, false);
                Sphere(root, "Small teddy paw", new Vector3(side*.185f,.72f,-.005f), new Vector3(.15f,.18f,.13f), wood, true);
                Sphere(root, "Small teddy foot", new Vector3(side*.095f,.535f,.025f), new Vector3(.135f,.13f,.15f), wood, true);
                Sphere(root, "Tiny bear eye", new Vector3(side*.075f,.94f,.126f), new Vector3(.031f,.039f,.017f), cocoa, false);
            }
            Sphere(root, "Cream muzzle", new Vector3(0f,.845f,.131f), new Vector3(.18f,.145f,.034f), cream, false);
            Sphere(root, "Teddy nose", new Vector3(0f,.867f,.153f), new Vector3(.038f,.03f,.019f), cocoa, false);
            Curve("Tiny teddy smile", new Vector3(-.036f,.833f,.152f), new Vector3(-.025f,.812f,.154f), new Vector3(.025f,.812f,.154f), new Vector3(.036f,.833f,.152f), .007f, cocoa);
            Ribbon(new Vector3(0f,.51f,.12f), pink, .62f);
        }

        void WoodTrident()
        {
            Handle(wood, leather, .96f);
            // Outer tines start at the shaft at y 0.77 and end at x ±0.2, y 1.2, the same spots
            // where the rounded tips for i = ±1 are placed.
            for (int side = -1; side <= 1; side += 2) Curve("Carved outward curled tine", new Vector3(0f,.77f,0f), new Vector3(side*.28f,.78f,0f), new Vector3(side*.26f,1.06f,0f), new Vector3(side*.2f,1.2f,.01f), .035f, wood);
            Rod("Central tapered wooden tine", new Vector3(0f,.83f,0f), new Vector3(0f,1.245f,0f), .033f, wood);
            // Three separately shaped tine tips.
            for (int i = -1; i <= 1; i++) Sphere(root, "Polished rounded tine tip", new Vector3(i * .2f, i == 0 ? 1.245f : 1.2f, .01f), new Vector3(.063f,.09f,.062f), wood, false);
            // Three binding rings stacked 0.045 apart at y 0.6, 0.645 and 0.69.
            for (int i = 0; i < 3; i++) Ring("Carved neck binding", new Vector3(0f,.6f+i*.045f,0f), .036f, .009f, cream, Quaternion.identity);
        }

        void BristleBroom()
        {
            Handle(wood, leather, .86f);
            // Solid gathering/binding shared by all bristles.
            Lathe(root, "Rounded natural straw bundle", new[] { new Vector2(.06f,.7f), new Vector2(.1f,.75f), new Vector2(.16f,.91f), new Vector2(.28f,1.12f), new Vector2(.27f,1.16f), new Vector2(0f,1.17f) }, wood, 40, false).transform.localScale = new Vector3(1f, 1f, .39f);
            // bristle colours only the binding rings; the fibers alternate between highlight and
            // darkWood.
            var bristle = Fabric("Warm ochre bristles", new Color(.76f,.53f,.29f), .24f);
            var highlight = Fabric("Golden straw fibers", new Color(.9f,.72f,.43f), .2f);
            // Individually curved fibers fanning out from the binding.
            for (int i = 0; i < 19; i++)
            {
                // half runs from −1 at i = 0 through 0 at i = 9 to 1 at i = 18, spreading the 19
                // fibers symmetrically; the centre fiber stays straight in x.
                float half = (i - 9) / 9f;
                // The tip height wobbles by sin(i * 2.4) * 0.013 so the fiber ends are uneven;
                // every third fiber (i = 0, 3, 6 …) uses darkWood.
                Curve("Individual curved broom fiber", new Vector3(half*.046f,.745f,.04f), new Vector3(half*.11f,.88f,.06f), new Vector3(half*.22f,1.04f,.085f), new Vector3(half*.275f,1.15f+Mathf.Sin(i*2.4f)*.013f,.081f), .008f, i % 3 == 0 ? darkWood : highlight);
            }
            // Rings widen with height (radius 0.094, 0.101, 0.108 at y 0.755, 0.787, 0.819) to
            // follow the flaring bundle.
            for (int i = 0; i < 3; i++) Ring("Woven straw binding", new Vector3(0f,.755f+i*.032f,0f), .094f + i*.007f, .014f, bristle, Quaternion.identity);
        }

        void BlossomStaff()
        {
            Handle(cream, rose, .85f);
            Ribbon(new Vector3(0f,.65f,.075f), pink, .85f);
            // Dimensional petals with depth, notches and raised leaf veins.
            for (int i = 0; i < 5; i++)
            {
                // Petals sit 72° apart on a circle of radius 0.14 around (0, 0.99), starting
                // straight up at angle 0 and proceeding clockwise because x uses sin and y uses
                // cos.
                float angle = i * Mathf.PI * 2f / 5f;
                var petal = Sphere(root, "Sculpted cherry blossom petal", new Vector3(Mathf.Sin(angle) * .14f, .99f + Mathf.Cos(angle) * .14f, .015f), new Vector3(.2f,.27f,.1f), pink, false);
                // Rotating by −angle about Z turns each petal's long axis to point outward from
                // the blossom centre.
                petal.transform.localRotation = Quaternion.Euler(0f,0f,-angle*Mathf.Rad2Deg);
                // The darker notch sits farther out, at radius 0.24, on the same spoke as its
                // petal.
                Sphere(root, "Petal tip notch", new Vector3(Mathf.Sin(angle) * .24f, .99f + Mathf.Cos(angle) * .24f, .045f), new Vector3(.065f,.065f,.032f), rose, false);
            }
            Sphere(root, "Golden blossom center", new Vector3(0f,.99f,.08f), new Vector3(.13f,.13f,.065f), goldLight, false);
            Leaf(new Vector3(.12f,.78f,0f), new Vector3(.24f,.1f,.08f), -45f, mint);
        }

        void BlueSword()
        {
            Handle(steelDark, navy, .47f, true);
            // Blade sections are (x centre, y height, half-width); the last one has half-width 0,
            // so it closes to a point at the tip.
            Blade(new List<Vector3> { new Vector3(0f,.45f,.095f), new Vector3(0f,.99f,.093f), new Vector3(0f,1.245f,0f) }, silver, steelLight, .041f);
            for (int side = -1; side <= 1; side += 2) Curve("Swept blue sword guard", new Vector3(0f,.43f,0f), new Vector3(side*.16f,.43f,.01f), new Vector3(side*.22f,.48f,.01f), new Vector3(side*.24f,.44f,0f), .03f, gold);
            Gem(new Vector3(0f,.435f,.065f), .08f, .1f, .055f, blue);
            Sphere(root, "Rounded blue pommel", new Vector3(0f,-.17f,0f), new Vector3(.1f,.11f,.1f), blue, false);
        }

        void RamenLadle()
        {
            Handle(wood, leather, .8f);
            // Open bowl rim and deep walls from one lathed body.
            Curve("Bent silver ladle neck", new Vector3(0f,.67f,0f), new Vector3(0f,.83f,-.09f), new Vector3(0f,.85f,-.11f), new Vector3(0f,.94f,-.1f), .03f, silver);
            // Lathe profile with an outer wall from the bottom (−0.155) to the rim (0.225) and an
            // inner wall back down to −0.125, giving the bowl real wall thickness.
            var bowl = Lathe(root, "Deep hollow soup ladle", new[] {
                new Vector2(0f,-.155f), new Vector2(.08f,-.14f), new Vector2(.17f,-.1f), new Vector2(.225f,-.015f),
                new Vector2(.225f,.015f), new Vector2(.195f,.015f), new Vector2(.15f,-.075f), new Vector2(.07f,-.12f), new Vector2(0f,-.125f) }, silver, 48, false);
            // The bowl is moved to the top of the bent neck and rotated 90° about X; the rim ring
            // below uses the same rotation and a slightly smaller radius (0.218 against 0.225).
            bowl.transform.localPosition = new Vector3(0f,1.01f,.04f); bowl.transform.localRotation = Quaternion.Euler(90f,0f,0f);
            Ring("Rolled silver ladle rim", new Vector3(0f,1.01f,.052f), .218f, .016f, steelLight, Quaternion.Euler(90f,0f,0f));
            Ring("Leather hanging loop", new Vector3(0f,-.205f,0f), .058f, .01f, leather, Quaternion.Euler(90f,0f,0f));
        }

        void StarSpear()
        {
            Handle(violet, navy, .98f, true);
            Star(new Vector3(0f,1.005f,0f), .27f, .12f, .07f, goldLight);
            Gem(new Vector3(0f,1.005f,.072f), .085f, .11f, .055f, blue);
            // Charm hangs from a small loop; the chain ends at y 0.39, and the star's upper tip
            // (0.35 + 0.06) overlaps it so the parts look joined.
            Ring("Small star charm loop", new Vector3(.09f,.56f,.035f), .035f, .008f, gold, Quaternion.Euler(90f,0f,0f));
            Rod("Star charm chain", new Vector3(.12f,.54f,.035f), new Vector3(.17f,.39f,.035f), .009f, gold);
            Star(new Vector3(.17f,.35f,.035f), .06f, .027f, .025f, goldLight);
        }

        void ForestSword()
        {
            Handle(wood, green, .48f, true);
            // Section centres drift from x 0 to 0.1 while the half-widths go 0.08, 0.16, 0.12, 0,
            // giving a leaf-shaped blade that bends sideways toward its tip.
            Blade(new List<Vector3> { new Vector3(0f,.44f,.08f), new Vector3(.015f,.72f,.16f), new Vector3(.05f,1f,.12f), new Vector3(.1f,1.27f,0f) }, green, mint, .047f);
            for (int side = -1; side <= 1; side += 2)
            {
                Curve("Natural branch guard", new Vector3(0f,.44f,0f), new Vector3(side*.12f,.43f,0f), new Vector3(side*.19f,.51f,0f), new Vector3(side*.24f,.53f,0f), .028f, gold);
                Leaf(new Vector3(side*.21f,.53f,.015f), new Vector3(.19f,.085f,.07f), side*35f, mint);
            }
            Gem(new Vector3(0f,.45f,.067f), .07f, .105f, .045f, goldLight);
        }

        void CloudHammer()
        {
            Handle(cream, violet, .94f, true);
            // Three overlapping lobes share a solid center; the face pads are separate real lobes.
            Sphere(root, "Soft cloud center", new Vector3(0f,.99f,0f), new Vector3(.55f,.32f,.3f), cream, false);
            // Top lobes at x −0.19, 0 and 0.19; the outer two sit 0.04 lower to round the cloud's
            // silhouette.
            for (int i = -1; i <= 1; i++) Sphere(root, "Rounded cloud top lobe", new Vector3(i*.19f,1.095f-(i==0?0:.04f),0f), new Vector3(.29f,.29f,.28f), cream, false);
            for (int i = -1; i <= 1; i++) Sphere(root, "Rounded cloud bottom lobe", new Vector3(i*.19f,.91f,0f), new Vector3(.27f,.2f,.27f), cream, false);
            Sphere(root, "Blue padded hammer face", new Vector3(-.36f,.99f,0f), new Vector3(.13f,.28f,.29f), blue, false);
            Sphere(root, "Blue padded hammer face", new Vector3(.36f,.99f,0f), new Vector3(.13f,.28f,.29f), blue, false);
            Heart(new Vector3(0f,.99f,.162f), .07f, pink);
            Ribbon(new Vector3(0f,.69f,.05f), blue, .7f);
        }

        void RoyalSword()
        {
            Handle(gold, violet, .48f, true);
            Blade(new List<Vector3> { new Vector3(0f,.44f,.1f), new Vector3(0f,.92f,.13f), new Vector3(0f,1.27f,0f) }, gold, goldLight, .047f);
            for (int side = -1; side <= 1; side += 2)
            {
                Curve("Sculpted royal wing guard", new Vector3(0f,.45f,0f), new Vector3(side*.17f,.39f,0f), new Vector3(side*.28f,.48f,0f), new Vector3(side*.28f,.57f,0f), .032f, goldLight);
                Leaf(new Vector3(side*.17f,.48f,0f), new Vector3(.19f,.095f,.07f), side*34f, gold);
            }
            Heart(new Vector3(0f,.455f,.075f), .075f, red);
            Gem(new Vector3(0f,.85f,.056f), .05f, .13f, .026f, cream);
            Sphere(root, "Royal pommel", new Vector3(0f,-.18f,0f), new Vector3(.12f,.13f,.11f), gold, false);
            Gem(new Vector3(0f,-.18f,.06f), .04f, .05f, .03f, red);
        }

        void RainbowTrident()
        {
            Handle(cream, blue, .94f, true);
            for (int side=-1; side<=1; side+=2) Curve("Royal curved trident arm", new Vector3(0f,.77f,0f), new Vector3(side*.26f,.74f,0f), new Vector3(side*.25f,1.06f,0f), new Vector3(side*.23f,1.18f,0f), .033f, gold);
            Rod("Royal middle tine", new Vector3(0f,.8f,0f), new Vector3(0f,1.2f,0f), .032f, gold);
            // Each gem caps a tine end: the arms end at x ±0.23, y 1.18, and the middle rod ends
            // at 1.2.
            Gem(new Vector3(-.23f,1.17f,0f), .068f, .14f, .05f, rose); Gem(new Vector3(0f,1.23f,0f), .074f, .17f, .053f, mint); Gem(new Vector3(.23f,1.17f,0f), .068f, .14f, .05f, blue);
            // Separate layered enamel arcs for individual pastel bands.
            var colors = new[] { rose, goldLight, mint, blue, violet };
            for (int band = 0; band < colors.Length; band++)
            {
                // Five concentric half circles centred at (0, 0.75), radius 0.12 up to 0.2 in
                // steps of 0.02; 19 samples cover angles 0 to π, so each arc opens downward.
                var arc = new List<Vector3>(); float radius = .12f + band * .02f;
                for (int i=0;i<=18;i++){float a=Mathf.PI*i/18f; arc.Add(new Vector3(Mathf.Cos(a)*radius,.75f+Mathf.Sin(a)*radius,.065f));}
                Tube(root,"Individual rainbow enamel arc",arc,.009f,colors[band],8);
            }
            Ribbon(new Vector3(0f,.56f,.07f), violet, .65f);
        }

        void GalaxyStaff()
        {
            Handle(navy, violet, .94f, true);
            // The orb is centred 0.085 to the right of the shaft axis.
            Sphere(root, "Luminous galaxy orb", new Vector3(.085f,1.01f,0f), new Vector3(.28f,.28f,.28f), blue, false);
            Sphere(root, "Orb's soft reflected light", new Vector3(.035f,1.065f,.122f), new Vector3(.07f,.09f,.025f), cream, false);
            // The crescent's arcs cover 60°–300°, so it bulges toward −x and opens toward +x, the
            // side the orb is shifted to.
            Crescent(new Vector3(-.05f,1.02f,0f), goldLight);
            Ring("Tilted orbital ring", new Vector3(.08f,1.015f,0f), .205f, .012f, gold, Quaternion.Euler(63f,20f,18f));
            Star(new Vector3(.22f,1.23f,.025f), .09f, .04f, .034f, goldLight);
            Star(new Vector3(-.2f,.79f,.06f), .055f, .024f, .025f, goldLight);
            Ribbon(new Vector3(0f,.64f,.065f), violet, .7f);
        }

        void Leaf(Vector3 position, Vector3 size, float angle, Material material)
        {
            var leaf = Sphere(root, "Dimensional sculpted leaf", position, size, material, false);
            leaf.transform.localRotation = Quaternion.Euler(0f,0f,angle);
            // The vein runs along the leaf's rotated X axis over 36% of its width on each side of
            // the centre, lifted by half the leaf depth onto its front face.
            Vector3 along = Quaternion.Euler(0f,0f,angle) * new Vector3(size.x * .36f,0f,0f);
            Tube(root, "Raised leaf vein", new[] { position - along + Vector3.forward*size.z*.5f, position + along + Vector3.forward*size.z*.5f }, .005f, goldLight, 6);
        }

        void Gem(Vector3 at,float width,float height,float depth,Material material)
        {
            // Six points: left, top, right and bottom around at, plus front and back apexes. The
            // eight triangles fan the four outline edges to the front apex (index 4) and to the
            // back apex (index 5), forming a double pyramid.
            var p=new[]{at+new Vector3(-width,0,0),at+new Vector3(0,height,0),at+new Vector3(width,0,0),at+new Vector3(0,-height,0),at+new Vector3(0,0,depth),at+new Vector3(0,0,-depth)};
            MeshObject("Faceted gemstone",root,p,Outward(new[]{0,1,4,1,2,4,2,3,4,3,0,4,1,0,5,2,1,5,3,2,5,0,3,5}),material,false);
        }

        void Star(Vector3 at,float outer,float inner,float depth,Material material)
        {
            // Ten outline points alternate outer radius (even i) and inner radius (odd i), 36°
            // apart, starting at the top. For example, i = 0 puts a tip at (0, outer) and i = 1 an
            // inner corner at 54°.
            var p=new List<Vector2>(); for(int i=0;i<10;i++){float a=Mathf.PI/2f-i*Mathf.PI/5f,r=i%2==0?outer:inner;p.Add(new Vector2(Mathf.Cos(a)*r,Mathf.Sin(a)*r));}
            Extrude("Bevelled five-point star",at,p,depth,material);
        }

        void Heart(Vector3 at,float size,Material material)
        {
            Sphere(root,"Heart left lobe",at+new Vector3(-size*.36f,size*.22f,0),new Vector3(size,size,.06f),material,false);
            Sphere(root,"Heart right lobe",at+new Vector3(size*.36f,size*.22f,0),new Vector3(size,size,.06f),material,false);
            // The triangle's top edge sits just above at, under the two lobes, and its point
            // reaches 0.85 * size below to form the heart's tip.
            Extrude("Heart tapered base",at,new[]{new Vector2(-size*.78f,size*.1f),new Vector2(size*.78f,size*.1f),new Vector2(0,-size*.85f)},.05f,material);
        }

        void Extrude(string name,Vector3 at,IList<Vector2> polygon,float depth,Material material)
        {
            var v=new List<Vector3>();var t=new List<int>();int n=polygon.Count;
            // Indices 0..n−1 are the outline on the front face (+depth/2) and n..2n−1 the same
            // outline on the back face (−depth/2).
            for(int side=0;side<2;side++)foreach(var p in polygon)v.Add(at+new Vector3(p.x,p.y,(side==0?1:-1)*depth*.5f));
            // Index 2n is a front centre pushed to 0.68 * depth, beyond the front face, so the
            // front fan forms a shallow raised bevel; index 2n+1 is a flat back centre.
            v.Add(at+Vector3.forward*depth*.68f);v.Add(at-Vector3.forward*depth*.5f);
            // Each outline edge i → j adds a front fan triangle, a back fan triangle and two side
            // triangles. The fans only cover the shape correctly when every outline point can be
            // seen from at, which holds for the star and the heart's triangle.
            for(int i=0;i<n;i++){int j=(i+1)%n;t.AddRange(new[]{2*n,i,j,2*n+1,n+j,n+i,i,n+i,j,j,n+i,n+j});}
            MeshObject(name,root,v,Outward(t),material,false);
        }

        void Blade(IList<Vector3> sections,Material material,Material highlight,float thickness)
        {
            var v=new List<Vector3>();var t=new List<int>();
            // Four vertices per section: left edge, front ridge (+thickness), right edge and back
            // ridge (−thickness). A section with half-width 0 also collapses the ridges to 0.
            for(int s=0;s<sections.Count;s++){var p=sections[s];float z=p.z > 0?thickness:0f;v.Add(new Vector3(p.x-p.z,p.y,0));v.Add(new Vector3(p.x,p.y,z));v.Add(new Vector3(p.x+p.z,p.y,0));v.Add(new Vector3(p.x,p.y,-z));}
            // Joins each section to the next with four quads, using k and (k + 1) % 4 so the last
            // face wraps from the back ridge to the left edge.
            for(int s=0;s<sections.Count-1;s++)for(int k=0;k<4;k++){int a=s*4+k,b=s*4+(k+1)%4,c=a+4,d=b+4;t.AddRange(new[]{a,c,b,b,c,d});}
            MeshObject("Solid diamond-section bevelled blade",root,v,Outward(t),material,false);
            // A broad centre highlight strip along the front bevel.
            var h=new List<Vector3>();var ht=new List<int>();
            // Copies the left edge and front ridge of each pair of neighbouring sections and
            // nudges them 0.0015 toward +Z, so the highlight lies just above that bevel face.
            for(int s=0;s<sections.Count-1;s++){int a=s*4,b=(s+1)*4;int i=h.Count;h.Add(v[a]+Vector3.forward*.0015f);h.Add(v[a+1]+Vector3.forward*.0015f);h.Add(v[b]+Vector3.forward*.0015f);h.Add(v[b+1]+Vector3.forward*.0015f);ht.AddRange(new[]{i,i+2,i+1,i+1,i+2,i+3});}
            MeshObject("Broad polished bevel highlight",root,h,Outward(ht),highlight,false);
        }

        void Crescent(Vector3 at,Material material)
        {
            var v=new List<Vector3>();var t=new List<int>();
            for(int front=0;front<2;front++){
                for(int i=0;i<=32;i++){
                    // Outer arc: radius 0.26 about at, 60° to 300°. Inner arc: radius 0.226 about
                    // a centre shifted 0.11 to the right, 85° to 275°. The gap between them forms
                    // the crescent band.
                    float u=i/32f,outerAngle=Mathf.Lerp(60,300,u)*Mathf.Deg2Rad,innerAngle=Mathf.Lerp(85,275,u)*Mathf.Deg2Rad;
                    float z=front==0?.045f:-.045f;
                    v.Add(at+new Vector3(Mathf.Cos(outerAngle)*.26f,Mathf.Sin(outerAngle)*.26f,z));
                    v.Add(at+new Vector3(.11f+Mathf.Cos(innerAngle)*.226f,Mathf.Sin(innerAngle)*.226f,z));
                }
            }
            // 33 pairs (outer, inner) per face give 66 vertices, so adding n moves from a front
            // vertex to its back twin.
            int n=66;
            for(int i=0;i<32;i++){
                int a=i*2;
                // Per step: a front quad, a back quad with reversed order, an outer side quad
                // joining the outer vertices a and a+2 to their back twins, and an inner side quad
                // through a+1 and a+3.
                t.AddRange(new[]{a,a+1,a+2,a+1,a+3,a+2,a+n,a+2+n,a+1+n,a+1+n,a+2+n,a+3+n,a,a+2,a+n,a+n,a+2,a+2+n,a+1,a+1+n,a+3,a+3,a+1+n,a+3+n});
            }
            MeshObject("Solid crescent moon with true open center",root,v,Outward(t),material,false);
        }

        static int[] Outward(IList<int> triangles)
        {
            var output=new int[triangles.Count];
            // Swaps the second and third index of each triangle, reversing every triangle's
            // winding. The list length must be a multiple of three, and every caller builds its
            // list in triples.
            for(int i=0;i<triangles.Count;i+=3){output[i]=triangles[i];output[i+1]=triangles[i+2];output[i+2]=triangles[i+1];}
            return output;
        }
    }
}
