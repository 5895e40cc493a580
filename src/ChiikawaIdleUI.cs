/*
 * Builds and drives the whole screen-space interface at runtime: a fixed HUD of plaques,
 * navigation and activity shortcuts, plus at most one modal panel at a time (shop, item catalog,
 * room, certificates, exam, garden, rest quiz). Every widget is made in code through the Rect,
 * Box, Label and Btn helpers, which anchor to the parent's top-left, so positions are offsets with
 * y negative going down. Game data is read from and written to the shared state singleton, while
 * field games, bosses and activity assignment go through the world singleton. Opening a panel
 * first tears down the previous modal, its coroutines and its render-texture previews; Update
 * polls timers and the HUD, and LateUpdate keeps the 3D preview framed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace ChiikawaAdventure
{
    /// Accessible purchase, activity, exam, certificate, and customization windows.
    [DisallowMultipleComponent]
    public sealed class ChiikawaIdleUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still refers to this component; Create
        /// reuses an existing component instead of adding a second one.
        /// </summary>
        public static ChiikawaIdleUI Instance { get; private set; }
        /// <summary>
        /// Panel id compared throughout: "Home" when nothing is open, a modal id such as "Shop" or
        /// "Room", "Exam" during a certificate test, or the activity id with "Field" appended while
        /// a field mini-game runs.
        /// </summary>
        public string CurrentPanel { get; private set; } = "Home";
        /// <summary>
        /// Non-null from BeginExam until StopActivity clears it; Update ticks it every frame and
        /// RefreshExam draws it.
        /// </summary>
        public ChiikawaExamSession ActiveExam { get; private set; }
        /// <summary>
        /// DestroyModal nulls the modal reference, so a torn-down panel reads as closed at once
        /// rather than after Unity's deferred destroy at the end of the frame.
        /// </summary>
        public bool HasModal => modal != null && modal.gameObject.activeSelf;
        /// <summary>
        /// Ramen order progress: RamenStage is the next cooking step expected (0 to 2), RamenServed
        /// counts finished bowls and RamenSeconds is the countdown for the current customer.
        /// </summary>
        public int RamenStage { get; private set; }
        public int RamenServed { get; private set; }
        public float RamenSeconds { get; private set; }
        /// <summary>
        /// Hand-weeding tallies: each bad plot pulled raises WeedScore, each healthy plot pulled
        /// raises WeedMistakes and costs two seconds.
        /// </summary>
        public int WeedScore { get; private set; }
        public int WeedMistakes { get; private set; }

        /// <summary>
        /// Both singletons are re-read on each access rather than cached; World is tested with
        /// Unity's boolean conversion, so a destroyed world component counts as absent.
        /// </summary>
        ChiikawaIdleState State => ChiikawaIdleState.Instance;
        ChiikawaIdleWorld World => ChiikawaIdleWorld.Instance;

        /// <summary>
        /// Created by BuildHUD during Start; OpenPanel builds no modal and Update does nothing
        /// until it exists.
        /// </summary>
        Canvas canvas;
        RectTransform root;
        /// <summary>
        /// The veil is the full-screen dimmer that parents the modal, so destroying the veil
        /// removes the whole panel; body is the content rect that panel builders fill and ClearBody
        /// empties.
        /// </summary>
        RectTransform modal;
        RectTransform body;
        RectTransform veil;
        Font font;
        /// <summary>
        /// The 9-sliced rounded-rectangle sprite drawn by every Box and ink stroke.
        /// </summary>
        Sprite rounded;
        Sprite circle;
        /// <summary>
        /// HUD texts rewritten by RefreshHUD every 0.2 seconds from Update and on each state
        /// change.
        /// </summary>
        Text levelLabel;
        Text xpLabel;
        Text moneyLabel;
        Text knowledgeLabel;
        Text attackLabel;
        Text autoLabel;
        Text toast;
        Text panelTitle;
        Text panelSubtitle;
        /// <summary>
        /// Reassigned by each activity or exam builder; after the body is cleared they reference
        /// destroyed objects, which is why several refresh paths test them before writing.
        /// </summary>
        Text activityTitle;
        Text activityBody;
        Text activityTimer;
        Text examCounter;
        Text examPrompt;
        Text roomStats;
        /// <summary>
        /// Catalog detail pane: catalogItem is the item on show and catalogWearing chooses between
        /// the item alone and the item worn by the current friend; FitPreview reads catalogWearing
        /// to pick a tighter frame.
        /// </summary>
        Text catalogName;
        Text catalogInfo;
        Text catalogStatus;
        Button catalogOnlyButton;
        Button catalogWearButton;
        EquipmentItem catalogItem;
        bool catalogWearing;
        /// <summary>
        /// Compact field-boss HUD, shown by RefreshHUD only while a world boss is active with no
        /// field game, modal or exam.
        /// </summary>
        Text bossFieldHealth;
        Image xpFill;
        Image activityFill;
        Image bossFieldFill;
        RectTransform bossFieldHud;
        RectTransform worldGuide;
        RectTransform autoStatusRoot;
        RectTransform bottomNavigation;
        RectTransform activityRoutes;
        /// <summary>
        /// Indexed in step with ActivityShortcutNames and ActivityShortcutJobs, so all four arrays
        /// of the shortcut bar keep the same slot order.
        /// </summary>
        readonly Button[] activityShortcuts = new Button[4];
        readonly Text[] activityShortcutLabels = new Text[4];
        /// <summary>
        /// Current shop tab id; ShopKind maps it to an item kind.
        /// </summary>
        string shopTab = "Characters";
        /// <summary>
        /// Three answer slots shared by the exam and the rest quiz; ClearBody and DestroyModal null
        /// them so code never writes into the previous panel's buttons.
        /// </summary>
        Text[] answerLabels;
        Button[] answerButtons;
        RectTransform answersRoot;
        /// <summary>
        /// Exam stage containers toggled by RefreshExam so only the one matching the session stage
        /// is visible.
        /// </summary>
        GameObject examBattle;
        GameObject examWeeds;
        /// <summary>
        /// Parallel lists: weedBad[i] says whether plot i currently holds a bad weed; BuildWeedGrid
        /// clears and refills both together, so their counts match.
        /// </summary>
        readonly List<Button> weedButtons = new List<Button>();
        readonly List<bool> weedBad = new List<bool>();
        /// <summary>
        /// Buttons disabled by SetRevealBlocking(true); only these are re-enabled afterwards, so
        /// buttons that were already disabled stay disabled.
        /// </summary>
        readonly List<Button> revealBlockedButtons = new List<Button>();
        ItemKind catalogKind;
        /// <summary>
        /// Last state notice already toasted, so RefreshHUD shows each new State.LastNotice once.
        /// </summary>
        string lastNotice;
        /// <summary>
        /// Unscaled-time deadlines: the toast hides after toastUntil and the HUD refreshes again
        /// after nextRefresh.
        /// </summary>
        float toastUntil;
        float nextRefresh;
        float weedSeconds;
        /// <summary>
        /// Unscaled time before which plot clicks are ignored, throttling pulls to one per 0.18 s
        /// in exams and one per 0.28 s in the garden.
        /// </summary>
        float nextWeedPullAt;
        /// <summary>
        /// Seconds left before another ramen step is accepted; set to 1 per accepted step and
        /// drained in Update.
        /// </summary>
        float ramenStepCooldown;
        /// <summary>
        /// Seconds until the next rest quiz, copied from State on each drink refresh.
        /// </summary>
        double drinkCooldown;
        /// <summary>
        /// Lets the exam result be settled and drawn once even though RefreshExam keeps running
        /// every frame after the session finishes.
        /// </summary>
        bool examAwarded;
        bool activeWeeding;
        bool ramenActive;
        bool drinkActive;
        /// <summary>
        /// Set while a box purchase is being revealed; blocks a second BuyBox and disables the
        /// activity shortcuts until FinishReveal or DestroyModal clears it.
        /// </summary>
        bool boxOpening;
        /// <summary>
        /// Whether the drink panel last showed a running session; a change makes
        /// RefreshDrinkCooldown reassign the world activity.
        /// </summary>
        bool drinkShowingSession;
        /// <summary>
        /// Raised around the State submit call so BeginDrinkQuiz and AnswerDrink refuse input
        /// during it.
        /// </summary>
        bool drinkSubmitting;
        /// <summary>
        /// Short input lockout after starting or answering, so a quick double click cannot answer
        /// two questions.
        /// </summary>
        float nextDrinkInputAt;
        /// <summary>
        /// Index of the question on screen; -1 makes the next refresh load whatever question State
        /// holds.
        /// </summary>
        int drinkShownQuestion = -1;
        /// <summary>
        /// int.MinValue never equals a real grade, so the first RefreshDrinkPerks after BuildDrink
        /// always rebuilds its texts.
        /// </summary>
        int drinkShownWorkGrade = int.MinValue;
        Button drinkStartButton;
        RectTransform drinkResultCard;
        Text drinkResultLabel;
        Text drinkOddsLabel;
        Text drinkOverviewLabel;
        /// <summary>
        /// Unboxing overlay root; non-null while a reveal is on screen, which blocks further
        /// purchases.
        /// </summary>
        RectTransform revealRoot;
        Camera previewCamera;
        /// <summary>
        /// Runtime-created font, textures and sprites, destroyed in OnDestroy.
        /// </summary>
        readonly List<UnityEngine.Object> generated = new List<UnityEngine.Object>();
        Camera battleCamera;
        GameObject previewVisual;
        GameObject previewStage;
        /// <summary>
        /// Render targets for the portrait and exam battle cameras; each is released and destroyed
        /// together with its camera.
        /// </summary>
        RenderTexture previewTexture;
        RenderTexture battleTexture;
        RawImage previewImage;
        /// <summary>
        /// Once the player drags or uses the rotate buttons, Update stops the automatic 18
        /// degrees-per-second spin until ResetPreviewRotation.
        /// </summary>
        bool previewManualRotation;
        /// <summary>
        /// Pitch is clamped to ±32 degrees by DragPreview; yaw wraps into [0, 360).
        /// </summary>
        float previewPitch;
        /// <summary>
        /// Renderers FitPreview frames: the whole model, or only the selected gear piece in
        /// item-only catalog view.
        /// </summary>
        Renderer[] previewRenderers = new Renderer[0];
        /// <summary>
        /// Each renderer's enabled flag as the model left it, so catalog hiding of other renderers
        /// can be undone before the next item is shown.
        /// </summary>
        readonly Dictionary<Renderer, bool> previewRendererVisibility = new Dictionary<Renderer, bool>();
        /// <summary>
        /// Key of the preview currently built; EnsurePreview rebuilds only when the selected
        /// character or the equipment signature differs, and -1 forces a rebuild after
        /// DestroyPreview.
        /// </summary>
        int previewCharacter = -1;
        string previewEquipment = "";
        /// <summary>
        /// Default facing of the preview model, restored by ResetPreviewRotation.
        /// </summary>
        float previewYaw = 165f;
        /// <summary>
        /// Palette shared by all widgets.
        /// </summary>
        static readonly Color Ink = new Color(0.29f, 0.23f, 0.18f);
        static readonly Color Muted = new Color(0.54f, 0.48f, 0.39f);
        static readonly Color Cream = new Color(1f, 0.982f, 0.93f);
        static readonly Color Paper = new Color(0.99f, 0.962f, 0.88f);
        static readonly Color Green = new Color(0.38f, 0.57f, 0.36f);
        static readonly Color PaleGreen = new Color(0.88f, 0.93f, 0.76f);
        static readonly Color Pink = new Color(0.96f, 0.67f, 0.72f);
        static readonly Color Blue = new Color(0.59f, 0.79f, 0.87f);
        static readonly Color Gold = new Color(0.98f, 0.79f, 0.38f);

        /// <summary>
        /// Slot i opens panel i of the bar built in BuildHUD (Weed, Ramen, Boss, Drink) and shows
        /// the cooldown of job i, so the Ramen slot shows the Work cooldown.
        /// </summary>
        static readonly string[] ActivityShortcutNames = { "잡초 정원", "라멘 알바", "보스 토벌", "휴식 퀴즈" };
        static readonly JobKind[] ActivityShortcutJobs = { JobKind.Weed, JobKind.Work, JobKind.Hunt, JobKind.Drink };

        /// <summary>
        /// Returns any existing interface component; otherwise adds one on a new GameObject, whose
        /// Awake then sets Instance.
        /// </summary>
        public static ChiikawaIdleUI Create()
        {
            ChiikawaIdleUI existing = FindFirstObjectByType<ChiikawaIdleUI>();
            return existing ? existing : new GameObject("Idle adventure · Interface").AddComponent<ChiikawaIdleUI>();
        }

        /// <summary>
        /// Registers in Awake, before Start builds the HUD; until then the widget fields are null,
        /// which the refresh methods check.
        /// </summary>
        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            // Dynamic OS font with fallback family names, created at size 30; each Label sets its
            // own size.
            font = Font.CreateDynamicFontFromOSFont(new[] { "Malgun Gothic", "맑은 고딕", "Arial" }, 30);
            generated.Add(font);
            // Both shape sprites are generated once here and tracked for destruction.
            rounded = MakeShape(false);
            circle = MakeShape(true);
            // The EventSystem and its input module must exist before any built button can receive
            // clicks.
            EnsureInput();

            // Built before the first refresh so the labels show real values immediately; the
            // Changed subscription is removed in OnDestroy.
            BuildHUD();
            RefreshHUD();
            // If State is missing at this point no subscription is made, and the HUD then updates
            // only from Update's periodic refresh.
            if (State != null)
            {
                State.Changed += OnStateChanged;
            }
        }

        /// <summary>
        /// Finds or creates an EventSystem and leaves the Input System UI module as the only
        /// enabled input module on it, adding one if needed.
        /// </summary>
        void EnsureInput()
        {
            EventSystem system = EventSystem.current;
            if (!system)
            {
                system = FindFirstObjectByType<EventSystem>();
            }
            if (!system)
            {
                system = new GameObject("Idle adventure · UI input", typeof(EventSystem)).GetComponent<EventSystem>();
            }

            foreach (BaseInputModule module in system.GetComponents<BaseInputModule>())
            {
                // Other modules on the same EventSystem, such as a standalone module, are disabled
                // rather than removed.
                module.enabled = module is InputSystemUIInputModule;
            }

            InputSystemUIInputModule input = system.GetComponent<InputSystemUIInputModule>();
            if (!input)
            {
                input = system.gameObject.AddComponent<InputSystemUIInputModule>();
            }
            // Default actions supply pointer, navigation and submit bindings so the module works
            // without an actions asset.
            input.AssignDefaultActions();
            input.enabled = true;
        }

        /// <summary>
        /// Creates the overlay canvas and the fixed HUD. The scaler targets 1920x1080 with a 0.5
        /// width/height match, so the hard-coded sizes below are reference pixels. Plaques passed
        /// an anchor such as (1,1) or (1,0) pin to that corner, and their x offset then points
        /// inward with a negative value.
        /// </summary>
        void BuildHUD()
        {
            GameObject go = new GameObject("Idle adventure Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            go.transform.SetParent(transform, false);
            canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 100 draws this canvas above overlay canvases with a lower order.
            canvas.sortingOrder = 100;
            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            root = go.GetComponent<RectTransform>();

            // Profile plaque, fixed away from the playing field.
            RectTransform profile = Box("Profile", root, new Vector2(24, -24), new Vector2(466, 124), Cream);
            Portrait(profile, 0, new Vector2(14, -12), new Vector2(94, 94));
            levelLabel = Label("치이카와  Lv.1", profile, new Vector2(120, -16), new Vector2(328, 34), 27, Ink, true);
            xpLabel = Label("경험치 0 / 100", profile, new Vector2(122, -61), new Vector2(313, 24), 18, Muted);
            xpFill = Progress(profile, new Vector2(122, -96), new Vector2(311, 10), Green);

            // Currency and power.
            RectTransform wallet = Box("Wallet", root, new Vector2(510, -24), new Vector2(615, 78), Cream);
            moneyLabel = Label("돈 0원", wallet, new Vector2(23, -18), new Vector2(218, 40), 25, Ink, true);
            knowledgeLabel = Label("지식 0", wallet, new Vector2(249, -18), new Vector2(169, 40), 23, Ink, true);
            attackLabel = Label("공격 8", wallet, new Vector2(430, -18), new Vector2(170, 40), 23, Ink, true);

            // Anchor and pivot (1,1) pin this plaque to the top-right, so x of -24 places it 24
            // pixels in from the right edge.
            RectTransform day = Box("Day title", root, new Vector2(-24, -24), new Vector2(337, 78), PaleGreen, new Vector2(1, 1));
            Label("먼작귀의 작은 하루", day, new Vector2(16, -15), new Vector2(305, 43), 28, Ink, true, TextAnchor.MiddleCenter);

            // Hidden until RefreshHUD sees a world boss; the attack button is mouse-only so
            // keyboard navigation never lands on it.
            bossFieldHud = Box("Field boss · compact controls", root, new Vector2(-24, -118), new Vector2(337, 160), Cream, new Vector2(1, 1));
            Label("보스 토벌", bossFieldHud, new Vector2(16, -10), new Vector2(305, 29), 22, Ink, true);
            bossFieldHealth = Label("", bossFieldHud, new Vector2(16, -43), new Vector2(305, 27), 18, Muted);
            bossFieldFill = Progress(bossFieldHud, new Vector2(16, -77), new Vector2(305, 12), Pink);
            MouseOnly(Btn("공격!   클릭", bossFieldHud, new Vector2(16, -103), new Vector2(305, 44), Pink, AttackFieldBoss, 22));
            bossFieldHud.gameObject.SetActive(false);

            // Short side rail, deliberately below the two title plaques.
            RectTransform auto = Box("Auto status", root, new Vector2(24, -162), new Vector2(385, 61), new Color(0.25f, 0.39f, 0.27f, 0.95f));
            // autoStatusRoot, worldGuide, bottomNavigation and activityRoutes are the HUD parts
            // RefreshHUD hides while a field mini-game runs.
            autoStatusRoot = auto;
            autoLabel = Label("● 자동 토벌 중", auto, new Vector2(19, -12), new Vector2(350, 34), 22, Cream, true);
            // Best fit between 16 and 22 points; SetAutoStatus additionally trims the text with an
            // ellipsis measured at 16 points.
            autoLabel.resizeTextForBestFit = true;
            autoLabel.resizeTextMinSize = 16;
            autoLabel.resizeTextMaxSize = 22;
            autoLabel.horizontalOverflow = HorizontalWrapMode.Wrap;
            autoLabel.alignment = TextAnchor.MiddleLeft;

            RectTransform hint = Box("World hint", root, new Vector2(24, -237), new Vector2(385, 106), new Color(1, 0.98f, 0.9f, 0.9f));
            worldGuide = hint;
            Label("작은 모험, 매일 조금씩", hint, new Vector2(17, -14), new Vector2(350, 27), 20, Ink, true);
            Label("WASD 이동 · Shift 달리기 · Space 점프\n표지판에 다가가 E · Esc 창 닫기", hint, new Vector2(17, -49), new Vector2(354, 45), 16, Muted);

            // Spatial navigation: bottom center and side terminals.
            RectTransform nav = Box("Bottom navigation", root, new Vector2(24, 24), new Vector2(748, 106), Cream, new Vector2(0, 0));
            bottomNavigation = nav;
            // Nav buttons are 173 wide and start 182 apart (14, 196, 378, 560), so the last ends
            // at 733 inside the 748-wide bar.
            Nav(nav, "상점", "SHOP", 14, Pink, () => OpenPanel("Shop"));
            Nav(nav, "마이룸", "MY ROOM", 196, Blue, () => OpenPanel("Room"));
            Nav(nav, "자격증", "LICENSE", 378, Gold, () => OpenPanel("Certificates"));
            // Home closes any panel and sends the world home, matching OpenPanel("Home").
            Nav(nav, "홈", "HOME", 560, PaleGreen, () => { ClosePanel(); if (World) World.GoHome(); });

            // Anchor (1,0) pins the shortcut bar to the bottom-right corner.
            RectTransform shortcuts = Box("Activity shortcuts", root, new Vector2(-24, 24), new Vector2(592, 106), Cream, new Vector2(1, 0));
            activityRoutes = shortcuts;
            string[] panels = { "Weed", "Ramen", "Boss", "Drink" };
            Color[] colors = { PaleGreen, Gold, Pink, Blue };
            // Buttons step 145 apart; slot 3 ends at 13 + 435 + 132 = 580 inside the 592-wide bar.
            // captured copies the loop index so each lambda opens its own panel.
            for (int index = 0; index < 4; index++)
            {
                int captured = index;
                activityShortcuts[index] = Btn(ActivityShortcutNames[index], shortcuts, new Vector2(13 + index * 145, -14), new Vector2(132, 78), colors[index], () => OpenPanel(panels[captured]), 21);
                // Labels are kept so RefreshHUD can append the remaining cooldown on a second
                // line; best fit lets that two-line text shrink to 16 points.
                activityShortcutLabels[index] = activityShortcuts[index].GetComponentInChildren<Text>();
                activityShortcutLabels[index].resizeTextForBestFit = true;
                activityShortcutLabels[index].resizeTextMinSize = 16;
                activityShortcutLabels[index].resizeTextMaxSize = 21;
            }

            // Toast anchored at bottom centre, 152 pixels up so it clears the two navigation bars;
            // Notice shows it for four seconds.
            toast = Label("", root, new Vector2(0, 152), new Vector2(1040, 52), 23, Ink, true, TextAnchor.MiddleCenter);
            toast.rectTransform.anchorMax = toast.rectTransform.anchorMin = new Vector2(0.5f, 0f);
            toast.rectTransform.pivot = new Vector2(0.5f, 0f);
            // A cream shadow keeps the ink-coloured text readable over the 3D world.
            Shadow shadow = toast.gameObject.AddComponent<Shadow>();
            shadow.effectColor = Cream;
            shadow.effectDistance = new Vector2(1.5f, -1.5f);
        }

        /// <summary>
        /// A blank-text button with a large title and a small caption label laid over it.
        /// </summary>
        void Nav(Transform parent, string title, string small, float x, Color color, Action action)
        {
            Button button = Btn("", parent, new Vector2(x, -12), new Vector2(173, 82), color, action, 24);
            Label(title, button.transform, new Vector2(7, -7), new Vector2(159, 40), 27, Ink, true, TextAnchor.MiddleCenter);
            Label(small, button.transform, new Vector2(7, -49), new Vector2(159, 21), 12, Muted, true, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Single entry point for switching panels. Home closes everything; Boss, Weed and Ramen
        /// leave the modal closed and hand control to a field mini-game in the world; any other id
        /// ends a running field game and activity, destroys the previous modal and builds a fresh
        /// veil, panel and header before the matching builder fills body.
        /// </summary>
        public void OpenPanel(string id)
        {
            if (id == "Home")
            {
                ClosePanel();
                if (World) World.GoHome();
                return;
            }
            // Field ids map Weed to JobKind.Weed, Ramen to JobKind.Work and Boss to JobKind.Hunt;
            // CurrentPanel becomes, for example, "WeedField".
            if (id == "Boss" || id == "Weed" || id == "Ramen")
            {
                // The mini-game owns the center of the screen; its start button is in the field.
                ClosePanel();
                CurrentPanel = id + "Field";
                if (World) World.BeginFieldGame(id == "Weed" ? JobKind.Weed : id == "Ramen" ? JobKind.Work : JobKind.Hunt);
                RefreshHUD();
                return;
            }
            // The HUD root parents the veil, so before Start has built the canvas no modal can be
            // made.
            if (canvas == null)
            {
                return;
            }
            if (World && World.FieldGameActive)
            {
                World.EndFieldGame(false);
            }
            // StopActivity reads CurrentPanel to decide whether to reassign the world activity, so
            // it must run before CurrentPanel is overwritten below.
            StopActivity();
            DestroyModal();
            CurrentPanel = id;
            // ModalOpen is raised here and cleared again in ClosePanel.
            if (State != null) State.ModalOpen = true;

            // Stretched over the whole canvas with zero offsets, the semi-transparent veil dims
            // the world, and its Image keeps the default raycast target so it catches clicks
            // behind the panel.
            veil = Rect("Modal veil", root, Vector2.zero, Vector2.zero);
            veil.anchorMin = Vector2.zero;
            veil.anchorMax = Vector2.one;
            veil.offsetMin = veil.offsetMax = Vector2.zero;
            veil.gameObject.AddComponent<Image>().color = new Color(0.22f, 0.27f, 0.22f, 0.32f);

            // Anchored and pivoted at the canvas centre, so position (0,0) centres the 1550x846
            // panel.
            modal = Box("Panel " + id, veil, new Vector2(0, 0), new Vector2(1550, 846), Cream, new Vector2(0.5f, 0.5f));
            modal.pivot = new Vector2(0.5f, 0.5f);
            RectTransform header = Box("Panel header", modal, new Vector2(15, -14), new Vector2(1520, 103), PaleGreen);
            panelTitle = Label("", header, new Vector2(26, -13), new Vector2(1370, 44), 34, Ink, true);
            panelSubtitle = Label("", header, new Vector2(28, -62), new Vector2(1365, 27), 18, Muted);
            // The close button goes through ClosePanel, which also saves the state.
            Btn("×", header, new Vector2(1441, -15), new Vector2(58, 58), Cream, ClosePanel, 36);
            body = Rect("Panel content", modal, new Vector2(25, -136), new Vector2(1500, 685));

            // An id without a builder closes the panel again instead of leaving an empty modal.
            switch (id)
            {
                case "Shop": BuildShop(); break;
                case "Items": BuildItems(); break;
                case "Room": BuildRoom(); break;
                case "Certificates": BuildCertificates(); break;
                case "Weed": BuildWeed(); break;
                case "Ramen": BeginRamen(); break;
                case "Drink": BuildDrink(); break;
                default: ClosePanel(); break;
            }
            RefreshHUD();
        }

        /// <summary>
        /// Returns to the Home state: ends any field game and activity, destroys the modal, clears
        /// ModalOpen and saves. It runs in full even with nothing open, which happens on every
        /// Escape press from Update.
        /// </summary>
        public void ClosePanel()
        {
            if (World && World.FieldGameActive)
            {
                World.EndFieldGame(false);
            }
            StopActivity();
            DestroyModal();
            CurrentPanel = "Home";
            if (State != null)
            {
                State.ModalOpen = false;
                State.Save();
            }
        }

        /// <summary>
        /// Stops all coroutines first so a running RevealBox cannot keep writing into widgets being
        /// destroyed, re-enables any buttons a reveal disabled, then deactivates and destroys the
        /// veil with the modal and body inside it. Deactivating hides it this frame because Destroy
        /// only takes effect at the end of the frame. Both render-texture previews are torn down
        /// too.
        /// </summary>
        void DestroyModal()
        {
            StopAllCoroutines();
            SetRevealBlocking(false);
            boxOpening = false;
            revealRoot = null;
            if (veil)
            {
                veil.gameObject.SetActive(false);
                Destroy(veil.gameObject);
            }
            modal = null;
            veil = null;
            body = null;
            answerLabels = null;
            answerButtons = null;
            previewImage = null;
            DestroyPreview();
            DestroyBattlePreview();
        }

        /// <summary>
        /// Ends whatever the current panel was running: a certificate exam is ended in State and
        /// its world boss cancelled, the local activity flags are cleared, and leaving Weed, Ramen
        /// or Drink puts the world back on State.CurrentJob with false as the second argument.
        /// </summary>
        void StopActivity()
        {
            if (State != null)
            {
                // Captured before EndCertificateExam is called so the boss-cancel decision
                // reflects the state on entry.
                bool wasExam = State.IsExam || State.CertificateExamInProgress;
                State.EndCertificateExam();
                if (wasExam && World)
                {
                    World.CancelBoss();
                }
            }
            ActiveExam = null;
            examAwarded = false;
            activeWeeding = false;
            ramenActive = false;
            drinkActive = false;
            if (World && State != null && (CurrentPanel == "Weed" || CurrentPanel == "Ramen" || CurrentPanel == "Drink"))
            {
                World.StartActivity(State.CurrentJob, false);
            }
        }

        /// <summary>
        /// Sets the modal header texts; the checks cover calls made with no modal built.
        /// </summary>
        void Header(string title, string subtitle)
        {
            if (panelTitle) panelTitle.text = title;
            if (panelSubtitle) panelSubtitle.text = subtitle;
        }

        /// <summary>
        /// Empties the modal content for an in-place rebuild after a tab switch, purchase or
        /// equipment change. Children are deactivated before Destroy so the old widgets vanish this
        /// frame while new ones are built beside them; the answer arrays pointed into the old
        /// content and are dropped.
        /// </summary>
        void ClearBody()
        {
            foreach (Transform child in body)
            {
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
            answerLabels = null;
            answerButtons = null;
        }

        // ─────────────── Shopping ───────────────

        void BuildShop()
        {
            // Builds the tab row and the selected tab. Each tab button clears the body and re-runs
            // this method with the new shopTab.
            Header("작은 상점", "친구를 구매하고, 종류별 상자에서 다양한 옷과 소품을 만나요. 모든 아이템은 같은 확률로 나와요.");
            string[] labels = { "친구", "옷", "모자", "소품", "무기" };
            string[] tabs = { "Characters", "Outfit", "Hat", "Accessory", "Weapon" };
            // Tabs are 285 wide on a 300 stride; the active tab is drawn pink.
            for (int index = 0; index < tabs.Length; index++)
            {
                int captured = index;
                Btn(labels[index], body, new Vector2(index * 300, 0), new Vector2(285, 57), shopTab == tabs[index] ? Pink : Paper,
                    () => { shopTab = tabs[captured]; ClearBody(); BuildShop(); }, 24);
            }

            // Character cards flow four per row on a 375 by 260 grid: index 5 lands in column 1,
            // row 1, at x 375 and y -75 - 260 = -335.
            if (shopTab == "Characters")
            {
                for (int index = 0; index < ChiikawaBalance.CharacterCount; index++)
                {
                    // A per-iteration copy of the index for the click lambda.
                    int character = index;
                    bool unlocked = State.IsUnlocked(index);
                    RectTransform card = Box("Friend " + index, body, new Vector2(index % 4 * 375, -75 - index / 4 * 260), new Vector2(359, 248), Paper);
                    Portrait(card, index, new Vector2(20, -12), new Vector2(124, 153));
                    Label(ChiikawaBalance.CharacterName(index), card, new Vector2(151, -24), new Vector2(195, 39), 25, Ink, true);
                    Label(unlocked ? "함께하는 친구" : "마이룸에서 교체 가능", card, new Vector2(151, -75), new Vector2(191, 44), 16, Muted);
                    Label(unlocked ? "보유 중" : ChiikawaBalance.Format(ChiikawaBalance.CharacterPrice(index)) + "원", card, new Vector2(151, -128), new Vector2(192, 30), 21, Green, true);
                    // An owned friend opens the room; otherwise BuyCharacter is called and the tab
                    // is rebuilt whatever the outcome, so the card reflects the new unlock state.
                    Button button = Btn(unlocked ? "마이룸에서 보기" : "구매하기", card, new Vector2(18, -180), new Vector2(323, 50), unlocked ? PaleGreen : Pink, () =>
                    {
                        if (State.IsUnlocked(character)) OpenPanel("Room");
                        else { State.BuyCharacter(character); ClearBody(); BuildShop(); }
                    }, 22);
                    button.interactable = true;
                }
            }
            else
            {
                // Box tabs show two columns, a single draw and a 1+1 draw. The pool size is shown
                // as the per-draw chance, so a 12-item pool reads 1/12.
                ItemKind kind = ShopKind();
                int count = ChiikawaBalance.BoxPool(kind).Count;
                for (int column = 0; column < 2; column++)
                {
                    // Column 1 is the 1+1 box; the flag drives its name, colour, price and the
                    // onePlusOne argument passed to BuyBox.
                    bool onePlusOne = column == 1;
                    Color color = onePlusOne ? PaleGreen : Pink;
                    RectTransform box = Box("Random box " + (onePlusOne ? "1+1" : "Single"), body, new Vector2(column * 750, -84), new Vector2(733, 495), Paper);
                    Label(ItemName(kind) + (onePlusOne ? " 1+1 상자 · 2개" : " 랜덤 상자 · 1개"), box, new Vector2(20, -20), new Vector2(693, 43), 32, Ink, true, TextAnchor.MiddleCenter);
                    DrawGift(box, new Vector2(279, -100), color);
                    Label((kind == ItemKind.Outfit ? "옷 · 망토 " : ItemName(kind) + " ") + count + "종 중 " + (onePlusOne ? "2개를 각각 뽑아요" : "1개를 뽑아요") + "\n각 아이템 같은 확률 · 1/" + count, box, new Vector2(20, -284), new Vector2(693, 60), 22, Muted, false, TextAnchor.MiddleCenter);
                    Label(ChiikawaBalance.Format(ChiikawaBalance.RandomBoxPrice(onePlusOne)) + "원", box, new Vector2(20, -359), new Vector2(693, 45), 36, Ink, true, TextAnchor.MiddleCenter);
                    Button purchase = Btn(onePlusOne ? "1+1 상자 열기" : "상자 열기", box, new Vector2(25, -421), new Vector2(683, 55), color, () => BuyBox(kind, onePlusOne), 26);
                    purchase.interactable = true;
                }
                Label("중복 아이템은 하나마다 300원을 돌려줘요. 옷 상자에는 테마 의상과 크리스마스 망토도 들어 있어요.", body, new Vector2(16, -589), new Vector2(1450, 25), 17, Muted, false, TextAnchor.MiddleCenter);
            }

            // The catalog opens on the kind matching the current tab; on the Characters tab
            // ShopKind yields Outfit.
            Btn("아이템 정보  ·  옷 / 모자 / 무기 / 소품 미리보기", body, new Vector2(16, -625), new Vector2(1450, 47), PaleGreen,
                () => { catalogKind = ShopKind(); OpenPanel("Items"); }, 23);
        }

        /// <summary>
        /// Maps shopTab to an ItemKind; any tab other than Hat, Weapon or Accessory, Characters
        /// included, yields Outfit.
        /// </summary>
        ItemKind ShopKind() => shopTab == "Hat" ? ItemKind.Hat : shopTab == "Weapon" ? ItemKind.Weapon : shopTab == "Accessory" ? ItemKind.Accessory : ItemKind.Outfit;
        /// <summary>
        /// Tab name used on the catalog's back button.
        /// </summary>
        string ShopTabName() => shopTab == "Characters" ? "친구" : ItemName(ShopKind());

        /// <summary>
        /// Loads a pre-rendered thumbnail from Resources under EquipmentThumbnails by item id and
        /// fits it inside the frame with a 2-pixel margin on each side, keeping its aspect and
        /// centring it; without a texture a placeholder label is drawn instead.
        /// </summary>
        void DrawEquipmentThumbnail(Transform parent, EquipmentItem item, Vector2 position, Vector2 size)
        {
            RectTransform frame = Box("Equipment thumbnail", parent, position, size, Cream);
            Texture2D actual = Resources.Load<Texture2D>("EquipmentThumbnails/" + item.Id);
            if (actual)
            {
                // Uniform scale: a 256x128 texture in a 133x119 frame gives min(129/256, 115/128)
                // = 0.504, so it is drawn about 129x64.
                float scale = Mathf.Min((size.x - 4f) / actual.width, (size.y - 4f) / actual.height);
                Vector2 pixelSize = new Vector2(actual.width * scale, actual.height * scale);
                // The offset splits the leftover space evenly; y is negated because Rect positions
                // from the top-left.
                RawImage image = Rect("Actual 3D " + item.Name, frame, new Vector2((size.x - pixelSize.x) * 0.5f, -(size.y - pixelSize.y) * 0.5f), pixelSize).gameObject.AddComponent<RawImage>();
                image.texture = actual;
                image.raycastTarget = false;
            }
            else
            {
                Label("아이템 3D\n미리보기", frame, new Vector2(5, -5), size - Vector2.one * 10f, 20, Muted, true, TextAnchor.MiddleCenter);
            }
        }

        /// <summary>
        /// Capes get a single entry built by ChiikawaCostumes.Make; other kinds are filtered from
        /// their box pool so only items of exactly that kind are listed.
        /// </summary>
        static List<EquipmentItem> CatalogItems(ItemKind kind)
        {
            List<EquipmentItem> items = new List<EquipmentItem>();
            if (kind == ItemKind.Cape)
            {
                items.Add(ChiikawaCostumes.Make(ItemKind.Cape, 0));
                return items;
            }
            foreach (EquipmentItem item in ChiikawaBalance.BoxPool(kind))
            {
                if (item.Kind == kind) items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Price line shared by every item: the single-box and 1+1 box prices.
        /// </summary>
        static string ItemPriceText(EquipmentItem item)
        {
            return "상자 " + ChiikawaBalance.Format(ChiikawaBalance.RandomBoxPrice(false)) + "원 / 1+1 " +
                ChiikawaBalance.Format(ChiikawaBalance.RandomBoxPrice(true)) + "원";
        }

        /// <summary>
        /// Denominator of the equal-chance text; capes are drawn from the Outfit box, so their
        /// count is the Outfit pool size.
        /// </summary>
        static int ItemPoolCount(EquipmentItem item) => ChiikawaBalance.BoxPool(item.Kind == ItemKind.Cape ? ItemKind.Outfit : item.Kind).Count;

        void BuildItems()
        {
            // Builds the catalog: a kind tab row, a detail pane on the right with a live 3D
            // preview, and a scrolling three-column grid of cards. Changing kind destroys the
            // preview before rebuilding, so EnsurePreview builds a fresh model for the new list.
            Header("아이템 정보 · 장비 도감", "아이템을 크게 살펴보고 '착용 미리보기'를 눌러 현재 캐릭터가 입은 모습도 확인해 보세요.");
            ItemKind[] kinds = { ItemKind.Outfit, ItemKind.Hat, ItemKind.Accessory, ItemKind.Weapon, ItemKind.Cape };
            for (int index = 0; index < kinds.Length; index++)
            {
                ItemKind kind = kinds[index];
                // Each tab label carries the item count; tabs are 184 wide on a 196 stride.
                Btn(ItemName(kind) + " " + CatalogItems(kind).Count + "종", body, new Vector2(index * 196, 0), new Vector2(184, 52), catalogKind == kind ? Pink : Paper,
                    () => { catalogKind = kind; DestroyPreview(); ClearBody(); BuildItems(); }, 24);
            }

            RectTransform detail = Box("Equipment 3D details", body, new Vector2(1000, 0), new Vector2(480, 671), PaleGreen);
            catalogName = Label("", detail, new Vector2(18, -15), new Vector2(444, 42), 27, Ink, true, TextAnchor.MiddleCenter);
            catalogOnlyButton = Btn("아이템만 보기", detail, new Vector2(22, -64), new Vector2(207, 35), Pink, () => { if (catalogItem != null) ShowCatalogItem(catalogItem, false); }, 17);
            catalogWearButton = Btn("착용 모습 보기", detail, new Vector2(251, -64), new Vector2(207, 35), Paper, () => { if (catalogItem != null) ShowCatalogItem(catalogItem, true); }, 17);
            // Assigned before ShowCatalogItem so EnsurePreview has a target; EnsurePreview turns
            // raycasts on for dragging while the catalog is open.
            previewImage = Rect("Equipment live 3D preview", detail, new Vector2(12, -106), new Vector2(456, 276)).gameObject.AddComponent<RawImage>();
            previewImage.raycastTarget = false;
            Label("마우스로 드래그해 돌려보세요", detail, new Vector2(16, -384), new Vector2(448, 20), 16, Muted, false, TextAnchor.MiddleCenter);
            catalogInfo = Label("", detail, new Vector2(23, -406), new Vector2(434, 135), 19, Ink, false, TextAnchor.MiddleCenter);
            catalogStatus = Label("", detail, new Vector2(23, -548), new Vector2(434, 32), 21, Green, true, TextAnchor.MiddleCenter);
            Btn("왼쪽 회전", detail, new Vector2(22, -604), new Vector2(207, 45), Cream, () => RotateCatalog(-45f), 22);
            Btn("오른쪽 회전", detail, new Vector2(251, -604), new Vector2(207, 45), Cream, () => RotateCatalog(45f), 22);

            List<EquipmentItem> items = CatalogItems(catalogKind);
            int count = items.Count;
            // Content height is rows × 251 plus 16 padding and never less than the viewport: 7
            // items need (7 + 2) / 3 = 3 rows, giving 3 × 251 + 16 = 769.
            RectTransform content = ScrollArea(body, new Vector2(0, -75), new Vector2(978, 536), Mathf.Max(536, ((count + 2) / 3) * 251 + 16));
            for (int index = 0; index < count; index++)
            {
                EquipmentItem item = items[index];
                // Cards flow three per row on a 322 by 251 grid.
                RectTransform card = Box("Catalog item " + item.Id, content, new Vector2(4 + index % 3 * 322, -7 - index / 3 * 251), new Vector2(310, 241), Paper);
                DrawEquipmentThumbnail(card, item, new Vector2(10, -10), new Vector2(133, 119));
                Label(item.Name, card, new Vector2(154, -12), new Vector2(146, 55), 20, Ink, true);
                Label(ItemName(item.Kind), card, new Vector2(154, -73), new Vector2(146, 26), 17, Muted);
                Label(ChiikawaBalance.Format(ChiikawaBalance.RandomBoxPrice(false)) + " / " + ChiikawaBalance.Format(ChiikawaBalance.RandomBoxPrice(true)) + "원", card, new Vector2(154, -106), new Vector2(146, 26), 17, Green, true);
                Label("공격 +" + ChiikawaBalance.Format(item.AttackBonus) + "  ·  지식 +" + ChiikawaBalance.Format(item.KnowledgeBonus), card, new Vector2(12, -143), new Vector2(286, 24), 17, Ink);
                Label((OwnsItem(item.Id) ? "보유" : "미보유") + "  ·  동일 확률 1/" + ItemPoolCount(item), card, new Vector2(12, -174), new Vector2(286, 21), 14, Muted);
                Btn("착용 미리보기", card, new Vector2(12, -198), new Vector2(286, 35), PaleGreen, () => PreviewCatalogItem(item), 17);
            }
            Btn("← 상점의 '" + ShopTabName() + "' 탭으로 돌아가기", body, new Vector2(0, -628), new Vector2(978, 43), Blue, () => OpenPanel("Shop"), 22);
            // The first item is shown alone by default; an empty list leaves the detail pane
            // blank.
            if (items.Count > 0) ShowCatalogItem(items[0], false);
        }

        /// <summary>
        /// Linear search of the inventory by id.
        /// </summary>
        bool OwnsItem(string id)
        {
            foreach (EquipmentItem item in State.Inventory)
            {
                if (item.Id == id) return true;
            }
            return false;
        }

        /// <summary>
        /// Entry used by the grid cards; it always shows the item worn.
        /// </summary>
        public void PreviewCatalogItem(EquipmentItem item) => ShowCatalogItem(item, true);

        /// <summary>
        /// Updates the detail pane. Ignored unless the catalog is the open panel. The preview model
        /// is dressed in the item; in item-only mode every renderer outside the matching gear piece
        /// is disabled and framing is limited to that piece.
        /// </summary>
        void ShowCatalogItem(EquipmentItem item, bool wearing)
        {
            if (CurrentPanel != "Items" || item == null) return;
            // Rotation resets only when a different item is chosen, so switching between item-only
            // and worn keeps the current angle.
            bool changed = catalogItem == null || catalogItem.Id != item.Id;
            catalogItem = item;
            catalogWearing = wearing;
            EnsurePreview();
            if (changed) ResetPreviewRotation();
            if (previewVisual)
            {
                // The previous item-only hiding is undone before the model is re-dressed, and the
                // fresh visibility is then snapshotted as the baseline for this item.
                RestorePreviewVisibility();
                Chiikawa3DCharacter character = previewVisual.GetComponent<Chiikawa3DCharacter>();
                if (character) character.PreviewEquipment(item, wearing);
                RememberPreviewVisibility();
                Transform selectedGear = null;
                // Takes the first active gear piece whose model type matches the item kind; any
                // kind not listed falls through to the cape model test.
                foreach (ChiikawaGearPiece gear in previewVisual.GetComponentsInChildren<ChiikawaGearPiece>(true))
                {
                    if (!gear || !gear.gameObject.activeInHierarchy) continue;
                    bool matches = item.Kind == ItemKind.Outfit ? gear is ChiikawaOutfitModel
                        : item.Kind == ItemKind.Hat ? gear is ChiikawaHatModel
                        : item.Kind == ItemKind.Weapon ? gear is ChiikawaWeaponModel
                        : item.Kind == ItemKind.Accessory ? gear is ChiikawaAccessoryModel
                        : gear is ChiikawaCapeModel;
                    if (matches) { selectedGear = gear.transform; break; }
                }
                foreach (Renderer renderer in previewVisual.GetComponentsInChildren<Renderer>(true))
                {
                    // Renderers absent from the snapshot read false and stay hidden. Worn mode
                    // keeps every baseline-visible renderer; item-only keeps just those under the
                    // selected gear, so with no matching gear it hides them all.
                    previewRendererVisibility.TryGetValue(renderer, out bool baseVisible);
                    renderer.enabled = baseVisible && renderer.gameObject.activeInHierarchy &&
                                       (wearing || (selectedGear && renderer.transform.IsChildOf(selectedGear)));
                    // Layer 30 is the only layer the preview camera renders.
                    renderer.gameObject.layer = 30;
                }
                // Item-only framing uses just the selected piece; with no match it falls back to
                // the whole model, whose renderers are then all hidden, and FitPreview leaves the
                // framing unchanged.
                CachePreviewRenderers(wearing ? null : selectedGear);
                FitPreview();
            }

            catalogName.text = item.Name;
            catalogInfo.text = ItemName(item.Kind) + (item.Kind == ItemKind.Cape ? " · 옷 상자에서 만나요" : " · 종류별 균등 추첨") +
                "\n" + ItemPriceText(item) + "\n공격 +" + ChiikawaBalance.Format(item.AttackBonus) + "  ·  지식 +" + ChiikawaBalance.Format(item.KnowledgeBonus) +
                "\n같은 확률 1/" + ItemPoolCount(item) + "\n" + (wearing ? "현재 캐릭터 착용 모습" : "아이템 단독 확대");
            catalogStatus.text = OwnsItem(item.Id) ? "이미 보유한 아이템이에요" : "아직 보유하지 않은 아이템이에요";
            // The active mode button turns pink and the other returns to paper.
            if (catalogOnlyButton) catalogOnlyButton.targetGraphic.color = wearing ? Paper : Pink;
            if (catalogWearButton) catalogWearButton.targetGraphic.color = wearing ? Pink : Paper;
        }

        /// <summary>
        /// Turns the preview by a fixed step and stops the auto spin; Mathf.Repeat keeps yaw in [0,
        /// 360), so 330 + 45 becomes 15.
        /// </summary>
        void RotateCatalog(float degrees)
        {
            if (!previewVisual) return;
            previewManualRotation = true;
            previewYaw = Mathf.Repeat(previewYaw + degrees, 360f);
            ApplyPreviewRotation();
            FitPreview();
        }

        /// <summary>
        /// Buys a random box and starts its reveal. Owned ids are snapshotted before the purchase
        /// so each result can be flagged as a duplicate.
        /// </summary>
        void BuyBox(ItemKind kind, bool onePlusOne)
        {
            // Clicks are rejected while a reveal is pending or on screen.
            if (boxOpening || revealRoot) return;
            boxOpening = true;
            HashSet<string> owned = new HashSet<string>();
            foreach (EquipmentItem item in State.Inventory) owned.Add(item.Id);
            EquipmentItem[] results = State.BuyRandomBox(kind, onePlusOne);
            // A null or empty result releases the lock without any reveal.
            if (results == null || results.Length == 0)
            {
                boxOpening = false;
                return;
            }
            // Results are added to the same set as they are checked, so the second of two
            // identical draws in a 1+1 box is also flagged as a duplicate.
            bool[] duplicates = new bool[results.Length];
            for (int index = 0; index < results.Length; index++)
            {
                duplicates[index] = !owned.Add(results[index].Id);
            }
            StartCoroutine(RevealBox(results, duplicates));
        }

        /// <summary>
        /// Coroutine that overlays the unboxing card, wobbles the gifts for 18 ticks of 0.075 s
        /// real time (about 1.35 s, independent of the time scale), then swaps them for thumbnails
        /// and offers equip and keep buttons; other buttons stay disabled until FinishReveal.
        /// </summary>
        IEnumerator RevealBox(EquipmentItem[] items, bool[] duplicates)
        {
            if (revealRoot) yield break;
            SetRevealBlocking(true);
            // Parented to the veil, so it covers the whole panel and is destroyed with it.
            revealRoot = Rect("Unboxing backdrop", veil, Vector2.zero, Vector2.zero);
            revealRoot.anchorMin = Vector2.zero;
            revealRoot.anchorMax = Vector2.one;
            revealRoot.offsetMin = revealRoot.offsetMax = Vector2.zero;
            revealRoot.gameObject.AddComponent<Image>().color = new Color(0.17f, 0.22f, 0.17f, 0.64f);
            // Two items get a 1230-wide card, one item a 730-wide card.
            float width = items.Length > 1 ? 1230 : 730;
            RectTransform card = Box("Unboxing result", revealRoot, Vector2.zero, new Vector2(width, 690), Cream, new Vector2(0.5f, 0.5f));
            card.pivot = new Vector2(0.5f, 0.5f);
            Text title = Label("어떤 선물이 나올까요?", card, new Vector2(30, -30), new Vector2(width - 60, 57), 34, Ink, true, TextAnchor.MiddleCenter);
            List<RectTransform> gifts = new List<RectTransform>(); List<Text> names = new List<Text>(); List<Text> hints = new List<Text>();
            // Each item gets an equal column: (1230 - 70) / 2 = 580 for two items, 660 for one.
            float cell = (width - 70f) / items.Length;
            for (int index = 0; index < items.Length; index++)
            {
                float x = 35f + index * cell;
                gifts.Add(DrawGift(card, new Vector2(x + (cell - 176f) * .5f, -155), index == 0 ? Pink : PaleGreen));
                names.Add(Label("두근두근…", card, new Vector2(x + 10f, -360f), new Vector2(cell - 20f, 66f), 28, Ink, true, TextAnchor.MiddleCenter));
                hints.Add(Label("", card, new Vector2(x + 10f, -440f), new Vector2(cell - 20f, 89f), 22, Muted, false, TextAnchor.MiddleCenter));
            }
            // The wobble amplitude is 10 + tick degrees and the scale grows by 1.2% per tick; the
            // loop exits if the overlay was destroyed meanwhile.
            for (int tick = 0; tick < 18; tick++)
            {
                if (!revealRoot) yield break;
                for (int index = 0; index < gifts.Count; index++)
                {
                    gifts[index].localRotation = Quaternion.Euler(0, 0, Mathf.Sin(tick * 1.8f + index) * (10 + tick));
                    gifts[index].localScale = Vector3.one * (1 + tick * .012f);
                }
                yield return new WaitForSecondsRealtime(.075f);
            }
            title.text = items.Length > 1 ? "1+1 · 선물 두 개가 도착했어요!" : "선물이 도착했어요!";
            for (int index = 0; index < items.Length; index++)
            {
                gifts[index].gameObject.SetActive(false);
                float x = 35f + index * cell;
                DrawEquipmentThumbnail(card, items[index], new Vector2(x + (cell - 220f) * .5f, -125), new Vector2(220, 210));
                names[index].text = items[index].Name;
                hints[index].text = ItemName(items[index].Kind) + " · 공격 +" + ChiikawaBalance.Format(items[index].AttackBonus) + " · 지식 +" + ChiikawaBalance.Format(items[index].KnowledgeBonus) + (duplicates[index] ? "\n중복 · 300원 환급 완료" : "\n새 아이템 보관 완료");
            }
            // One equip button per item plus a keep button share the row with 15-pixel gaps: two
            // items give (1230 - 70 - 30) / 3 ≈ 376.7 each, one item (730 - 70 - 15) / 2 = 322.5.
            float buttonWidth = (width - 70f - items.Length * 15f) / (items.Length + 1);
            for (int index = 0; index < items.Length; index++)
            {
                EquipmentItem won = items[index];
                Btn(items.Length <= 1 ? "바로 착용" : (index + 1) + "번 착용", card, new Vector2(35f + index * (buttonWidth + 15f), -577), new Vector2(buttonWidth, 73), Pink, () =>
                {
                    // Equip ends the reveal, equips the won item and opens the room, which
                    // rebuilds the modal.
                    FinishReveal(); State.Equip(won.Id); OpenPanel("Room");
                }, 25);
            }
            Btn("보관하기", card, new Vector2(35f + items.Length * (buttonWidth + 15f), -577), new Vector2(buttonWidth, 73), PaleGreen, () =>
            {
                // Keep ends the reveal and rebuilds the shop so the card texts reflect the new
                // inventory.
                FinishReveal(); ClearBody(); BuildShop();
            }, 25);
        }

        /// <summary>
        /// Disables every currently interactable button under the canvas root and remembers it, or
        /// re-enables only the remembered ones. The scan happens before the reveal card is built,
        /// so its own buttons stay live. Clearing the selection drops keyboard focus from whichever
        /// button held it.
        /// </summary>
        void SetRevealBlocking(bool blocked)
        {
            if (blocked)
            {
                revealBlockedButtons.Clear();
                foreach (Button button in root.GetComponentsInChildren<Button>())
                {
                    if (!button.interactable) continue;
                    revealBlockedButtons.Add(button);
                    button.interactable = false;
                }
            }
            else
            {
                foreach (Button button in revealBlockedButtons)
                {
                    // Buttons destroyed in the meantime are skipped.
                    if (button) button.interactable = true;
                }
                revealBlockedButtons.Clear();
            }

            if (EventSystem.current)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Restores buttons, removes the overlay and unlocks BuyBox; the reveal buttons call it
        /// before rebuilding or switching panels.
        /// </summary>
        void FinishReveal()
        {
            SetRevealBlocking(false);
            if (revealRoot) Destroy(revealRoot.gameObject);
            revealRoot = null;
            boxOpening = false;
        }

        void BuildRoom()
        {
            // Builds the room: a live 3D preview of the selected friend with stats on the left,
            // the friend selector and wardrobe list on the right. Every select, equip or unequip
            // clears the body, destroys the preview and rebuilds the whole panel so all buttons
            // match the new state.
            Header("마이룸 · 내 친구와 장비", "옷 · 모자 · 무기 · 소품 · 망토를 착용해 보세요. '착용 중'을 한 번 더 누르면 벗을 수 있어요.");
            RectTransform preview = Box("3D room preview", body, Vector2.zero, new Vector2(480, 670), PaleGreen);
            Label(ChiikawaBalance.CharacterName(State.SelectedCharacter), preview, new Vector2(22, -18), new Vector2(436, 44), 32, Ink, true, TextAnchor.MiddleCenter);
            RectTransform viewport = Rect("Live 3D friend", preview, new Vector2(12, -79), new Vector2(456, 390));
            previewImage = viewport.gameObject.AddComponent<RawImage>();
            previewImage.raycastTarget = false;
            Label("마우스로 드래그해 돌려보세요", preview, new Vector2(18, -467), new Vector2(444, 20), 16, Muted, false, TextAnchor.MiddleCenter);
            roomStats = Label("", preview, new Vector2(25, -488), new Vector2(432, 169), 19, Ink, false, TextAnchor.UpperCenter);
            EnsurePreview();
            RefreshRoomStats();

            Label("함께하는 친구", body, new Vector2(508, -2), new Vector2(955, 35), 25, Ink, true);
            List<int> unlocked = new List<int>();
            for (int index = 0; index < ChiikawaBalance.CharacterCount; index++) if (State.IsUnlocked(index)) unlocked.Add(index);
            // Only unlocked friends are listed, 122 apart; the selected one is pink.
            for (int index = 0; index < unlocked.Count; index++)
            {
                int character = unlocked[index];
                Button button = Btn("", body, new Vector2(508 + index * 122, -50), new Vector2(111, 139), State.SelectedCharacter == character ? Pink : Paper, () =>
                {
                    State.SelectCharacter(character); ClearBody(); DestroyPreview(); BuildRoom();
                }, 24);
                Portrait(button.transform, character, new Vector2(14, -8), new Vector2(83, 90));
                Label(ChiikawaBalance.CharacterName(character), button.transform, new Vector2(3, -104), new Vector2(105, 27), 16, Ink, true, TextAnchor.MiddleCenter);
            }

            Label("옷장  ·  " + State.Inventory.Count + "개 보관", body, new Vector2(508, -211), new Vector2(520, 37), 25, Ink, true);
            // The cape and accessory remove buttons are disabled when nothing of that kind is
            // worn.
            EquipmentItem cape = State.Equipped(ItemKind.Cape);
            Btn(cape == null ? "망토 없음" : "망토 해제", body, new Vector2(1062, -205), new Vector2(207, 43), cape == null ? Paper : Blue, () =>
            {
                State.Unequip(ItemKind.Cape); ClearBody(); DestroyPreview(); BuildRoom();
            }, 21).interactable = cape != null;
            EquipmentItem accessory = State.Equipped(ItemKind.Accessory);
            Btn(accessory == null ? "소품 없음" : "소품 해제", body, new Vector2(1278, -205), new Vector2(207, 43), accessory == null ? Paper : Blue, () =>
            {
                State.Unequip(ItemKind.Accessory); ClearBody(); DestroyPreview(); BuildRoom();
            }, 21).interactable = accessory != null;

            RectTransform content = ScrollArea(body, new Vector2(508, -263), new Vector2(977, 397), Mathf.Max(397, State.Inventory.Count * 89 + 16));
            if (State.Inventory.Count == 0)
            {
                Label("아직 옷장이 비어 있어요.\n상점에서 첫 선물 상자를 열어 보세요!", content, new Vector2(28, -88), new Vector2(910, 101), 27, Muted, false, TextAnchor.MiddleCenter);
                Btn("상점으로 가기", content, new Vector2(280, -228), new Vector2(370, 66), Pink, () => OpenPanel("Shop"), 26);
            }
            for (int index = 0; index < State.Inventory.Count; index++)
            {
                // Listed newest first: row 0 shows the last inventory entry.
                EquipmentItem item = State.Inventory[State.Inventory.Count - 1 - index];
                RectTransform row = Box("Equipment " + item.Id, content, new Vector2(5, -7 - index * 89), new Vector2(945, 79), Paper);
                Box("Equipment marker", row, new Vector2(13, -14), new Vector2(50, 50), PaleGreen);
                Label(item.Name, row, new Vector2(80, -8), new Vector2(610, 31), 22, Ink, true);
                Label(ItemName(item.Kind) + "  ·  공격 +" + ChiikawaBalance.Format(item.AttackBonus) + "  ·  지식 +" + ChiikawaBalance.Format(item.KnowledgeBonus), row, new Vector2(80, -43), new Vector2(610, 25), 16, Muted);
                EquipmentItem worn = State.Equipped(item.Kind);
                // A row counts as worn when the equipped item of its kind has the same id.
                bool isEquipped = worn != null && worn.Id == item.Id;
                // Captured when the row is built; the rebuild after each click captures it again,
                // so clicking a worn item unequips it and any other equips it.
                bool canRemove = isEquipped;
                Btn(isEquipped ? "착용 중" : "착용", row, new Vector2(759, -13), new Vector2(169, 52), isEquipped ? PaleGreen : Pink, () =>
                {
                    if (canRemove) State.Unequip(item.Kind); else State.Equip(item.Id);
                    ClearBody(); DestroyPreview(); BuildRoom();
                }, 22);
            }
        }

        /// <summary>
        /// Writes level, attack, knowledge and one line per ItemKind value; an empty accessory or
        /// cape slot reads as not worn, other empty slots as the default look. Returns early when
        /// roomStats is missing or destroyed.
        /// </summary>
        void RefreshRoomStats()
        {
            if (!roomStats) return;
            string worn = "";
            foreach (ItemKind kind in Enum.GetValues(typeof(ItemKind)))
            {
                EquipmentItem item = State.Equipped(kind);
                worn += ItemName(kind) + "  " + (item == null ? (kind == ItemKind.Accessory || kind == ItemKind.Cape ? "미착용" : "기본") : item.Name) + "\n";
            }
            roomStats.text = "Lv." + State.Level + "   공격 " + ChiikawaBalance.Format(State.Attack) + "   지식 " + ChiikawaBalance.Format(State.Knowledge) + "\n\n" + worn;
        }

        // ─────────────── Certificates ───────────────

        void BuildCertificates()
        {
            // Draws one card per certificate job in a 2×2 grid of 755 by 342 cells (Weed, Hunt,
            // Work, Drink), each with the drawn licence, current grade and bonus, the exam
            // description, and either the next grade's requirements and start button or a
            // completed message.
            Header("자격증 시험장", "무자격 → 5급 → 4급 → 3급 → 2급 → 1급. 승급마다 해당 활동의 실제 획득량이 +" + ChiikawaBalance.CertificateBonus(5) + "씩 늘어요.");
            JobKind[] jobs = { JobKind.Weed, JobKind.Hunt, JobKind.Work, JobKind.Drink };
            Color[] colors = { PaleGreen, Pink, Gold, Blue };
            for (int index = 0; index < 4; index++)
            {
                JobKind job = jobs[index];
                // Grade 0 means none held; a non-positive NextGrade means no further grade
                // remains.
                int current = State.CertificateGrade(job), next = State.NextGrade(job);
                RectTransform card = Box("License " + job, body, new Vector2(index % 2 * 755, -(index / 2) * 342), new Vector2(730, 326), Paper);
                // An unheld licence is still drawn, as a grade-5 preview.
                DrawLicenseCard(card, job, current, new Vector2(15, -15));
                Label(current == 0 ? "미취득 · 5급 카드 미리보기" : "발급 완료 · " + ChiikawaBalance.CharacterName(State.SelectedCharacter), card, new Vector2(25, -275), new Vector2(370, 31), 18, current == 0 ? Muted : Green, current > 0);
                Label("현재 " + (current == 0 ? "무자격" : current + "급") + "  ·  보상 +" + State.RewardBonus(job), card, new Vector2(423, -23), new Vector2(286, 32), 22, Green, true);
                string skill = job == JobKind.Weed ? "스토리 퀴즈 3문항\n30초 풀 뽑기 실기" : job == JobKind.Hunt ? "제한 시간 보스 토벌\n공격 버튼 클릭" : job == JobKind.Work ? "숫자 계산 5문항\n공격력 + 지식 심사" : "술 종류 지식 시험\n공격력 + 지식 심사";
                if (job == JobKind.Work)
                {
                    Label("계산 5문항 · 행운돈 301~500원 혜택", card, new Vector2(423, -65), new Vector2(286, 28), 16, Ink);
                    Label("현재 " + WorkQuizPerkText(current) + "\n" + (next > 0 ? "다음 " + WorkQuizPerkText(next) : "최고 등급의 혜택을 받고 있어요"),
                        card, new Vector2(423, -98), new Vector2(286, 44), 17, Green, true);
                }
                else
                {
                    Label(skill, card, new Vector2(423, -73), new Vector2(286, 67), 21, Ink);
                }
                if (next > 0)
                {
                    Label("다음 " + next + "급 · 필요레벨 Lv." + ChiikawaBalance.ExamLevel(job, next) + "\n공격 " + ChiikawaBalance.Format(ChiikawaBalance.ExamAttack(job, next)) + "  ·  지식 " + ChiikawaBalance.Format(ChiikawaBalance.ExamKnowledge(job, next)) + "\n응시료 " + ExamFeeText(job, next) + "\n합격 후 획득량 +" + ChiikawaBalance.CertificateBonus(next), card, new Vector2(423, -147), new Vector2(286, 101), 19, Muted);
                    // The button is clickable even when the exam is unavailable; only its text
                    // changes, and BeginExam then toasts the refusal reason.
                    bool available = State.CanTakeExam(job, out _);
                    Btn(available ? next + "급 응시 · " + ExamFeeText(job, next) : "응시 조건 보기", card, new Vector2(423, -255), new Vector2(286, 54), available ? colors[index] : new Color(.88f, .86f, .8f), () => BeginExam(job), 21);
                }
                else Label("모든 급수 취득 완료!\n기본 획득량 +" + ChiikawaBalance.CertificateBonus(1), card, new Vector2(423, -180), new Vector2(286, 109), 27, Green, true, TextAnchor.MiddleCenter);
            }
        }

        /// <summary>
        /// Zero or negative fees are shown as free.
        /// </summary>
        static string ExamFeeText(JobKind job, int grade)
        {
            double fee = ChiikawaBalance.ExamFee(job, grade);
            return fee <= 0d ? "무료" : ChiikawaBalance.Format(fee) + "원";
        }

        /// <summary>
        /// Rest-quiz perk for a Work grade: the cooldown in whole minutes and the top-prize chance
        /// gained over grade 0 in percentage points; a 1800 s cooldown reads as 30 minutes.
        /// </summary>
        static string WorkQuizPerkText(int grade)
        {
            double minutes = ChiikawaBalance.RestQuizCooldown(grade) / 60d;
            double increase = ChiikawaBalance.RestQuizBonusTopChance(grade) - ChiikawaBalance.RestQuizBonusTopChance(0);
            return "휴식 " + minutes.ToString("0") + "분 · 상위 +" + increase.ToString("0.#") + "%p";
        }

        /// <summary>
        /// Draws a licence from boxes, labels and ink graphics. Held grades 1 to 3 get gold paper
        /// with faint stripes, other cards off-white. Border seeds vary with the job, so each
        /// card's outline differs.
        /// </summary>
        void DrawLicenseCard(Transform parent, JobKind job, int grade, Vector2 position)
        {
            bool passed = grade > 0;
            // Gold applies only to held grades 3, 2 and 1.
            bool gold = passed && grade <= 3;
            Color paper = gold ? new Color(.91f, .82f, .43f) : new Color(1, .996f, .963f);
            RectTransform card = Box("Handmade " + job + " certificate", parent, position, new Vector2(384, 240), paper);
            if (gold)
            {
                for (int line = 0; line < 6; line++) InkStroke(card, new Vector2(18, -23 - line * 34), new Vector2(365, -19 - line * 34), 17, new Color(1, .96f, .68f, .08f));
            }
            LicenseBorder(card, new Vector2(3, -3), new Vector2(378, 234), 22, 3.8f, 3 + (int)job);
            // Eight segments of 43.8 form a slightly wavy divider from x 17 to about 367 at y near
            // -109.
            for (int stitch = 0; stitch < 8; stitch++)
            {
                float start = 17 + stitch * 43.8f, end = 17 + (stitch + 1) * 43.8f;
                InkStroke(card, new Vector2(start, -109 + Mathf.Sin(stitch * 1.1f) * .9f), new Vector2(end, -109 + Mathf.Sin((stitch + 1) * 1.1f) * .9f), 2.9f, Ink);
            }
            if (job == JobKind.Weed)
            {
                Label("제초", card, new Vector2(29, -29), new Vector2(175, 63), 37, Ink, true);
                DrawCertificateCrown(card, new Vector2(146, -17));
            }
            else if (job == JobKind.Hunt)
            {
                Label("토벌 자격증", card, new Vector2(25, -37), new Vector2(218, 48), 28, Ink, true);
                DrawCertificateAcorn(card, new Vector2(204, -18));
            }
            else if (job == JobKind.Drink)
            {
                Label("酒", card, new Vector2(47, -18), new Vector2(89, 84), 61, Ink, true, TextAnchor.MiddleCenter);
                Label("한 잔의\n휴식", card, new Vector2(150, -38), new Vector2(87, 57), 21, Ink, true, TextAnchor.MiddleCenter);
                for (int line = 0; line < 3; line++) InkStroke(card, new Vector2(30, -40 - line * 17), new Vector2(35, -42 - line * 17), 2.4f, Ink);
            }
            else
            {
                Label("수퍼", card, new Vector2(29, -19), new Vector2(204, 36), 28, Ink, true);
                Label("아르바이터", card, new Vector2(28, -61), new Vector2(211, 38), 28, Ink, true);
            }
            // An unheld licence shows grade 5, the first grade to earn.
            Label((passed ? grade : 5) + "급", card, new Vector2(32, -122), new Vector2(195, 80), 64, Ink, true, TextAnchor.MiddleLeft);
            Label("먼작귀 자격 심사 위원회", card, new Vector2(25, -211), new Vector2(333, 18), 12, new Color(.41f, .34f, .22f), false, TextAnchor.MiddleCenter);

            RectTransform photoFrame = Box("Certificate identity photo", card, new Vector2(253, -30), new Vector2(100, 119), new Color(1, .997f, .97f));
            LicenseBorder(photoFrame, Vector2.zero, new Vector2(100, 119), 3, 2.6f, 7 + (int)job);
            // The photo stays at 65% alpha until the licence is earned.
            Image favorite = Portrait(photoFrame, State.SelectedCharacter, new Vector2(9, -9), new Vector2(82, 99));
            if (!passed) favorite.color = new Color(1, 1, 1, .65f);
            Label(ChiikawaBalance.CharacterName(State.SelectedCharacter), card, new Vector2(244, -158), new Vector2(117, 27), 17, Ink, true, TextAnchor.MiddleCenter);
            if (!passed)
            {
                Transform stamp = Label("발급 예정", card, new Vector2(237, -188), new Vector2(126, 29), 19, new Color(.61f, .37f, .3f, .82f), true, TextAnchor.MiddleCenter).rectTransform;
                stamp.localRotation = Quaternion.Euler(0, 0, -7f);
            }
            else if (job == JobKind.Drink)
            {
                RectTransform sake = Box("Rest cup", card, new Vector2(214, -171), new Vector2(18, 21), Cream);
                LicenseBorder(sake, Vector2.zero, new Vector2(18, 21), 4, 1.8f, 5);
                InkStroke(card, new Vector2(219, -164), new Vector2(217, -156), 1.5f, Muted);
            }
        }

        /// <summary>
        /// Adds a crown-mode ink graphic with a green fill; raycasts are off so it never blocks
        /// clicks.
        /// </summary>
        void DrawCertificateCrown(Transform parent, Vector2 position)
        {
            ChiikawaCertificateInk crown = Rect("Small green crown", parent, position, new Vector2(42, 27)).gameObject.AddComponent<ChiikawaCertificateInk>();
            crown.Crown = true;
            crown.color = Ink;
            crown.Thickness = 2.4f;
            crown.Fill = new Color(.58f, .71f, .35f);
            crown.raycastTarget = false;
        }

        void DrawCertificateAcorn(Transform parent, Vector2 position)
        {
            RectTransform acorn = Rect("Small acorn seal", parent, position, new Vector2(28, 39));
            Box("Acorn nut", acorn, new Vector2(5, -11), new Vector2(18, 24), new Color(.72f, .51f, .25f));
            LicenseBorder(acorn, new Vector2(5, -11), new Vector2(18, 24), 8, 1.8f, 2);
            Box("Acorn cap", acorn, new Vector2(2, -7), new Vector2(24, 10), new Color(.48f, .32f, .16f));
            InkStroke(acorn, new Vector2(14, -8), new Vector2(14, -1), 2.7f, Ink);
        }

        /// <summary>
        /// Adds an ink outline graphic with a corner radius, stroke thickness and a seed for its
        /// unevenness.
        /// </summary>
        void LicenseBorder(Transform parent, Vector2 position, Vector2 size, float radius, float thickness, int seed)
        {
            ChiikawaCertificateInk border = Rect("Uneven cocoa ink border", parent, position, size).gameObject.AddComponent<ChiikawaCertificateInk>();
            border.color = Ink;
            border.Radius = radius;
            border.Thickness = thickness;
            border.Seed = seed;
            border.raycastTarget = false;
        }

        /// <summary>
        /// Draws a line between two top-left-relative points as a rotated rounded bar centred at
        /// the midpoint, one unit longer than the segment; from (0,0) to (10,-10) it is centred at
        /// (5,-5), about 15.1 long and rotated -45 degrees.
        /// </summary>
        void InkStroke(Transform parent, Vector2 start, Vector2 end, float thickness, Color color)
        {
            Vector2 delta = end - start;
            RectTransform stroke = Rect("Hand-drawn ink", parent, (start + end) * .5f, new Vector2(delta.magnitude + 1, thickness));
            stroke.pivot = new Vector2(.5f, .5f);
            stroke.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
            Image image = stroke.gameObject.AddComponent<Image>();
            image.sprite = rounded;
            image.type = Image.Type.Sliced;
            image.color = color;
            image.raycastTarget = false;
        }

        // ─────────────── Certificate exam ───────────────

        public void BeginExam(JobKind job)
        {
            // Starts a certificate exam after several gates: no exam already running, State allows
            // it, a modal body exists (opening Certificates if needed) and State accepts the fee.
            // The question, battle and weed areas are all built, and RefreshExam shows the one
            // matching the session stage; a Hunt exam also starts a world boss with a live camera
            // view.
            string reason = "아직 게임을 준비하고 있어요.";
            if (State != null && (State.IsExam || State.CertificateExamInProgress || (ActiveExam != null && !ActiveExam.Finished)))
            {
                Notice("진행 중인 시험을 먼저 마쳐 주세요.");
                return;
            }
            // reason is filled by CanTakeExam; the default text is shown only when State is
            // missing.
            if (State == null || !State.CanTakeExam(job, out reason)) { Notice(reason); return; }
            if (!HasModal) OpenPanel("Certificates");
            // body can still be missing when OpenPanel returned early before the canvas existed.
            if (!body) { Notice("시험장을 준비한 뒤 다시 눌러 주세요."); return; }
            // The previous activity is stopped and the body cleared before the fee is taken; on
            // refusal the certificate list is rebuilt into the cleared body.
            StopActivity(); ClearBody();
            if (!State.TryBeginCertificateExam(job, out string feeReason)) { CurrentPanel = "Certificates"; BuildCertificates(); Notice(feeReason); return; }
            CurrentPanel = "Exam"; State.ModalOpen = true;
            // The session is created from the job, the next grade and the current attack.
            ActiveExam = new ChiikawaExamSession(job, State.NextGrade(job), State.Attack, 0);
            examAwarded = false;
            double certificateFee = ChiikawaBalance.ExamFee(job, ActiveExam.Grade);
            Header(ChiikawaBalance.JobName(job) + " " + ActiveExam.Grade + "급 자격시험", "응시료 " + ExamFeeText(job, ActiveExam.Grade) + ". 유료 응시료는 시작할 때 한 번 차감되며, 실패·중도 종료 시 환불되지 않아요.");
            RectTransform left = Box("Exam overview", body, Vector2.zero, new Vector2(370, 655), Paper);
            if (job == JobKind.Hunt) CreateBattleViewport(left, new Vector2(15, -24), new Vector2(340, 237));
            else Portrait(left, State.SelectedCharacter, new Vector2(65, -24), new Vector2(240, 237));
            Label(ChiikawaBalance.CharacterName(State.SelectedCharacter), left, new Vector2(15, -273), new Vector2(340, 40), 29, Ink, true, TextAnchor.MiddleCenter);
            Label("필요레벨 Lv." + ChiikawaBalance.ExamLevel(job, ActiveExam.Grade) + "  (현재 Lv." + State.Level + ")\n공격 " + ChiikawaBalance.Format(State.Attack) + " / " + ChiikawaBalance.Format(ChiikawaBalance.ExamAttack(job, ActiveExam.Grade)) +
                "\n지식 " + ChiikawaBalance.Format(State.Knowledge) + " / " + ChiikawaBalance.Format(ChiikawaBalance.ExamKnowledge(job, ActiveExam.Grade)) +
                "\n응시료 " + ExamFeeText(job, ActiveExam.Grade) + (certificateFee > 0 ? " · 납부 완료" : "") + "\n\n합격 후 기본 보상 +" + ChiikawaBalance.CertificateBonus(ActiveExam.Grade), left, new Vector2(22, -329), new Vector2(326, 210), 21, Muted, false, TextAnchor.MiddleCenter);
            // Quitting reopens Certificates; that OpenPanel runs StopActivity, which ends the exam
            // in State and cancels its boss.
            Btn("시험 그만두기", left, new Vector2(22, -565), new Vector2(326, 63), PaleGreen, () => OpenPanel("Certificates"), 22);

            activityTimer = Label("", body, new Vector2(405, -10), new Vector2(1075, 54), 34, Ink, true, TextAnchor.MiddleRight);
            examCounter = Label("", body, new Vector2(410, -81), new Vector2(1060, 33), 23, Green, true);
            examPrompt = Label("", body, new Vector2(410, -144), new Vector2(1056, 101), 32, Ink, true, TextAnchor.MiddleCenter);
            answersRoot = Rect("Exam answers", body, new Vector2(410, -288), new Vector2(1058, 332));
            // Three answer buttons 103 apart; the captured index is the choice passed to
            // SubmitAnswer.
            answerButtons = new Button[3]; answerLabels = new Text[3];
            for (int index = 0; index < 3; index++)
            {
                int captured = index;
                answerButtons[index] = Btn("", answersRoot, new Vector2(0, -index * 103), new Vector2(1058, 83), index == 0 ? PaleGreen : Paper, () => SubmitAnswer(captured), 26);
                answerLabels[index] = answerButtons[index].GetComponentInChildren<Text>();
            }

            RectTransform battle = Rect("Exam battle", body, new Vector2(410, -285), new Vector2(1058, 330));
            examBattle = battle.gameObject;
            activityFill = Progress(battle, new Vector2(15, -12), new Vector2(1023, 31), Pink);
            Label("보스 HP", battle, new Vector2(15, -65), new Vector2(1023, 42), 28, Ink, true, TextAnchor.MiddleCenter);
            // Attack clicks go to HitExamBoss.
            MouseOnly(Btn("공격!   클릭", battle, new Vector2(236, -150), new Vector2(586, 114), Pink, HitExamBoss, 35));

            RectTransform weeds = Rect("Exam weeds", body, new Vector2(410, -280), new Vector2(1058, 340));
            examWeeds = weeds.gameObject;
            // The exam grid labels plots by name only when the session's IdentifyBadWeeds is set;
            // see PaintWeed.
            BuildWeedGrid(weeds, true);
            if (job == JobKind.Hunt && World) World.RunBoss(true, ActiveExam.Grade);
            RefreshExam();
        }

        /// <summary>
        /// Ignored when no exam exists; the session judges the choice and the screen is redrawn.
        /// </summary>
        public void SubmitAnswer(int choice)
        {
            if (ActiveExam == null) return;
            ActiveExam.Answer(choice);
            RefreshExam();
        }

        /// <summary>
        /// The world boss attack plays only when HitBoss returns true.
        /// </summary>
        public void HitExamBoss()
        {
            if (ActiveExam == null) return;
            if (ActiveExam.HitBoss() && World) World.BossAttack();
            RefreshExam();
        }

        /// <summary>
        /// Runs after every input and every frame from Update. While the session runs it shows the
        /// timer, prompt and stage widgets; once it finishes, the result is settled once through
        /// examAwarded, the boss is cancelled and the body is replaced with a result card.
        /// </summary>
        void RefreshExam()
        {
            if (ActiveExam == null || !body) return;
            var session = ActiveExam;
            if (session.Finished)
            {
                if (!examAwarded)
                {
                    examAwarded = true;
                    if (World) World.CancelBoss();
                    // State has the final say: a session pass can still come back false, and the
                    // card then explains that no approved attempt was recorded.
                    bool passed = State.FinishCertificateExam(session.Job, session.Passed);
                    ClearBody();
                    RectTransform result = Box("Exam result", body, new Vector2(150, -15), new Vector2(1200, 610), passed ? PaleGreen : Paper);
                    Label(passed ? "자격증 취득!" : "다시 도전해 봐요", result, new Vector2(35, -60), new Vector2(1130, 91), 50, Ink, true, TextAnchor.MiddleCenter);
                    Label(session.Passed && !passed ? "승인된 응시 기록이 없어 자격증을 발급하지 못했어요." : session.Result, result, new Vector2(60, -199), new Vector2(1080, 100), 29, Ink, false, TextAnchor.MiddleCenter);
                    string grant = passed ? ChiikawaBalance.JobName(session.Job) + " " + session.Grade + "급  ·  해당 활동의 획득 보상 +" + State.RewardBonus(session.Job) : ChiikawaBalance.ExamFee(session.Job, session.Grade) > 0d ? "응시료 " + ExamFeeText(session.Job, session.Grade) + "는 환불되지 않아요.\n다음 응시에도 같은 응시료가 필요해요." : "다시 도전할 수 있어요. 이 급수의 응시료는 무료예요.";
                    Label(grant, result, new Vector2(45, -333), new Vector2(1110, 100), 25, Green, true, TextAnchor.MiddleCenter);
                    Btn("자격증 목록으로", result, new Vector2(357, -476), new Vector2(486, 80), Pink, () => OpenPanel("Certificates"), 29);
                }
                return;
            }
            // CeilToInt shows 0.2 s left as 1 second.
            activityTimer.text = "남은 시간  " + Mathf.CeilToInt(session.SecondsLeft) + "초";
            examPrompt.text = session.Prompt;
            answersRoot.gameObject.SetActive(session.Stage == ChiikawaExamSession.ExamStage.Questions);
            examBattle.SetActive(session.Stage == ChiikawaExamSession.ExamStage.Battle);
            examWeeds.SetActive(session.Stage == ChiikawaExamSession.ExamStage.Pulling);
            if (session.Stage == ChiikawaExamSession.ExamStage.Questions)
            {
                examCounter.text = "문항 " + (session.QuestionIndex + 1) + " / " + session.QuestionCount;
                for (int index = 0; index < 3; index++) answerLabels[index].text = (index + 1) + ".  " + session.Choices[index];
            }
            else if (session.Stage == ChiikawaExamSession.ExamStage.Pulling)
            {
                examCounter.text = "올바른 제초 " + session.WeedCorrect + " / " + session.WeedTarget + "   ·   실수 " + session.Mistakes + " / 2";
            }
            else
            {
                examCounter.text = "보스 체력 " + ChiikawaBalance.Format(session.BossHealth) + " / " + ChiikawaBalance.Format(session.BossMaxHealth);
                // The health ratio drives the bar, which SetProgress clamps to 0..1.
                SetProgress(activityFill, (float)(session.BossHealth / session.BossMaxHealth));
            }
        }

        // ─────────────── Weed garden ───────────────

        void BuildWeed()
        {
            // Builds the garden panel: an overview with reward text, instructions, a 12-plot grid
            // and a start button wired to BeginWeeding.
            Header("잡초 정원", "캐릭터를 배치하면 자동 제초. 직접 나쁜 풀을 골라 뽑으면 돈을 더 많이 얻어요.");
            // The world is assigned Weed work, with false as the second argument, before the
            // content appears.
            if (World) World.StartActivity(JobKind.Weed, false);
            ActivityOverview("초록 정원의 작은 일", "자동 배치: 돈 중심 보상\n직접 제초: 올바른 풀마다\n" + ActiveRewardText(JobKind.Weed) + "\n자격증 승급마다 획득량 +" + ChiikawaBalance.CertificateBonus(5), PaleGreen);
            activityTitle = Label("나쁜 풀을 찾아 주세요", body, new Vector2(450, -12), new Vector2(1000, 53), 31, Ink, true);
            activityBody = Label("보라색 가시 잡초만 뽑고 초록 식물과 꽃은 남겨요.", body, new Vector2(450, -85), new Vector2(1000, 42), 23, Muted);
            activityTimer = Label("30초 동안 작은 정원을 돌봐요", body, new Vector2(450, -145), new Vector2(1000, 40), 25, Green, true);
            RectTransform grid = Rect("Garden grid", body, new Vector2(450, -216), new Vector2(1000, 301));
            BuildWeedGrid(grid, false);
            Btn("30초 직접 제초 시작", body, new Vector2(450, -560), new Vector2(1000, 80), PaleGreen, BeginWeeding, 29);
        }

        /// <summary>
        /// Goes through OpenPanel("Weed"), which starts the weed field mini-game in the world.
        /// </summary>
        public void BeginWeeding()
        {
            OpenPanel("Weed");
        }

        /// <summary>
        /// Rebuilds 12 plots in a 6×2 grid of 174 by 147 cells and rolls each as it is added; exam
        /// decides whether clicks feed the exam session and how plots are labelled.
        /// </summary>
        void BuildWeedGrid(Transform parent, bool exam)
        {
            weedButtons.Clear(); weedBad.Clear();
            for (int index = 0; index < 12; index++)
            {
                int captured = index;
                Button button = Btn("", parent, new Vector2(index % 6 * 174, -(index / 6) * 147), new Vector2(158, 129), Paper, () => PullWeed(captured, exam), 28);
                weedButtons.Add(button); weedBad.Add(false);
                RegrowWeed(index, exam);
            }
        }

        /// <summary>
        /// Re-rolls one plot as bad with 55% chance, then tops the board up so at least min(3, plot
        /// count) plots are bad by flipping random healthy plots; with 12 plots and one bad after
        /// the roll, two healthy plots are flipped.
        /// </summary>
        void RegrowWeed(int index, bool exam)
        {
            // Out-of-range or destroyed plots are ignored.
            if (index < 0 || index >= weedButtons.Count || !weedButtons[index]) return;
            bool bad = UnityEngine.Random.value < .55f;
            weedBad[index] = bad;
            PaintWeed(index, exam);

            // Keep at least three bad weeds on the board.
            int badCount = 0;
            List<int> safePlots = new List<int>();
            for (int plot = 0; plot < weedBad.Count; plot++)
            {
                if (!weedButtons[plot]) continue;
                if (weedBad[plot]) badCount++;
                else safePlots.Add(plot);
            }
            // badCount rises with each flip; the loop also stops when no healthy plot is left.
            for (int minimumBad = Mathf.Min(3, weedButtons.Count); badCount < minimumBad && safePlots.Count > 0; badCount++)
            {
                int pick = UnityEngine.Random.Range(0, safePlots.Count);
                int plot = safePlots[pick];
                safePlots.RemoveAt(pick);
                weedBad[plot] = true;
                PaintWeed(plot, exam);
            }
        }

        /// <summary>
        /// Colours and labels one plot. Outside exams, or when the session sets IdentifyBadWeeds,
        /// labels name the plot as bad or healthy; otherwise a second pair of labels is used.
        /// </summary>
        void PaintWeed(int index, bool exam)
        {
            bool bad = weedBad[index];
            bool say = !exam || ActiveExam == null || ActiveExam.IdentifyBadWeeds;
            Text label = weedButtons[index].GetComponentInChildren<Text>();
            label.text = say ? (bad ? "╲♯╱\n나쁜 풀" : "╲│╱\n초록 식물") : (bad ? "╲│╱\n잡초" : "❀\n꽃");
            label.color = bad ? new Color(.50f, .31f, .62f) : Green;
            weedButtons[index].GetComponent<Image>().color = bad ? new Color(.92f, .85f, .97f) : PaleGreen;
        }

        /// <summary>
        /// Handles a plot click; clicks inside the throttle window are dropped. Exam clicks count
        /// only in the Pulling stage and feed the session; garden clicks need activeWeeding, pay
        /// the Weed reward for a bad plot and cost two seconds for a healthy one. The plot regrows
        /// either way.
        /// </summary>
        public void PullWeed(int index, bool exam = false)
        {
            if (index < 0 || index >= weedBad.Count || Time.unscaledTime < nextWeedPullAt) return;
            if (exam)
            {
                if (ActiveExam == null || ActiveExam.Stage != ChiikawaExamSession.ExamStage.Pulling) return;
                nextWeedPullAt = Time.unscaledTime + .18f;
                ActiveExam.Pull(weedBad[index]);
                RegrowWeed(index, true);
                RefreshExam();
                return;
            }
            if (!activeWeeding) { Notice("먼저 '직접 제초 시작'을 눌러 주세요."); return; }
            nextWeedPullAt = Time.unscaledTime + .28f;
            if (weedBad[index])
            {
                WeedScore++;
                AnimateFriend("weed", .65f);
                GiveActiveReward(JobKind.Weed);
            }
            else
            {
                WeedMistakes++;
                // The penalty clamps at zero, and Update ends the round once the timer reaches
                // zero.
                weedSeconds = Mathf.Max(0, weedSeconds - 2);
                Notice("초록 식물은 지켜 주세요! 남은 시간 -2초");
            }
            RegrowWeed(index, false);
        }

        /// <summary>
        /// Goes through OpenPanel("Ramen"), which starts the ramen field mini-game in the world.
        /// </summary>
        public void BeginRamen()
        {
            OpenPanel("Ramen");
        }

        /// <summary>
        /// Accepts a step only when it equals RamenStage and the one-second cooldown has passed; a
        /// wrong step costs two seconds, and stage 2 plays the serve animation.
        /// </summary>
        public void RamenStep(int step)
        {
            if (!ramenActive || CurrentPanel != "Ramen") return;
            if (ramenStepCooldown > 0f) { Notice("조리 중이에요. 잠깐만 기다려 주세요!"); return; }
            if (step != RamenStage)
            {
                RamenSeconds = Mathf.Max(0, RamenSeconds - 2);
                Notice("조리 순서를 확인해요! -2초");
                return;
            }
            AnimateFriend(step == 2 ? "serve" : "work", .75f);
            ramenStepCooldown = 1f;
            RamenStage++;
            if (RamenStage >= 3)
            {
                RamenServed++;
                GiveActiveReward(JobKind.Work);
                Notice("라멘 완성! " + ActiveRewardText(JobKind.Work, true));
                RamenStage = 0;
                // The next customer's time shrinks by 0.15 s per bowl served down to 7 s: after 10
                // bowls 12 - 1.5 = 10.5 s, from 34 bowls on 7 s.
                RamenSeconds = Mathf.Max(7, 12 - RamenServed * .15f);
            }
            RefreshRamen();
        }

        /// <summary>
        /// The bar shows the remaining time over the full 12 seconds.
        /// </summary>
        void RefreshRamen()
        {
            if (!activityTitle || !ramenActive) return;
            activityTitle.text = "주문 " + (RamenServed + 1) + "  ·  완성한 라멘 " + RamenServed + "그릇";
            activityBody.text = RamenStage == 0 ? "1단계: 면을 삶아 주세요" : RamenStage == 1 ? "2단계: 육수를 부어 주세요" : "3단계: 손님께 서빙해 주세요";
            activityTimer.text = "손님이 기다릴 수 있는 시간  " + RamenSeconds.ToString("0.0") + "초";
            SetProgress(activityFill, RamenSeconds / 12f);
        }

        /// <summary>
        /// HUD attack button: ignored while a modal or exam is open or when no world boss is
        /// active.
        /// </summary>
        public void AttackFieldBoss()
        {
            if (State == null || HasModal || State.IsExam || !World || !World.BossActive) return;
            World.BossAttack();
        }

        void BuildDrink()
        {
            // Builds the rest-quiz panel; RefreshDrinkPerks fills the header and overview. All
            // drink tracking fields are reset so the first refresh redraws everything and
            // reassigns the world activity.
            Header("휴식 · 먼작귀 퀴즈", "");
            drinkOverviewLabel = ActivityOverview("친구들의 작은 이야기", "", Blue);
            activityTitle = Label("먼작귀 퀴즈", body, new Vector2(450, -12), new Vector2(1000, 53), 32, Ink, true);
            activityBody = Label("", body, new Vector2(450, -94), new Vector2(1000, 139), 30, Ink, true, TextAnchor.MiddleCenter);
            activityTimer = Label("", body, new Vector2(450, -249), new Vector2(1000, 58), 22, Green, true, TextAnchor.MiddleCenter);
            answerButtons = new Button[3]; answerLabels = new Text[3];
            for (int index = 0; index < 3; index++)
            {
                int captured = index;
                answerButtons[index] = Btn("", body, new Vector2(450, -325 - index * 101), new Vector2(1000, 80), index == 0 ? Blue : Paper, () => AnswerDrink(captured), 28);
                answerLabels[index] = answerButtons[index].GetComponentInChildren<Text>();
            }
            // The result card sits where the answer buttons are; RefreshDrinkCooldown shows the
            // card only between sessions and the buttons only during one.
            drinkResultCard = Box("Saved rest quiz result", body, new Vector2(450, -325), new Vector2(1000, 286), Paper);
            drinkResultLabel = Label("", drinkResultCard, new Vector2(28, -18), new Vector2(944, 165), 29, Ink, true, TextAnchor.MiddleCenter);
            drinkStartButton = Btn("퀴즈 3문제 시작", drinkResultCard, new Vector2(120, -202), new Vector2(760, 62), Blue, BeginDrinkQuiz, 27);
            drinkOddsLabel = Label("", body, new Vector2(450, -631), new Vector2(1000, 33), 16, Muted, false, TextAnchor.MiddleCenter);
            drinkShownWorkGrade = int.MinValue;
            drinkShownQuestion = -1; drinkShowingSession = false; drinkSubmitting = false; nextDrinkInputAt = 0f;
            drinkActive = true;
            drinkCooldown = State.ActivityCooldownSecondsLeft(JobKind.Drink);
            RefreshDrinkCooldown(true);
        }
        /// <summary>
        /// Loads State's current question and its three choices; does nothing unless a session is
        /// running with a valid index and exactly three choices.
        /// </summary>
        void NextDrinkQuestion()
        {
            if (State == null || !State.RestQuizInProgress) return;
            int index = State.RestQuizQuestionIndex;
            string[] choices = State.RestQuizChoices;
            if (index < 0 || choices.Length != 3) return;
            drinkShownQuestion = index;
            activityBody.text = ChiikawaRestQuiz.Question(drinkShownQuestion);
            for (int slot = 0; slot < 3; slot++)
            {
                answerLabels[slot].text = choices[slot];
            }
        }

        /// <summary>
        /// Asks State to start a session; on refusal it only refreshes so the cooldown text is
        /// current. A successful start blocks answers for 0.25 s and forces the first question to
        /// load.
        /// </summary>
        public void BeginDrinkQuiz()
        {
            if (!drinkActive || State == null || drinkSubmitting) return;
            if (!State.TryBeginRestQuiz())
            {
                RefreshDrinkCooldown(true);
                return;
            }
            drinkShownQuestion = -1;
            nextDrinkInputAt = Time.unscaledTime + .25f;
            RefreshDrinkCooldown(true);
        }

        /// <summary>
        /// Submits one answer after input, range and session checks. Malformed choices or a correct
        /// index out of range only trigger a refresh.
        /// </summary>
        public void AnswerDrink(int choice)
        {
            if (!drinkActive || State == null || drinkSubmitting || choice < 0 || choice > 2 ||
                Time.unscaledTime < nextDrinkInputAt)
            {
                return;
            }
            if (!State.RestQuizInProgress)
            {
                RefreshDrinkCooldown(true);
                return;
            }
            string[] choices = State.RestQuizChoices;
            int correctChoice = State.RestQuizCorrectChoice;
            if (choices.Length != 3 || correctChoice < 0 || correctChoice >= choices.Length)
            {
                RefreshDrinkCooldown(true);
                return;
            }
            // Captured before submitting, since the notices below are written after State has
            // applied the answer.
            string correctAnswer = choices[correctChoice];
            // Raised only around the State call so the guards above refuse any input arriving
            // during it.
            drinkSubmitting = true;
            bool answeredCorrectly;
            int luckyMoney;
            bool applied = State.SubmitRestQuizAnswer(choice, out answeredCorrectly, out luckyMoney);
            drinkSubmitting = false;
            if (!applied)
            {
                RefreshDrinkCooldown(true);
                return;
            }
            // A 0.45 s lockout follows each applied answer.
            nextDrinkInputAt = Time.unscaledTime + .45f;
            if (answeredCorrectly)
            {
                AnimateFriend("drink", 1.5f);
                Notice("정답! " + ActiveRewardText(JobKind.Drink, true));
            }
            else
            {
                Notice("정답은 '" + correctAnswer + "'예요. " + State.RestQuizAnswered + "/" + ChiikawaBalance.RestQuizQuestionCount + "문항을 풀었어요.");
            }
            // On the last question a summary toast follows, mentioning lucky money only when State
            // awarded some.
            if (State.RestQuizAnswered == ChiikawaBalance.RestQuizQuestionCount)
            {
                Notice("퀴즈 " + State.RestQuizCorrect + "/" + ChiikawaBalance.RestQuizQuestionCount +
                    " 정답!" + (luckyMoney > 0 ? " 행운돈 " + luckyMoney + "원 획득!" : " 다음 시간에 다시 도전해요."));
            }
            RefreshDrinkCooldown(true);
        }

        /// <summary>
        /// Syncs the drink panel with State every frame from Update and after each action: it loads
        /// a new question when State's index differs from the one shown, reassigns the world
        /// activity when forced or when a session starts or ends, and switches between the result
        /// card and the answer buttons.
        /// </summary>
        void RefreshDrinkCooldown(bool updateAssignment = false)
        {
            if (!drinkActive || State == null)
            {
                return;
            }
            RefreshDrinkPerks();
            drinkCooldown = State.ActivityCooldownSecondsLeft(JobKind.Drink);
            bool sessionActive = State.RestQuizInProgress;
            bool restCoolingDown = drinkCooldown > 0d;
            // A question change is detected by index, so the next question loads without any
            // explicit call.
            if (sessionActive && drinkShownQuestion != State.RestQuizQuestionIndex)
            {
                NextDrinkQuestion();
            }
            // World.StartActivity receives whether a session is running; it is called only on a
            // forced refresh or a session start or end, not every frame.
            if (updateAssignment || drinkShowingSession != sessionActive)
            {
                if (World)
                {
                    World.StartActivity(JobKind.Drink, sessionActive);
                }
            }
            drinkShowingSession = sessionActive;
            int questionCount = ChiikawaBalance.RestQuizQuestionCount;
            if (activityTitle)
            {
                activityTitle.text = sessionActive
                    ? "먼작귀 퀴즈  " + (State.RestQuizAnswered + 1) + "/" + questionCount + "문제  ·  정답 " + State.RestQuizCorrect + "개"
                    : "먼작귀 퀴즈  ·  " + questionCount + "문제 도전";
            }
            if (!sessionActive && activityBody)
            {
                // completed means the last session answered every question; otherwise the
                // invitation text is shown.
                bool completed = State.RestQuizAnswered == questionCount;
                activityBody.text = completed
                    ? "이번 퀴즈  " + State.RestQuizCorrect + "/" + questionCount + " 정답!"
                    : "친구들의 이야기를 떠올려 봐요.\n세 문제를 모두 맞힐 수 있을까요?";
                if (drinkResultLabel)
                {
                    drinkResultLabel.color = completed && State.RestQuizBonusMoney > 0 ? Green : Ink;
                    drinkResultLabel.text = completed
                        ? (State.RestQuizBonusMoney > 0
                            ? "행운돈  " + State.RestQuizBonusMoney + "원 획득!\n"
                            : "이번에는 행운돈 없이 마쳤어요.\n") +
                          (State.RestQuizCorrect > 0 ? "정답 " + State.RestQuizCorrect + "개의 경험치·지식은 즉시 지급됐어요." : "다음 시간에 다시 도전해 봐요.")
                        : "3문제 모두 정답이면\n행운돈 1~500원을 한 번 받아요!";
                }
            }
            // With no session and no cooldown, the text shows the full wait a newly started quiz
            // will trigger.
            if (activityTimer)
            {
                activityTimer.text = sessionActive
                    ? "천천히 골라 주세요 · 진행 상황은 저장돼요"
                    : restCoolingDown
                        ? "다음 퀴즈 " + DrinkWaitText(drinkCooldown) + " · 자동 휴식 중"
                        : "새 퀴즈 준비 완료 · 시작하면 " + DrinkWaitText(State.RestQuizCooldownSeconds) + " 대기";
            }
            if (drinkResultCard) drinkResultCard.gameObject.SetActive(!sessionActive);
            if (drinkStartButton)
            {
                drinkStartButton.interactable = !sessionActive && !restCoolingDown;
                drinkStartButton.GetComponentInChildren<Text>(true).text = restCoolingDown
                    ? "다음 퀴즈까지 " + DrinkWaitText(drinkCooldown)
                    : "퀴즈 3문제 시작";
            }
            if (answerButtons != null)
            {
                for (int index = 0; index < answerButtons.Length; index++)
                {
                    if (!answerButtons[index]) continue;
                    answerButtons[index].gameObject.SetActive(sessionActive);
                    answerButtons[index].interactable = sessionActive && !drinkSubmitting && Time.unscaledTime >= nextDrinkInputAt;
                }
            }
        }

        /// <summary>
        /// Rebuilds header, overview and odds texts only when the Work certificate grade changes,
        /// since the cooldown and top-prize chance shown depend on it.
        /// </summary>
        void RefreshDrinkPerks()
        {
            int workGrade = State.CertificateGrade(JobKind.Work);
            if (drinkShownWorkGrade == workGrade)
            {
                return;
            }
            drinkShownWorkGrade = workGrade;
            double cooldownMinutes = State.RestQuizCooldownSeconds / 60d;
            double topChance = ChiikawaBalance.RestQuizBonusTopChance(workGrade);
            // The four odds bands add to 100%: the lowest takes 70.5 minus the top chance beside
            // fixed 25% and 4.5%, so a 2% top chance leaves 68.5%.
            double lowChance = 70.5 - topChance;
            Header("휴식 · 먼작귀 퀴즈", "3문항을 모두 맞히면 행운돈 1~500원! 현재 " + cooldownMinutes.ToString("0") +
                "분에 한 번 도전하고, 창을 닫아도 이어 풀 수 있어요.");
            if (drinkOverviewLabel)
            {
                drinkOverviewLabel.text = "정답마다 " + ActiveRewardText(JobKind.Drink) +
                    "\n3문항 모두 정답: 행운돈 1~500원\n\n알바 자격증 " + (workGrade > 0 ? workGrade + "급" : "무자격") +
                    " · 퀴즈 간격 " + cooldownMinutes.ToString("0") +
                    "분\n301~500원 확률 " + topChance.ToString("0.#") +
                    "%\n대기 중에도 자동 휴식해요.\n술 자격증 승급마다 획득량 +" + ChiikawaBalance.CertificateBonus(5);
            }
            if (drinkOddsLabel)
            {
                drinkOddsLabel.text = "행운돈 확률  1~30원 " + lowChance.ToString("0.#") +
                    "% · 31~100원 25% · 101~300원 4.5% · 301~500원 " + topChance.ToString("0.#") + "%";
            }
        }

        /// <summary>
        /// Minutes and seconds below an hour, hours and minutes from an hour up: 3725.2 s rounds up
        /// to 3726 and reads 1 hour 2 minutes.
        /// </summary>
        static string DrinkWaitText(double seconds)
        {
            // Negatives clamp to 0 and the cap below int.MaxValue keeps the cast from overflowing;
            // Ceiling turns 59.1 s into 60, shown as 1 minute 0 seconds.
            int totalSeconds = (int)Math.Ceiling(Math.Min(int.MaxValue - 1, Math.Max(0d, seconds)));
            int hours = totalSeconds / 3600;
            int minutes = totalSeconds / 60 % 60;
            int remainingSeconds = totalSeconds % 60;
            if (hours <= 0)
            {
                return minutes + "분 " + remainingSeconds + "초";
            }
            return hours + "시간 " + minutes + "분";
        }

        /// <summary>
        /// Same rounding as DrinkWaitText but as zero-padded clock text: 75 s gives 01:15 and 3725
        /// s gives 01:02:05.
        /// </summary>
        static string ActivityWaitText(double seconds)
        {
            int totalSeconds = (int)Math.Ceiling(Math.Min(int.MaxValue - 1, Math.Max(0d, seconds)));
            int hours = totalSeconds / 3600;
            int minutes = totalSeconds / 60 % 60;
            int remaining = totalSeconds % 60;
            if (hours <= 0) return minutes.ToString("00") + ":" + remaining.ToString("00");
            return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + remaining.ToString("00");
        }

        // ─────────────── Shared activity rewards ───────────────

        Text ActivityOverview(string title, string description, Color color)
        {
            // Left column shared by activity panels: a coloured live 3D preview, a title, a
            // description label returned for later updates, and the certificate bonus for the job
            // mapped from CurrentPanel, where any other panel counts as Hunt.
            RectTransform overview = Box("Activity overview", body, Vector2.zero, new Vector2(405, 656), Paper);
            RectTransform color3d = Box("Activity color", overview, new Vector2(32, -18), new Vector2(341, 216), color);
            // previewImage is reassigned so EnsurePreview renders into this panel; raycasts stay
            // off because only Room and Items enable dragging.
            previewImage = Rect("Live 3D activity friend", color3d, Vector2.zero, new Vector2(341, 216)).gameObject.AddComponent<RawImage>();
            previewImage.raycastTarget = false;
            EnsurePreview();
            Label(title, overview, new Vector2(18, -251), new Vector2(369, 69), 28, Ink, true, TextAnchor.MiddleCenter);
            Text descriptionLabel = Label(description, overview, new Vector2(24, -361), new Vector2(357, 199), 22, Muted, false, TextAnchor.MiddleCenter);
            Label("자격증 보상 +" + State.RewardBonus(CurrentPanel == "Weed" ? JobKind.Weed : CurrentPanel == "Ramen" ? JobKind.Work : CurrentPanel == "Drink" ? JobKind.Drink : JobKind.Hunt), overview, new Vector2(24, -590), new Vector2(357, 37), 26, Green, true, TextAnchor.MiddleCenter);
            return descriptionLabel;
        }

        /// <summary>
        /// Looks up the base active reward amounts of the job and hands them to State.AddRewards.
        /// </summary>
        void GiveActiveReward(JobKind job)
        {
            ChiikawaBalance.ActiveRewards(job, out double money, out double exp, out double knowledge);
            State.AddRewards(job, money, exp, knowledge, true, false);
        }

        /// <summary>
        /// Describes a job's active reward, optionally run through State.CalculateReward,
        /// multiplied by count with zero parts left out: money 10, experience 5, knowledge 0 and
        /// count 3 give money 30 and experience 15.
        /// </summary>
        string ActiveRewardText(JobKind job, bool withCertificate = false, int count = 1)
        {
            ChiikawaBalance.ActiveRewards(job, out double money, out double exp, out double knowledge);
            if (withCertificate && State != null)
            {
                money = State.CalculateReward(job, money);
                exp = State.CalculateReward(job, exp);
                knowledge = State.CalculateReward(job, knowledge);
            }
            List<string> parts = new List<string>();
            if (money > 0) parts.Add("돈 " + ChiikawaBalance.Format(money * count));
            if (exp > 0) parts.Add("경험치 " + ChiikawaBalance.Format(exp * count));
            if (knowledge > 0) parts.Add("지식 " + ChiikawaBalance.Format(knowledge * count));
            return string.Join(" · ", parts);
        }

        /// <summary>
        /// Plays the action on the player's character in the world and, when a preview model
        /// exists, on it too.
        /// </summary>
        void AnimateFriend(string action, float duration)
        {
            ChiikawaPlayer player = FindFirstObjectByType<ChiikawaPlayer>();
            if (!player) return;
            Chiikawa3DCharacter character = player.GetComponentInChildren<Chiikawa3DCharacter>();
            if (character) character.SetAction(action, duration);
            if (!previewVisual) return;
            Chiikawa3DCharacter previewCharacterComponent = previewVisual.GetComponent<Chiikawa3DCharacter>();
            if (previewCharacterComponent) previewCharacterComponent.SetAction(action, duration);
        }

        /// <summary>
        /// Per-frame driver on unscaled time, so timers run even at a zero time scale: HUD refresh
        /// every 0.2 s, Escape closes panels, the exam is ticked, activity timers count down, the
        /// drink panel syncs, the room or catalog preview spins at 18 degrees per second unless
        /// turned by hand, and the toast hides after its deadline.
        /// </summary>
        void Update()
        {
            if (State == null || !canvas) return;
            float delta = Time.unscaledDeltaTime;
            ramenStepCooldown = Mathf.Max(0, ramenStepCooldown - delta);
            if (Time.unscaledTime >= nextRefresh)
            {
                nextRefresh = Time.unscaledTime + 0.2f;
                RefreshHUD();
            }

            // Escape calls ClosePanel even with nothing open, which saves each time.
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame) ClosePanel();
            if (ActiveExam != null)
            {
                ActiveExam.Tick(delta);
                RefreshExam();
            }
            if (activeWeeding)
            {
                weedSeconds = Mathf.Max(0, weedSeconds - delta);
                if (activityTimer) activityTimer.text = "남은 " + weedSeconds.ToString("0.0") + "초  ·  나쁜 풀 " + WeedScore + "개  ·  실수 " + WeedMistakes;
                // At round end the world returns to Weed work with false, and the summary
                // multiplies the reward text by WeedScore.
                if (weedSeconds <= 0)
                {
                    activeWeeding = false;
                    if (World) World.StartActivity(JobKind.Weed, false);
                    activityTitle.text = "정원을 돌봤어요! 나쁜 풀 " + WeedScore + "개";
                    activityBody.text = "획득: " + ActiveRewardText(JobKind.Weed, true, WeedScore);
                    Notice("제초가 끝났어요. 다시 시작하거나 자동 배치로 쉬어 가요.");
                }
            }
            if (ramenActive)
            {
                RamenSeconds = Mathf.Max(0, RamenSeconds - delta);
                // A timed-out customer resets to stage 0 with the full 12 s and pays nothing.
                if (RamenSeconds <= 0)
                {
                    RamenStage = 0;
                    RamenSeconds = 12f;
                    Notice("손님이 떠났어요. 다음 손님의 라멘을 준비해요!");
                }
                RefreshRamen();
            }
            if (drinkActive)
            {
                RefreshDrinkCooldown();
            }
            if (previewVisual && !previewManualRotation && (CurrentPanel == "Room" || CurrentPanel == "Items"))
            {
                previewYaw = Mathf.Repeat(previewYaw + delta * 18f, 360f);
                ApplyPreviewRotation();
            }
            if (toast) toast.enabled = Time.unscaledTime < toastUntil;
        }

        /// <summary>
        /// Runs on each State.Changed; in the room it also refreshes stats and lets EnsurePreview
        /// rebuild the model if the character or equipment changed.
        /// </summary>
        void OnStateChanged()
        {
            RefreshHUD();
            if (CurrentPanel == "Room")
            {
                RefreshRoomStats();
                EnsurePreview();
            }
        }

        /// <summary>
        /// Copies State into the HUD and hides the guide, status, navigation and shortcut bars
        /// during a field game. Shortcuts show their job's cooldown and are disabled during a box
        /// reveal; the boss plaque shows only for a world boss outside field games, modals and
        /// exams; a new State.LastNotice is toasted once.
        /// </summary>
        void RefreshHUD()
        {
            if (State == null || !levelLabel) return;
            levelLabel.text = ChiikawaBalance.CharacterName(State.SelectedCharacter) + "  Lv." + State.Level;
            // Finds the profile portrait by the name Portrait gives its Rect.
            Transform portrait = levelLabel.transform.parent.Find("Portrait");
            if (portrait) portrait.GetComponent<Image>().sprite = ChiikawaRoster.Portrait(State.SelectedCharacter);
            xpLabel.text = "경험치 " + ChiikawaBalance.Format(State.Experience) + " / " + ChiikawaBalance.Format(State.RequiredExperience);
            // Required experience is floored at 1 so the ratio never divides by zero.
            SetProgress(xpFill, (float)(State.Experience / System.Math.Max(1d, State.RequiredExperience)));
            moneyLabel.text = "돈 " + ChiikawaBalance.Format(State.Money) + "원";
            knowledgeLabel.text = "지식 " + ChiikawaBalance.Format(State.Knowledge);
            attackLabel.text = "공격 " + ChiikawaBalance.Format(State.Attack);
            SetAutoStatus(State.IsExam ? "● 자격증 시험 응시 중" : "● " + ((World ? World.ActivityLabel : "자동 토벌 중")));
            bool fieldGame = World && World.FieldGameActive;
            if (worldGuide) worldGuide.gameObject.SetActive(!fieldGame);
            if (autoStatusRoot) autoStatusRoot.gameObject.SetActive(!fieldGame);
            if (bottomNavigation) bottomNavigation.gameObject.SetActive(!fieldGame);
            if (activityRoutes) activityRoutes.gameObject.SetActive(!fieldGame);
            for (int index = 0; index < activityShortcuts.Length; index++)
            {
                double remaining = State.ActivityCooldownSecondsLeft(ActivityShortcutJobs[index]);
                if (activityShortcutLabels[index])
                    activityShortcutLabels[index].text = ActivityShortcutNames[index] + (remaining > 0 ? "\n" + ActivityWaitText(remaining) : "");
                if (activityShortcuts[index]) activityShortcuts[index].interactable = !boxOpening;
            }

            bool showBoss = World && World.BossActive && !fieldGame && !HasModal && !State.IsExam;
            if (bossFieldHud) bossFieldHud.gameObject.SetActive(showBoss);
            if (showBoss)
            {
                bossFieldHealth.text = "HP " + ChiikawaBalance.Format(World.BossHealth) + " / " + ChiikawaBalance.Format(World.BossMaxHealth);
                SetProgress(bossFieldFill, World.BossMaxHealth <= 0 ? 0 : (float)(World.BossHealth / World.BossMaxHealth));
            }
            if (!string.IsNullOrEmpty(State.LastNotice) && State.LastNotice != lastNotice)
            {
                lastNotice = State.LastNotice;
                Notice(lastNotice);
            }
        }

        /// <summary>
        /// Shows the message for four seconds and moves the toast last among its siblings so panels
        /// built later do not cover it; empty messages are ignored.
        /// </summary>
        public void Notice(string message)
        {
            if (!toast || string.IsNullOrEmpty(message)) return;
            toast.text = message;
            toast.enabled = true;
            toastUntil = Time.unscaledTime + 4f;
            toast.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Fits the text on one line by dropping characters one at a time until the text plus an
        /// ellipsis measures within the label width at 16 points, the best-fit minimum.
        /// </summary>
        void SetAutoStatus(string value)
        {
            string text = value;
            TextGenerationSettings settings = autoLabel.GetGenerationSettings(autoLabel.rectTransform.rect.size);
            settings.fontSize = 16;
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            settings.verticalOverflow = VerticalWrapMode.Overflow;
            // The rect width is scaled by pixelsPerUnit to match the generator's pixel units.
            float width = autoLabel.rectTransform.rect.width * autoLabel.pixelsPerUnit;
            bool clipped = false;
            while (text.Length > 1 && autoLabel.cachedTextGeneratorForLayout.GetPreferredWidth(text + (clipped ? "…" : ""), settings) > width)
            {
                text = text.Substring(0, text.Length - 1);
                clipped = true;
            }
            autoLabel.text = text + (clipped ? "…" : "");
        }

        /// <summary>
        /// Creates or reuses the offscreen 3D portrait for the current previewImage. In Room and
        /// Items the image also gets a drag handler. Reuse needs the same character and equipment
        /// signature; otherwise stage, model, camera and a 640x640 render texture are rebuilt.
        /// </summary>
        void EnsurePreview()
        {
            if (!previewImage || State == null) return;
            if (CurrentPanel == "Room" || CurrentPanel == "Items")
            {
                previewImage.raycastTarget = true;
                ChiikawaPreviewDrag drag = previewImage.GetComponent<ChiikawaPreviewDrag>();
                if (!drag) drag = previewImage.gameObject.AddComponent<ChiikawaPreviewDrag>();
                drag.Configure(BeginPreviewDrag, DragPreview);
            }
            string equipment = "";
            // Signature is one equipped id per ItemKind, with "-" for an empty slot.
            foreach (ItemKind kind in Enum.GetValues(typeof(ItemKind))) { EquipmentItem item = State.Equipped(kind); equipment += item == null ? "-" : item.Id; }
            if (previewVisual && previewCharacter == State.SelectedCharacter && previewEquipment == equipment)
            {
                previewImage.texture = previewTexture;
                return;
            }

            DestroyPreview();
            previewCharacter = State.SelectedCharacter;
            previewEquipment = equipment;

            // A dedicated, hidden stage prevents RenderTexture cameras from seeing the UI.
            previewStage = new GameObject("My room · 3D preview stage");
            // Placed 3000 units below the origin, far from the playing field.
            previewStage.transform.position = new Vector3(0, -3000, 0);
            previewVisual = ChiikawaRoster.CreateVisual(previewStage.transform, State.SelectedCharacter);
            ResetPreviewRotation();
            RememberPreviewVisibility();
            CachePreviewRenderers();

            GameObject cameraObject = new GameObject("My room · 3D portrait camera");
            cameraObject.transform.SetParent(previewStage.transform, false);
            previewCamera = cameraObject.AddComponent<Camera>();
            previewCamera.clearFlags = CameraClearFlags.SolidColor;
            previewCamera.backgroundColor = new Color(0, 0, 0, 0);
            // Renders layer 30 only; CachePreviewRenderers moves the model's renderers onto it.
            previewCamera.cullingMask = 1 << 30;
            previewCamera.orthographic = true;
            previewCamera.orthographicSize = 1.6f;
            previewCamera.nearClipPlane = 0.02f;
            previewCamera.farClipPlane = 60f;
            // Start pose 6 back and 1.7 up, aimed 1.3 up; FitPreview then moves the camera to the
            // model's bounds.
            cameraObject.transform.localPosition = new Vector3(0f, 1.7f, -6f);
            cameraObject.transform.LookAt(previewStage.transform.position + Vector3.up * 1.3f);

            // 24-bit depth buffer; the clear colour has zero alpha, so the RawImage shows the
            // panel colour around the model.
            previewTexture = new RenderTexture(640, 640, 24, RenderTextureFormat.ARGB32);
            previewTexture.name = "My room 3D portrait";
            previewTexture.Create();
            previewCamera.targetTexture = previewTexture;
            previewImage.texture = previewTexture;
            previewCamera.aspect = previewImage.rectTransform.rect.width / Mathf.Max(1f, previewImage.rectTransform.rect.height);
            FitPreview();
        }

        /// <summary>
        /// Restores the default 165-degree facing and level pitch and re-enables the auto spin.
        /// </summary>
        void ResetPreviewRotation()
        {
            previewManualRotation = false;
            previewYaw = 165f; previewPitch = 0f;
            ApplyPreviewRotation();
        }

        /// <summary>
        /// A drag start stops the auto spin only in Room and Items.
        /// </summary>
        void BeginPreviewDrag()
        {
            if (previewVisual && (CurrentPanel == "Room" || CurrentPanel == "Items")) previewManualRotation = true;
        }

        /// <summary>
        /// Horizontal drag turns 0.32 degrees per pixel and vertical drag tilts 0.28 degrees per
        /// pixel, inverted and clamped to ±32: dragging 100 pixels right adds 32 degrees of yaw.
        /// </summary>
        public void DragPreview(Vector2 delta)
        {
            if (!previewVisual || (CurrentPanel != "Room" && CurrentPanel != "Items")) return;
            previewManualRotation = true;
            previewYaw = Mathf.Repeat(previewYaw + delta.x * 0.32f, 360f);
            previewPitch = Mathf.Clamp(previewPitch - delta.y * 0.28f, -32f, 32f);
            ApplyPreviewRotation();
            FitPreview();
        }

        /// <summary>
        /// Yaw about the vertical axis is applied first, then pitch about the X axis.
        /// </summary>
        void ApplyPreviewRotation()
        {
            if (previewVisual)
                previewVisual.transform.localRotation = Quaternion.AngleAxis(previewPitch, Vector3.right) * Quaternion.AngleAxis(previewYaw, Vector3.up);
        }

        /// <summary>
        /// Chooses the renderers FitPreview frames: those under itemOnly when given, else the whole
        /// model, else none; each is moved to layer 30.
        /// </summary>
        void CachePreviewRenderers(Transform itemOnly = null)
        {
            previewRenderers = itemOnly ? itemOnly.GetComponentsInChildren<Renderer>(true) : previewVisual ? previewVisual.GetComponentsInChildren<Renderer>(true) : new Renderer[0];
            foreach (Renderer renderer in previewRenderers) if (renderer) renderer.gameObject.layer = 30;
        }

        /// <summary>
        /// Re-applies the snapshot taken by RememberPreviewVisibility; renderers destroyed since
        /// are skipped.
        /// </summary>
        void RestorePreviewVisibility()
        {
            foreach (KeyValuePair<Renderer, bool> entry in previewRendererVisibility)
            {
                if (entry.Key) entry.Key.enabled = entry.Value;
            }
        }

        /// <summary>
        /// Snapshots the enabled flag of each renderer active in the hierarchy; inactive ones are
        /// left out.
        /// </summary>
        void RememberPreviewVisibility()
        {
            previewRendererVisibility.Clear();
            if (!previewVisual) return;
            foreach (Renderer renderer in previewVisual.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.gameObject.activeInHierarchy) previewRendererVisibility[renderer] = renderer.enabled;
            }
        }

        /// <summary>
        /// World bounds from the mesh's local box: the eight corners are transformed by the
        /// renderer's current transform and enclosed; renderers without a mesh filter or mesh use
        /// renderer.bounds.
        /// </summary>
        static Bounds PreviewBounds(Renderer renderer)
        {
            MeshFilter filter = renderer.GetComponent<MeshFilter>();
            if (!filter || !filter.sharedMesh) return renderer.bounds;

            Bounds local = filter.sharedMesh.bounds;
            Bounds result = new Bounds(renderer.transform.TransformPoint(local.center), Vector3.zero);
            for (int x = -1; x <= 1; x += 2)
            {
                for (int y = -1; y <= 1; y += 2)
                {
                    for (int z = -1; z <= 1; z += 2)
                    {
                        Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3(x, y, z));
                        result.Encapsulate(renderer.transform.TransformPoint(corner));
                    }
                }
            }
            return result;
        }

        // Re-frame after preview animations and drags so the friend stays inside the visible portrait.
        void LateUpdate()
        {
            if (previewVisual && previewCamera && previewImage) FitPreview();
        }

        /// <summary>
        /// Frames the preview camera around the union of visible, non-degenerate renderer bounds:
        /// the box extents are projected onto the camera's right and up axes, the orthographic size
        /// is chosen so both fit at the coverage factor, and the camera is placed back along its
        /// view direction.
        /// </summary>
        void FitPreview()
        {
            if (!previewVisual || !previewCamera || !previewImage) return;
            bool hasBounds = false;
            Bounds bounds = default;
            foreach (Renderer renderer in previewRenderers)
            {
                if (!renderer || !renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;
                Bounds visibleBounds = PreviewBounds(renderer);
                // Near-zero bounds are skipped so empty renderers do not stretch the union toward
                // their position.
                if (visibleBounds.size.sqrMagnitude < 0.0000001f) continue;
                if (!hasBounds) { bounds = visibleBounds; hasBounds = true; }
                else bounds.Encapsulate(visibleBounds);
            }
            if (!hasBounds) return;

            float aspect = previewImage.rectTransform.rect.width / Mathf.Max(1f, previewImage.rectTransform.rect.height);
            previewCamera.aspect = aspect;
            Vector3 right = previewCamera.transform.right, up = previewCamera.transform.up, extents = bounds.extents;
            // Half-width of the box as seen along camera right: the sum of each axis component's
            // magnitude times the matching extent.
            float horizontal = Mathf.Abs(right.x) * extents.x + Mathf.Abs(right.y) * extents.y + Mathf.Abs(right.z) * extents.z;
            float visibleUp = Mathf.Abs(up.x) * extents.x + Mathf.Abs(up.y) * extents.y + Mathf.Abs(up.z) * extents.z;
            // The item-only catalog view is framed slightly tighter.
            float coverage = (CurrentPanel == "Items" && !catalogWearing) ? .90f : .85f;
            // Orthographic size is half the view height and must cover the vertical extent and the
            // horizontal extent over aspect, with margin from coverage: 0.5 up, 0.8 across, aspect
            // 1.17 and 0.85 give max(0.5, 0.684) / 0.85 ≈ 0.80, floored at 0.25.
            previewCamera.orthographicSize = Mathf.Max(.25f, Mathf.Max(visibleUp, horizontal / aspect) / coverage);
            // At least 6 and growing with box size, which keeps the camera outside the box.
            float distance = Mathf.Max(6f, extents.magnitude * 2f + 1f);
            previewCamera.transform.position = bounds.center - previewCamera.transform.forward * distance;
        }

        /// <summary>
        /// Adds a second camera aimed at a fixed world point and renders it into a texture shown in
        /// the exam overview; the texture is 1024 wide with height matching the viewport aspect, at
        /// least 256, so 340x237 gives 1024x714.
        /// </summary>
        void CreateBattleViewport(Transform parent, Vector2 position, Vector2 size)
        {
            DestroyBattlePreview();
            RectTransform viewport = Box("Live 3D battle view", parent, position, size, PaleGreen);
            RawImage image = Rect("Real-time boss camera", viewport, new Vector2(6, -6), size - new Vector2(12, 12)).gameObject.AddComponent<RawImage>();
            image.raycastTarget = false;
            GameObject cameraObject = new GameObject("Idle adventure · live battle camera");
            battleCamera = cameraObject.AddComponent<Camera>();
            battleCamera.clearFlags = CameraClearFlags.SolidColor;
            battleCamera.backgroundColor = new Color(.75f, .87f, .80f);
            // The battle camera draws every layer except layer 30, so the portrait model on layer
            // 30 never shows up in the exam battle view.
            battleCamera.cullingMask = ~(1 << 30); // Hide portrait-only stage.
            battleCamera.orthographic = true;
            battleCamera.orthographicSize = 4.5f;
            // Depth -10 puts it early in the camera draw order.
            battleCamera.depth = -10f;
            cameraObject.transform.position = new Vector3(8f, 6f, 43f);
            cameraObject.transform.LookAt(new Vector3(0f, 1.7f, 51f));
            battleTexture = new RenderTexture(1024, Mathf.Max(256, Mathf.RoundToInt(1024f * size.y / size.x)), 24, RenderTextureFormat.ARGB32);
            battleTexture.name = "Live 3D boss battle";
            battleTexture.Create();
            battleCamera.targetTexture = battleTexture;
            image.texture = battleTexture;
        }

        /// <summary>
        /// Releases the GPU texture before destroying it; both fields are nulled so a repeated call
        /// does nothing.
        /// </summary>
        void DestroyBattlePreview()
        {
            if (battleCamera) Destroy(battleCamera.gameObject);
            if (battleTexture) { battleTexture.Release(); Destroy(battleTexture); }
            battleCamera = null; battleTexture = null;
        }

        /// <summary>
        /// Tears down the portrait stage with its model and camera as children, releases its
        /// texture and resets the reuse key and renderer caches so the next EnsurePreview rebuilds.
        /// </summary>
        void DestroyPreview()
        {
            if (previewStage)
            {
                previewStage.SetActive(false);
                Destroy(previewStage);
            }
            if (previewTexture)
            {
                previewTexture.Release();
                Destroy(previewTexture);
            }
            previewStage = null;
            previewVisual = null;
            previewCamera = null;
            previewTexture = null;
            previewCharacter = -1;
            previewRenderers = new Renderer[0];
            previewRendererVisibility.Clear();
        }

        // ─────────────── Primitive controls ───────────────

        RectTransform ScrollArea(Transform parent, Vector2 position, Vector2 size, float height)
        {
            // Builds a clipped vertical scroll view and returns its content rect for the caller to
            // fill; the viewport image takes raycasts so wheel and drag scroll it, and Clamped
            // movement stops at both ends.
            RectTransform viewport = Box("Inventory viewport", parent, position, size, new Color(.95f, .93f, .86f));
            viewport.GetComponent<Image>().raycastTarget = true;
            viewport.gameObject.AddComponent<RectMask2D>();
            RectTransform content = Rect("Scroll content", viewport, Vector2.zero, new Vector2(size.x, height));
            ScrollRect scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 35f;
            return content;
        }

        /// <summary>
        /// A gift drawn from boxes: body, slightly darker lid, vertical ribbon and two tilted bows.
        /// The holder is returned so RevealBox can wobble and scale it.
        /// </summary>
        RectTransform DrawGift(Transform parent, Vector2 position, Color color)
        {
            RectTransform holder = Rect("Gift box", parent, position, new Vector2(176, 157));
            Box("Gift body", holder, new Vector2(9, -38), new Vector2(158, 118), color);
            Box("Gift lid", holder, new Vector2(0, -25), new Vector2(176, 38), color * 0.95f);
            Box("Ribbon", holder, new Vector2(73, -25), new Vector2(30, 131), Cream);
            Transform left = Box("Bow left", holder, new Vector2(37, -2), new Vector2(54, 37), Cream).transform;
            left.localRotation = Quaternion.Euler(0, 0, -24);
            Transform right = Box("Bow right", holder, new Vector2(85, -2), new Vector2(54, 37), Cream).transform;
            right.localRotation = Quaternion.Euler(0, 0, 24);
            return holder;
        }

        /// <summary>
        /// Portrait images are named "Portrait", the name RefreshHUD looks up to swap the profile
        /// picture.
        /// </summary>
        Image Portrait(Transform parent, int character, Vector2 position, Vector2 size)
        {
            Image image = Rect("Portrait", parent, position, size).gameObject.AddComponent<Image>();
            image.sprite = ChiikawaRoster.Portrait(character);
            image.preserveAspect = true;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Base of every widget: anchor and pivot at the parent's top-left, so position is the
        /// offset of the top-left corner with y negative going down.
        /// </summary>
        RectTransform Rect(string name, Transform parent, Vector2 position, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMax = rect.anchorMin = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        /// <summary>
        /// Rounded sliced image on a Rect; a given anchor sets both anchor and pivot to that point.
        /// Boxes ignore raycasts so they never block clicks, and Btn turns them back on.
        /// </summary>
        RectTransform Box(string name, Transform parent, Vector2 position, Vector2 size, Color color, Vector2? anchor = null)
        {
            RectTransform rect = Rect(name, parent, position, size);
            if (anchor.HasValue)
            {
                rect.anchorMin = rect.anchorMax = anchor.Value;
                rect.pivot = anchor.Value;
            }
            Image image = rect.gameObject.AddComponent<Image>();
            image.sprite = rounded;
            image.type = Image.Type.Sliced;
            image.color = color;
            image.raycastTarget = false;
            return rect;
        }

        /// <summary>
        /// Named after its value when shorter than 35 characters, otherwise "Text". Wraps
        /// horizontally and truncates vertically; rich text is off so markup characters display as
        /// written.
        /// </summary>
        Text Label(string value, Transform parent, Vector2 position, Vector2 size, int fontSize = 24, Color? color = null, bool bold = false, TextAnchor alignment = TextAnchor.UpperLeft)
        {
            Text text = Rect(value.Length < 35 ? value : "Text", parent, position, size).gameObject.AddComponent<Text>();
            text.font = font;
            text.text = value;
            text.fontSize = fontSize;
            text.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            text.color = color ?? Ink;
            text.alignment = alignment;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Truncate;
            text.raycastTarget = false;
            text.supportRichText = false;
            return text;
        }

        /// <summary>
        /// Button on a Box whose image becomes the raycast target and target graphic, with shared
        /// tint colours and a centred bold label inset 10 pixels on each side; the listener invokes
        /// action on each click.
        /// </summary>
        Button Btn(string text, Transform parent, Vector2 position, Vector2 size, Color color, Action action, int fontSize = 24)
        {
            RectTransform rect = Box(text == "" ? "Button" : text, parent, position, size, color);
            Image normal = rect.GetComponent<Image>();
            normal.raycastTarget = true;
            Button button = rect.gameObject.AddComponent<Button>();
            button.targetGraphic = normal;
            ColorBlock colors = button.colors;
            colors.highlightedColor = new Color(1f, .97f, .91f);
            colors.pressedColor = new Color(.86f, .84f, .75f);
            colors.disabledColor = new Color(.72f, .70f, .65f, 0.72f);
            colors.fadeDuration = 0.12f;
            button.colors = colors;
            button.onClick.AddListener(() => action());
            Label(text, rect, new Vector2(10, -5), size - new Vector2(20, 10), fontSize, Ink, true, TextAnchor.MiddleCenter);
            return button;
        }

        // Buttons that react to clicks only; keyboard navigation skips them.
        void MouseOnly(Button button)
        {
            Navigation navigation = button.navigation;
            navigation.mode = Navigation.Mode.None;
            button.navigation = navigation;
        }

        /// <summary>
        /// A track box with a same-sized fill box on top; SetProgress later resizes the fill width.
        /// </summary>
        Image Progress(Transform parent, Vector2 position, Vector2 size, Color color)
        {
            RectTransform track = Box("Progress track", parent, position, size, new Color(0.8f, 0.81f, 0.71f));
            return Box("Progress fill", track, Vector2.zero, size, color).GetComponent<Image>();
        }

        /// <summary>
        /// Fill width is the track width times the value clamped to 0..1, growing rightwards from
        /// the top-left: 0.25 on a 311-wide track gives 77.75.
        /// </summary>
        void SetProgress(Image fill, float value)
        {
            if (!fill) return;
            RectTransform rect = fill.rectTransform;
            RectTransform track = rect.parent as RectTransform;
            rect.sizeDelta = new Vector2(track.rect.width * Mathf.Clamp01(value), track.rect.height);
        }

        /// <summary>
        /// Builds a 64x64 white texture whose alpha is a soft-edged distance field: a disc of
        /// radius 30.5, or a rounded rectangle with a 17-pixel flat core and a 14-pixel corner
        /// radius.
        /// </summary>
        Sprite MakeShape(bool disc)
        {
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[64 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float outsideX = Mathf.Abs(x - 31.5f), outsideY = Mathf.Abs(y - 31.5f);
                    // Alpha is clamp01(0.6 - distance), so it is solid up to 0.4 pixels inside the
                    // edge and clear from 0.6 outside.
                    float distance = disc ? Mathf.Sqrt(outsideX * outsideX + outsideY * outsideY) - 30.5f
                        : new Vector2(Mathf.Max(0, outsideX - 17f), Mathf.Max(0, outsideY - 17f)).magnitude - 14f;
                    pixels[y * 64 + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(0.6f - distance) * 255));
                }
            }
            texture.SetPixels32(pixels);
            // makeNoLongerReadable true drops the CPU copy after upload.
            texture.Apply(false, true);
            texture.wrapMode = TextureWrapMode.Clamp;
            // The 18-pixel border lets Sliced images stretch the middle while the corners keep
            // their shape.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(.5f, .5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(18, 18, 18, 18));
            generated.Add(texture);
            generated.Add(sprite);
            return sprite;
        }

        /// <summary>
        /// Display name per kind; any kind not listed, Cape included, gets the cape name.
        /// </summary>
        static string ItemName(ItemKind kind)
        {
            switch (kind)
            {
                case ItemKind.Accessory: return "소품";
                case ItemKind.Weapon: return "무기";
                case ItemKind.Hat: return "모자";
                case ItemKind.Outfit: return "옷";
                default: return "망토";
            }
        }

        /// <summary>
        /// Unsubscribes from State, frees both render setups and every generated asset, and clears
        /// Instance only while it still refers to this component.
        /// </summary>
        void OnDestroy()
        {
            if (State != null) State.Changed -= OnStateChanged;
            DestroyPreview();
            DestroyBattlePreview();
            foreach (UnityEngine.Object resource in generated)
            {
                if (resource) Destroy(resource);
            }
            if (Instance == this) Instance = null;
        }
    }
}
