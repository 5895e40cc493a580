/*
 * Runs a timed ramen-stand minigame on the ChiikawaFieldGame base. Each customer's order moves
 * through a stage machine: boil noodles, pour broth, place a topping, serve, driven by the four
 * action indices passed to Act. Two bouncing timing gauges decide whether a boil or pour lands in
 * the good window and whether it earns two or three stars. Serving turns the weaker score, minus
 * mistakes, into the bowl's rating and a reward. Tick feeds time to Advance in slices of at most
 * 0.1 seconds, draining patience, moving the active gauge and ending the shift at 70 seconds.
 * Begin must run first: it builds the cart once, and End only hides it for reuse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ChiikawaAdventure
{
    // A full ramen-stand shift: guests choose a topping, rhythm-time the boiling
    // noodles and complete broth pour, then assemble the exact bowl. Good control
    // of perfect boiling, perfect stock and correct toppings creates three stars.
    public sealed class ChiikawaRamenFieldGame : ChiikawaFieldGame
    {
        /// <summary>
        /// Declaration order matters here: UpdateVisuals compares stages with &gt;=, so every stage
        /// from NoodlesReady onward shows noodles in the bowl, from BrothReady shows soup, and from
        /// ToppingReady shows the chosen topping.
        /// </summary>
        public enum CookingStage
        {
            Ready,
            Boiling,
            NoodlesReady,
            PouringBroth,
            BrothReady,
            ToppingReady,
            Serving
        }

        /// <summary>
        /// Speech-bubble state for one waiting guest. Entries in guestOrders line up by index with
        /// the transforms in guests, and NextCustomer rewrites Topping and QueuePosition each time
        /// the queue rotates.
        /// </summary>
        private sealed class GuestOrder
        {
            public RectTransform Root;
            public Text Label;
            public Image Backing;
            public int Topping;
            public int QueuePosition;
            /// <summary>
            /// Holds one pictogram object per topping index. UpdateOrderBubbles activates only the
            /// one whose index equals Topping.
            /// </summary>
            public readonly GameObject[] Icons = new GameObject[ToppingCount];
        }

        public const float ShiftSeconds = 70f;
        public const float NoodleSeconds = 4f;
        /// <summary>
        /// Gauge values from 0.60 to 0.90 inclusive count as good for both the boil and the broth.
        /// GoodBoilEnd is also reused as the serve animation length in seconds and as the Progress
        /// value during ToppingReady.
        /// </summary>
        public const float GoodBoilStart = 0.60f;
        public const float GoodBoilEnd = 0.90f;
        public const int ToppingCount = 3;
        /// <summary>
        /// Speeds are in gauge units per second, so one full sweep of the 0–1 track takes between 2
        /// seconds (at 0.50) and about 3.1 seconds (at 0.32).
        /// </summary>
        public const float MinimumTimingSpeed = 0.32f;
        public const float MaximumTimingSpeed = 0.50f;
        /// <summary>
        /// Orders repeat this nine-entry cycle, in which each topping appears three times. OrderAt
        /// wraps any order number into it.
        /// </summary>
        private static readonly int[] OrderPattern = { 0, 1, 2, 1, 0, 2, 2, 0, 1 };
        /// <summary>
        /// Gives the x positions of the egg, chashu and nori trays, indexed by topping number. This
        /// lets the selection halo sit at TrayPositions[SelectedTopping].
        /// </summary>
        private static readonly float[] TrayPositions = { 1.45f, 2.15f, 2.85f };

        private float elapsed;
        /// <summary>
        /// Raw gauge values for the two timing phases. AdvanceTiming keeps them within 0..1, and
        /// NextCustomer zeroes them.
        /// </summary>
        private float boiling;
        private float pouring;
        /// <summary>
        /// Seconds during which both CanAct and Act refuse input. Each action sets it, and Advance
        /// drains it toward 0.
        /// </summary>
        private float actionCooldown;
        /// <summary>
        /// Counts down from GoodBoilEnd while the bowl slides to the guest. When it reaches zero,
        /// Advance calls NextCustomer.
        /// </summary>
        private float serving;
        private float patienceLimit;
        private float boilSpeed;
        private float brothSpeed;
        private int orderNumber;
        /// <summary>
        /// Each starts at 1 in NextCustomer and becomes 2 or 3 when a press lands in the good
        /// window.
        /// </summary>
        private int boilStars;
        private int brothStars;
        /// <summary>
        /// Counts wrong presses and post-placement topping swaps for the current customer only.
        /// Each one takes a star off the served bowl.
        /// </summary>
        private int orderMistakes;
        /// <summary>
        /// Holds +1 or -1. AdvanceTiming flips it each time the needle reaches an end of the track.
        /// </summary>
        private int boilDirection;
        private int brothDirection;
        /// <summary>
        /// Seeded in Begin. It drives every gauge start point, start direction and speed.
        /// </summary>
        private System.Random timingRandom;
        /// <summary>
        /// Gates CanAct, Act, Tick and LateUpdate until Begin has run. End clears it so a later
        /// Begin can set up a fresh shift.
        /// </summary>
        private bool begun;
        private Transform bowl;
        private Transform noodlesInBowl;
        private Transform soupInBowl;
        private Transform eggInBowl;
        private Transform porkInBowl;
        private Transform noriInBowl;
        private Transform potNoodles;
        private Transform gaugeNeedle;
        private Transform brothGaugeNeedle;
        private Transform toppingHalo;
        private Font orderFont;
        private Sprite bubbleSprite;
        private Sprite roundSprite;
        private TextMesh queueLabel;
        private TextMesh scoreLabel;
        private Material wood, lightWood, red, white, dark, broth, noodle, green, pork, nori, steel, pink;
        private readonly List<Transform> steam = new List<Transform>();
        private readonly List<Transform> guests = new List<Transform>();
        private readonly List<GuestOrder> guestOrders = new List<GuestOrder>();
        /// <summary>
        /// The bowl's resting spot on the counter. NextCustomer restores it, and the serve slide
        /// starts from it.
        /// </summary>
        private Vector3 bowlHome = new Vector3(0.42f, 1.14f, 0.02f);

        public CookingStage Stage { get; private set; } = CookingStage.Ready;
        public string Feedback { get; private set; } = "손님의 주문을 확인하고 면을 삶아 주세요.";
        public int OrderTopping { get; private set; }
        public int SelectedTopping { get; private set; }
        public int OrdersCompleted { get; private set; }
        public int MissedCustomers { get; private set; }
        public int Combo { get; private set; }
        public int BestCombo { get; private set; }
        public int LastStars { get; private set; }
        public int TotalStars { get; private set; }
        public int BurnedNoodles { get; private set; }
        public float CustomerPatience { get; private set; }
        public float BoilProgress { get { return Mathf.Clamp01(boiling); } }
        public float BrothProgress { get { return Mathf.Clamp01(pouring); } }
        public bool TimingActive { get { return Stage == CookingStage.Boiling || Stage == CookingStage.PouringBroth; } }
        /// <summary>
        /// One shared value lets the HUD show whichever gauge is running. Outside the broth phase
        /// it reports the boil gauge.
        /// </summary>
        public float TimingProgress { get { return Stage == CookingStage.PouringBroth ? BrothProgress : BoilProgress; } }
        public float TimingGoodStart { get { return GoodBoilStart; } }
        public float TimingGoodEnd { get { return GoodBoilEnd; } }
        /// <summary>
        /// The perfect band, 0.70–0.82, lies inside the good band. A press here gives three stars
        /// through TimingStars; anywhere else in the good band gives two.
        /// </summary>
        public float TimingPerfectStart { get { return 0.70f; } }
        public float TimingPerfectEnd { get { return 0.82f; } }
        public string CurrentOrderText { get { return ToppingName(OrderTopping) + " 라멘"; } }
        public int GuestOrderCount { get { return guestOrders.Count; } }
        /// <summary>
        /// An out-of-range index returns -1 here, and an empty string from GuestOrderText, rather
        /// than throwing.
        /// </summary>
        public int GuestOrderTopping(int index) { return index < 0 || index >= guestOrders.Count ? -1 : guestOrders[index].Topping; }
        public string GuestOrderText(int index) { return index < 0 || index >= guestOrders.Count ? "" : ToppingName(guestOrders[index].Topping) + " 라멘"; }

        public override bool AllowMovement { get { return false; } }
        public override float ViewDistance { get { return 13f; } }
        public override float ViewPitch { get { return 36f; } }
        public override string Title { get { return "라멘집 · 70초 교대 근무"; } }
        public override string Instructions { get { return "[1] 면 시작→다시 [1] 확정 · [2] 육수 시작→다시 [2] 확정 · [3] 계란/차슈/김 선택·올리기 · [4] 서빙. 왕복 게이지 초록 60~90%를 노려요!"; } }
        /// <summary>
        /// Gives a per-stage hint line. The gauge stages show the value rounded to a whole percent,
        /// so a progress of 0.734 reads 73%.
        /// </summary>
        public override string Status
        {
            get
            {
                if (Finished) return "교대 근무 완료";
                switch (Stage)
                {
                    case CookingStage.Ready: return "주문 확인 · 면을 삶을 준비";
                    case CookingStage.Boiling: return "면 삶기 " + Mathf.RoundToInt(BoilProgress * 100f) + "% · [1]로 초록 60~90%에 건져요";
                    case CookingStage.NoodlesReady: return "면 준비 완료 · [2]로 육수 게이지 시작";
                    case CookingStage.PouringBroth: return "육수 붓기 " + Mathf.RoundToInt(BrothProgress * 100f) + "% · 다시 [2]로 초록 60~90%에 확정해요";
                    case CookingStage.BrothReady: return "육수 완료 · 고른 토핑을 올려 주세요";
                    case CookingStage.ToppingReady: return "토핑 확인 · 주문이 맞으면 서빙해요";
                    default: return "따뜻한 라멘을 손님께 전하고 있어요";
                }
            }
        }
        /// <summary>
        /// Patience is rounded up, so 0.2 seconds left is shown as 1 second.
        /// </summary>
        public override string Detail
        {
            get
            {
                return "주문: " + ToppingName(OrderTopping) + " 라멘 · 선택: " + ToppingName(SelectedTopping) +
                    " · 대기 " + Mathf.CeilToInt(CustomerPatience) + "초\n완성 " + OrdersCompleted +
                    "그릇 · " + Combo + "콤보 · 최근 " + LastStars + "성 · " + Feedback;
            }
        }
        public override float TimeRemaining { get { return Mathf.Max(0f, ShiftSeconds - elapsed); } }
        /// <summary>
        /// A single 0..1 bar. It follows the live gauge while timing, then steps through 0.40,
        /// 0.75, 0.90 and 1 as the bowl advances; Ready reports 0.
        /// </summary>
        public override float Progress
        {
            get
            {
                if (TimingActive) return TimingProgress;
                if (Stage == CookingStage.Serving) return 1f;
                if (Stage == CookingStage.ToppingReady) return TimingGoodEnd;
                if (Stage == CookingStage.BrothReady) return 0.75f;
                if (Stage == CookingStage.NoodlesReady) return 0.40f;
                return 0f;
            }
        }
        /// <summary>
        /// Labels follow the four action indices. Their wording changes with the stage, so index 0
        /// reads as start or catch, and index 2 as select, place or swap.
        /// </summary>
        public override string[] ActionLabels
        {
            get
            {
                return new string[] {
                    Stage == CookingStage.Boiling ? "면 건지기" : Stage == CookingStage.Ready ? "면 삶기 시작" : "면 준비 완료",
                    Stage == CookingStage.PouringBroth ? "육수 양 확정" : "육수 붓기 시작",
                    Stage == CookingStage.BrothReady ? ToppingName(SelectedTopping) + " 올리기" : Stage == CookingStage.ToppingReady ? "토핑 바꾸기" : "토핑 선택: " + ToppingName(SelectedTopping),
                    "손님께 서빙"
                };
            }
        }

        /// <summary>
        /// base.Begin runs on every call, but the shift setup below runs only while begun is false.
        /// End clears that flag so another shift can start.
        /// </summary>
        public override void Begin(ChiikawaIdleWorld world, ChiikawaIdleState state, ChiikawaPlayer player)
        {
            base.Begin(world, state, player);
            if (begun) return;
            begun = true;
            // A new shift starts from a full clock and empty scores.
            elapsed = 0f; orderNumber = 0; Finished = false; Result = ""; OrdersCompleted = MissedCustomers = Combo = BestCombo = LastStars = TotalStars = BurnedNoodles = 0; EarnedMoney = EarnedExperience = EarnedKnowledge = 0;
            // Mixes the tick count with a Guid hash for the seed. unchecked lets the
            // multiplication wrap instead of throwing in a checked context.
            timingRandom = new System.Random(unchecked(System.Environment.TickCount * 31 + System.Guid.NewGuid().GetHashCode()));
            // The station sits 6.8 units along -z from WorkPosition. The camera focus is 0.65
            // above it and 0.25 further toward -z.
            transform.position = ChiikawaIdleWorld.WorkPosition + new Vector3(0f, 0f, -6.8f);
            Focus = transform.position + Vector3.up * 0.65f + new Vector3(0f, 0f, -0.25f);
            // Places the player on top of the chef step built in BuildStation. The step's centre
            // is at 0.18 with a height of 0.36, so its top is at 0.36, at the same z of 1.30.
            Teleport(transform.position + new Vector3(0f, 0.360f, 1.30f));
            if (Player)
            {
                // A 180-degree turn about Y faces the player toward -z, where the guests queue in
                // front of the cart.
                Player.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                if (Player.VisualRoot) Player.VisualRoot.rotation = Quaternion.Euler(0f, 180f, 0f);
            }
            // End only hides the station, so a later shift shows it again instead of building a
            // second one.
            if (guests.Count > 0) foreach (Transform child in transform) child.gameObject.SetActive(true);
            else BuildStation();
            // NextCustomer lays out the queue from guests, so the station must already exist here.
            // That is why building or reactivating comes first.
            NextCustomer();
            UpdateVisuals(0f);
        }

        /// <summary>
        /// Applies the same guard as Act, then a per-index stage check. Act itself still accepts
        /// index 1 or 3 in other stages and treats them as mistakes.
        /// </summary>
        public override bool CanAct(int index)
        {
            if (Finished || !begun || actionCooldown > 0f || Stage == CookingStage.Serving || index < 0 || index > 3) return false;
            switch (index)
            {
                case 0: return Stage == CookingStage.Ready || Stage == CookingStage.Boiling;
                case 1: return Stage == CookingStage.NoodlesReady || Stage == CookingStage.PouringBroth;
                case 2: return true;
                case 3: return Stage == CookingStage.ToppingReady;
            }
            return false;
        }
        /// <summary>
        /// Handles the four actions: index 0 boils, 1 pours, 2 selects or places a topping, and 3
        /// serves. Each press either advances the stage or calls Mistake, which costs patience and
        /// a star. The visuals are resynced at the end, except on the two early-return branches.
        /// </summary>
        public override void Act(int index)
        {
            if (Finished || !begun || actionCooldown > 0f || Stage == CookingStage.Serving || index < 0 || index > 3) return;
            if (index == 0)
            {
                if (Stage == CookingStage.Ready)
                {
                    Stage = CookingStage.Boiling;
                    // Starts the gauge at a random point and direction, so the player cannot
                    // memorise the timing.
                    StartTiming(ref boiling, ref boilDirection, ref boilSpeed);
                    // The short cooldown keeps a double tap from catching the gauge the instant it
                    // starts.
                    actionCooldown = 0.15f;
                    Feedback = "면 게이지는 왕복해요. 초록 60~90%에서 다시 [1]을 눌러요.";
                    Pose("work", 0.8f);
                }
                else if (Stage == CookingStage.Boiling)
                {
                    float value = BoilProgress;
                    // A miss throws the noodles away. It costs 2 seconds of patience and a star,
                    // and ResetNoodles returns to Ready so a fresh boil must be started.
                    if (!InGoodWindow(value))
                    {
                        BurnedNoodles++;
                        Mistake("면 타이밍이 빗나갔어요. 새 면으로 다시 초록 구간을 노려요.", 2f);
                        ResetNoodles();
                    }
                    else
                    {
                        // A catch at 0.75 gives 3 stars; one at 0.65 or 0.88 gives 2.
                        boilStars = TimingStars(value);
                        Stage = CookingStage.NoodlesReady;
                        actionCooldown = 0.55f;
                        Feedback = boilStars == 3
                            ? "완벽한 면 익힘! [2]로 육수를 시작해요."
                            : "면이 알맞게 익었어요. [2]로 육수를 시작해요.";
                        Pose("work", GoodBoilStart);
                    }
                }
            }
            else if (index == 1)
            {
                if (Stage == CookingStage.NoodlesReady)
                {
                    Stage = CookingStage.PouringBroth;
                    StartTiming(ref pouring, ref brothDirection, ref brothSpeed);
                    actionCooldown = 0.15f;
                    Feedback = "육수 게이지가 왕복해요! 초록 60~90%에서 다시 [2]로 확정해요.";
                    Pose("work", 0.75f);
                }
                else if (Stage == CookingStage.PouringBroth)
                {
                    // A bad pour keeps the noodles: the stage drops back to NoodlesReady and the
                    // gauge is zeroed, so the next [2] press restarts the broth gauge.
                    if (!InGoodWindow(BrothProgress))
                    {
                        Mistake("육수 양이 맞지 않아요. 삶은 면은 그대로 두고 [2]로 다시 맞춰요.", 1.5f);
                        Stage = CookingStage.NoodlesReady;
                        pouring = 0f;
                        actionCooldown = 0.35f;
                    }
                    else
                    {
                        brothStars = TimingStars(BrothProgress);
                        Stage = CookingStage.BrothReady;
                        actionCooldown = 0.45f;
                        Pose("work", 0.65f);
                        Feedback = (brothStars == 3 ? "육수도 완벽해요! " : "육수 양이 알맞아요. ") + ToppingName(SelectedTopping) + " 토핑을 [3]으로 올려요.";
                    }
                }
                else
                {
                    // Reached from Ready, Boiling, BrothReady or ToppingReady, since Serving is
                    // refused above. It returns before UpdateVisuals because only the feedback and
                    // patience changed.
                    Mistake("면을 먼저 건져야 육수를 부을 수 있어요.", 2f);
                    return;
                }
            }
            else if (index == 2)
            {
                // In BrothReady this press places the current selection. In every other stage it
                // cycles the selection 0→1→2→0.
                if (Stage == CookingStage.BrothReady)
                {
                    Stage = CookingStage.ToppingReady;
                    actionCooldown = 0.45f;
                    Pose("work", 0.5f);
                    Feedback = "주문은 " + ToppingName(OrderTopping) + "! 토핑이 맞으면 [4]로 서빙해요.";
                }
                else
                {
                    SelectedTopping = (SelectedTopping + 1) % ToppingCount;
                    actionCooldown = 0.18f;
                    // Swapping after the topping is placed costs 1.5 seconds of patience and a
                    // star. Cycling before placement is free.
                    if (Stage == CookingStage.ToppingReady) { orderMistakes++; CustomerPatience = Mathf.Max(0f, CustomerPatience - 1.5f); Feedback = "토핑을 교체했어요. 손님이 조금 더 기다렸어요."; }
                    else Feedback = ToppingName(SelectedTopping) + " 토핑을 골랐어요. 육수를 부은 뒤 [3]으로 올려요.";
                }
            }
            else
            {
                if (Stage != CookingStage.ToppingReady)
                {
                    Mistake("면, 육수, 토핑을 모두 준비한 뒤 서빙해요.", 2f);
                    return;
                }
                // A wrong topping loses the customer: no stars, no award, and the combo resets.
                if (SelectedTopping != OrderTopping)
                {
                    MissedCustomers++;
                    Combo = 0;
                    Feedback = "주문과 토핑이 달랐어요. 다음 손님의 주문을 확인해요.";
                    NextCustomer();
                    actionCooldown = 0.8f;
                }
                else
                {
                    // The rating is the weaker timing score minus mistakes, kept within 1..3. Boil
                    // 3, broth 2 and one swap give 2 − 1 = 1. Boil 3, broth 3 and no mistakes give
                    // 3. Four mistakes still give 1.
                    LastStars = Mathf.Clamp(Mathf.Min(boilStars, brothStars) - orderMistakes, 1, 3);
                    Combo++;
                    BestCombo = Mathf.Max(BestCombo, Combo);
                    OrdersCompleted++;
                    TotalStars += LastStars;
                    // The reward multiplier by rating is 1.25 for three stars, 1.0 for two and 0.8
                    // for one.
                    Award(JobKind.Work, LastStars == 3 ? 1.25 : LastStars == 2 ? 1.0 : 0.8);
                    // The Serving stage blocks all input for GoodBoilEnd (0.9) seconds while the
                    // bowl slides out. Patience is frozen during this time.
                    Stage = CookingStage.Serving;
                    serving = GoodBoilEnd;
                    actionCooldown = GoodBoilEnd;
                    Pose("serve", GoodBoilEnd);
                    Feedback = LastStars + "성 라멘 완성! " + Combo + "콤보예요.";
                }
            }
            UpdateVisuals(0f);
        }

        /// <summary>
        /// Ignores zero, negative, NaN and infinite deltas. Time past the shift end is dropped. The
        /// rest is fed to Advance in steps of at most 0.1 seconds, so a 0.25-second frame runs as
        /// 0.1, 0.1 and 0.05, and gauge bounces or timeouts are not skipped.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (!begun || Finished || deltaTime <= 0f || float.IsNaN(deltaTime) || float.IsInfinity(deltaTime)) return;
            // Checked before stepping. If this frame covers the rest of the shift, CompleteShift
            // still runs even if float rounding leaves elapsed a hair short of 70.
            bool reachedEnd = deltaTime >= TimeRemaining;
            float remaining = Mathf.Min(deltaTime, TimeRemaining);
            while (remaining > 1.0e-5f && !Finished)
            {
                float step = Mathf.Min(0.1f, remaining);
                Advance(step);
                remaining -= step;
            }
            if (reachedEnd && !Finished) CompleteShift();
        }

        /// <summary>
        /// Advances one slice of game time. Patience drains only outside Serving. When it hits
        /// zero, the customer is counted as missed and the combo resets. The next order then
        /// starts, discarding any half-made bowl.
        /// </summary>
        private void Advance(float dt)
        {
            elapsed += dt;
            actionCooldown = Mathf.Max(0f, actionCooldown - dt);
            if (Stage == CookingStage.Serving)
            {
                serving = Mathf.Max(0f, serving - dt);
                // The next customer arrives on the same step in which the serve countdown ends.
                if (serving <= 0f) NextCustomer();
            }
            else
            {
                CustomerPatience = Mathf.Max(0f, CustomerPatience - dt);
                if (Stage == CookingStage.Boiling) AdvanceTiming(ref boiling, ref boilDirection, ref boilSpeed, dt);
                else if (Stage == CookingStage.PouringBroth) AdvanceTiming(ref pouring, ref brothDirection, ref brothSpeed, dt);
                if (CustomerPatience <= 0f)
                {
                    MissedCustomers++;
                    Combo = 0;
                    Feedback = "손님이 오래 기다려 떠났어요. 다음 주문을 준비해요.";
                    NextCustomer();
                    actionCooldown = 0.8f;
                }
            }
            UpdateVisuals(dt);
            // A small tolerance lets a step that lands within 0.0001 of the shift end finish the
            // shift.
            if (TimeRemaining <= 0.0001f) CompleteShift();
        }
        /// <summary>
        /// Does nothing if already finished. It pins elapsed to ShiftSeconds so TimeRemaining reads
        /// exactly 0, then passes a summary to Finish. Rewards were already granted per bowl
        /// through Award.
        /// </summary>
        private void CompleteShift()
        {
            if (Finished) return;
            elapsed = ShiftSeconds;
            Finish("교대 완료! " + OrdersCompleted + "그릇 · 최고 " + BestCombo + "콤보 · 총 " + TotalStars + "별\n놓친 손님 " + MissedCustomers + "명 · 보상은 완성한 그릇마다 지급했어요.");
        }

        /// <summary>
        /// Resets all per-order state, draws the next order from the pattern, refills patience and
        /// rotates the guest queue. OrderTopping uses orderNumber before the increment, so the
        /// first shift order is OrderPattern[0].
        /// </summary>
        private void NextCustomer()
        {
            Stage = CookingStage.Ready;
            boiling = pouring = 0f;
            serving = 0f;
            SelectedTopping = 0;
            orderMistakes = 0;
            boilStars = brothStars = 1;
            OrderTopping = OrderAt(orderNumber);
            orderNumber++;
            // Patience starts at 23 seconds and drops 0.35 per completed bowl, with a floor of 17.
            // After 10 bowls it is 19.5; from 18 bowls on (23 − 6.3 = 16.7), it stays at 17.
            patienceLimit = Mathf.Max(17f, 23f - OrdersCompleted * 0.35f);
            CustomerPatience = patienceLimit;
            if (bowl) bowl.localPosition = bowlHome;
            for (int i = 0; i < guests.Count; i++)
            {
                // Rotates which guest stands in front. With three guests and orderNumber now 2, (2
                // − 1) % 3 = 1, so guest 1 gets queue 0 (front), guest 2 gets 1 and guest 0 gets
                // 2. Each new order passes the front role to the next index.
                int queue = (i - ((orderNumber - 1) % guests.Count) + guests.Count) % guests.Count;
                bool front = queue == 0;
                // The front guest stands at x 2.4, z −3.25. Queue positions 1 and 2 stand at x
                // −2.4 and x 0, slightly further back and turned 10 degrees.
                guests[i].localPosition = front ? new Vector3(2.4f, 0f, -3.25f) : new Vector3(-2.4f + (queue - 1) * 2.4f, 0f, -3.55f);
                guests[i].localRotation = Quaternion.Euler(0f, front ? 180f : 170f, 0f);
                guests[i].localScale = Vector3.one * (front ? 0.93f : 0.72f);
                // Queue 0 reads OrderAt(orderNumber − 1), the index OrderTopping just used. The
                // front bubble therefore shows the current order, and the others preview the next
                // ones in the pattern.
                guestOrders[i].Topping = OrderAt(orderNumber - 1 + queue);
                guestOrders[i].QueuePosition = queue;
            }
            UpdateOrderBubbles();
        }
        /// <summary>
        /// orderNumber starts at 0 and only grows, so the modulo keeps the index within the
        /// nine-entry pattern.
        /// </summary>
        private static int OrderAt(int index) { return OrderPattern[index % OrderPattern.Length]; }
        /// <summary>
        /// Both ends are inclusive, so exactly 0.60 or 0.90 counts as good.
        /// </summary>
        private bool InGoodWindow(float value) { return value >= TimingGoodStart && value <= TimingGoodEnd; }
        /// <summary>
        /// Called only for values already inside the good window, so the result is 2 or 3.
        /// </summary>
        private int TimingStars(float value) { return value >= TimingPerfectStart && value <= TimingPerfectEnd ? 3 : 2; }
        /// <summary>
        /// Picks a uniform random speed between 0.32 and 0.50 units per second.
        /// </summary>
        private float NextTimingSpeed() { return Mathf.Lerp(MinimumTimingSpeed, MaximumTimingSpeed, (float)timingRandom.NextDouble()); }

        /// <summary>
        /// Start values fall between 0.08 and 0.92, so a gauge never begins pinned at an end. Start
        /// direction is a coin flip.
        /// </summary>
        private void StartTiming(ref float value, ref int direction, ref float speed)
        {
            value = Mathf.Lerp(0.08f, 0.92f, (float)timingRandom.NextDouble());
            direction = timingRandom.Next(2) == 0 ? -1 : 1;
            speed = NextTimingSpeed();
        }

        /// <summary>
        /// Moves the needle for dt seconds, bouncing off 0 and 1 and re-rolling the speed at each
        /// bounce. Value 0.9, direction +1, speed 0.4, dt 0.1: reaching 1 would take 0.25 s, so the
        /// value becomes 0.94. From 0.98 it reaches 1 after 0.05 s, reverses, and spends the
        /// remaining 0.05 s moving down at the new speed.
        /// </summary>
        private void AdvanceTiming(ref float value, ref int direction, ref float speed, float dt)
        {
            float remaining = dt;
            while (remaining > 0.000001f)
            {
                float distance = direction > 0 ? 1f - value : value;
                float time = distance / speed;
                if (remaining < time) { value += direction * speed * remaining; break; }
                // Snaps exactly to the end before reversing, so the leftover time starts from a
                // clean boundary.
                value = direction > 0 ? 1f : 0f;
                remaining -= Mathf.Max(0f, time);
                direction = -direction;
                speed = NextTimingSpeed();
            }
            value = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Sends the order back to Ready with empty gauges. SelectedTopping and the mistake count
        /// are kept.
        /// </summary>
        private void ResetNoodles() { Stage = CookingStage.Ready; boiling = pouring = 0f; actionCooldown = 0.45f; }
        /// <summary>
        /// Callers may overwrite the 0.25-second cooldown afterwards, as the broth miss (0.35) and
        /// ResetNoodles (0.45) do.
        /// </summary>
        private void Mistake(string message, float patienceCost) { orderMistakes++; CustomerPatience = Mathf.Max(0f, CustomerPatience - patienceCost); Feedback = message; actionCooldown = 0.25f; }
        /// <summary>
        /// Maps 0, 1 and 2 to egg, chashu and nori. Any other value yields the no-topping text.
        /// </summary>
        public static string ToppingName(int value)
        {
            if (value == 0) return "계란";
            if (value == 1) return "차슈";
            if (value == 2) return "김";
            return "토핑 없음";
        }

        /// <summary>
        /// Creates every scene object as a child of this transform: materials, font, sprites, cart,
        /// both gauges, bowl, trays, labels and three guests with bubbles. End hides these children
        /// and Begin reactivates them, so this runs once per component.
        /// </summary>
        private void BuildStation()
        {
            wood = Fabric("Ramen cart walnut", new Color(0.54f, 0.31f, 0.19f), 0.18f, 0f);
            lightWood = Fabric("Ramen cart honey wood", new Color(0.84f, 0.63f, 0.37f), 0.18f, 0f);
            red = Fabric("Warm ramen stall red", new Color(0.87f, 0.39f, 0.36f), 0.18f, 0f);
            white = Fabric("Glazed ramen porcelain", new Color(1f, 0.98f, 0.90f), 0.40f, 0f);
            dark = Fabric("Charcoal", new Color(0.20f, 0.19f, 0.17f), 0.18f, 0f);
            broth = Fabric("Golden miso broth", new Color(0.94f, 0.61f, 0.24f), 0.65f, 0f);
            noodle = Fabric("Wheat ramen noodles", new Color(1f, 0.86f, 0.43f), 0.18f, 0f);
            green = Fabric("Fresh scallions", new Color(0.38f, 0.65f, 0.32f), 0.18f, 0f);
            pork = Fabric("Roasted pork topping", new Color(0.74f, 0.37f, 0.28f), 0.18f, 0f);
            steel = Fabric("Cooking pot steel", new Color(0.57f, 0.65f, 0.65f), 0.40f, 0.55f);
            nori = Fabric("Crisp dark seaweed topping", new Color(0.13f, 0.27f, 0.16f), 0.12f, 0f);
            pink = Fabric("Pink order pad", new Color(0.98f, 0.68f, 0.71f), 0.18f, 0f);
            // Lists Hangul-capable OS fonts first, so the Korean order text renders, with Arial as
            // the last fallback.
            orderFont = Own(Font.CreateDynamicFontFromOSFont(new[] { "Malgun Gothic", "맑은 고딕", "Noto Sans CJK KR", "Arial" }, 64));
            bubbleSprite = MakeUISprite(false);
            roundSprite = MakeUISprite(true);

            // Hollow ramen cart: no counter wall crossing slot, so the avatar sits in it.
            Box(transform, "Cooking cart work surface", new Vector3(0f, 1.05f, 0f), new Vector3(6.6f, 0.18f, 1.6f), lightWood);
            Box(transform, "Red cart front", new Vector3(0f, 0.60f, -0.69f), new Vector3(5.8f, 0.81f, 0.15f), red);
            Box(transform, "Chef wooden step", new Vector3(0f, 0.18f, 1.30f), new Vector3(1.8f, 0.36f, 0.7f), wood);
            // The nested loops place the four legs and wheels at the corners (±2.65, ±0.57). Each
            // wheel cylinder is rotated 90 degrees about Z to stand on its edge.
            for (int side = -1; side <= 1; side += 2)
            {
                for (int back = -1; back <= 1; back += 2)
                {
                    Box(transform, "Wooden cart leg", new Vector3(side * 2.65f, 0.54f, back * 0.57f), new Vector3(0.17f, 0.97f, 0.17f), wood);
                    Primitive(transform, "Cart wheel", new Vector3(side * 2.65f, 0.18f, back * 0.57f), new Vector3(0.35f, 0.11f, 0.35f), dark, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                }
            }
            for (int side = -1; side <= 1; side += 2)
                Box(transform, "Order banner upright", new Vector3(side * 3.15f, 1.9f, 0.62f), new Vector3(0.12f, 3.8f, 0.12f), wood);
            Box(transform, "Ramen sign backing", new Vector3(0f, 3.75f, 0.62f), new Vector3(6.5f, 0.7f, 0.14f), red);
            Marker("RAMEN  SHIFT", new Vector3(0f, 3.79f, 0.48f), white.color, 0.23f);

            // Noodle pot.
            Transform boilStation = Group(transform, "Boiling station", new Vector3(-1.65f, 1.14f, 0f));
            Lathe(boilStation, "Hollow stock pot", new[] { new Vector2(0.37f, 0f), new Vector2(0.52f, 0.08f), new Vector2(0.53f, 0.55f), new Vector2(0.49f, 0.59f), new Vector2(0.46f, 0.54f), new Vector2(0.46f, 0.08f) }, steel);
            for (int side = -1; side <= 1; side += 2)
                Box(boilStation, "Pot handle", new Vector3(side * 0.6f, 0.35f, 0f), new Vector3(0.22f, 0.11f, 0.15f), dark);
            Sphere(boilStation, "Simmering water", new Vector3(0f, 0.45f, 0f), new Vector3(0.91f, 0.025f, 0.91f), broth);
            potNoodles = Group(boilStation, "Noodles cooking in pot", Vector3.up * 0.475f);
            MakeNoodles(potNoodles, 0.38f);
            for (int i = 0; i < 6; i++)
                steam.Add(Sphere(boilStation, "Warm curling steam", new Vector3(0f, 0.6f, 0f), Vector3.one * 0.11f, white).transform);

            // A physical side gauge: the needle moving into the green is the cue.
            Transform gauge = Group(transform, "Physical boil timing gauge", new Vector3(-2.65f, 1.6f, -0.12f));
            // The track is centred at x 1 and 2.05 wide. Needle positions of progress × 2 (0..2)
            // therefore run end to end along it.
            Box(gauge, "Timing gauge dark track", new Vector3(1f, 0f, 0f), new Vector3(2.05f, 0.15f, 0.10f), dark);
            // Spans x 1.2 to 1.8, which is progress 0.60 to 0.90 at the ×2 track scale.
            Box(gauge, "Good cooking window", new Vector3(1.5f, 0f, -0.065f), new Vector3(.6f, 0.14f, 0.035f), green);
            // The centre 0.70 + 0.82 = 1.52 is the band's midpoint (0.76) times 2, and the width
            // is 0.12 × 2 = 0.24 in track units.
            Box(gauge, "Perfect noodle window", new Vector3(TimingPerfectStart + TimingPerfectEnd, 0f, -0.09f), new Vector3((TimingPerfectEnd - TimingPerfectStart) * 2f, 0.14f, 0.025f), broth);
            gaugeNeedle = Box(gauge, "Moving boiling indicator", Vector3.zero, new Vector3(0.055f, 0.25f, 0.06f), white).transform;
            Marker("BOIL  /  GREEN = GOOD", new Vector3(-1.65f, 1.90f, -0.18f), dark.color, 0.105f);

            // A separately physical broth gauge beside the cart.
            Transform brothGauge = Group(transform, "Physical broth timing gauge", new Vector3(0.1f, 1.6f, -0.12f));
            Box(brothGauge, "Broth timing dark track", new Vector3(1f, 0f, 0f), new Vector3(2.05f, 0.15f, 0.10f), dark);
            // Computed from the constants with the same ×2 scale, so it spans x 1.2 to 1.8.
            Box(brothGauge, "Good broth window", new Vector3(TimingGoodStart + TimingGoodEnd, 0f, -0.065f), new Vector3((TimingGoodEnd - TimingGoodStart) * 2f, 0.14f, 0.035f), green);
            Box(brothGauge, "Perfect broth window", new Vector3(TimingPerfectStart + TimingPerfectEnd, 0f, -0.09f), new Vector3((TimingPerfectEnd - TimingPerfectStart) * 2f, 0.14f, 0.025f), broth);
            brothGaugeNeedle = Box(brothGauge, "Moving broth indicator", Vector3.zero, new Vector3(0.055f, 0.25f, 0.06f), white).transform;
            Marker("BROTH  /  GREEN = GOOD", new Vector3(1.10f, 1.90f, -0.18f), dark.color, 0.105f);

            // Correctly sized, physical bowl and toppings.
            bowl = Group(transform, "Player's ramen bowl", bowlHome);
            Lathe(bowl, "Handmade ramen bowl", new[] { new Vector2(0.20f, 0f), new Vector2(0.30f, 0.04f), new Vector2(0.51f, 0.26f), new Vector2(0.54f, 0.34f), new Vector2(0.48f, 0.35f), new Vector2(0.44f, 0.25f), new Vector2(0.25f, 0.07f) }, white);
            soupInBowl = Sphere(bowl, "Miso broth in bowl", new Vector3(0f, 0.26f, 0f), new Vector3(0.89f, 0.025f, 0.89f), broth).transform;
            noodlesInBowl = Group(bowl, "Cooked noodle serving", Vector3.up * 0.285f);
            MakeNoodles(noodlesInBowl, 0.36f);
            // All three toppings are built in the bowl once. UpdateVisuals shows only the selected
            // one after placement.
            eggInBowl = Group(bowl, "Egg topping", new Vector3(-0.17f, 0.32f, -0.07f));
            MakeEgg(eggInBowl, 1f);
            porkInBowl = Group(bowl, "Chashu topping", new Vector3(0.05f, 0.32f, -0.02f));
            MakePork(porkInBowl, 1f);
            noriInBowl = Group(bowl, "Nori topping", new Vector3(0.13f, 0.34f, 0.08f));
            MakeNori(noriInBowl, 1f);
            // Scatters five scallion pieces on a 0.07-radius ring around (0.16, 0.18), stepping 2
            // radians each.
            for (int i = 0; i < 5; i++)
                Sphere(bowl, "Green onion garnish", new Vector3(0.16f + Mathf.Sin(i * 2f) * 0.07f, 0.31f, 0.18f + Mathf.Cos(i * 2f) * 0.07f), new Vector3(0.08f, 0.018f, 0.04f), green);

            // Labeled topping stations, plus a highlight showing the selected one.
            Transform eggTray = Group(transform, "Egg preparation tray", new Vector3(TrayPositions[0], 1.15f, 0.05f));
            Box(eggTray, "Egg tray", Vector3.zero, new Vector3(0.6f, 0.06f, 0.82f), white);
            // i % 2 and i / 2 lay three eggs on a 2×2 grid: (−0.125, −0.17), (0.125, −0.17) and
            // (−0.125, 0.16).
            for (int i = 0; i < 3; i++) { Transform egg = Group(eggTray, "Prepared egg", new Vector3((i % 2) * 0.25f - 0.125f, 0.06f, i / 2 * 0.33f - 0.17f)); MakeEgg(egg, 0.58f); }
            Transform porkTray = Group(transform, "Chashu preparation tray", new Vector3(TrayPositions[1], 1.15f, 0.05f));
            Box(porkTray, "Pork tray", Vector3.zero, new Vector3(0.6f, 0.06f, 0.82f), white);
            for (int i = 0; i < 3; i++) { Transform pork = Group(porkTray, "Prepared pork", new Vector3(0f, 0.07f + i * 0.025f, -0.20f + i * 0.18f)); MakePork(pork, 0.58f); }
            Transform noriTray = Group(transform, "Nori preparation tray", new Vector3(TrayPositions[2], 1.15f, 0.05f));
            Box(noriTray, "Seaweed tray", Vector3.zero, new Vector3(0.6f, 0.06f, 0.82f), white);
            for (int i = 0; i < 3; i++) { Transform nori = Group(noriTray, "Prepared nori", new Vector3((i - 1) * 0.13f, 0.09f, -0.10f + i * 0.13f)); MakeNori(nori, 0.46f); }
            // A green slab just under the selected tray. UpdateVisuals moves it to
            // TrayPositions[SelectedTopping].
            toppingHalo = Box(transform, "Selected topping tray marker", new Vector3(TrayPositions[0], 1.14f, 0.05f), new Vector3(0.68f, 0.035f, 0.94f), green).transform;
            Marker("EGG", new Vector3(TrayPositions[0], 1.75f, -0.05f), dark.color, 0.13f);
            Marker("PORK", new Vector3(TrayPositions[1], 1.75f, -0.05f), dark.color, 0.13f);
            Marker("NORI", new Vector3(TrayPositions[2], 1.75f, -0.05f), dark.color, 0.13f);
            // Despite its starting text, UpdateVisuals rewrites this label with the remaining
            // shift seconds.
            queueLabel = Marker("CUSTOMERS", new Vector3(-2.8f, 0.2f, -2.5f), dark.color, 0.13f).GetComponent<TextMesh>();
            scoreLabel = Marker("SERVED 0 / COMBO 0", new Vector3(0f, 0.65f, -0.8f), white.color, 0.16f).GetComponent<TextMesh>();

            // Customer queue in front of the cart, viewed by the camera while cooking.
            for (int i = 0; i < 3; i++)
            {
                Transform customer = Group(transform, "Waiting customer " + i, Vector3.zero);
                GameObject visual = ChiikawaRoster.CreateVisual(customer, new[] { 1, 2, 6 }[i]);
                Chiikawa3DCharacter character = visual.GetComponent<Chiikawa3DCharacter>();
                if (character) character.PreviewEquipment(null, false);
                // Deactivates every gear piece, including inactive ones, so guests appear without
                // equipment.
                foreach (ChiikawaGearPiece gear in visual.GetComponentsInChildren<ChiikawaGearPiece>(true)) gear.gameObject.SetActive(false);
                guests.Add(customer);
                // Adding the bubble in the same iteration keeps guests and guestOrders aligned by
                // index.
                guestOrders.Add(BuildOrderBubble(i));
            }
            // Shrinks every TextMesh under the station to a quarter of its character size. The UI
            // Text in the bubbles is a different component and is unaffected.
            foreach (TextMesh label in GetComponentsInChildren<TextMesh>(true)) label.characterSize *= 0.25f;
        }

        /// <summary>
        /// Builds five strands of 19 points each, running from −radius to radius in x. Each wiggles
        /// through 2.5 sine periods, and the strands spread in z from −0.18 to 0.18, stacked 0.006
        /// apart.
        /// </summary>
        private void MakeNoodles(Transform parent, float radius)
        {
            for (int strand = 0; strand < 5; strand++)
            {
                List<Vector3> points = new List<Vector3>();
                for (int i = 0; i <= 18; i++)
                {
                    float t = i / 18f;
                    points.Add(new Vector3(Mathf.Lerp(-radius, radius, t), strand * 0.006f, Mathf.Sin(t * Mathf.PI * 5f + strand * 0.9f) * 0.055f + (strand - 2) * 0.090f));
                }
                Tube(parent, "Curled noodle strand", points, 0.017f, noodle, 6);
            }
        }

        /// <summary>
        /// scale multiplies positions and sizes alike, so the same egg serves the bowl (1) and the
        /// tray (0.58).
        /// </summary>
        private void MakeEgg(Transform parent, float scale)
        {
            Sphere(parent, "Egg white", Vector3.zero, new Vector3(0.37f, 0.075f, 0.46f) * scale, white);
            Sphere(parent, "Golden soft yolk", new Vector3(0f, 0.045f, 0.015f) * scale, new Vector3(0.18f, 0.040f, 0.21f) * scale, broth);
        }

        /// <summary>
        /// The fat line is a two-turn spiral (4π) whose radius grows from 0 at the centre to full
        /// size at t = 1.
        /// </summary>
        private void MakePork(Transform parent, float scale)
        {
            Sphere(parent, "Roasted chashu slice", Vector3.zero, new Vector3(0.44f, 0.07f, 0.36f) * scale, pork);
            List<Vector3> fat = new List<Vector3>();
            for (int i = 0; i <= 26; i++)
            {
                float t = i / 26f;
                float a = t * Mathf.PI * 4f;
                fat.Add(new Vector3(Mathf.Sin(a) * t * 0.15f, 0.044f, Mathf.Cos(a) * t * 0.115f) * scale);
            }
            Tube(parent, "Chashu fat spiral", fat, 0.012f * scale, white, 6);
        }

        /// <summary>
        /// Builds two tilted seaweed sheets, each with four thin ridges spaced 0.052 apart.
        /// </summary>
        private void MakeNori(Transform parent, float scale)
        {
            for (int i = 0; i < 2; i++)
            {
                Transform sheet = Group(parent, "Crisp upright nori sheet", new Vector3((i - .5f) * 0.15f, 0.16f, 0.04f * i) * scale);
                sheet.localRotation = Quaternion.Euler(12f + i * 13f, 0f, (i - .5f) * -23f);
                Box(sheet, "Textured seaweed sheet", Vector3.zero, new Vector3(0.27f, 0.39f, 0.022f) * scale, nori);
                for (int r = 0; r < 4; r++)
                    Box(sheet, "Seaweed fine ridge", new Vector3(-0.08f + r * 0.052f, 0f, -0.015f) * scale, new Vector3(0.010f, 0.32f, 0.008f) * scale, green);
            }
        }

        /// <summary>
        /// Draws a white 64×64 sprite whose alpha comes from a signed distance to its shape: a
        /// circle, or a rounded square used for bubbles and nori.
        /// </summary>
        private Sprite MakeUISprite(bool circle)
        {
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            texture.name = circle ? "Ramen round ingredient icon" : "Rounded customer speech bubble";
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            Texture2D owned = Own(texture);
            Color32[] pixels = new Color32[64 * 64];
            const float center = 31.5f;
            for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
            {
                float dx = Mathf.Abs(x - center), dy = Mathf.Abs(y - center), distance;
                if (circle) distance = Mathf.Sqrt(dx * dx + dy * dy) - 30.5f;
                else { Vector2 edge = new Vector2(Mathf.Max(0f, dx - 19.5f), Mathf.Max(0f, dy - 19.5f)); distance = edge.magnitude - 11f; }
                // Distance −0.5 or less gives full opacity and +0.5 or more gives zero, producing
                // a one-pixel soft edge.
                byte alpha = (byte)Mathf.RoundToInt(Mathf.Clamp01(0.5f - distance) * 255f);
                pixels[y * 64 + x] = new Color32(255, 255, 255, alpha);
            }
            owned.SetPixels32(pixels);
            // Uploads to the GPU without mipmaps and marks the texture as no longer readable from
            // script.
            owned.Apply(false, true);
            // The 12-pixel borders let the bubble sprite 9-slice when stretched. The circle has no
            // border.
            return Own(Sprite.Create(owned, new Rect(0f, 0f, 64f, 64f), new Vector2(.5f, .5f), 100f, 0, SpriteMeshType.FullRect,
                circle ? Vector4.zero : new Vector4(12f, 12f, 12f, 12f)));
        }

        /// <summary>
        /// Centres both anchors and the pivot, so position is an offset from the parent's centre.
        /// </summary>
        private RectTransform UIRect(Transform parent, string name, Vector2 position, Vector2 size)
        {
            RectTransform rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(.5f, .5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        /// <summary>
        /// Images ignore raycasts. Only the bubble sprite is drawn sliced, so its corners keep
        /// their shape at any size.
        /// </summary>
        private Image UIShape(Transform parent, string name, Vector2 position, Vector2 size, Color color, Sprite sprite)
        {
            Image image = UIRect(parent, name, position, size).gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            image.raycastTarget = false;
            if (sprite == bubbleSprite) image.type = Image.Type.Sliced;
            return image;
        }

        /// <summary>
        /// Builds one world-space canvas, 384×148 units, with layers for outline, pointer, paper,
        /// text and three pictograms. Position, facing and scale are set later by
        /// UpdateOrderBubbles.
        /// </summary>
        private GuestOrder BuildOrderBubble(int index)
        {
            RectTransform root = new GameObject("Customer " + (index + 1) + " Korean menu speech bubble", typeof(RectTransform), typeof(Canvas)).GetComponent<RectTransform>();
            root.SetParent(transform, false);
            root.sizeDelta = new Vector2(384f, 148f);
            Canvas canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.worldCamera = Camera.main;
            canvas.overrideSorting = true;
            canvas.sortingOrder = 24;
            Color cocoa = new Color(0.29f, .21f, .17f);
            UIShape(root, "Speech bubble cocoa outline", Vector2.zero, new Vector2(384f, 148f), cocoa, bubbleSprite);
            // The tail is a cocoa square rotated 45 degrees, with a slightly smaller
            // paper-coloured square 3 units higher covering it to form an outlined point.
            UIShape(root, "Speech bubble pointer", new Vector2(-36f, -72f), new Vector2(26f, 26f), cocoa, null).rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
            UIShape(root, "Speech pointer paper", new Vector2(-36f, -69f), new Vector2(21f, 21f), new Color(1f, .98f, .92f), null).rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
            Image paper = UIShape(root, "Order paper", Vector2.zero, new Vector2(376f, 140f), new Color(1f, .98f, .92f), bubbleSprite);
            Text text = UIRect(root, "Readable Korean customer order", new Vector2(53f, 2f), new Vector2(254f, 126f)).gameObject.AddComponent<Text>();
            text.font = orderFont; text.fontSize = 40; text.fontStyle = FontStyle.Bold; text.color = cocoa;
            text.alignment = TextAnchor.MiddleLeft; text.raycastTarget = false; text.supportRichText = true;
            text.horizontalOverflow = HorizontalWrapMode.Overflow; text.verticalOverflow = VerticalWrapMode.Overflow;
            GuestOrder order = new GuestOrder { Root = root, Label = text, Backing = paper };
            // Pictograms for every selectable topping.
            for (int topping = 0; topping < ToppingCount; topping++)
            {
                // All three pictograms share one slot at (−127, −5), left of the text. Only the
                // ordered one is shown.
                RectTransform icon = UIRect(root, ToppingName(topping) + " order pictogram", new Vector2(-127f, -5f), new Vector2(100f, 100f));
                order.Icons[topping] = icon.gameObject;
                if (topping == 0)
                {
                    UIShape(icon, "Egg white pictogram", Vector2.zero, new Vector2(84f, 68f), Color.white, roundSprite).rectTransform.localRotation = Quaternion.Euler(0, 0, 20);
                    UIShape(icon, "Orange egg yolk pictogram", new Vector2(1, 1), new Vector2(43, 35), new Color(1f, .70f, .20f), roundSprite);
                }
                else if (topping == 1)
                {
                    UIShape(icon, "Roasted pork pictogram", Vector2.zero, new Vector2(88, 70), new Color(.70f, .30f, .23f), roundSprite);
                    UIShape(icon, "Pork fat rim pictogram", Vector2.zero, new Vector2(67, 51), new Color(1f, .87f, .73f), roundSprite);
                    UIShape(icon, "Pork middle pictogram", Vector2.zero, new Vector2(47, 34), new Color(.77f, .40f, .30f), roundSprite);
                    UIShape(icon, "Pork spiral center pictogram", new Vector2(2, 0), new Vector2(22, 16), new Color(1f, .87f, .73f), roundSprite);
                }
                else
                {
                    for (int sheet = 0; sheet < 2; sheet++)
                    {
                        Image n = UIShape(icon, "Nori sheet pictogram", new Vector2((sheet - .5f) * 26f, 0), new Vector2(47, 76), new Color(.12f, .27f, .16f), bubbleSprite);
                        n.rectTransform.localRotation = Quaternion.Euler(0, 0, sheet == 0 ? 17 : -12);
                        for (int ridge = 0; ridge < 3; ridge++) UIShape(n.transform, "Nori pictogram ridge", new Vector2(-11 + ridge * 11, 0), new Vector2(3, 57), new Color(.27f, .46f, .28f), null);
                    }
                }
            }
            return order;
        }

        /// <summary>
        /// Places each bubble above its guest, facing the main camera. The front guest's bubble is
        /// larger, pink-tinted and shows patience; the others show their queue number.
        /// </summary>
        private void UpdateOrderBubbles()
        {
            Camera camera = Camera.main;
            for (int i = 0; i < guestOrders.Count; i++)
            {
                GuestOrder order = guestOrders[i];
                bool front = order.QueuePosition == 0;
                order.Root.position = guests[i].position + Vector3.up * (front ? 2.65f : 2.35f);
                // Without a main camera, a fixed 47-degree tilt is used instead.
                order.Root.rotation = camera ? camera.transform.rotation : Quaternion.Euler(47f, 0f, 0f);
                order.Root.localScale = Vector3.one * (front ? .0058f : .0049f);
                order.Backing.color = front ? new Color(1f, .91f, .91f) : new Color(1f, .98f, .92f);
                string header = front ? "지금 주문 · " + Mathf.CeilToInt(CustomerPatience) + "초" : "대기 " + order.QueuePosition;
                // The header line is drawn smaller and in a muted pink using rich-text tags above
                // the order name.
                order.Label.text = "<size=25><color=#A56872>" + header + "</color></size>\n" + ToppingName(order.Topping) + " 라멘";
                for (int icon = 0; icon < ToppingCount; icon++) order.Icons[icon].SetActive(icon == order.Topping);
            }
        }
        /// <summary>
        /// Runs every frame after Begin, so bubbles keep facing the camera even between Tick steps.
        /// </summary>
        private void LateUpdate() { if (begun) UpdateOrderBubbles(); }

        private void UpdateVisuals(float dt)
        {
            // Stage comparisons rely on the enum order: noodles appear in the bowl from
            // NoodlesReady on, while the pot noodles show only while boiling.
            bool hasNoodle = Stage >= CookingStage.NoodlesReady;
            if (potNoodles) potNoodles.gameObject.SetActive(Stage == CookingStage.Boiling);
            if (noodlesInBowl) noodlesInBowl.gameObject.SetActive(hasNoodle);
            if (soupInBowl) soupInBowl.gameObject.SetActive(Stage >= CookingStage.BrothReady);
            if (eggInBowl) eggInBowl.gameObject.SetActive(Stage >= CookingStage.ToppingReady && SelectedTopping == 0);
            if (porkInBowl) porkInBowl.gameObject.SetActive(Stage >= CookingStage.ToppingReady && SelectedTopping == 1);
            if (noriInBowl) noriInBowl.gameObject.SetActive(Stage >= CookingStage.ToppingReady && SelectedTopping == 2);
            // Converts gauge progress 0..1 to track x 0..2.
            if (gaugeNeedle) gaugeNeedle.localPosition = new Vector3(BoilProgress * 2f, 0f, -0.12f);
            if (brothGaugeNeedle) brothGaugeNeedle.localPosition = new Vector3(BrothProgress * 2f, 0f, -0.12f);
            if (toppingHalo) toppingHalo.localPosition = new Vector3(TrayPositions[SelectedTopping], 1.14f, 0.05f);
            // serving counts down from 0.9, so 1 − serving / 0.9 runs from 0 to 1. At serving 0.45
            // the bowl is halfway to the guest.
            if (bowl && Stage == CookingStage.Serving) bowl.localPosition = Vector3.Lerp(bowlHome, new Vector3(1.75f, .9f, -1.35f), 1f - serving / GoodBoilEnd);
            for (int i = 0; i < steam.Count; i++)
            {
                bool vapor = Stage == CookingStage.Boiling;
                steam[i].gameObject.SetActive(vapor);
                if (vapor)
                {
                    // Each of the six puffs is offset by i/6 within a cycle that repeats every
                    // 1.25 seconds. A puff rises from 0.55 to 1.25 and shrinks as it goes.
                    float life = Mathf.Repeat(elapsed * .8f + i / 6f, 1f);
                    steam[i].localPosition = new Vector3(Mathf.Sin(life * 6f + i) * .12f, .55f + life * .70f, Mathf.Cos(life * 5f + i) * .1f);
                    steam[i].localScale = Vector3.one * Mathf.Lerp(.08f, .14f, life) * (1f - life * .7f);
                }
            }
            if (queueLabel) queueLabel.text = "SHIFT " + Mathf.CeilToInt(TimeRemaining) + "s";
            if (scoreLabel) scoreLabel.text = "SERVED " + OrdersCompleted + "  /  COMBO " + Combo;
            UpdateOrderBubbles();
        }
        /// <summary>
        /// Clears begun so the next Begin runs full setup, then hides the station instead of
        /// destroying it. Scores remain until Begin resets them.
        /// </summary>
        public override void End()
        {
            begun = false;
            foreach (Transform child in transform) child.gameObject.SetActive(false);
            if (Player) Player.StopAutoMove();
        }
    }
}
