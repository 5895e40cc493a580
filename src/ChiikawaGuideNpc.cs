/*
 * Builds a clickable armoured guide figure out of primitive parts, then a screen-space speech
 * bubble, a choice menu and a floating world-space "click" marker, all parented under one root.
 * Create must be used because it runs BuildModel before BuildUI, and Update does nothing until
 * BuildUI has assigned speechRoot. Update raycasts mouse clicks to open the dialog, and closes it
 * on Escape, a click elsewhere, an exam, a field game or another UI modal. The dialog shares the
 * idle state's ModalOpen flag and releases it only when it was the one that set it. Claiming the
 * fortune runs a timed rolling counter, driven by revealing, revealUntil and nextCounterUpdate,
 * before showing the amount that ClaimDailyFortune returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ChiikawaAdventure
{
    /// <summary>
    /// An armoured field guide built from native primitives, carrying a small
    /// pink bear purse. Clicking the guide opens a speech bubble with a menu to
    /// claim the daily fortune money or read short help on the shop, the
    /// activities and the licences.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public sealed class ChiikawaGuideNPC : ChiikawaGearPiece
    {
        public static readonly Vector3 HomePosition = new Vector3(7.2f, 0f, 15f);

        /// <summary>
        /// Ink colours borders, the speech tail and every label; Paper fills the bubble, the menu
        /// and the marker.
        /// </summary>
        private static readonly Color Ink = new Color(.28f, .22f, .18f);
        private static readonly Color Paper = new Color(1f, .981f, .927f);

        /// <summary>
        /// These materials are made once by Fabric in BuildModel and shared by every part that uses
        /// the same finish.
        /// </summary>
        Material metal;
        Material lightMetal;
        Material darkMetal;
        Material visor;
        Material cocoa;
        Material pink;
        Material palePink;
        /// <summary>
        /// pointingArm is the shoulder pivot for the whole right arm, and pointingRest is its
        /// rotation after building. LateUpdate sways the arm relative to that rest rotation, so the
        /// motion never accumulates.
        /// </summary>
        Transform pointingArm;
        Quaternion pointingRest;

        Canvas menuCanvas;
        RectTransform speechRoot;
        RectTransform menuRoot;
        Text speechTitle;
        Text speechBody;
        Text fortuneLabel;
        Text hint;
        Button fortuneButton;
        Font font;
        Sprite rounded;
        /// <summary>
        /// This is true only while this guide is the one that set State.ModalOpen. CloseDialog
        /// clears the shared flag only in that case, so a modal opened by anything else is left
        /// alone.
        /// </summary>
        bool ownsModal;
        /// <summary>
        /// While revealing is true the amount is hidden until revealUntil, and menu actions are
        /// ignored. nextCounterUpdate is shared by the fast counter tick and the one-second button
        /// refresh.
        /// </summary>
        bool revealing;
        float revealUntil;
        float nextCounterUpdate;

        public bool DialogOpen { get; private set; }
        /// <summary>
        /// Holds the value ClaimDailyFortune returned on the last claim; zero or less is treated as
        /// "already claimed today".
        /// </summary>
        public int LastFortuneAmount { get; private set; }
        /// <summary>
        /// Both singletons are read on every access and may be null or destroyed, so every use is
        /// guarded.
        /// </summary>
        ChiikawaIdleState State => ChiikawaIdleState.Instance;
        ChiikawaIdleWorld World => ChiikawaIdleWorld.Instance;

        public static ChiikawaGuideNPC Create(Transform parent, Vector3 position)
        {
            var root = new GameObject("Armoured guide · daily fortune and help");
            root.transform.SetParent(parent, false);
            root.transform.position = position;
            // The 180° yaw turns the model's local +z front, where the visor, bag and pointing
            // hand are built, to face world −z.
            root.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

            var guide = root.AddComponent<ChiikawaGuideNPC>();
            // The model is built first; BuildUI then adds the canvases under the same root.
            guide.BuildModel();
            guide.BuildUI();
            return guide;
        }

        /// <summary>
        /// Every position is local to the root: y runs from the soles at 0 to the helmet crown near
        /// 3.175, and +z is the front. The left and right halves are mirrored by multiplying x by
        /// side.
        /// </summary>
        void BuildModel()
        {
            metal = Fabric("Soft brushed grey plate armour", new Color(.63f, .66f, .67f), .39f, .35f);
            lightMetal = Fabric("Pale rounded armour edges", new Color(.79f, .81f, .80f), .45f, .40f);
            darkMetal = Fabric("Dark metal joints and engravings", new Color(.36f, .39f, .41f), .30f, .20f);
            visor = Fabric("Closed black helmet visor", new Color(.075f, .085f, .085f), .18f, 0f);
            cocoa = Fabric("Cocoa armour outline and leather strap", new Color(.27f, .21f, .18f), .18f, 0f);
            pink = Fabric("Pink bear guide crossbody bag", new Color(1f, .58f, .72f), .18f, 0f);
            palePink = Fabric("Bear embroidered muzzle", new Color(1f, .86f, .88f), .18f, 0f);

            // Breastplate and overlapping waist faulds.
            Sphere(transform, "Convex breastplate", new Vector3(0f, 2.01f, .015f), new Vector3(.88f, .99f, .60f), metal);
            Sphere(transform, "Raised chest centre", new Vector3(0f, 2.12f, .24f), new Vector3(.67f, .64f, .17f), lightMetal, false);
            Tube(transform, "Curved breastplate lower seam", new[]
            {
                new Vector3(-.39f, 1.77f, .19f), new Vector3(-.23f, 1.70f, .295f), new Vector3(0f, 1.68f, .32f),
                new Vector3(.23f, 1.70f, .295f), new Vector3(.39f, 1.77f, .19f)
            }, .018f, darkMetal, 10);
            // Three stacked plates at y 1.54, 1.44 and 1.34 widen by .045 each (.68, .725, .77).
            // The middle one uses lightMetal so the bands alternate in shade.
            for (var i = 0; i < 3; i++)
            {
                var y = 1.54f - i * .10f;
                RoundedBox(transform, "Overlapping waist fauld " + i, new Vector3(0f, y, 0f),
                    new Vector3(.68f + i * .045f, .18f, .53f), i == 1 ? lightMetal : metal);
            }
            for (var side = -1; side <= 1; side += 2)
            {
                var fauld = RoundedBox(transform, "Rounded hanging hip plate", new Vector3(side * .22f, 1.24f, .16f), new Vector3(.34f, .34f, .19f), metal);
                // The pitch and the mirrored roll (−side·10°) make each hip plate splay outward on
                // its own side.
                fauld.transform.localRotation = Quaternion.Euler(-8f, 0f, -side * 10f);

                Limb(transform, "Dark articulated thigh", new Vector3(side * .205f, 1.25f, -.005f), new Vector3(side * .22f, .76f, .035f), .24f, darkMetal);
                Sphere(transform, "Rounded thigh plate", new Vector3(side * .215f, 1.02f, .055f), new Vector3(.32f, .55f, .33f), metal);
                Sphere(transform, "Polished round knee", new Vector3(side * .22f, .73f, .12f), new Vector3(.34f, .30f, .30f), lightMetal);
                Limb(transform, "Fitted shin greave", new Vector3(side * .22f, .64f, .02f), new Vector3(side * .245f, .23f, .04f), .265f, metal);
                Tube(transform, "Shin raised centre seam", new[]
                {
                    new Vector3(side * .22f, .64f, .16f), new Vector3(side * .23f, .43f, .18f), new Vector3(side * .245f, .24f, .16f)
                }, .012f, lightMetal, 10);
                RoundedBox(transform, "Plate sabaton boot", new Vector3(side * .245f, .14f, .14f), new Vector3(.32f, .24f, .62f), metal);
                Sphere(transform, "Rounded pointed boot toe", new Vector3(side * .245f, .112f, .41f), new Vector3(.29f, .19f, .31f), lightMetal);
                // The three ribs sit at z .14, .215 and .29, each arching from .19 up to .247
                // across the boot's width.
                for (var r = 0; r < 3; r++)
                    Tube(transform, "Overlapping sabaton rib", new[]
                    {
                        new Vector3(side * .245f - .14f, .19f, .14f + r * .075f),
                        new Vector3(side * .245f, .247f, .14f + r * .075f),
                        new Vector3(side * .245f + .14f, .19f, .14f + r * .075f)
                    }, .009f, darkMetal, 8);

                Sphere(transform, "Rounded shoulder pauldron", new Vector3(side * .47f, 2.28f, 0f), new Vector3(.47f, .37f, .48f), metal);
                Tube(transform, "Shoulder plate lower rim", new[]
                {
                    new Vector3(side * .65f, 2.21f, -.13f), new Vector3(side * .70f, 2.17f, .06f), new Vector3(side * .61f, 2.17f, .21f),
                    new Vector3(side * .43f, 2.19f, .23f)
                }, .016f, lightMetal, 10);
            }

            Limb(transform, "Relaxed left upper arm", new Vector3(.52f, 2.20f, 0f), new Vector3(.64f, 1.88f, .035f), .25f, metal);
            Sphere(transform, "Left elbow couter", new Vector3(.65f, 1.87f, .015f), Vector3.one * .29f, lightMetal);
            Limb(transform, "Relaxed left vambrace", new Vector3(.65f, 1.84f, .02f), new Vector3(.69f, 1.45f, .11f), .23f, metal);
            Sphere(transform, "Closed left armoured glove", new Vector3(.69f, 1.38f, .12f), new Vector3(.24f, .29f, .24f), metal);
            for (var finger = 0; finger < 3; finger++)
                Tube(transform, "Left glove finger grooves", new[]
                {
                    new Vector3(.60f + finger * .055f, 1.39f, .23f), new Vector3(.60f + finger * .055f, 1.28f, .19f)
                }, .007f, darkMetal, 6);

            // Arm parts are children of this group placed at the shoulder, so rotating the group
            // swings the whole arm about the shoulder.
            pointingArm = Group(transform, "Gentle pointing right arm", new Vector3(-.51f, 2.23f, 0f));
            Limb(pointingArm, "Right upper arm plate", new Vector3(-.015f, -.02f, 0f), new Vector3(-.38f, -.20f, .08f), .25f, metal);
            Sphere(pointingArm, "Right elbow joint", new Vector3(-.38f, -.20f, .08f), Vector3.one * .29f, lightMetal);
            Limb(pointingArm, "Extended right forearm plate", new Vector3(-.40f, -.21f, .08f), new Vector3(-.78f, -.36f, .17f), .235f, metal);
            Sphere(pointingArm, "Pointing gauntlet palm", new Vector3(-.86f, -.39f, .18f), new Vector3(.28f, .21f, .23f), metal);
            Limb(pointingArm, "Extended index finger", new Vector3(-.92f, -.38f, .22f), new Vector3(-1.18f, -.46f, .245f), .073f, lightMetal);
            Sphere(pointingArm, "Rounded index fingertip", new Vector3(-1.18f, -.46f, .245f), Vector3.one * .08f, metal, false);
            for (var finger = 0; finger < 3; finger++)
            {
                Sphere(pointingArm, "Curled gauntlet finger", new Vector3(-.92f + finger * .055f, -.48f, .24f), new Vector3(.082f, .13f, .087f), metal);
                Tube(pointingArm, "Articulated glove seam", new[]
                {
                    new Vector3(-.98f + finger * .055f, -.47f, .272f), new Vector3(-.96f + finger * .055f, -.51f, .273f)
                }, .006f, darkMetal, 6);
            }
            // The rest pose is read only after all arm parts are attached; LateUpdate multiplies
            // onto this value every frame.
            pointingRest = pointingArm.localRotation;

            // Full closed helmet, recessed black visor and neck guard.
            Sphere(transform, "Closed rounded steel helmet", new Vector3(0f, 2.76f, 0f), new Vector3(.76f, .83f, .73f), metal);
            // The visor recess is a hand-built strip of two rows of 29 points spread across −1.04
            // to 1.04 radians. x = sin·.389 and z = cos·.365 + .018 put the points on an ellipse
            // around the helmet. At the centre (depth 1) the top row sits at +.05 and the bottom
            // at −.203. At the edges (depth ≈ .506) these are ≈ +.062 and ≈ −.15, so the opening
            // is deepest in the middle.
            var visorRing = new List<Vector3>();
            var band = new List<int>();
            for (var row = 0; row < 2; row++)
                for (var column = 0; column <= 28; column++)
                {
                    var angle = Mathf.Lerp(-1.04f, 1.04f, column / 28f);
                    var depth = Mathf.Cos(angle);
                    visorRing.Add(new Vector3(Mathf.Sin(angle) * .389f,
                        2.76f + (row == 0 ? .075f - .025f * depth : -.095f - .108f * depth),
                        depth * .365f + .018f));
                    // Triangles are emitted only while walking row 0. Each column c joins c, its
                    // lower neighbour c+29 and c+1 into two triangles. That gives 28 quads, 56
                    // triangles and 168 indices for 58 vertices.
                    if (row == 0 && column < 28)
                    {
                        var first = column;
                        band.AddRange(new[] { first, first + 29, first + 1, first + 1, first + 29, first + 30 });
                    }
                }
            MeshObject("Curved closed black visor recess", transform, visorRing, band, visor, false);

            // The brow and rim follow the same angles at slightly larger radii (.394 and .391
            // against .389), so they sit just outside the recess edges.
            var visorUpper = new List<Vector3>();
            var visorLower = new List<Vector3>();
            for (var column = 0; column <= 28; column++)
            {
                var angle = Mathf.Lerp(-1.04f, 1.04f, column / 28f);
                var depth = Mathf.Cos(angle);
                visorUpper.Add(new Vector3(Mathf.Sin(angle) * .394f, 2.84f - .025f * depth, depth * .371f + .018f));
                visorLower.Add(new Vector3(Mathf.Sin(angle) * .391f, 2.66f - .108f * depth, depth * .369f + .018f));
            }
            Tube(transform, "Solid helmet visor upper brow", visorUpper, .022f, lightMetal, 10);
            Tube(transform, "Lower angled visor steel rim", visorLower, .014f, darkMetal, 10);
            Tube(transform, "Raised helmet crown seam", new[]
            {
                new Vector3(0f, 2.83f, .328f), new Vector3(0f, 3.05f, .24f), new Vector3(0f, 3.175f, 0f), new Vector3(0f, 3.06f, -.24f),
                new Vector3(0f, 2.86f, -.33f)
            }, .011f, lightMetal, 8);
            Sphere(transform, "Protected rounded lower jaw", new Vector3(0f, 2.49f, .20f), new Vector3(.55f, .25f, .34f), metal);
            // Each side gets one hinge and three vents, stepping .05 outward and .008 back per
            // vent.
            for (var side = -1; side <= 1; side += 2)
            {
                Sphere(transform, "Helmet side hinge", new Vector3(side * .337f, 2.73f, .14f), new Vector3(.066f, .085f, .065f), lightMetal, false);
                for (var vent = 0; vent < 3; vent++)
                    Sphere(transform, "Small helmet breathing vent", new Vector3(side * (.07f + vent * .05f), 2.477f, .358f - vent * .008f),
                        new Vector3(.018f, .029f, .012f), darkMetal, false);
            }
            Tube(transform, "Neck gorget top rim", new[]
            {
                new Vector3(-.29f, 2.40f, .14f), new Vector3(-.16f, 2.36f, .27f), new Vector3(0f, 2.35f, .31f),
                new Vector3(.16f, 2.36f, .27f), new Vector3(.29f, 2.40f, .14f)
            }, .027f, lightMetal, 10);

            BuildBearBag();

            // The capsule spans y 0 to 3.2 (centre 1.6, height 3.2), covering the figure up to the
            // crown. Update's raycast identifies the guide by this or any other collider under the
            // root.
            var collider = gameObject.AddComponent<CapsuleCollider>();
            collider.center = new Vector3(0f, 1.6f, 0f);
            collider.height = 3.2f;
            collider.radius = .63f;
        }

        /// <summary>
        /// The capsule sits at the segment's midpoint with a y scale of half the length plus
        /// width·.18. A unit primitive capsule is 2 tall, so its ends reach .18·width past each
        /// point and neighbouring joints overlap. For example, the thigh from y 1.25 to .76 (length
        /// ≈ .49, width .24) gets a y scale of ≈ .245 + .043 = .288.
        /// </summary>
        void Limb(Transform parent, string name, Vector3 start, Vector3 end, float width, Material material)
        {
            var delta = end - start;
            var part = Primitive(parent, name, (start + end) * .5f, new Vector3(width, delta.magnitude * .5f + width * .18f, width),
                material, PrimitiveType.Capsule);
            // The rotation turns the capsule's long local y axis onto the start-to-end direction.
            part.transform.localRotation = Quaternion.FromToRotation(Vector3.up, delta.normalized);
        }

        void BuildBearBag()
        {
            Tube(transform, "Diagonal cocoa crossbody leather cord", new[]
            {
                new Vector3(.29f, 2.35f, .18f), new Vector3(.17f, 2.22f, .32f), new Vector3(.04f, 2.00f, .35f),
                new Vector3(-.09f, 1.78f, .34f), new Vector3(-.20f, 1.61f, .34f)
            }, .026f, cocoa, 10);
            Tube(transform, "Back of guide shoulder cord", new[]
            {
                new Vector3(.29f, 2.35f, .12f), new Vector3(.32f, 2.28f, -.23f), new Vector3(.12f, 1.95f, -.31f),
                new Vector3(-.23f, 1.61f, -.24f), new Vector3(-.32f, 1.54f, .2f)
            }, .022f, cocoa, 10);

            // The purse group sits low on the front-left (x −.19, z .37). That is where the front
            // cord ends, so every purse part is placed relative to it.
            var bag = Group(transform, "Guide's small pink bear purse", new Vector3(-.19f, 1.55f, .37f));
            Sphere(bag, "Round pink bear purse body", Vector3.zero, new Vector3(.39f, .32f, .16f), pink);
            for (var side = -1; side <= 1; side += 2)
            {
                Sphere(bag, "Round bear purse ear", new Vector3(side * .126f, .134f, 0f), new Vector3(.118f, .118f, .115f), pink);
                Sphere(bag, "Small inner ear embroidery", new Vector3(side * .126f, .139f, .055f), new Vector3(.055f, .051f, .013f), palePink, false);
                Sphere(bag, "Dark embroidered bear eye", new Vector3(side * .062f, .018f, .079f), new Vector3(.024f, .032f, .012f), cocoa, false);
            }
            Sphere(bag, "Cream embroidered bear muzzle", new Vector3(0f, -.035f, .078f), new Vector3(.116f, .076f, .018f), palePink, false);
            Sphere(bag, "Purse bear nose", new Vector3(0f, -.019f, .091f), new Vector3(.030f, .023f, .014f), cocoa, false);
            Tube(bag, "Purse bear smile", new[]
            {
                new Vector3(-.034f, -.048f, .092f), new Vector3(-.018f, -.057f, .094f), new Vector3(0f, -.046f, .096f),
                new Vector3(.018f, -.057f, .094f), new Vector3(.034f, -.048f, .092f)
            }, .006f, cocoa, 6);
            Tube(bag, "Bear purse rose top zip", new[]
            {
                new Vector3(-.13f, .085f, .064f), new Vector3(0f, .115f, .079f), new Vector3(.13f, .085f, .064f)
            }, .008f, palePink, 8);
        }

        void BuildUI()
        {
            // The font is borrowed from the first Text under the main UI, inactive ones included.
            // Only when none is found does it fall back to a dynamic OS font, trying the listed
            // family names at size 40.
            var ui = ChiikawaIdleUI.Instance;
            var mainText = ui ? ui.GetComponentInChildren<Text>(true) : null;
            font = mainText ? mainText.font : null;
            if (!font)
                font = Own(Font.CreateDynamicFontFromOSFont(new[] { "Malgun Gothic", "맑은 고딕", "Noto Sans CJK KR", "Arial" }, 40));
            // The sprite must exist before the first Shape call, because Shape assigns it to every
            // image.
            rounded = RoundedSprite();

            var canvasObj = new GameObject("Armoured guide conversation", typeof(RectTransform), typeof(Canvas),
                typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvasObj.transform.SetParent(transform, false);
            menuCanvas = canvasObj.GetComponent<Canvas>();
            menuCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // An overlay canvas with sorting order 90 draws above overlay canvases with lower
            // orders.
            menuCanvas.sortingOrder = 90;
            var scaler = canvasObj.GetComponent<CanvasScaler>();
            // Sizes below are in 1600×900 reference units. A match of .5 scales by a blend of the
            // screen's width and height ratios.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1600f, 900f);
            scaler.matchWidthOrHeight = .5f;

            // Warm rounded speech bubble with a small tail.
            var speech = new GameObject("Armoured guide speech bubble", typeof(RectTransform));
            speech.transform.SetParent(canvasObj.transform, false);
            speechRoot = (RectTransform)speech.transform;
            speechRoot.sizeDelta = new Vector2(590f, 185f);
            // Anchored at the bottom centre, the bubble spans about 376 to 562 units up. The menu
            // (centre 261, height 176) spans 173 to 349, leaving a gap between them.
            speechRoot.anchorMin = speechRoot.anchorMax = new Vector2(.5f, 0f);
            speechRoot.anchoredPosition = new Vector2(0f, 469f);
            Shape(speechRoot, "Speech cocoa border", Vector2.zero, new Vector2(590f, 185f), Ink);
            // Sibling order is draw order: border, then tail, then paper. The paper covers the
            // upper half of the rotated 29-unit square, and only the lower point shows beneath the
            // bubble's bottom edge at −92.5.
            Shape(speechRoot, "Speech tail", new Vector2(-145f, -92f), new Vector2(29f, 29f), Ink).localRotation = Quaternion.Euler(0f, 0f, 45f);
            Shape(speechRoot, "Warm speech paper", Vector2.zero, new Vector2(580f, 175f), Paper);
            speechTitle = Label(speechRoot, "무엇을 도와드릴까요?", new Vector2(0f, 51f), new Vector2(536f, 44f), 29, true);
            speechBody = Label(speechRoot, "궁금한 것을 아래에서 골라 주세요.", new Vector2(0f, -24f), new Vector2(536f, 104f), 22, false);
            // Both panels start hidden; OpenDialog shows them and CloseDialog hides them again.
            speechRoot.gameObject.SetActive(false);

            // Choice menu below the speech bubble.
            menuRoot = Rect(canvasObj.transform, "Four small guide choices", Vector2.zero, new Vector2(702f, 176f));
            menuRoot.anchorMin = menuRoot.anchorMax = new Vector2(.5f, 0f);
            menuRoot.anchoredPosition = new Vector2(0f, 261f);
            Shape(menuRoot, "Guide menu cocoa border", Vector2.zero, new Vector2(702f, 176f), Ink);
            Shape(menuRoot, "Guide menu cream paper", Vector2.zero, new Vector2(694f, 168f), Paper);
            Label(menuRoot, "갑옷 안내원", new Vector2(0f, 62f), new Vector2(480f, 33f), 24, true);
            // MenuButton gives every caption size 23; the close button's caption is shrunk to 18
            // afterwards to fit its smaller box.
            MenuButton(menuRoot, "닫기 ×", new Vector2(282f, 62f), new Vector2(110f, 31f), new Color(.91f, .91f, .85f), CloseDialog)
                .GetComponentInChildren<Text>().fontSize = 18;
            // The button and its caption are kept so RefreshFortuneButton can later toggle
            // interactability and rewrite the countdown text.
            fortuneButton = MenuButton(menuRoot, "오늘의 행운 돈", new Vector2(-170f, 16f), new Vector2(328f, 47f), new Color(1f, .84f, .55f), ClaimFortune);
            fortuneLabel = fortuneButton.GetComponentInChildren<Text>();
            // Topics 0, 1 and 2 pick the shop, activity and licence text in Explain.
            MenuButton(menuRoot, "상점 설명", new Vector2(170f, 16f), new Vector2(328f, 47f), new Color(1f, .80f, .85f), () => Explain(0));
            MenuButton(menuRoot, "활동 설명", new Vector2(-170f, -40f), new Vector2(328f, 47f), new Color(.81f, .90f, .72f), () => Explain(1));
            MenuButton(menuRoot, "자격증 설명", new Vector2(170f, -40f), new Vector2(328f, 47f), new Color(.75f, .88f, .95f), () => Explain(2));
            menuRoot.gameObject.SetActive(false);

            // The marker canvas has no GraphicRaycaster and its label ignores raycasts, so the
            // event system never sees it and it cannot block the click check in Update.
            var markerObj = new GameObject("Click to talk guide marker", typeof(RectTransform), typeof(Canvas));
            markerObj.transform.SetParent(transform, false);
            var marker = markerObj.GetComponent<Canvas>();
            marker.renderMode = RenderMode.WorldSpace;
            marker.overrideSorting = true;
            marker.sortingOrder = 20;
            var markerRect = (RectTransform)markerObj.transform;
            markerRect.sizeDelta = new Vector2(290f, 54f);
            // At a scale of .0045 the 290-unit marker is about 1.3 world units wide, floating at y
            // 3.41 just above the crown.
            markerRect.localScale = Vector3.one * .0045f;
            markerRect.localPosition = new Vector3(0f, 3.41f, 0f);
            Shape(markerRect, "Guide marker paper", Vector2.zero, new Vector2(290f, 54f), Paper);
            // The label's parent is the marker canvas; the dialog methods toggle that parent to
            // hide or show the whole marker.
            hint = Label(markerRect, "갑옷 안내원 · 클릭", Vector2.zero, new Vector2(278f, 49f), 24, true);
        }

        /// <summary>
        /// Paints a 48-pixel white rounded square into alpha only. Each pixel's alpha is 12 minus
        /// its distance from an inner square of half-size 12 around the centre 23.5, clamped to
        /// 0..1. Corner pixel (0,0): dx = dy = 11.5, distance ≈ 16.3, alpha 0. Edge pixel (0,23):
        /// dx 11.5, dy 0, alpha .5. Inner pixels clamp to 1, so the edge fades over about one
        /// pixel.
        /// </summary>
        Sprite RoundedSprite()
        {
            const int size = 48;
            var texture = Own(new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "Guide rounded UI paper", filterMode = FilterMode.Bilinear });
            var pixels = new Color[size * size];
            const float radius = 12f;
            const float centre = (size - 1) * .5f;
            for (var y = 0; y < size; y++)
                for (var x = 0; x < size; x++)
                {
                    var dx = Mathf.Max(0f, Mathf.Abs(x - centre) - radius);
                    var dy = Mathf.Max(0f, Mathf.Abs(y - centre) - radius);
                    var alpha = Mathf.Clamp01(radius - Mathf.Sqrt(dx * dx + dy * dy));
                    pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
            texture.SetPixels(pixels);
            texture.Apply();
            // A 12-pixel border on all four sides matches the corner radius, so Sliced images
            // stretch only the middle and keep the rounded corners undistorted.
            return Own(Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(.5f, .5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(radius, radius, radius, radius)));
        }

        /// <summary>
        /// Anchors and pivot are all centred, so position is an offset from the parent's centre and
        /// size is absolute.
        /// </summary>
        RectTransform Rect(Transform parent, string name, Vector2 position, Vector2 size)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(.5f, .5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        RectTransform Shape(Transform parent, string name, Vector2 position, Vector2 size, Color color)
        {
            // Decorative shapes ignore raycasts; MenuButton switches this back on for its own
            // image only.
            var rect = Rect(parent, name, position, size);
            var image = rect.gameObject.AddComponent<Image>();
            image.sprite = rounded;
            image.type = Image.Type.Sliced;
            image.color = color;
            image.raycastTarget = false;
            return rect;
        }

        Text Label(Transform parent, string message, Vector2 position, Vector2 size, int fontSize, bool bold)
        {
            // Text wraps at the box width but may overflow vertically, so long bodies extend
            // beyond the box instead of being cut off.
            var text = Rect(parent, "Guide text", position, size).gameObject.AddComponent<Text>();
            text.font = font;
            text.fontSize = fontSize;
            text.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = Ink;
            text.text = message;
            text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            return text;
        }

        /// <summary>
        /// The caption doubles as the object name. The label is inset 18 units in width and 3 in
        /// height from the button.
        /// </summary>
        Button MenuButton(Transform parent, string caption, Vector2 position, Vector2 size, Color color, UnityEngine.Events.UnityAction action)
        {
            var rect = Shape(parent, caption, position, size, color);
            rect.GetComponent<Image>().raycastTarget = true;
            var button = rect.gameObject.AddComponent<Button>();
            button.targetGraphic = rect.GetComponent<Image>();
            button.onClick.AddListener(action);
            var colors = button.colors;
            colors.highlightedColor = new Color(1f, .97f, .88f);
            colors.pressedColor = new Color(.86f, .81f, .69f);
            colors.disabledColor = new Color(.76f, .76f, .72f);
            button.colors = colors;
            Label(rect, caption, Vector2.zero, size - new Vector2(18f, 3f), 23, true);
            return button;
        }

        /// <summary>
        /// Returns false and changes nothing when there is no state, an exam is running, ModalOpen
        /// is already set (including by this guide), a field game is active, or the main UI holds a
        /// modal.
        /// </summary>
        public bool OpenDialog()
        {
            var state = State;
            var ui = ChiikawaIdleUI.Instance;
            if (state == null || state.IsExam || state.ModalOpen ||
                (World && World.FieldGameActive) || (ui && ui.HasModal))
                return false;

            // The shared flag is claimed before any panel is shown, and ownsModal records that
            // this guide must release it.
            state.ModalOpen = true;
            ownsModal = true;
            DialogOpen = true;
            speechRoot.gameObject.SetActive(true);
            menuRoot.gameObject.SetActive(true);
            hint.transform.parent.gameObject.SetActive(false);
            speechTitle.text = "무엇을 도와드릴까요?";
            speechBody.text = "오늘의 행운 돈을 받거나\n궁금한 것을 아래에서 골라 주세요.";
            // Sets the fortune button's interactability and caption from the current claim state.
            RefreshFortuneButton();
            return true;
        }

        /// <summary>
        /// Every UI reference is null-checked because this also runs from OnDestroy and OnDisable,
        /// when the UI may already be gone. Calling it twice has no further effect on the flag,
        /// since ownsModal is cleared.
        /// </summary>
        public void CloseDialog()
        {
            DialogOpen = false;
            // Closing during a reveal only skips the display; the money was already claimed in
            // ClaimFortune.
            revealing = false;
            if (speechRoot)
                speechRoot.gameObject.SetActive(false);
            if (menuRoot)
                menuRoot.gameObject.SetActive(false);
            if (hint)
                hint.transform.parent.gameObject.SetActive(true);
            // ModalOpen is cleared only when this guide set it, no exam is active and the main UI
            // has no modal of its own. In every other case the flag is left for its current owner.
            if (ownsModal && State != null && !State.IsExam &&
                (!ChiikawaIdleUI.Instance || !ChiikawaIdleUI.Instance.HasModal))
                State.ModalOpen = false;
            ownsModal = false;
        }

        /// <summary>
        /// Ignored while the dialog is closed or a reveal is running, so repeated clicks cannot
        /// claim twice through this path.
        /// </summary>
        public void ClaimFortune()
        {
            if (!DialogOpen || revealing || State == null)
                return;

            // The claim happens immediately, and the stored amount is only shown once the counter
            // ends.
            LastFortuneAmount = State.ClaimDailyFortune();
            RefreshFortuneButton();
            if (LastFortuneAmount <= 0)
            {
                speechTitle.text = "오늘은 이미 받았어요";
                speechBody.text = "행운 돈은 한국 시간으로 매일 0시에 새로 준비해요.\n내일 다시 이야기해 주세요!";
                return;
            }

            // Show a brief rolling counter before revealing the amount.
            revealing = true;
            // Unscaled time lets the 1.25-second reveal finish even when the time scale is 0.
            revealUntil = Time.unscaledTime + 1.25f;
            speechTitle.text = "오늘의 행운 돈은…";
            speechBody.text = "두근두근!";
        }

        /// <summary>
        /// Ignored during a reveal so the counter text is not overwritten. Any topic other than 0
        /// or 1 falls through to the licence text.
        /// </summary>
        void Explain(int topic)
        {
            if (revealing)
                return;
            if (topic == 0)
            {
                speechTitle.text = "작은 상점과 마이룸";
                speechBody.text = "캐릭터는 구매! 옷·모자·소품·무기는 등급 없는 상자예요.\n1개 1,500원 / 1+1 두 개 2,000원 · 각 품목 확률 동일\n중복은 300원 환급(지식 0) · 마이룸에서 장착해요.";
            }
            else if (topic == 1)
            {
                speechTitle.text = "활동별로 쉬는 시간이 있어요";
                speechBody.text = "제초(30분): 이동하며 가까운 풀 앞에서 E!\n알바(30분): 면·육수 타이밍과 토핑을 맞춰요.\n토벌(30분): 좌클릭 공격·Shift 회피!\n휴식(1시간): 퀴즈 3개를 모두 맞혀 랜덤 돈!";
            }
            else
            {
                speechTitle.text = "자격증은 5급부터 1급까지";
                speechBody.text = "조건을 맞추고 시험에 합격해야 해요.\n3급 5천 · 2급 1만 · 1급 3만원\n알바는 5급 1천 · 4급 2,500원부터!\n알바 자격증은 휴식·행운 확률도 좋아져요.";
            }
        }

        void RefreshFortuneButton()
        {
            if (State == null || !fortuneButton)
                return;
            var available = State.CanClaimDailyFortune;
            fortuneButton.interactable = available && !revealing;
            var remaining = State.DailyFortuneSecondsLeft;
            // Hours are rounded up: 3600 s shows 1 hour, 3601 s shows 2, and zero or negative
            // values clamp to 0 through Max.
            var remainingHours = Mathf.Max(0, (int)Math.Ceiling(remaining / 3600d));
            fortuneLabel.text = available ? "오늘의 행운 돈 받기" : "오늘 수령 완료 · " + remainingHours + "시간 후";
        }

        void Update()
        {
            // Nothing runs until BuildUI has set speechRoot, or while there is no idle state.
            if (!speechRoot || State == null)
                return;

            if (DialogOpen)
            {
                // This closes the dialog whenever a condition arises that OpenDialog would have
                // refused.
                if ((World && World.FieldGameActive) ||
                    (ChiikawaIdleUI.Instance && ChiikawaIdleUI.Instance.HasModal) ||
                    State.IsExam)
                {
                    CloseDialog();
                    return;
                }
                var keyboard = Keyboard.current;
                if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame)
                {
                    CloseDialog();
                    return;
                }
                // The reveal phase writes the final amount once revealUntil passes. Until then it
                // shows a new fake figure every .055 s, computed as 1 + floor(|sin(t·23.4)|·4999),
                // which is always between 1 and 5000. For example, |sin| = .5 gives 1 + 2499 =
                // 2500.
                if (revealing)
                {
                    if (Time.unscaledTime >= revealUntil)
                    {
                        revealing = false;
                        speechTitle.text = "오늘의 행운이 찾아왔어요!";
                        // N0 formats the number with group separators from the current culture.
                        speechBody.text = LastFortuneAmount.ToString("N0") + "원 획득!\n내일도 좋은 하루 보내세요.";
                        RefreshFortuneButton();
                    }
                    else if (Time.unscaledTime >= nextCounterUpdate)
                    {
                        nextCounterUpdate = Time.unscaledTime + .055f;
                        speechBody.text = (1 + Mathf.FloorToInt(Mathf.Abs(Mathf.Sin(Time.unscaledTime * 23.4f)) * 4999f)).ToString("N0") + "원…";
                    }
                }
                else if (Time.unscaledTime >= nextCounterUpdate)
                {
                    // Refresh the countdown to the next daily reset once per second.
                    nextCounterUpdate = Time.unscaledTime + 1f;
                    // Because nextCounterUpdate is shared, the first per-second refresh after a
                    // reveal fires once the last .055 s deadline has passed.
                    RefreshFortuneButton();
                }
            }

            // Click handling runs whether or not the dialog is open.
            var mouse = Mouse.current;
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame)
                return;
            // Clicks over UI are ignored, so pressing a menu button does not also count as a click
            // elsewhere that would close the dialog.
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
                return;
            var camera = Camera.main;
            if (!camera)
                return;
            var ray = camera.ScreenPointToRay(mouse.position.ReadValue());
            // The ray reaches 90 units, checks all layers and skips triggers. Only a hit whose
            // nearest parent guide is this instance opens the dialog. Any other click, a miss or a
            // different object, closes an open dialog.
            if (Physics.Raycast(ray, out var hit, 90f, ~0, QueryTriggerInteraction.Ignore) && hit.collider.GetComponentInParent<ChiikawaGuideNPC>() == this)
            {
                if (!DialogOpen)
                    OpenDialog();
            }
            else if (DialogOpen)
                CloseDialog();
        }

        void LateUpdate()
        {
            // A small yaw of ±1.5° and roll of ±1.3° at slightly different rates sway the arm
            // around its rest pose. This uses scaled time, so the sway freezes when the time scale
            // is 0.
            if (pointingArm)
                pointingArm.localRotation = pointingRest *
                    Quaternion.Euler(0f, Mathf.Sin(Time.time * 1.2f) * 1.5f, Mathf.Sin(Time.time * 1.1f) * 1.3f);
            var camera = Camera.main;
            if (!camera)
                return;
            if (hint)
                hint.transform.parent.rotation = camera.transform.rotation;
        }

        void OnDisable()
        {
            // Closing here keeps ModalOpen from staying set while the guide is inactive.
            if (DialogOpen)
                CloseDialog();
        }

        protected override void OnDestroy()
        {
            // With ownsModal false this only hides the UI. The base cleanup runs afterwards.
            CloseDialog();
            base.OnDestroy();
        }
    }
}
