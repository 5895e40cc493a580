/*
 * Builds, entirely in code, a full-screen overlay for choosing one friend from ChiikawaRoster,
 * then hands the choice to a ChiikawaPlayer and hides itself. Start generates the font and two
 * alpha-mask sprites, takes over the EventSystem, lays out a four-column grid of cards plus a
 * preview panel, and restores the friend name last saved in PlayerPrefs. Select is the single
 * place where the preview and card highlighting are refreshed; Update maps keys to Select and
 * BeginAdventure, and LateUpdate handles fitting and idle motion. The static IsSelecting and
 * IsConfirmInputSuppressed flags let other code see whether the menu is up and ignore the keypress
 * that closed it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace ChiikawaAdventure
{
    /// <summary>Playful screen-space friend picker. Eight soft toy cards; Enter/Space begins.</summary>
    [DisallowMultipleComponent]
    public sealed class ChiikawaCharacterSelection : MonoBehaviour
    {
        /// <summary>
        /// Assigned by Create, or found in the scene by Start or BeginAdventure if still missing;
        /// BeginAdventure skips SetCharacter when none exists.
        /// </summary>
        public ChiikawaPlayer Player;
        /// <summary>
        /// Index into ChiikawaRoster; Select always clamps it to 0 … Count - 1.
        /// </summary>
        public int SelectedIndex { get; private set; }
        public bool IsOpen { get; private set; } = true;
        /// <summary>
        /// Static mirror of IsOpen for code without a reference to this component; OnDestroy also
        /// clears it.
        /// </summary>
        public static bool IsSelecting { get; private set; } = true;
        /// <summary>
        /// True for 0.16 unscaled seconds after BeginAdventure, giving gameplay code a way to
        /// ignore the confirm press that closed the menu.
        /// </summary>
        public static bool IsConfirmInputSuppressed => Time.unscaledTime < inputSuppressUntil;

        /// <summary>
        /// Runtime-created font, textures and sprites owned by this component and destroyed in
        /// OnDestroy.
        /// </summary>
        private readonly List<Object> generated = new List<Object>();
        /// <summary>
        /// These four lists are filled together by BuildCard, so entry i in each belongs to roster
        /// friend i.
        /// </summary>
        private readonly List<RectTransform> cards = new List<RectTransform>();
        private readonly List<Image> cardBorders = new List<Image>();
        private readonly List<Image> cardFaces = new List<Image>();
        private readonly List<Image> selectionBadges = new List<Image>();
        private Canvas canvas;
        private CanvasGroup group;
        private RectTransform content;
        private RectTransform previewPortrait;
        private Image previewImage, previewTint;
        private Text previewName, previewSubtitle, selectedNumber;
        private Font font;
        private Sprite round, disc;
        /// <summary>
        /// Set only when EnsureEventSystem had to create an EventSystem, so OnDestroy removes only
        /// the one it made.
        /// </summary>
        private GameObject ownedEventSystem;
        /// <summary>
        /// Becomes true after the first BeginAdventure; it lets ESC close the menu again and lets
        /// OpenMenu resync with the player's current character.
        /// </summary>
        private bool hasBegun;
        private const string PreferenceKey = "ChiikawaAdventure.SelectedFriendName";
        private static readonly Color Ink = new Color(0.29f, 0.26f, 0.20f);
        private static readonly Color Muted = new Color(0.52f, 0.52f, 0.43f);
        private static readonly Color Green = new Color(0.31f, 0.43f, 0.34f);
        private static readonly Color Cream = new Color(0.985f, 0.967f, 0.920f);

        /// <summary>
        /// Runs at subsystem registration, before the first scene loads, so static flags from a
        /// previous play session are not carried into a new one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetState()
        {
            IsSelecting = true;
            inputSuppressUntil = 0f;
        }

        private static float inputSuppressUntil;

        /// <summary>
        /// Returns the scene's existing selector after repointing its Player, or creates a new
        /// GameObject holding one; the UI itself is built later, in Start.
        /// </summary>
        public static ChiikawaCharacterSelection Create(ChiikawaPlayer player)
        {
            var existing = FindFirstObjectByType<ChiikawaCharacterSelection>();
            if (existing) { existing.Player = player; return existing; }
            var gameObject = new GameObject("Friends · Character Selection");
            var selection = gameObject.AddComponent<ChiikawaCharacterSelection>();
            selection.Player = player;
            return selection;
        }

        /// <summary>
        /// Opens in the selecting state even before Start builds the canvas.
        /// </summary>
        private void Awake() { IsSelecting = true; IsOpen = true; }

        private void Start()
        {
            if (!Player) Player = FindFirstObjectByType<ChiikawaPlayer>();
            // Use a Korean-capable OS font.
            font = Font.CreateDynamicFontFromOSFont(new[] { "Malgun Gothic", "맑은 고딕", "Arial" }, 36);
            // Registered so OnDestroy destroys the dynamic font with the other generated assets.
            generated.Add(font);
            // The font and both sprites must exist before BuildUI, because Label reads font and
            // Panel falls back to round or uses disc.
            round = MakeShape(false);
            disc = MakeShape(true);
            EnsureEventSystem();
            BuildUI();
            // The saved value is a friend name rather than an index; with no match, index stays 0
            // and the first friend is shown.
            string wanted = PlayerPrefs.GetString(PreferenceKey, "");
            int index = 0;
            for (int i = 0; i < ChiikawaRoster.Count; i++) if (wanted == ChiikawaRoster.Name(i)) index = i;
            Select(index);
            ShowMenu();
        }

        /// <summary>
        /// Reuses the current or any scene EventSystem, creating one only if none exists, then
        /// makes InputSystemUIInputModule its only enabled input module and gives it the default UI
        /// actions.
        /// </summary>
        private void EnsureEventSystem()
        {
            var eventSystem = EventSystem.current;
            if (!eventSystem) eventSystem = FindFirstObjectByType<EventSystem>();
            if (!eventSystem)
            {
                ownedEventSystem = new GameObject("Friends · Input System UI", typeof(EventSystem));
                eventSystem = ownedEventSystem.GetComponent<EventSystem>();
            }
            // The Input System UI module is the only active input backend.
            foreach (var module in eventSystem.GetComponents<BaseInputModule>())
                if (!(module is InputSystemUIInputModule)) module.enabled = false;
            var uiInput = eventSystem.GetComponent<InputSystemUIInputModule>();
            if (!uiInput) uiInput = eventSystem.gameObject.AddComponent<InputSystemUIInputModule>();
            uiInput.enabled = true;
            uiInput.AssignDefaultActions();
            // Clearing the selection leaves Submit with no target button, so Enter and Space are
            // handled only by Update.
            eventSystem.SetSelectedGameObject(null);
        }

        private void BuildUI()
        {
            var canvasObject = new GameObject("Character Selection Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(CanvasGroup));
            canvasObject.transform.SetParent(transform, false);
            canvas = canvasObject.GetComponent<Canvas>();
            // Overlay mode with sorting order 1000 draws the menu above other canvases with a
            // lower order.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 1000;
            group = canvasObject.GetComponent<CanvasGroup>();
            var scaler = canvasObject.GetComponent<CanvasScaler>();
            // Scales against 1920x1080, weighting width and height equally.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1920, 1080); scaler.matchWidthOrHeight = 0.5f;
            var wash = Rect("Warm paper", canvas.transform, Vector2.zero, Vector2.zero); wash.anchorMin = Vector2.zero; wash.anchorMax = Vector2.one; wash.offsetMin = wash.offsetMax = Vector2.zero;
            // A raycast-targeting full-screen image absorbs clicks so they do not reach UI under
            // the menu.
            var washImage = wash.gameObject.AddComponent<Image>(); washImage.color = Cream; washImage.raycastTarget = true;
            // Each decoration is a tinted disc centred on an anchor point of the wash, so parts
            // can extend past the screen edge.
            Decoration(wash, new Vector2(0.03f, 0.06f), new Vector2(590, 320), new Color(0.88f, 0.91f, 0.80f, 0.55f));
            Decoration(wash, new Vector2(1f, 1f), new Vector2(650, 530), new Color(0.97f, 0.86f, 0.80f, 0.43f));
            Decoration(wash, new Vector2(0.58f, 0.03f), new Vector2(170, 170), new Color(0.96f, 0.91f, 0.75f, 0.36f));

            // A fixed 1760x930 layout; LateUpdate scales it uniformly to fit the screen.
            content = Rect("Friend selection layout", canvas.transform, Vector2.zero, new Vector2(1760, 930));
            content.anchorMin = content.anchorMax = new Vector2(0.5f, 0.5f); content.pivot = new Vector2(0.5f, 0.5f);
            Label("CHIIKAWA  ·  MARSHMALLOW VALLEY", content, new Vector2(2, -5), new Vector2(1070, 29), 18, Green, FontStyle.Bold);
            Label("오늘은 누구와 떠날까요?", content, new Vector2(-2, -48), new Vector2(1300, 84), 56, Ink, FontStyle.Bold);
            Label("좋아하는 친구를 골라, 아주 넓은 말랑 월드를 함께 걸어요.", content, new Vector2(2, -132), new Vector2(1090, 34), 22, Muted);
            Label("작은 친구들, 커다란 모험", content, new Vector2(1330, -7), new Vector2(430, 28), 18, Muted).alignment = TextAnchor.MiddleRight;

            Label("함께 떠날 친구", content, new Vector2(2, -187), new Vector2(540, 29), 18, Ink, FontStyle.Bold);
            Label("8명의 친구가 기다리고 있어요", content, new Vector2(635, -187), new Vector2(440, 29), 16, Muted).alignment = TextAnchor.MiddleRight;
            for (int i = 0; i < ChiikawaRoster.Count; i++) BuildCard(i);
            BuildPreview();

            Panel("Footer divider", content, new Vector2(2, -881), new Vector2(1756, 1), new Color(0.78f, 0.76f, 0.67f, 0.55f), null);
            Label("← → ↑ ↓  친구 선택      1 — 8  빠른 선택      ENTER / SPACE  모험 시작", content, new Vector2(2, -902), new Vector2(1290, 30), 17, Muted);
            Label("게임 중 ESC  친구 바꾸기", content, new Vector2(1330, -902), new Vector2(430, 30), 17, Green, FontStyle.Bold).alignment = TextAnchor.MiddleRight;
        }

        /// <summary>
        /// Places card index in a grid of four per row with 274-unit column and 314-unit row steps,
        /// e.g. index 5 gives column 1, row 1 and a top-left position of (274, -546).
        /// </summary>
        private void BuildCard(int index)
        {
            int column = index % 4, row = index / 4;
            var pos = new Vector2(column * 274f, -232f - row * 314f);
            Panel("Card shadow " + index, content, pos + new Vector2(0, -5), new Vector2(254, 292), new Color(0.45f, 0.39f, 0.29f, 0.09f), null);
            // Card frame and click target; Select recolours this border image for the chosen card.
            var border = Panel("Friend " + (index + 1) + " · " + ChiikawaRoster.Name(index), content, pos, new Vector2(254, 292), new Color(0.87f, 0.85f, 0.78f), null);
            cards.Add(border); cardBorders.Add(border.GetComponent<Image>());
            // Inset by 3 units on each side of the 254x292 border, leaving a 3-unit rim showing as
            // the outline.
            var face = Panel("Soft card", border, new Vector2(3, -3), new Vector2(248, 286), Color.white);
            cardFaces.Add(face.GetComponent<Image>());
            var accent = ChiikawaRoster.Accent(index);
            Panel("Portrait backdrop", face, new Vector2(37, -35), new Vector2(176, 157), Color.Lerp(accent, Color.white, 0.75f), disc);
            var art = Picture("Portrait", face, ChiikawaRoster.Portrait(index), new Vector2(32, -25), new Vector2(184, 181));
            art.preserveAspect = true;
            var number = Panel("Number badge", face, new Vector2(13, -13), new Vector2(29, 29), Color.Lerp(accent, Color.white, 0.52f), disc);
            Label((index + 1).ToString(), number, Vector2.zero, new Vector2(29, 29), 14, Ink, FontStyle.Bold).alignment = TextAnchor.MiddleCenter;
            var check = Panel("Selected badge", face, new Vector2(181, -13), new Vector2(54, 29), Green);
            // Select shows this badge only on the chosen card.
            selectionBadges.Add(check.GetComponent<Image>());
            Label("선택", check, Vector2.zero, new Vector2(54, 29), 13, Color.white, FontStyle.Bold).alignment = TextAnchor.MiddleCenter;
            Label(ChiikawaRoster.Name(index), face, new Vector2(10, -209), new Vector2(228, 35), 27, Ink, FontStyle.Bold).alignment = TextAnchor.MiddleCenter;
            var sub = Label(ChiikawaRoster.Subtitle(index), face, new Vector2(13, -251), new Vector2(222, 24), 15, Muted); sub.alignment = TextAnchor.MiddleCenter; sub.resizeTextForBestFit = true; sub.resizeTextMinSize = 12; sub.resizeTextMaxSize = 15;
            var button = border.gameObject.AddComponent<Button>(); button.targetGraphic = face.GetComponent<Image>(); button.transition = Selectable.Transition.ColorTint;
            // Navigation is off because arrow-key movement is done in Update, not by EventSystem
            // navigation.
            var colors = button.colors; colors.normalColor = Color.white; colors.highlightedColor = new Color(1f, 0.985f, 0.940f); colors.pressedColor = new Color(0.94f, 0.96f, 0.90f); colors.selectedColor = Color.white; colors.fadeDuration = 0.1f; button.colors = colors; button.navigation = new Navigation { mode = Navigation.Mode.None };
            // Panel turns raycasting off, so it is re-enabled here to let the Button receive
            // clicks.
            border.GetComponent<Image>().raycastTarget = true;
            // The lambda captures this call's index parameter, so each card selects its own
            // friend.
            button.onClick.AddListener(() => Select(index));
        }

        /// <summary>
        /// Builds the right-hand panel whose portrait, name, subtitle, tint and counter Select
        /// rewrites.
        /// </summary>
        private void BuildPreview()
        {
            Panel("Preview shadow", content, new Vector2(1130, -180), new Vector2(630, 662), new Color(0.45f, 0.39f, 0.29f, 0.09f), null);
            var panel = Panel("Your adventure companion", content, new Vector2(1130, -174), new Vector2(630, 662), new Color(0.96f, 0.91f, 0.84f), null);
            previewTint = panel.GetComponent<Image>();
            Label("나의 모험 친구", panel, new Vector2(36, -28), new Vector2(558, 27), 17, Green, FontStyle.Bold);
            selectedNumber = Label("01 / 08", panel, new Vector2(460, -29), new Vector2(134, 26), 16, Muted); selectedNumber.alignment = TextAnchor.MiddleRight;
            Panel("Portrait cloud", panel, new Vector2(94, -93), new Vector2(442, 306), new Color(1f, 1f, 1f, 0.56f), disc);
            Panel("Small cloud", panel, new Vector2(116, -221), new Vector2(403, 178), new Color(1f, 1f, 1f, 0.40f), disc);
            // The sprite starts empty and is filled by Select; its position (113, -72) is the rest
            // point LateUpdate bobs around.
            previewImage = Picture("Selected friend portrait", panel, null, new Vector2(113, -72), new Vector2(404, 345)); previewImage.preserveAspect = true;
            previewPortrait = previewImage.rectTransform;
            previewName = Label("치이카와", panel, new Vector2(26, -421), new Vector2(578, 63), 45, Ink, FontStyle.Bold); previewName.alignment = TextAnchor.MiddleCenter;
            previewSubtitle = Label("", panel, new Vector2(30, -489), new Vector2(570, 34), 20, Muted); previewSubtitle.alignment = TextAnchor.MiddleCenter;
            var begin = Panel("Begin adventure", panel, new Vector2(34, -552), new Vector2(562, 70), Green);
            begin.GetComponent<Image>().raycastTarget = true;
            Label("이 친구와 모험 시작   →", begin, new Vector2(20, 0), new Vector2(522, 70), 25, Color.white, FontStyle.Bold).alignment = TextAnchor.MiddleCenter;
            // Clicking runs BeginAdventure directly; keyboard confirmation reaches the same method
            // via Update.
            var button = begin.gameObject.AddComponent<Button>(); button.targetGraphic = begin.GetComponent<Image>(); button.navigation = new Navigation { mode = Navigation.Mode.None };
            var beginColors = button.colors; beginColors.highlightedColor = new Color(0.87f, 0.95f, 0.86f); beginColors.pressedColor = new Color(0.71f, 0.85f, 0.70f); button.colors = beginColors;
            button.onClick.AddListener(BeginAdventure);
            Label("WASD 이동  ·  SHIFT 달리기  ·  SPACE 점프", content, new Vector2(1130, -849), new Vector2(630, 24), 15, Muted).alignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// Clamps the index, and when the preview has not yet been built it only stores
        /// SelectedIndex; otherwise it rewrites the preview and restyles all cards so exactly one
        /// is highlighted.
        /// </summary>
        public void Select(int index)
        {
            SelectedIndex = Mathf.Clamp(index, 0, ChiikawaRoster.Count - 1);
            if (!previewImage) return;
            var color = ChiikawaRoster.Accent(SelectedIndex);
            previewImage.sprite = ChiikawaRoster.Portrait(SelectedIndex); previewName.text = ChiikawaRoster.Name(SelectedIndex); previewSubtitle.text = ChiikawaRoster.Subtitle(SelectedIndex);
            previewTint.color = Color.Lerp(color, Cream, 0.65f);
            // Formats both numbers with two digits, e.g. index 0 of 8 reads "01 / 08".
            selectedNumber.text = (SelectedIndex + 1).ToString("00") + " / " + ChiikawaRoster.Count.ToString("00");
            for (int i = 0; i < cards.Count; i++)
            {
                bool selected = i == SelectedIndex;
                cardBorders[i].color = selected ? Green : new Color(0.87f, 0.85f, 0.78f);
                cardFaces[i].color = selected ? Color.Lerp(ChiikawaRoster.Accent(i), Color.white, 0.86f) : new Color(1f, 0.996f, 0.975f);
                selectionBadges[i].gameObject.SetActive(selected);
            }
        }

        /// <summary>
        /// Applies the choice to the player if one exists, saves the friend name for the next
        /// Start, clears the selecting flags and hides the canvas.
        /// </summary>
        public void BeginAdventure()
        {
            if (!Player) Player = FindFirstObjectByType<ChiikawaPlayer>();
            if (Player) Player.SetCharacter(SelectedIndex);
            // Saved and flushed immediately so the choice survives even if the session ends
            // without a normal save.
            PlayerPrefs.SetString(PreferenceKey, ChiikawaRoster.Name(SelectedIndex));
            PlayerPrefs.Save();
            hasBegun = true; IsOpen = false; IsSelecting = false;
            inputSuppressUntil = Time.unscaledTime + 0.16f; // avoids one click carrying into the first 3D frame
            // Hides the canvas GameObject rather than destroying it, so OpenMenu can show the same
            // UI again.
            if (canvas) canvas.gameObject.SetActive(false);
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(null);
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>Return to the same selection screen from gameplay.</summary>
        public void OpenMenu()
        {
            if (Player && hasBegun) Select(Player.CurrentCharacter);
            ShowMenu();
        }

        /// <summary>
        /// Shared by Start and OpenMenu; also resets the CanvasGroup so the panel is visible and
        /// clickable.
        /// </summary>
        private void ShowMenu()
        {
            IsOpen = true; IsSelecting = true;
            if (canvas) canvas.gameObject.SetActive(true);
            if (group) { group.alpha = 1; group.interactable = true; group.blocksRaycasts = true; }
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(null);
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
        }

        private void Update()
        {
            var keyboard = Keyboard.current;
            if (keyboard == null) return;
            // ESC toggles: it reopens the menu during play, or, when the menu is open after a
            // first start, confirms the current selection again; before that it does nothing, and
            // the return skips other keys that frame.
            if (keyboard.escapeKey.wasPressedThisFrame)
            {
                if (!IsOpen) OpenMenu();
                else if (hasBegun) BeginAdventure();
                return;
            }
            if (!IsOpen) return;
            // Key checks run in order on the same candidate, so a later match in one frame (e.g. a
            // digit) overrides an earlier one.
            int next = SelectedIndex;
            // Moves right within the current row of four and wraps, e.g. 7 becomes 4 + (8 % 4) =
            // 4.
            if (keyboard.rightArrowKey.wasPressedThisFrame || keyboard.dKey.wasPressedThisFrame) next = next / 4 * 4 + (next + 1) % 4;
            // Adding 3 mod 4 steps left with wraparound, e.g. 4 becomes 4 + (7 % 4) = 7.
            if (keyboard.leftArrowKey.wasPressedThisFrame || keyboard.aKey.wasPressedThisFrame) next = next / 4 * 4 + (next + 3) % 4;
            // Up and down both add four modulo Count; with 8 friends this swaps rows, e.g. 2
            // becomes 6 and 6 becomes 2.
            if (keyboard.upArrowKey.wasPressedThisFrame || keyboard.downArrowKey.wasPressedThisFrame || keyboard.wKey.wasPressedThisFrame || keyboard.sKey.wasPressedThisFrame) next = (next + 4) % ChiikawaRoster.Count;
            if (keyboard.digit1Key.wasPressedThisFrame) next = 0;
            if (keyboard.digit2Key.wasPressedThisFrame) next = 1;
            if (keyboard.digit3Key.wasPressedThisFrame) next = 2;
            if (keyboard.digit4Key.wasPressedThisFrame) next = 3;
            if (keyboard.digit5Key.wasPressedThisFrame) next = 4;
            if (keyboard.digit6Key.wasPressedThisFrame) next = 5;
            if (keyboard.digit7Key.wasPressedThisFrame) next = 6;
            // Digit keys address indices 0–7 directly; Select clamps any index past the roster.
            if (keyboard.digit8Key.wasPressedThisFrame) next = 7;
            if (next != SelectedIndex) Select(next);
            // Confirm is checked after navigation, so a selection change and a confirm in the same
            // frame begin with the new friend.
            if (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame)
                BeginAdventure();
        }

        /// <summary>
        /// Runs only while open: fits the layout to the screen, eases cards toward hover scale and
        /// animates the preview portrait.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsOpen || !content || !canvas) return;
            // Fits 1760x930 inside the canvas minus an 86 by 70 margin; at 1920x1080 this is
            // min(1834/1760, 1010/930) ≈ 1.042.
            float scale = Mathf.Min((((RectTransform)canvas.transform).rect.width - 86f) / 1760f, (((RectTransform)canvas.transform).rect.height - 70f) / 930f);
            content.localScale = Vector3.one * Mathf.Max(0.1f, scale);
            // Without a mouse the point is far off-screen, so no card counts as hovered.
            Vector2 pointer = Mouse.current != null ? Mouse.current.position.ReadValue() : new Vector2(-10000, -10000);
            for (int i = 0; i < cards.Count; i++)
            {
                float targetScale = RectTransformUtility.RectangleContainsScreenPoint(cards[i], pointer) ? 1.025f : 1f;
                // Exponential smoothing keeps the ease rate independent of frame rate; at 60 fps
                // each frame covers 1 - e^-0.25 ≈ 22% of the remaining gap.
                cards[i].localScale = Vector3.Lerp(cards[i].localScale, Vector3.one * targetScale, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 15f));
            }
            if (previewPortrait)
            {
                // Unscaled time keeps the bob and sway running even when time scale is 0;
                // amplitude is 4 units vertically and 1.3 degrees of tilt.
                previewPortrait.anchoredPosition = new Vector2(113, -72 + Mathf.Sin(Time.unscaledTime * 1.7f) * 4f);
                previewPortrait.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(Time.unscaledTime * 0.8f) * 1.3f);
            }
        }

        private void Decoration(Transform parent, Vector2 anchor, Vector2 size, Color color)
        {
            var shape = Panel("Pastel paper shape", parent, Vector2.zero, size, color, disc);
            shape.anchorMin = shape.anchorMax = anchor; shape.pivot = new Vector2(0.5f, 0.5f); shape.anchoredPosition = Vector2.zero;
        }
        /// <summary>
        /// Anchors and pivots at the parent's top-left, so every position in this layout is an
        /// offset from that corner with y growing negative downward.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, Vector2 position, Vector2 size)
        {
            var gameObject = new GameObject(name, typeof(RectTransform)); var rect = (RectTransform)gameObject.transform;
            rect.SetParent(parent, false); rect.anchorMin = rect.anchorMax = new Vector2(0, 1); rect.pivot = new Vector2(0, 1); rect.anchoredPosition = position; rect.sizeDelta = size; return rect;
        }
        /// <summary>
        /// Without a sprite it uses the 9-sliced rounded shape so corners keep their radius at any
        /// size; with one (the disc) it draws simple. Raycasting is off by default.
        /// </summary>
        private RectTransform Panel(string name, Transform parent, Vector2 position, Vector2 size, Color color, Sprite sprite = null)
        {
            var rect = Rect(name, parent, position, size); var image = rect.gameObject.AddComponent<Image>(); image.sprite = sprite ? sprite : round; image.type = sprite ? Image.Type.Simple : Image.Type.Sliced; image.color = color; image.raycastTarget = false; return rect;
        }
        private Image Picture(string name, Transform parent, Sprite sprite, Vector2 position, Vector2 size)
        {
            var image = Rect(name, parent, position, size).gameObject.AddComponent<Image>(); image.sprite = sprite; image.color = Color.white; image.raycastTarget = false; return image;
        }
        private Text Label(string value, Transform parent, Vector2 position, Vector2 size, int fontSize, Color color, FontStyle style = FontStyle.Normal)
        {
            // The GameObject is named after the text, cut to 35 characters.
            var text = Rect(value.Length > 35 ? value.Substring(0, 35) : value, parent, position, size).gameObject.AddComponent<Text>();
            text.font = font; text.fontSize = fontSize; text.fontStyle = style; text.text = value; text.color = color; text.supportRichText = false; text.alignment = TextAnchor.MiddleLeft; text.horizontalOverflow = HorizontalWrapMode.Overflow; text.verticalOverflow = VerticalWrapMode.Overflow; text.raycastTarget = false;
            return text;
        }
        /// <summary>
        /// Draws a white 128x128 mask whose alpha comes from a signed distance: a circle of radius
        /// 63, or a square of half-size 40 with 23-unit rounded corners, which also reaches 63.
        /// </summary>
        private Sprite MakeShape(bool circle)
        {
            const int size = 128; var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = circle ? "Friends UI circle" : "Friends UI rounded paper", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++) for (int x = 0; x < size; x++)
            {
                var p = new Vector2(x + .5f - size * .5f, y + .5f - size * .5f);
                float distance;
                if (circle) distance = p.magnitude - 63f;
                else { var q = new Vector2(Mathf.Abs(p.x), Mathf.Abs(p.y)) - new Vector2(40f, 40f); distance = new Vector2(Mathf.Max(q.x, 0), Mathf.Max(q.y, 0)).magnitude + Mathf.Min(Mathf.Max(q.x, q.y), 0) - 23f; }
                // Alpha = clamp01(0.5 - distance): fully opaque at distance -0.5 or less,
                // transparent from +0.5, giving a one-pixel antialiased edge.
                pixels[y * size + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(Mathf.Clamp01(.5f - distance) * 255));
            }
            // Apply with makeNoLongerReadable true drops the CPU pixel copy; the 28-pixel borders
            // let the rounded sprite be 9-sliced while the circle stays unsliced.
            texture.SetPixels32(pixels); texture.Apply(false, true); var sprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect, circle ? Vector4.zero : new Vector4(28, 28, 28, 28)); generated.Add(sprite); generated.Add(texture); return sprite;
        }
        private void OnDestroy()
        {
            // Clears the static flag only while playing, so other code does not see a selection
            // screen that no longer exists.
            if (Application.isPlaying) IsSelecting = false;
            if (ownedEventSystem) Destroy(ownedEventSystem);
            foreach (var asset in generated) if (asset) Destroy(asset);
        }
    }
}
