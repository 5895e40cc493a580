/*
 * Builds and runs an exploration overlay. On Start it generates a font, procedural UI sprites, a
 * screen-space canvas with a pocket map, 24 floating star-candy meshes and a synthesized chime,
 * and it records each runtime asset in one list that OnDestroy frees. Each Update reads the
 * player's position to mark regions discovered, name the nearest region, move and rotate the map
 * arrow, animate and collect candies, and fade the notification toast. While character selection
 * is active the canvas is hidden and all progress checks pause. Region data lives in parallel
 * arrays indexed 0 to 4, which must stay aligned with the discovered flags and the map dots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ChiikawaAdventure
{
    public sealed class ChiikawaAdventureHUD : MonoBehaviour
    {
        [SerializeField] public ChiikawaPlayer Player;
        /// <summary>
        /// Holds the nearest region's name, or the meadow title from the world header when no
        /// region is close enough. Update rewrites it every active frame.
        /// </summary>
        public string CurrentRegion = "말랑 마을";
        /// <summary>
        /// These counts only ever increase. Completion needs CollectedCount to reach CandyCount and
        /// DiscoveredCount to reach 5.
        /// </summary>
        public int CollectedCount;
        public int DiscoveredCount;
        /// <summary>
        /// Must match candyPositions.Length (24) so the counter text and the completion check agree
        /// with the candies actually spawned.
        /// </summary>
        const int CandyCount = 24;

        /// <summary>
        /// World X/Z centres of the regions. They are in the same order as regionNames,
        /// regionColors, discovered and regionDots. Index 0 sits at the origin, and index 3 gets
        /// wider radii in Update.
        /// </summary>
        readonly Vector2[] regionPositions = {
            new Vector2(0, 0),        // 말랑 마을
            new Vector2(-180, 130),   // 분홍 벚꽃 숲
            new Vector2(0, 280),      // 버섯 언덕
            new Vector2(260, 190),    // 반짝 호수
            new Vector2(-300, -240),  // 바람 전망대
        };
        readonly string[] regionNames = { "말랑 마을", "분홍 벚꽃 숲", "버섯 언덕", "반짝 호수", "바람 전망대" };
        readonly Color[] regionColors = {
            new Color(.77f,.60f,.39f), new Color(.92f,.55f,.65f), new Color(.85f,.57f,.36f),
            new Color(.34f,.66f,.75f), new Color(.55f,.64f,.57f),
        };
        /// <summary>
        /// One flag per region, so each discovery is counted and announced only once.
        /// </summary>
        readonly bool[] discovered = new bool[5];
        readonly List<Candy> candies = new List<Candy>();
        /// <summary>
        /// Runtime-created font, textures, sprites, materials, mesh and audio clip. OnDestroy
        /// destroys them because no scene object owns them.
        /// </summary>
        readonly List<Object> generated = new List<Object>();
        readonly List<Image> regionDots = new List<Image>();

        Font font;
        Sprite rounded, disc, ring, star, triangle;
        Canvas canvas;
        Text candyText, questText, placeText, progressText, coordinateText;
        Text toastTitle, toastBody;
        Image progressFill;
        RectTransform mapArrow;
        CanvasGroup toastGroup;
        /// <summary>
        /// toastUntil is the Time.time after which the toast fades out. startedAt is reset when
        /// selection ends, and discoveries within 2 s of it show no toast.
        /// </summary>
        float toastUntil, startedAt;
        /// <summary>
        /// awaitingAdventure triggers one departure toast on the first frame after selection
        /// finishes. allCompleteShown stops the completion message from repeating.
        /// </summary>
        bool allCompleteShown, awaitingAdventure = true;

        static readonly Color Ink = new Color(.22f, .29f, .23f);
        static readonly Color Cream = new Color(1, .985f, .92f, .96f);
        static readonly Color Muted = new Color(.44f, .49f, .40f);
        static readonly Color Gold = new Color(1f, .74f, .25f);

        /// <summary>
        /// Player may still be null here, in which case Start looks it up.
        /// </summary>
        public static ChiikawaAdventureHUD Create(ChiikawaPlayer player)
        {
            var go = new GameObject("Adventure · HUD & Exploration");
            var hud = go.AddComponent<ChiikawaAdventureHUD>();
            hud.Player = player;
            return hud;
        }

        void Start()
        {
            // If no player can be found, Update returns immediately every frame.
            if (!Player) Player = FindAnyObjectByType<ChiikawaPlayer>();
            startedAt = Time.time;
            // Tries the listed OS fonts in order. The font is added to generated only if one was
            // created; labels use whatever this returns.
            font = Font.CreateDynamicFontFromOSFont(new[] { "Malgun Gothic", "맑은 고딕", "Arial" }, 32);
            if (font) generated.Add(font);
            // The 28-pixel borders let Box nine-slice this sprite without stretching its corners,
            // which RoundedAlpha rounds by about 27 pixels at size 128.
            rounded = MakeSprite(128, (x, y) => RoundedAlpha(x, y), new Vector4(28, 28, 28, 28));
            // Gives an anti-aliased disc whose alpha falls across about one pixel around radius
            // .495. For example, a pixel at r = .490 gets .005 * 128 = .64.
            disc = MakeSprite(128, (x, y) => Mathf.Clamp01((.495f - new Vector2(x, y).magnitude) * 128f));
            ring = MakeSprite(128, (x, y) =>
            {
                // Produces a thin ring: the product of the two ramps is non-zero only between
                // radii .477 and .497.
                float d = new Vector2(x, y).magnitude;
                return Mathf.Clamp01((.497f - d) * 128f) * Mathf.Clamp01((d - .477f) * 128f);
            });
            star = MakeSprite(128, StarAlpha);
            // Makes a triangle pointing up, with its apex at y = .43 and its base at y = -.40 with
            // half-width .83 * .48 ≈ .40. Pointing toward +Y lets the map arrow face north at zero
            // heading.
            triangle = MakeSprite(64, (x, y) => y > -.40f && y < .43f && Mathf.Abs(x) < (.43f - y) * .48f ? 1 : 0);
            // The order matters: BuildUI needs the font and sprites, and BuildCandies fills the
            // list that Update iterates.
            BuildUI();
            BuildCandies();
            BuildAudio();
            // This toast may sit behind a hidden canvas during character selection. Update
            // replaces it with a character-specific toast once selection ends.
            ShowToast("모험을 시작해요", "작은 발걸음으로, 지도의 빈 곳을 채워 보세요.", 6f);
        }

        // ------------------------------------------------------------- UI
        void BuildUI()
        {
            // Creates an overlay canvas that scales against 1920x1080, blending width and height
            // evenly, so every pixel offset below is in reference-resolution units.
            var canvasObject = new GameObject("Adventure Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            canvasObject.transform.SetParent(transform, false);
            canvas = canvasObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30;
            var scaler = canvasObject.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = .5f;

            // Positions are offsets from the anchor corner passed in, and the pivot sits on that
            // same corner (see Anchor). A negative Y therefore moves down from a top anchor.
            var world = Box("World title", canvas.transform, new Vector2(0, 1), new Vector2(32, -28), new Vector2(418, 171), Cream);
            Label("CHIIKAWA  /  OPEN WORLD", world, new Vector2(23, -20), new Vector2(370, 23), 15, Muted, FontStyle.Bold);
            Label("말랑 초원", world, new Vector2(20, -48), new Vector2(375, 65), 43, Ink, FontStyle.Bold);
            Label("작은 발걸음, 아주 큰 모험", world, new Vector2(24, -124), new Vector2(370, 28), 18, Muted);

            var quest = Box("Exploration quest", canvas.transform, new Vector2(0, 1), new Vector2(32, -211), new Vector2(418, 93), new Color(.96f,.985f,.91f,.94f));
            Icon("Quest star", quest, star, new Vector2(24, -22), new Vector2(19, 19), new Color(.76f, .58f, .25f)).rectTransform.pivot = new Vector2(0, 1);
            Label("오늘의 작은 모험", quest, new Vector2(54, -17), new Vector2(335, 28), 19, Ink, FontStyle.Bold);
            questText = Label("별사탕을 모으고 숨은 장소 5곳을 찾아보세요", quest, new Vector2(23, -55), new Vector2(377, 24), 16, Muted);

            var counter = Box("Star candy counter", canvas.transform, new Vector2(1, 1), new Vector2(-32, -28), new Vector2(266, 76), Cream);
            Icon("Candy icon", counter, star, new Vector2(26, -22), new Vector2(32, 32), Gold).rectTransform.pivot = new Vector2(0, 1);
            candyText = Label("별사탕  0 / 24", counter, new Vector2(74, -21), new Vector2(183, 36), 26, Ink, FontStyle.Bold);

            var clock = Label("햇살 좋은 오후  ·  DAY 01", canvas.transform, new Vector2(-31, -117), new Vector2(268, 27), 16, new Color(1,1,.96f,.95f));
            // Re-anchored to the top-right after Label anchored it top-left, so the negative X
            // offset counts in from the right edge.
            Anchor(clock.rectTransform, new Vector2(1, 1)); clock.alignment = TextAnchor.MiddleRight;
            AddTextShadow(clock, .30f);

            var controls = Box("Controls", canvas.transform, new Vector2(0, 0), new Vector2(32, 31), new Vector2(590, 95), new Color(.18f,.28f,.22f,.79f));
            controls.pivot = new Vector2(0, 0);
            Label("W A S D   이동       SHIFT   달리기       SPACE   점프", controls, new Vector2(21, -17), new Vector2(554, 26), 17, Cream, FontStyle.Bold);
            Label("마우스 오른쪽   시점 회전       R   마을로 돌아오기", controls, new Vector2(21, -53), new Vector2(550, 25), 16, new Color(.85f,.92f,.83f));

            // A bottom-centre panel with no background. Its labels keep Label's top-left anchoring
            // inside it.
            var place = NewRect("Current region", canvas.transform, new Vector2(.5f, 0), new Vector2(15, 34), new Vector2(420, 92));
            place.pivot = new Vector2(.5f, 0);
            placeText = Label("말랑 마을", place, new Vector2(0, -1), new Vector2(420, 40), 29, Cream, FontStyle.Bold); placeText.alignment = TextAnchor.MiddleCenter;
            AddTextShadow(placeText, .35f);
            progressText = Label("발견한 장소  1 / 5    ·    걸은 거리  0 m", place, new Vector2(0, -47), new Vector2(420, 28), 16, Cream);
            progressText.alignment = TextAnchor.MiddleCenter;
            AddTextShadow(progressText, .35f);
            // The fill starts 40 wide, which is one of five discoveries on the 200-wide track.
            // Update resizes it to 200 * DiscoveredCount / 5.
            var track = Box("Discovery progress track", place, new Vector2(0, 1), new Vector2(110, -83), new Vector2(200, 4), new Color(1,1,1,.25f));
            progressFill = Icon("Discovery progress", track, rounded, Vector2.zero, new Vector2(40, 4), new Color(1f,.89f,.58f));
            progressFill.rectTransform.anchorMin = progressFill.rectTransform.anchorMax = new Vector2(0, 1); progressFill.rectTransform.pivot = new Vector2(0,1);

            BuildMap();

            var toast = Box("Notification", canvas.transform, new Vector2(.5f, 1), new Vector2(0, -44), new Vector2(532, 92), new Color(1,.985f,.92f,.97f));
            toast.pivot = new Vector2(.5f, 1);
            // Update drives the fade through the CanvasGroup alpha. Raycasts are off so the toast
            // never blocks input.
            toastGroup = toast.gameObject.AddComponent<CanvasGroup>(); toastGroup.blocksRaycasts = false;
            toastTitle = Label("모험을 시작해요", toast, new Vector2(20, -14), new Vector2(492, 32), 23, Ink, FontStyle.Bold);
            toastBody = Label("", toast, new Vector2(20, -55), new Vector2(492, 25), 16, Muted);
            toastTitle.alignment = toastBody.alignment = TextAnchor.MiddleCenter;
        }

        void BuildMap()
        {
            // Children are added back to front: backgrounds, footpaths, region dots, the arrow,
            // and finally the border ring drawn over them all.
            var mapRoot = NewRect("Pocket map", canvas.transform, new Vector2(1, 0), new Vector2(-32, 29), new Vector2(252, 299));
            mapRoot.pivot = new Vector2(1, 0);
            var map = NewRect("Map disc", mapRoot, new Vector2(.5f, 1), new Vector2(0, -20), new Vector2(236, 236));
            map.pivot = new Vector2(.5f, 1);
            var mapBg = Icon("Map background", map, disc, Vector2.zero, new Vector2(236, 236), new Color(.95f,.965f,.88f,.97f));
            mapBg.rectTransform.anchorMin = mapBg.rectTransform.anchorMax = new Vector2(.5f, .5f); mapBg.rectTransform.pivot = new Vector2(.5f, .5f);
            // All map content sits under this 212-square rect anchored at its centre. MapPoint
            // results are therefore offsets from the map centre, with world X to the right and
            // world Z upward.
            var inner = NewRect("Map drawing", map, new Vector2(.5f, .5f), Vector2.zero, new Vector2(212, 212)); inner.pivot = new Vector2(.5f,.5f);
            MapIcon("Meadow", inner, Vector2.zero, new Vector2(212, 212), disc, new Color(.66f,.78f,.57f));
            MapIcon("Outer meadow", inner, new Vector2(-22,-16), new Vector2(154, 155), disc, new Color(.71f,.82f,.61f));
            MapIcon("Blossom grove", inner, MapPoint(regionPositions[1]), new Vector2(54,40), disc, new Color(.89f,.73f,.74f));
            MapIcon("Mushroom meadow", inner, MapPoint(regionPositions[2]), new Vector2(47,40), disc, new Color(.77f,.77f,.54f));
            MapIcon("Lake", inner, MapPoint(regionPositions[3]), new Vector2(58,37), disc, new Color(.55f,.76f,.81f));
            MapIcon("Far hill", inner, MapPoint(regionPositions[4]), new Vector2(51,42), disc, new Color(.55f,.68f,.53f));
            // The footpaths are drawn before the dots so the dots sit on top of them.
            MapLine(inner, MapPoint(regionPositions[0]), MapPoint(regionPositions[1]));
            MapLine(inner, MapPoint(regionPositions[1]), MapPoint(regionPositions[2]));
            MapLine(inner, MapPoint(regionPositions[2]), MapPoint(regionPositions[3]));
            MapLine(inner, MapPoint(regionPositions[3]), MapPoint(regionPositions[0]));
            MapLine(inner, MapPoint(regionPositions[0]), MapPoint(regionPositions[4]));
            for (int i = 0; i < regionPositions.Length; i++)
            {
                // Each place gets a cream rim under a coloured dot. Only the inner dot goes into
                // regionDots, indexed like regionPositions, for Update to recolour on discovery.
                MapIcon("Place rim " + i, inner, MapPoint(regionPositions[i]), new Vector2(11,11), disc, Cream);
                var dot = MapIcon("Place " + i, inner, MapPoint(regionPositions[i]), new Vector2(7,7), disc, regionColors[i]);
                regionDots.Add(dot);
            }
            // Starts at the map centre; Update moves and rotates it every frame.
            mapArrow = MapIcon("You are here", inner, Vector2.zero, new Vector2(15,19), triangle, Ink).rectTransform;
            MapIcon("Map border", map, Vector2.zero, new Vector2(236,236), ring, new Color(1,1,.97f,.9f));
            var north = Label("N", mapRoot, new Vector2(109, -1), new Vector2(36, 25), 15, Cream, FontStyle.Bold);
            north.alignment = TextAnchor.MiddleCenter; AddTextShadow(north, .30f);
            // This caption is replaced by E/N coordinates on the first active Update.
            coordinateText = Label("나의 작은 지도", mapRoot, new Vector2(0, -270), new Vector2(252, 25), 15, Cream);
            coordinateText.alignment = TextAnchor.MiddleCenter; AddTextShadow(coordinateText, .35f);
        }

        // ---------------------------------------------------------- candies
        Material candyMaterial, candyEdgeMaterial;
        Mesh candyMesh;
        AudioSource audioSource;
        AudioClip candyChime;

        /// <summary>
        /// World X/Z spots for the candies. Their height comes from GroundHeight at build time, and
        /// the 24 entries match CandyCount.
        /// </summary>
        readonly Vector2[] candyPositions = {
            new Vector2(6, -12), new Vector2(7, 2), new Vector2(7, 17),
            new Vector2(-20, 28), new Vector2(-48, 50), new Vector2(-80, 72),
            new Vector2(-118, 95), new Vector2(-160, 120), new Vector2(-200, 145),
            new Vector2(-145, 163), new Vector2(-90, 196), new Vector2(-35, 240),
            new Vector2(10, 290), new Vector2(44, 255), new Vector2(94, 238),
            new Vector2(144, 220), new Vector2(142, 190), new Vector2(155, 130),
            new Vector2(300, 80), new Vector2(165, 100),
            new Vector2(-35, -45), new Vector2(-100, -110), new Vector2(-190, -180),
            new Vector2(-292, -238),
        };

        void BuildCandies()
        {
            var root = new GameObject("24 Star Candies"); root.transform.SetParent(transform, false);
            // Prefers the URP Lit shader and falls back to Standard. The HasProperty checks skip
            // any property the chosen shader does not have.
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (!shader) shader = Shader.Find("Standard");
            candyMaterial = new Material(shader); candyMaterial.name = "Candy · warm gold";
            candyMaterial.color = new Color(1f, .76f, .25f);
            if (candyMaterial.HasProperty("_BaseColor")) candyMaterial.SetColor("_BaseColor", new Color(1f, .76f, .25f));
            if (candyMaterial.HasProperty("_Smoothness")) candyMaterial.SetFloat("_Smoothness", .58f);
            candyMaterial.EnableKeyword("_EMISSION"); candyMaterial.SetColor("_EmissionColor", new Color(.45f, .25f, .035f));
            // Copies the gold material, keeping its smoothness and emission, and changes only the
            // base colour for the rim.
            candyEdgeMaterial = new Material(candyMaterial) { name = "Candy · amber edges" };
            candyEdgeMaterial.color = new Color(.93f, .52f, .10f);
            if (candyEdgeMaterial.HasProperty("_BaseColor")) candyEdgeMaterial.SetColor("_BaseColor", new Color(.93f, .52f, .10f));
            generated.Add(candyMaterial); generated.Add(candyEdgeMaterial);
            // One shared mesh and two shared materials serve every candy. Submesh 0 (the star
            // faces) gets candyMaterial and submesh 1 (the rim) gets candyEdgeMaterial, by the
            // order of sharedMaterials.
            candyMesh = BuildStarMesh(); generated.Add(candyMesh);

            for (int i = 0; i < candyPositions.Length; i++)
            {
                var pos = candyPositions[i];
                // The candy hovers 1.45 units above the surface the downward ray hits, or above y
                // = 0 when nothing is hit.
                float y = GroundHeight(pos.x, pos.y) + 1.45f;
                var candy = new GameObject("Star Candy " + (i + 1).ToString("00"));
                candy.transform.SetParent(root.transform, false);
                candy.transform.position = new Vector3(pos.x, y, pos.y);
                candy.AddComponent<MeshFilter>().sharedMesh = candyMesh;
                var renderer = candy.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = new[] { candyMaterial, candyEdgeMaterial };
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // basePosition is both the rest point for bobbing and the reference for pickup
                // distance. phase = i * 1.713 desynchronises the motion; for example, candy 3
                // starts 5.139 radians ahead of candy 0.
                candies.Add(new Candy { visual = candy.transform, basePosition = candy.transform.position, phase = i * 1.713f });
            }
        }

        static float GroundHeight(float x, float z)
        {
            // Casts 1000 units straight down from y = 500 against all layers, ignoring triggers,
            // so it finds surfaces between y = 500 and y = -500 and uses the closest hit.
            if (Physics.Raycast(new Vector3(x, 500, z), Vector3.down, out var hit, 1000f, ~0, QueryTriggerInteraction.Ignore))
                return hit.point.y;
            return 0f;
        }

        void BuildAudio()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false; audioSource.volume = .15f;
            // Builds a mono clip of 0.52 s at 22050 Hz, which is about 11466 samples.
            int rate = 22050;
            float length = .52f;
            var samples = new float[(int)(rate * length)];
            for (int i = 0; i < samples.Length; i++)
            {
                float t = i / (float)rate;
                // One tone starts at once and a second enters at 0.09 s. Both decay as e^(-10t),
                // falling to about 37% after 0.1 s, and they are mixed 60/40.
                float a = Mathf.Sin(2 * Mathf.PI * 1046.5f * t) * Mathf.Exp(-t * 10f);
                float b = t > .09f ? Mathf.Sin(2 * Mathf.PI * 1568f * (t - .09f)) * Mathf.Exp(-(t - .09f) * 10f) : 0;
                // The Min(t * 180, 1) factor ramps the start up over about 5.6 ms instead of
                // starting at full level.
                samples[i] = (a * .6f + b * .4f) * Mathf.Min(t * 180f, 1f);
            }
            candyChime = AudioClip.Create("A little star", samples.Length, 1, rate, false);
            candyChime.SetData(samples, 0);
            generated.Add(candyChime);
        }

        // -------------------------------------------------------- loop
        void Update()
        {
            if (!Player || !canvas) return;
            // The canvas is hidden during character selection, and everything below waits until
            // selection ends.
            canvas.enabled = !ChiikawaCharacterSelection.IsSelecting;
            if (ChiikawaCharacterSelection.IsSelecting) return;
            if (awaitingAdventure)
            {
                // Resetting startedAt means discoveries in the first 2 s after selection still
                // count, but they show no toast, so the departure toast stays visible.
                awaitingAdventure = false; startedAt = Time.time;
                ShowToast(ChiikawaRoster.Name(Player.CurrentCharacter) + "와 함께 출발!", "작은 발걸음으로, 지도의 빈 곳을 채워 보세요.", 5f);
            }
            var pos = Player.transform.position;
            var xz = new Vector2(pos.x, pos.z);

            // Finds the closest region centre by plain distance and marks discoveries in the same
            // pass.
            float nearest = float.MaxValue; int nearestIndex = 0;
            for (int i = 0; i < regionPositions.Length; i++)
            {
                float d = Vector2.Distance(xz, regionPositions[i]);
                if (d < nearest) { nearest = d; nearestIndex = i; }
                // Discovery radius is 130 for index 3, 48 for index 0 and 65 for the others.
                float radius = i == 3 ? 130 : (i == 0 ? 48 : 65);
                if (d < radius && !discovered[i])
                {
                    discovered[i] = true; DiscoveredCount++;
                    if (Time.time - startedAt > 2f) ShowToast(regionNames[i], "새로운 장소를 찾았어요  ·  " + DiscoveredCount + " / 5", 4f);
                    // A discovered dot turns dark green and grows from 7 to 8 pixels.
                    regionDots[i].color = new Color(.23f,.37f,.25f); regionDots[i].rectTransform.sizeDelta = new Vector2(8,8);
                }
            }
            // The name holds out to 145 for index 3 and 85 elsewhere, wider than the discovery
            // radii; beyond that the meadow title shows. For example, being nearest to region 3 at
            // 100 units gives its name, while being nearest to region 0 at 100 units gives the
            // meadow title.
            CurrentRegion = nearest < (nearestIndex == 3 ? 145 : 85) ? regionNames[nearestIndex] : "말랑 초원";
            placeText.text = CurrentRegion;
            progressText.text = "발견한 장소  " + DiscoveredCount + " / 5    ·    걸은 거리  " + DistanceLabel(Player.DistanceTravelled);
            // For example, 3 discoveries give a fill 200 * 3 / 5 = 120 pixels wide.
            progressFill.rectTransform.sizeDelta = new Vector2(200f * DiscoveredCount / 5f, 4);

            // World X/Z is scaled by .22 and clamped to 98 from the centre, keeping the arrow
            // inside the 212 drawing. A player at (500, 0) maps to (110, 0) and is pinned at (98,
            // 0).
            mapArrow.anchoredPosition = Vector2.ClampMagnitude(MapPoint(xz), 98f);
            // The heading comes from VisualRoot when it is set. It is negated because a positive
            // world yaw turns clockwise seen from above, while a positive UI Z rotation turns
            // counterclockwise.
            float heading = Player.VisualRoot ? Player.VisualRoot.eulerAngles.y : Player.transform.eulerAngles.y;
            mapArrow.localRotation = Quaternion.Euler(0, 0, -heading);
            // Moved last among its siblings every frame so it draws above the paths and dots under
            // the same parent.
            mapArrow.SetAsLastSibling();
            coordinateText.text = "E " + Mathf.RoundToInt(pos.x).ToString() + "    N " + Mathf.RoundToInt(pos.z).ToString();

            for (int i = 0; i < candies.Count; i++)
            {
                // Candy is a class, so setting collected below updates the stored entry. Collected
                // or destroyed candies are skipped.
                var candy = candies[i]; if (candy.collected || !candy.visual) continue;
                // Bobs ±0.20 around the rest point, spins at 48°/s and tilts ±9°.
                candy.visual.position = candy.basePosition + Vector3.up * (Mathf.Sin(Time.time * 2.35f + candy.phase) * .20f);
                candy.visual.rotation = Quaternion.Euler(0, Time.time * 48f + candy.phase * 30f, Mathf.Sin(Time.time * 1.5f + candy.phase) * 9f);
                // Pickup measures from the rest point, not the bobbing position: a horizontal
                // distance under 3 and a vertical gap under 5.
                if (Vector2.Distance(xz, new Vector2(candy.basePosition.x, candy.basePosition.z)) < 3.0f &&
                    Mathf.Abs(pos.y - candy.basePosition.y) < 5f)
                {
                    candy.collected = true;
                    candy.visual.gameObject.SetActive(false); CollectedCount++;
                    candyText.text = "별사탕  " + CollectedCount + " / " + CandyCount;
                    // The volume scale cycles .70, .85, 1.00 with the count. For example, the 4th
                    // candy gives 4 % 3 = 1, so .85.
                    if (candyChime && audioSource) audioSource.PlayOneShot(candyChime, .7f + (CollectedCount % 3) * .15f);
                    // The first candy and every sixth (6, 12, 18, 24) get a toast. A later toast
                    // in the same frame, such as the completion one, overwrites it.
                    if (CollectedCount == 1) ShowToast("첫 번째 별사탕!", "길을 따라 반짝이는 별사탕을 찾아보세요.", 4f);
                    else if (CollectedCount % 6 == 0) ShowToast("별사탕 " + CollectedCount + "개를 모았어요", "주머니에 작은 반짝임이 쌓이고 있어요.", 3.5f);
                }
            }

            if (DiscoveredCount == 5 && CollectedCount == CandyCount && !allCompleteShown)
            {
                allCompleteShown = true;
                questText.text = "오늘의 모험 완료! 이제 마음 가는 곳으로 걸어요";
                ShowToast("초원의 작은 모험가", "모든 장소와 별사탕을 찾았어요. 멋진 산책이었어요!", 9f);
            }
            if (toastGroup)
            {
                // Alpha moves toward 1 while the toast is active and toward 0 after, at 3.5 per
                // real second. A full fade therefore takes about 0.29 s regardless of time scale.
                float target = Time.time < toastUntil ? 1f : 0f;
                toastGroup.alpha = Mathf.MoveTowards(toastGroup.alpha, target, Time.unscaledDeltaTime * 3.5f);
            }
        }

        /// <summary>
        /// Shows whole metres below 1000 and kilometres with two decimals above. For example, 999.7
        /// gives "999 m" and 1234 gives "1.23 km".
        /// </summary>
        static string DistanceLabel(float metres) => metres < 1000 ? Mathf.FloorToInt(metres) + " m" : (metres / 1000f).ToString("0.00") + " km";

        public void ShowToast(string title, string message, float duration = 4f)
        {
            // Does nothing until BuildUI has created the labels, for example when another script
            // calls it before Start.
            if (!toastTitle) return;
            toastTitle.text = title; toastBody.text = message; toastUntil = Time.time + duration;
        }

        void OnDestroy()
        {
            // Only assets listed in generated are destroyed here. The canvas and candy objects are
            // children of this object's transform.
            foreach (var o in generated) if (o) Destroy(o);
        }

        // ------------------------------------------------------------ helpers
        static Vector2 MapPoint(Vector2 p) => p * .22f;

        /// <summary>
        /// Draws a path as the rounded sprite stretched to the segment length and 2.2 wide, centred
        /// on the midpoint and rotated by the segment angle. For example, (0,0) to (10,10) gives
        /// length 14.1 at 45°.
        /// </summary>
        void MapLine(Transform parent, Vector2 from, Vector2 to)
        {
            Vector2 d = to - from; var line = MapIcon("Footpath", parent, (from + to) * .5f, new Vector2(d.magnitude, 2.2f), rounded, new Color(1,.98f,.85f,.75f));
            line.rectTransform.localRotation = Quaternion.Euler(0,0,Mathf.Atan2(d.y,d.x)*Mathf.Rad2Deg);
        }
        /// <summary>
        /// Same as Icon, but anchored and pivoted at the parent's centre, so pos is an offset from
        /// that centre.
        /// </summary>
        Image MapIcon(string name, Transform parent, Vector2 pos, Vector2 size, Sprite sprite, Color color)
        { var i = Icon(name, parent, sprite, pos, size, color); i.rectTransform.anchorMin = i.rectTransform.anchorMax = new Vector2(.5f,.5f); i.rectTransform.pivot = new Vector2(.5f,.5f); return i; }
        /// <summary>
        /// Draws a rounded panel as a sliced sprite, so its corners keep their size at any panel
        /// size. It ignores raycasts.
        /// </summary>
        RectTransform Box(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size, Color color)
        { var r = NewRect(name, parent, anchor, pos, size); var i = r.gameObject.AddComponent<Image>(); i.sprite = rounded; i.type=Image.Type.Sliced; i.color=color; i.raycastTarget=false; return r; }
        /// <summary>
        /// Anchor puts the pivot on the anchor, so pos is the gap between the element's corner and
        /// the matching corner of its parent.
        /// </summary>
        static RectTransform NewRect(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size)
        { var o = new GameObject(name, typeof(RectTransform)); var r = (RectTransform)o.transform; r.SetParent(parent,false); Anchor(r,anchor); r.anchoredPosition=pos; r.sizeDelta=size; return r; }
        static void Anchor(RectTransform rect, Vector2 anchor) { rect.anchorMin = rect.anchorMax = anchor; rect.pivot = anchor; }
        Image Icon(string name, Transform parent, Sprite sprite, Vector2 pos, Vector2 size, Color color)
        { var i = NewRect(name,parent,new Vector2(0,1),pos,size).gameObject.AddComponent<Image>(); i.sprite=sprite; i.color=color; i.raycastTarget=false; return i; }
        Text Label(string value, Transform parent, Vector2 pos, Vector2 size, int fontSize, Color color, FontStyle style = FontStyle.Normal)
        {
            // The GameObject name is cut to the first 24 characters of the text. The text itself
            // stays whole and may overflow its rect both ways.
            var t = NewRect(value.Length > 24 ? value.Substring(0,24) : value, parent, new Vector2(0,1), pos, size).gameObject.AddComponent<Text>();
            t.font=font; t.fontSize=fontSize; t.fontStyle=style; t.color=color; t.text=value; t.supportRichText=false;
            t.alignment=TextAnchor.MiddleLeft; t.horizontalOverflow=HorizontalWrapMode.Overflow; t.verticalOverflow=VerticalWrapMode.Overflow; t.raycastTarget=false;
            return t;
        }
        static void AddTextShadow(Text text, float alpha)
        { var s=text.gameObject.AddComponent<Shadow>(); s.effectColor=new Color(.12f,.23f,.17f,alpha); s.effectDistance=new Vector2(0,-2); s.useGraphicAlpha=true; }
        /// <summary>
        /// alpha receives pixel-centre coordinates from about -.5 to .5, with the centre at 0. The
        /// texture is white, so Image.color supplies the tint.
        /// </summary>
        Sprite MakeSprite(int size, System.Func<float,float,float> alpha, Vector4 border = default)
        {
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "Adventure UI shape", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            var pixels = new Color32[size*size];
            for (int y=0;y<size;y++) for(int x=0;x<size;x++)
            {
                // At size 128, pixel 0 samples -.496 and pixel 127 samples .496.
                float a = Mathf.Clamp01(alpha((x+.5f)/size-.5f, (y+.5f)/size-.5f));
                pixels[y*size+x] = new Color32(255,255,255,(byte)Mathf.RoundToInt(a*255));
            }
            // Apply uploads the pixels and, with makeNoLongerReadable set, frees the CPU copy, so
            // the texture cannot be read back afterwards.
            texture.SetPixels32(pixels); texture.Apply(false, true);
            // The pivot is centred at 100 pixels per unit on a full-rect mesh. border only takes
            // effect when an Image draws the sprite as sliced.
            var sprite = Sprite.Create(texture, new Rect(0,0,size,size), new Vector2(.5f,.5f), 100f, 0, SpriteMeshType.FullRect, border);
            generated.Add(sprite); generated.Add(texture); return sprite;
        }
        static float RoundedAlpha(float x, float y)
        {
            // Computes the signed distance to a square of half-size .28 with corners rounded by
            // .215, so the edge lies at .495 along each axis. Negating and scaling by 128 gives an
            // edge about one pixel wide.
            Vector2 q = new Vector2(Mathf.Abs(x), Mathf.Abs(y)) - new Vector2(.28f,.28f);
            float d = new Vector2(Mathf.Max(q.x,0), Mathf.Max(q.y,0)).magnitude + Mathf.Min(Mathf.Max(q.x,q.y),0) - .215f;
            return Mathf.Clamp01(-d * 128f);
        }
        static float StarAlpha(float x, float y)
        {
            // Uses an even-odd crossing test: a horizontal ray from (x,y) toggles inside at each
            // star edge it crosses, starting with the edge from vertex 9 to vertex 0. Alpha is
            // only ever 0 or 1.
            bool inside = false; Vector2 last = StarVertex(9, .48f);
            for (int i = 0; i < 10; i++)
            {
                Vector2 current = StarVertex(i, .48f);
                // The first condition rules out horizontal edges, so the division never has a zero
                // denominator.
                if (((current.y > y) != (last.y > y)) && x < (last.x - current.x) * (y - current.y) / (last.y - current.y) + current.x) inside = !inside;
                last = current;
            }
            return inside ? 1 : 0;
        }
        static Vector2 StarVertex(int i, float radius)
        {
            // Vertex 0 points straight up and each step adds 36°. Even indices use the full radius
            // and odd ones .47 of it, giving five points and five notches.
            float angle = Mathf.PI * .5f + i * Mathf.PI / 5f;
            float r = i % 2 == 0 ? radius : radius * .47f;
            return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
        }
        static Mesh BuildStarMesh()
        {
            var vertices = new List<Vector3>(); var front = new List<int>(); var rim = new List<int>();
            // The faces sit at z = ±.16, so a candy is .32 thick with an outer radius of .76.
            float depth = .16f;
            for (int side = 0; side < 2; side++)
            {
                float z = side == 0 ? -depth : depth; int center = vertices.Count;
                vertices.Add(new Vector3(0,0,z));
                for (int i = 0; i < 10; i++) { Vector2 p = StarVertex(i,.76f); vertices.Add(new Vector3(p.x,p.y,z)); }
                for (int i = 0; i < 10; i++)
                {
                    int a = center + 1 + i, b = center + 1 + ((i+1)%10);
                    // The two sides use reversed winding, so the caps face opposite ways.
                    front.Add(center); front.Add(side == 0 ? b : a); front.Add(side == 0 ? a : b);
                }
            }
            for (int i = 0; i < 10; i++)
            {
                // Rim quads get four vertices of their own rather than reusing cap vertices. This
                // way RecalculateNormals keeps sharp side normals instead of averaging them with
                // the faces.
                Vector2 a = StarVertex(i,.76f), b = StarVertex((i+1)%10,.76f); int start = vertices.Count;
                vertices.Add(new Vector3(a.x,a.y,-depth)); vertices.Add(new Vector3(b.x,b.y,-depth)); vertices.Add(new Vector3(b.x,b.y,depth)); vertices.Add(new Vector3(a.x,a.y,depth));
                rim.Add(start); rim.Add(start+1); rim.Add(start+2); rim.Add(start); rim.Add(start+2); rim.Add(start+3);
            }
            // Submesh 0 holds both star faces and submesh 1 the rim, matching the two-material
            // array set in BuildCandies.
            var mesh = new Mesh { name = "A small five-pointed star", subMeshCount = 2 };
            mesh.SetVertices(vertices); mesh.SetTriangles(front, 0); mesh.SetTriangles(rim, 1); mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Holds per-candy animation and pickup state, stored in the candies list.
        /// </summary>
        sealed class Candy
        {
            public Transform visual;
            public Vector3 basePosition;
            public float phase;
            public bool collected;
            public Image mapDot;
        }
    }
}
