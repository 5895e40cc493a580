/*
 * Builds and drives a screen-overlay HUD for whatever field minigame the world's FieldGame
 * exposes: a mission header, a goals box, a bottom control panel with a progress bar and up to
 * four action buttons, and a reward result card. Create sets the world and calls Build, which
 * leaves the canvas hidden. Show activates it, and Update then calls Refresh every frame while it
 * is visible. Refresh rewrites all texts, bar widths, button labels and Ramen timing markers from
 * the game and ChiikawaIdleState. Taps go through Click to the game, or to retry, exit or home
 * once it has finished, and press-and-hold buttons go through Hold to world.HoldFieldAction.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ChiikawaAdventure
{
    /// <summary>Dedicated, discoverable mobile controls and mission objective HUD for field minigames.</summary>
    public sealed class ChiikawaFieldHUD : MonoBehaviour
    {
        /// <summary>
        /// Shared palette: Ink is also the default text colour every Label gets, and Paper is a
        /// slightly translucent panel fill.
        /// </summary>
        private static readonly Color Ink = new Color(0.27f, 0.20f, 0.16f);
        private static readonly Color Paper = new Color(1.00f, 0.982f, 0.93f, 0.97f);
        private static readonly Color Pink = new Color(0.98f, 0.66f, 0.73f);
        private static readonly Color Green = new Color(0.77f, 0.88f, 0.56f);
        /// <summary>
        /// Set only by Create; when it is null, Click, Hold and Refresh all treat the minigame as
        /// absent.
        /// </summary>
        private ChiikawaIdleWorld world;
        /// <summary>
        /// Root canvas object; Show and Hide toggle it, and Update refreshes only while it is
        /// active.
        /// </summary>
        private GameObject surface;
        private Font font;
        private Text title, instructions, status, detail, timer, earned;
        private RectTransform controlsRoot, resultCard;
        private Text resultTitle, resultDescription, resultMoney, resultExperience, resultKnowledge, resultCertificate;
        /// <summary>
        /// Four buttons exist whatever the game, and Refresh hides any whose index is at or past
        /// the current label count.
        /// </summary>
        private readonly Button[] actions = new Button[4];
        private readonly Text[] actionText = new Text[4];
        private Image fill;
        /// <summary>
        /// Overlays on the progress track that are shown only while a Ramen timing phase is
        /// running.
        /// </summary>
        private Image timingZone, timingPerfect, timingNeedle;
        /// <summary>
        /// Generated in Build and destroyed in OnDestroy along with the font.
        /// </summary>
        private Texture2D cornerTexture;
        private Sprite rounded;

        /// <summary>
        /// Build runs straight away, so the hidden canvas exists before any Show call; Show
        /// dereferences surface without a check.
        /// </summary>
        public static ChiikawaFieldHUD Create(ChiikawaIdleWorld world)
        {
            var go = new GameObject("Map minigames · dedicated controls");
            go.transform.SetParent(world.transform, false);
            var hud = go.AddComponent<ChiikawaFieldHUD>();
            hud.world = world;
            hud.Build();
            return hud;
        }

        /// <summary>
        /// Refreshing at once keeps the first visible frame from showing empty labels; if there is
        /// no game, Refresh hides the canvas again.
        /// </summary>
        public void Show() { surface.SetActive(true); Refresh(); }
        public void Hide() { if (surface) surface.SetActive(false); }

        /// <summary>
        /// Anchor and pivot are the same point, so pos offsets the box from that point of the
        /// parent; anchor (0.5,1) with pos (40,-126) puts the box's top centre 40 right of and 126
        /// below the parent's top centre.
        /// </summary>
        private RectTransform Rect(Transform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = anchor; rt.pivot = anchor; rt.anchoredPosition = pos; rt.sizeDelta = size;
            return rt;
        }

        /// <summary>
        /// Uses the generated rounded sprite as a sliced image, so the corners keep their size
        /// however large the box is.
        /// </summary>
        private RectTransform Box(Transform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size, Color color)
        {
            var rt = Rect(parent, name, anchor, pos, size);
            var image = rt.gameObject.AddComponent<Image>();
            image.color = color; image.sprite = rounded; image.type = Image.Type.Sliced;
            return rt;
        }

        /// <summary>
        /// Anchored top-left, so pos is a top-left offset with negative y going down. raycastTarget
        /// is off so labels never swallow taps meant for buttons, and the initial value also names
        /// the object.
        /// </summary>
        private Text Label(Transform parent, string value, Vector2 pos, Vector2 size, int pixels, bool bold = false, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            var text = Rect(parent, value, Vector2.up, pos, size).gameObject.AddComponent<Text>();
            text.text = value; text.font = font; text.fontSize = pixels; text.color = Ink; text.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            text.alignment = alignment; text.raycastTarget = false; text.verticalOverflow = VerticalWrapMode.Truncate;
            return text;
        }

        /// <summary>
        /// The label is inset 8 px left and right and 5 px top and bottom (size minus 16,10), and
        /// best fit shrinks it from 24 to 17 px when the text is long.
        /// </summary>
        private Button Button(Transform parent, string value, Vector2 pos, Vector2 size, Color color, Action clicked)
        {
            var rt = Box(parent, value, Vector2.up, pos, size, color);
            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = rt.GetComponent<Image>();
            button.onClick.AddListener(() => clicked());
            var text = Label(rt, value, new Vector2(8, -5), size - new Vector2(16, 10), 24, true, TextAnchor.MiddleCenter);
            text.resizeTextForBestFit = true; text.resizeTextMinSize = 17; text.resizeTextMaxSize = 24;
            return button;
        }

        /// <summary>
        /// The font and sprite must be created first because every Box and Label reads these
        /// fields.
        /// </summary>
        private void Build()
        {
            // The dynamic OS font tries the names in order and falls back to the next one.
            font = Font.CreateDynamicFontFromOSFont(new[] { "Malgun Gothic", "맑은 고딕", "Arial" }, 30);
            cornerTexture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = "Minigame rounded panels" };
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // dx and dy measure how far a pixel sits inside the 8 px corner band. Pixel
                    // (0,0) gives dx = dy = 8, a distance of about 11.3 and alpha 0. Pixel (3,3)
                    // gives about 7.1, which clamps to alpha 1. Pixel (0,16) gives exactly 8, so
                    // alpha is 0.5, a soft edge.
                    float dx = Mathf.Max(0, 8 - Mathf.Min(x, 31 - x)), dy = Mathf.Max(0, 8 - Mathf.Min(y, 31 - y));
                    cornerTexture.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(8.5f - Mathf.Sqrt(dx * dx + dy * dy))));
                }
            cornerTexture.Apply();
            // A 9 px border on each side covers the corner band, so slicing stretches only the
            // middle.
            rounded = Sprite.Create(cornerTexture, new Rect(0, 0, 32, 32), Vector2.one * .5f, 100, 0, SpriteMeshType.FullRect, new Vector4(9, 9, 9, 9));
            surface = new GameObject("Map activity HUD", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            surface.transform.SetParent(transform, false);
            // Sort order 105 draws this overlay above overlay canvases that have a lower order.
            var canvas = surface.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 105;
            var scaler = surface.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // A match value of 0.5 blends width and height scaling against the 1920x1080
            // reference.
            scaler.referenceResolution = new Vector2(1920, 1080); scaler.matchWidthOrHeight = .5f;

            // Header and activity status. Keeping these dedicated HUD surfaces separate avoids
            // covering the small play-space or relying on hard-to-know keyboard bindings.
            var header = Box(surface.transform, "Mission", new Vector2(.5f, 1), new Vector2(40, -126), new Vector2(1000, 112), Paper);
            title = Label(header, "", new Vector2(22, -10), new Vector2(790, 38), 28, true);
            instructions = Label(header, "", new Vector2(22, -52), new Vector2(948, 52), 18);
            Button(header, "끝내기", new Vector2(828, -10), new Vector2(150, 38), Pink, Exit);
            var info = Box(surface.transform, "Activity details", Vector2.one, new Vector2(-24, -126), new Vector2(394, 308), Paper);
            Label(info, "오늘의 목표", new Vector2(20, -13), new Vector2(354, 33), 25, true);
            detail = Label(info, "", new Vector2(20, -58), new Vector2(354, 170), 21);
            // Best fit is needed because, after finishing, this box holds Result and Detail joined
            // together.
            detail.resizeTextForBestFit = true; detail.resizeTextMinSize = 16; detail.resizeTextMaxSize = 21;
            earned = Label(info, "", new Vector2(20, -238), new Vector2(354, 56), 18);

            // Anchored at the bottom centre. Refresh cuts the height to 76 for an unfinished weed
            // game, and its children, anchored to the top edge, keep their offsets from that edge.
            var panel = Box(surface.transform, "Minigame controls", new Vector2(.5f, 0), new Vector2(0, 16), new Vector2(1400, 146), Paper);
            controlsRoot = panel;
            status = Label(panel, "", new Vector2(20, -8), new Vector2(1030, 30), 23, true);
            timer = Label(panel, "", new Vector2(1080, -8), new Vector2(296, 30), 22, true, TextAnchor.MiddleRight);
            var track = Box(panel, "Progress track", Vector2.up, new Vector2(20, -47), new Vector2(1358, 17), new Color(.89f, .88f, .81f));
            // Starts at full track width; Refresh sets the width to 1358 times the visible
            // progress.
            fill = Box(track, "Progress fill", Vector2.up, Vector2.zero, new Vector2(1358, 17), Green).GetComponent<Image>();
            // Ramen's single-button timing game: one sweeping mark has an approachable good
            // capture area and a smaller gold perfect area, so players have visual feedback.
            timingZone = Box(track, "Good cooking timing", Vector2.up, new Vector2(1358f * .60f, 0), new Vector2(1358f * .30f, 17), new Color(.22f, .67f, .31f, .8f)).GetComponent<Image>();
            timingPerfect = Box(track, "Perfect cooking timing", Vector2.up, new Vector2(1358f * .70f, 0), new Vector2(1358f * .12f, 17), new Color(1f, .81f, .3f)).GetComponent<Image>();
            // The needle is 27 px tall and set 5 px above the track top, so it sticks out 5 px
            // above and below the 17 px track.
            timingNeedle = Box(track, "Moving cooking indicator", Vector2.up, new Vector2(0, 5), new Vector2(5, 27), Ink).GetComponent<Image>();
            timingZone.raycastTarget = timingPerfect.raycastTarget = timingNeedle.raycastTarget = false;
            for (int i = 0; i < 4; i++)
            {
                // A per-iteration copy, so each lambda captures its own index and not the shared
                // loop variable.
                int index = i;
                actions[i] = Button(panel, "", new Vector2(20 + i * 343, -76), new Vector2(326, 54), i == 0 ? Pink : Green, () => Click(index));
                actionText[i] = actions[i].GetComponentInChildren<Text>();
                // Support steady mobile taps and press-and-hold controls cleanly.
                var trigger = actions[i].gameObject.AddComponent<EventTrigger>();
                Add(trigger, EventTriggerType.PointerDown, () => Hold(index, true));
                Add(trigger, EventTriggerType.PointerUp, () => Hold(index, false));
                // Pointer exit also releases, so sliding a finger off a button ends a hold even if
                // pointer up happens elsewhere.
                Add(trigger, EventTriggerType.PointerExit, () => Hold(index, false));
            }
            BuildResultCard();
            surface.SetActive(false);
        }

        private void BuildResultCard()
        {
            // An Ink box with a Paper box inset 5 px inside it (10 px smaller) forms the dark
            // border.
            resultCard = Box(surface.transform, "Large activity reward result", new Vector2(.5f, .5f), new Vector2(0, -8), new Vector2(1030, 426), Ink);
            var paper = Box(resultCard, "Reward result paper", Vector2.zero, new Vector2(5, 5), new Vector2(1020, 416), Paper);
            resultTitle = Label(paper, "이번 활동에서 모은 보상", new Vector2(24, -17), new Vector2(972, 52), 38, true, TextAnchor.MiddleCenter);
            resultDescription = Label(paper, "", new Vector2(32, -70), new Vector2(956, 33), 22, false, TextAnchor.MiddleCenter);
            // Lays columns 330 px apart and 312 px wide, and returns the value label that Refresh
            // rewrites.
            Text RewardColumn(string name, int column, Color color)
            {
                var card = Box(paper, name + " earned total", Vector2.up, new Vector2(24 + column * 330, -119), new Vector2(312, 152), color);
                Label(card, name, new Vector2(10, -12), new Vector2(292, 42), 28, true, TextAnchor.MiddleCenter);
                var value = Label(card, "+0", new Vector2(8, -65), new Vector2(296, 65), 48, true, TextAnchor.MiddleCenter);
                value.resizeTextForBestFit = true; value.resizeTextMinSize = 28; value.resizeTextMaxSize = 48;
                return value;
            }
            resultMoney = RewardColumn("돈", 0, new Color(1, .87f, .56f));
            resultExperience = RewardColumn("경험치", 1, new Color(.83f, .91f, .68f));
            resultKnowledge = RewardColumn("지식", 2, new Color(.73f, .87f, .95f));
            resultCertificate = Label(paper, "", new Vector2(26, -292), new Vector2(968, 48), 29, true, TextAnchor.MiddleCenter);
            Label(paper, "실제 획득한 총합이에요 · 자격증 추가 보상도 포함되어 있어요", new Vector2(26, -350), new Vector2(968, 38), 21, false, TextAnchor.MiddleCenter);
            resultCard.gameObject.SetActive(false);
        }

        /// <summary>
        /// Wraps a parameterless action, dropping the event data.
        /// </summary>
        private static void Add(EventTrigger trigger, EventTriggerType type, Action action)
        {
            var entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(_ => action());
            trigger.triggers.Add(entry);
        }

        private void Click(int index)
        {
            // With no world or no game, taps do nothing.
            var game = world ? world.FieldGame : null; if (!game) return;
            if (game.Finished)
            {
                // The result panel replaces its action labels with retry and exit choices so the
                // same button positions can provide clear results-screen choices.
                if (index == 0)
                {
                    // Retry reopens the panel for the current job only after its cooldown ends:
                    // Work maps to Ramen, Weed to Weed, and any other job to Boss. Index 3 does
                    // nothing here.
                    var job = ChiikawaIdleState.Instance.CurrentJob;
                    if (ChiikawaIdleState.Instance.ActivityCooldownSecondsLeft(job) > 0) return;
                    ChiikawaIdleUI.Instance.OpenPanel(job == JobKind.Work ? "Ramen" : job == JobKind.Weed ? "Weed" : "Boss");
                }
                else if (index == 1) Exit();
                else if (index == 2) ChiikawaIdleUI.Instance.OpenPanel("Home");
                return;
            }
            // Bounds-checked against ActionLabels and gated by CanAct, so a disabled or hidden
            // button index never reaches Act.
            if (index < game.ActionLabels.Length && !game.UsesHold(index) && game.CanAct(index)) game.Act(index);
        }
        private void Hold(int index, bool held)
        {
            var game = world ? world.FieldGame : null;
            // Forwards both press and release for hold actions, but nothing once the game has
            // finished.
            if (game && !game.Finished && index < game.ActionLabels.Length && game.UsesHold(index)) world.HoldFieldAction(index, held, true);
        }
        private void Exit()
        {
            // Closing through the UI is preferred, and only without a UI instance does it end the
            // field game directly with false.
            if (ChiikawaIdleUI.Instance) ChiikawaIdleUI.Instance.ClosePanel();
            else if (world) world.EndFieldGame(false);
        }

        private void Update() { if (surface && surface.activeSelf) Refresh(); }
        private void Refresh()
        {
            // Hides the canvas whenever the world or game disappears.
            var game = world ? world.FieldGame : null; if (!game) { Hide(); return; }
            controlsRoot.sizeDelta = new Vector2(1400, game is ChiikawaWeedFieldGame && !game.Finished ? 76 : 146);
            title.text = game.Title;
            instructions.text = game.Instructions;
            // When finished, the status line shows the first line of Result, while the details box
            // gets the whole Result plus Detail.
            status.text = game.Finished ? game.Result.Split('\n')[0] : game.Status;
            // Rounds up after clamping at zero, so 4.2 seconds shows 5 and a negative time shows
            // 0.
            timer.text = game.Finished ? "플레이 결과" : Mathf.CeilToInt(Mathf.Max(0f, game.TimeRemaining)) + "초 남음";
            detail.text = game.Finished ? game.Result + "\n" + game.Detail : game.Detail;
            earned.text = "획득  돈 +" + ChiikawaBalance.Format(game.EarnedMoney) + " · 경험치 +" + ChiikawaBalance.Format(game.EarnedExperience) + "\n지식 +" + ChiikawaBalance.Format(game.EarnedKnowledge) + " · 자격증 보상 +" + ChiikawaIdleState.Instance.RewardBonus(ChiikawaIdleState.Instance.CurrentJob);
            resultCard.gameObject.SetActive(game.Finished);
            if (game.Finished)
            {
                var state = ChiikawaIdleState.Instance; var job = state.CurrentJob;
                resultTitle.text = "활동 완료 · 이번에 모은 보상";
                // The card description takes only the first line of Status.
                resultDescription.text = game.Status.Split('\n')[0];
                resultMoney.text = "+" + ChiikawaBalance.Format(game.EarnedMoney) + "원";
                resultExperience.text = "+" + ChiikawaBalance.Format(game.EarnedExperience);
                resultKnowledge.text = "+" + ChiikawaBalance.Format(game.EarnedKnowledge);
                resultCertificate.text = ChiikawaBalance.JobName(job) + " " + ChiikawaBalance.GradeLabel(state.CertificateGrade(job)) +
                    "  ·  자격증 추가 보상 +" + state.RewardBonus(job);
            }
            var ramen = game as ChiikawaRamenFieldGame;
            // Timing mode needs a Ramen game whose timing is active and unfinished; otherwise the
            // bar shows Progress.
            bool timingActive = ramen && ramen.TimingActive && !game.Finished;
            // Clamped so the fill never grows past the 1358 px track.
            float visibleProgress = Mathf.Clamp01(timingActive ? ramen.TimingProgress : game.Progress);
            fill.rectTransform.sizeDelta = new Vector2(1358 * visibleProgress, 17);
            double cooldown = ChiikawaIdleState.Instance.ActivityCooldownSecondsLeft(ChiikawaIdleState.Instance.CurrentJob);
            // Rounded up for the mm:ss label, so 75.3 seconds shows 01:16.
            int cooldownSeconds = (int)Math.Ceiling(cooldown);
            string retry = cooldown > 0 ? "재도전 " + (cooldownSeconds / 60).ToString("00") + ":" + (cooldownSeconds % 60).ToString("00") : "다시 도전";
            // The three result labels match Click's indices: 0 retry, 1 exit, 2 home.
            var labels = game.Finished ? new[] { retry, "자유 활동으로", "홈으로" } : game.ActionLabels;
            for (int i = 0; i < 4; i++)
            {
                actions[i].gameObject.SetActive(i < labels.Length);
                if (i < labels.Length)
                {
                    string label = labels[i];
                    // Strip any key-number prefixes from the label and number the buttons by position.
                    for (int key = 1; key <= 4; key++) label = label.Replace("[" + key + "]", "").Trim();
                    actionText[i].text = (game.Finished ? "" : "[" + (i + 1) + "] ") + label;
                    // On results, only retry is disabled, and only while a cooldown remains.
                    actions[i].interactable = game.Finished ? (i != 0 || cooldown <= 0) : game.CanAct(i);
                }
            }
            timingZone.gameObject.SetActive(timingActive);
            timingPerfect.gameObject.SetActive(timingActive);
            timingNeedle.gameObject.SetActive(timingActive);
            if (timingActive)
            {
                timingZone.rectTransform.anchoredPosition = new Vector2(1358 * ramen.TimingGoodStart, 0);
                timingZone.rectTransform.sizeDelta = new Vector2(1358 * (ramen.TimingGoodEnd - ramen.TimingGoodStart), 17);
                timingPerfect.rectTransform.anchoredPosition = new Vector2(1358 * ramen.TimingPerfectStart, 0);
                timingPerfect.rectTransform.sizeDelta = new Vector2(1358 * (ramen.TimingPerfectEnd - ramen.TimingPerfectStart), 17);
                // Centres the 5 px needle on the progress point and clamps it to 0..1353 so it
                // stays on the track; progress 0.7 gives 950.6 − 2.5 = 948.1.
                timingNeedle.rectTransform.anchoredPosition = new Vector2(Mathf.Clamp(1358 * visibleProgress - 2.5f, 0, 1353), 5);
            }
            bool capturable = timingActive && visibleProgress >= ramen.TimingGoodStart && visibleProgress <= ramen.TimingGoodEnd;
            bool perfectCapturable = timingActive && visibleProgress >= ramen.TimingPerfectStart && visibleProgress <= ramen.TimingPerfectEnd;
            // Gold inside the perfect range, green inside the good range, pink elsewhere; perfect
            // wins when both ranges match.
            fill.color = timingActive ? (perfectCapturable ? new Color(1f, .81f, .3f) : (capturable ? Green : Pink)) : Green;
        }
        /// <summary>
        /// The runtime font, sprite and texture are not freed with this component, so it destroys
        /// them here.
        /// </summary>
        private void OnDestroy() { if (font) Destroy(font); if (rounded) Destroy(rounded); if (cornerTexture) Destroy(cornerTexture); }
    }
}
