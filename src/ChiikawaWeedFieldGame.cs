/*
 * Runs a 30-second garden round in which the player walks among twelve plants and presses E to
 * pull purple weeds while sparing green flowers. Each Tick counts time down, animates plants and
 * debris, reselects the nearest available plant and moves the gold ring and E marker onto it. A
 * press, from the keyboard or through SetHeld or Act, pulls that plant if it is within reach. A
 * weed pays Weed rewards, extends the combo and starts a regrow timer, after which the plant may
 * change type. A flower costs three seconds and resets the combo. At zero the round ends, and a
 * later Begin starts a new one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ChiikawaAdventure
{
    public sealed class ChiikawaWeedFieldGame : ChiikawaFieldGame
    {
        /// <summary>
        /// Reach is measured in ground-plane units, and Detail prints the same figure.
        /// </summary>
        public const float ReachDistance = 1.45f;
        private const float RoundSeconds = 30f;
        private readonly List<Plant> plants = new List<Plant>();
        private readonly List<Debris> debris = new List<Debris>();
        /// <summary>
        /// No on-screen action labels are offered; pulls use action index 0.
        /// </summary>
        private readonly string[] actions = Array.Empty<string>();
        /// <summary>
        /// Created in the first Begin with a fixed seed and used only to choose the type of regrown
        /// plants.
        /// </summary>
        private System.Random random;
        private Material soil;
        private Material lightSoil;
        private Material green;
        private Material darkGreen;
        private Material purple;
        private Material lilac;
        private Material stem;
        private Material gold;
        private Material white;
        private Transform targetRing;
        private GameObject targetLetter;
        /// <summary>
        /// Flower mistakes subtract 3 seconds, and the round ends when this reaches 0.
        /// </summary>
        private float remaining = RoundSeconds;
        /// <summary>
        /// Set by the first Begin; it guards Tick and CanAct and makes the garden build happen
        /// once.
        /// </summary>
        private bool begun;
        /// <summary>
        /// Accumulates all ticked time, even after the round ends, and drives sway and marker
        /// bobbing.
        /// </summary>
        private float clock;
        /// <summary>
        /// Index of the nearest available plant, or -1 when none is available.
        /// </summary>
        private int selected = -1;
        /// <summary>
        /// While this is positive, Detail shows the feedback text instead of the plant hint.
        /// </summary>
        private float feedbackLeft;
        private string feedback = "보라색 가시 잡초를 찾아 걸어가 주세요.";

        public override string Title => "정원 제초 · 보라 가시를 찾아요";
        public override string Instructions => "WASD / 방향키로 자유롭게 이동 · 가까운 풀에 E 한 번! 보라색 가시 잡초만 뽑고 초록 꽃은 지켜요.";
        public override string Status => Finished ? Result : "뽑은 잡초 " + PulledCount + "  ·  실수 " + Mistakes + "  ·  " + Combo + "콤보";
        public override float TimeRemaining => remaining;
        public override float Progress => Mathf.Clamp01(1f - remaining / RoundSeconds);
        public override string[] ActionLabels => actions;
        public override float ViewDistance => 18f;
        public override float ViewPitch => 43f;
        public override bool AllowMovement => true;
        public int PlantCount => plants.Count;
        public int PulledCount { get; private set; }
        public int Mistakes { get; private set; }
        public int Combo { get; private set; }
        public int BestCombo { get; private set; }
        public int SelectedIndex => selected;
        public float HeldSeconds => 0f;
        /// <summary>
        /// Strength ranges from 0.55 to 0.76; the value is 0.65 when nothing is selected.
        /// </summary>
        public float PullDuration => selected >= 0 && selected < plants.Count ? plants[selected].Strength : 0.65f;
        /// <summary>
        /// Picks one message in priority order: finished, recent feedback, nothing selected,
        /// selected plant regrowing. Otherwise it shows the plant number, its type, its distance to
        /// one decimal, whether it is in reach, and the reward with the certificate bonus.
        /// </summary>
        public override string Detail
        {
            get
            {
                if (Finished) return "직접 토벌과 알바도 맵에서 만날 수 있어요. 다시 도전하면 새로운 30초 정원이 시작돼요.";
                if (feedbackLeft > 0f) return feedback;
                if (selected < 0) return "WASD / 방향키로 풀 가까이 이동하면 가장 가까운 식물을 자동으로 알아봐요. E를 한 번 눌러 뽑으세요.";
                Plant current = plants[selected];
                if (!Available(current)) return "뽑은 자리에서 새 풀이 자라는 중이에요. 다른 풀 가까이 이동하세요.";
                float distance = DistanceTo(current);
                return (selected + 1).ToString("00") + "번 · " + (current.Bad ? "보라색 가시 잡초" : "지켜야 할 초록 식물") + " · 거리 " + distance.ToString("0.0") + "m\n" + (distance <= ReachDistance ? "E 한 번으로 바로 뽑아요. 움직이면서 뽑아도 돼요!" : "1.45m 이내로 가까이 걸어가세요.") + "\n획득 보상 " + RewardText() + " · 자격증 추가 +" + (State != null ? State.RewardBonus(JobKind.Weed) : 0) + " · 콤보는 기록만 남겨요.";
            }
        }

        public override void Begin(ChiikawaIdleWorld world, ChiikawaIdleState state, ChiikawaPlayer player)
        {
            base.Begin(world, state, player);
            // A Begin after the round has finished starts a fresh 30-second round in the same
            // garden.
            if (Finished) { remaining = RoundSeconds; PulledCount = Mistakes = Combo = BestCombo = 0; EarnedMoney = EarnedExperience = EarnedKnowledge = 0; Finished = false; Result = ""; }
            // base.Begin runs on every call, but the garden is built only once, so a repeat Begin
            // during a round keeps the existing plants and score.
            if (begun) return;
            begun = true;
            // The fixed seed makes regrowth choices repeat for the same sequence of regrowths.
            random = new System.Random(94827);
            transform.position = ChiikawaIdleWorld.WeedPosition + Vector3.up * 0.17f;
            transform.rotation = Quaternion.identity;
            Focus = ChiikawaIdleWorld.WeedPosition + new Vector3(0f, 0.6f, 0.2f);
            soil = Fabric("Fresh garden soil", new Color(0.37f, 0.22f, 0.13f));
            lightSoil = Fabric("Loose soil crumbs", new Color(0.57f, 0.35f, 0.2f));
            green = Fabric("Healthy green leaves", new Color(0.37f, 0.73f, 0.35f));
            darkGreen = Fabric("Healthy green stems", new Color(0.23f, 0.49f, 0.22f));
            purple = Fabric("Harmful purple weed", new Color(0.55f, 0.29f, 0.68f));
            lilac = Fabric("Visible purple weed thorns", new Color(0.85f, 0.64f, 0.95f));
            stem = Fabric("Purple weed stem", new Color(0.35f, 0.2f, 0.43f));
            gold = Fabric("Garden target golden ring", new Color(1f, 0.79f, 0.24f));
            white = Fabric("Protected flower petals", new Color(1f, 0.98f, 0.8f));
            int number = 0;
            // The 3 by 4 grid puts columns at x −5.7, −1.9, 1.9 and 5.7 and rows at z −3, 0.1 and
            // 3.2.
            for (int row = 0; row < 3; row++)
                for (int column = 0; column < 4; column++)
                {
                    int index = plants.Count;
                    Transform root = Group(transform, "Interactive garden plant " + (number + 1), new Vector3(-5.7f + column * 3.8f, 0.03f, -3f + row * 3.1f));
                    Sphere(root, "Fresh circular soil patch", Vector3.zero, new Vector3(1.35f, 0.1f, 1.05f), soil, false);
                    // Indexes 1, 4, 7 and 10 are flowers and the other eight are weeds. Strength
                    // cycles 0.55, 0.62, 0.69, 0.76 by index modulo 4.
                    Plant plant = new Plant { Root = root, Base = root.localPosition, Bad = !(index % 3 == 1), Strength = 0.55f + (index % 4) * 0.07f };
                    plants.Add(plant);
                    BuildPlant(plant, number);
                    number++;
                }
            targetRing = Group(transform, "Selected plant walk-up ring", Vector3.zero);
            List<Vector3> ring = new List<Vector3>();
            // Uses 41 points for 40 segments, so the last point repeats the first and closes a
            // ring of radius 0.78.
            for (int segment = 0; segment <= 40; segment++)
            {
                float angle = segment / 40f * Mathf.PI * 2f;
                ring.Add(new Vector3(Mathf.Cos(angle) * 0.78f, 0.07f, Mathf.Sin(angle) * 0.78f));
            }
            Tube(targetRing, "Golden selection ring", ring, 0.035f, gold, 8);
            targetLetter = Marker("E", Vector3.up * 1.4f, new Color(0.95f, 0.72f, 0.16f), 0.13f);
            // Places the player 5.8 units back on the z axis, then selects and marks the nearest
            // plant at once.
            Teleport(ChiikawaIdleWorld.WeedPosition + new Vector3(0f, 0f, -5.8f));
            SelectNearest();
            Feedback("자유롭게 걸어가 보라색 가시 잡초 가까이에서 E를 한 번 누르세요.", 3f);
            UpdateTargetMarker();
        }

        /// <summary>
        /// PullAge −1 means no pull animation is running, and GrowLeft must have reached zero.
        /// </summary>
        private bool Available(Plant plant) => plant.GrowLeft <= 0f && plant.PullAge < 0f;

        /// <summary>
        /// Height is dropped, so only ground distance counts. With no player the distance is
        /// infinite, which fails every reach check.
        /// </summary>
        private float DistanceTo(Plant plant)
        {
            if (!Player) return float.PositiveInfinity;
            Vector3 offset = Player.transform.position - plant.Root.position;
            offset.y = 0f;
            return offset.magnitude;
        }

        public Vector3 PlantPosition(int index) => index >= 0 && index < plants.Count ? plants[index].Root.position : Focus;
        public bool IsBadPlant(int index) => index >= 0 && index < plants.Count && plants[index].Bad;
        public bool PlantAvailable(int index) => index >= 0 && index < plants.Count && Available(plants[index]);
        /// <summary>
        /// The next SelectNearest in Tick or Act replaces this choice with the nearest plant.
        /// </summary>
        public void SelectPlant(int index)
        {
            if (Finished || index < 0 || index >= plants.Count || !Available(plants[index])) return;
            selected = index;
            feedbackLeft = 0f;
            UpdateTargetMarker();
        }
        public override bool CanAct(int index) => begun && !Finished && index == 0;
        /// <summary>
        /// Only a press pulls; a release does nothing, so holding never repeats.
        /// </summary>
        public override void SetHeld(int index, bool held) { if (index == 0 && held) Act(0); }
        /// <summary>
        /// Reselects first so the press targets the plant nearest right now. It refuses with a hint
        /// if that plant is out of reach or the player stands more than 0.8 above it. Otherwise it
        /// turns the visual root toward the plant and pulls.
        /// </summary>
        public override void Act(int index)
        {
            if (!CanAct(index)) return;
            SelectNearest();
            if (selected < 0 || DistanceTo(plants[selected]) > ReachDistance)
            {
                Feedback("가까운 풀의 노란 원까지 걸어가서 E를 한 번 누르세요.", 1.1f);
                return;
            }
            Plant plant = plants[selected];
            if (Player && Player.transform.position.y - plant.Root.position.y > 0.8f)
            {
                Feedback("땅 가까이에서 풀을 뽑아 주세요.", 1.1f);
                return;
            }
            if (Player && Player.VisualRoot)
            {
                Vector3 direction = plant.Root.position - Player.transform.position;
                direction.y = 0f;
                if (direction.sqrMagnitude > 0.01f) Player.VisualRoot.rotation = Quaternion.LookRotation(direction);
            }
            Pose("weed", 0.55f);
            CompletePull(plant);
        }

        /// <summary>
        /// Ties keep the lower index because only a strictly shorter distance wins. The marker is
        /// refreshed only when the choice changes.
        /// </summary>
        private void SelectNearest()
        {
            int nearest = -1;
            float nearestDistance = float.PositiveInfinity;
            for (int index = 0; index < plants.Count; index++)
                if (Available(plants[index]))
                {
                    float distance = DistanceTo(plants[index]);
                    if (distance < nearestDistance) { nearestDistance = distance; nearest = index; }
                }
            if (nearest != selected)
            {
                selected = nearest;
                UpdateTargetMarker();
            }
        }

        /// <summary>
        /// Negative or non-finite steps are ignored, and long ones are clamped to 60 seconds.
        /// Animation runs even after the round ends so debris and regrowth can finish, but timers,
        /// selection and E input stop.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (!begun || deltaTime < 0f || float.IsNaN(deltaTime) || float.IsInfinity(deltaTime)) return;
            deltaTime = Mathf.Min(deltaTime, 60f);
            clock += deltaTime;
            AnimateGarden(deltaTime);
            if (Finished) return;
            remaining = Mathf.Max(0f, remaining - deltaTime);
            feedbackLeft = Mathf.Max(0f, feedbackLeft - deltaTime);
            if (remaining <= 0f) { EndRound(); return; }
            SelectNearest();
            if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame) Act(0);
            UpdateTargetMarker();
        }

        /// <summary>
        /// For a weed it counts the pull, raises combo and best combo, starts the 0.38-second pull
        /// animation and the 1.85-second regrow, hides the number, awards Weed and reselects. For a
        /// flower it counts a mistake, clears the combo, takes 3 seconds and shakes the plant.
        /// Either way, time reaching zero ends the round here.
        /// </summary>
        private void CompletePull(Plant plant)
        {
            if (plant.Bad)
            {
                PulledCount++;
                Combo++;
                BestCombo = Mathf.Max(BestCombo, Combo);
                plant.PullAge = 0f;
                plant.GrowLeft = 1.85f;
                plant.Number.SetActive(false);
                Pose("weed", 0.65f);
                Award(JobKind.Weed, 1d);
                Scatter(plant.Root.position, true);
                SelectNearest();
                Feedback((Combo <= 1 ? "잘 뽑았어요! " : Combo + "콤보! ") + "+" + RewardText(), 1.5f);
            }
            else
            {
                Mistakes++;
                Combo = 0;
                remaining = Mathf.Max(0f, remaining - 3f);
                plant.Shake = 0.65f;
                Scatter(plant.Root.position, false);
                Feedback("초록 꽃은 지켜 주세요! 보상 없이 남은 시간 -3초", 2f);
            }
            UpdateTargetMarker();
            if (remaining <= 0f) EndRound();
        }
        /// <summary>
        /// Clamps time to zero, hides the markers and passes Finish a summary of the earned money
        /// and experience.
        /// </summary>
        private void EndRound()
        {
            remaining = 0f;
            if (targetRing) targetRing.gameObject.SetActive(false);
            if (targetLetter) targetLetter.SetActive(false);
            Pose("cheer", 1.1f);
            Finish("정원 돌보기 완료! 잡초 " + PulledCount + "개 · 실수 " + Mistakes + "회 · 최고 " + BestCombo + "콤보\n돈 +" + ChiikawaBalance.Format(EarnedMoney) + " · 경험치 +" + ChiikawaBalance.Format(EarnedExperience));
        }

        private void Feedback(string text, float seconds)
        {
            feedback = text;
            feedbackLeft = seconds;
        }

        /// <summary>
        /// Takes the base active Weed money and experience and passes each through
        /// State.CalculateReward when a state exists.
        /// </summary>
        private string RewardText()
        {
            ChiikawaBalance.ActiveRewards(JobKind.Weed, out double money, out double experience, out _);
            if (State != null)
            {
                money = State.CalculateReward(JobKind.Weed, money);
                experience = State.CalculateReward(JobKind.Weed, experience);
            }
            return ChiikawaBalance.Format(money) + "원 · 경험치 " + ChiikawaBalance.Format(experience);
        }

        /// <summary>
        /// Destroys any old leaves group and number marker, then builds a stem and five leaves on a
        /// 137° spiral rising 0.09 per leaf. Weeds add a thorn per leaf and a bud, while flowers
        /// add petals and a gold centre.
        /// </summary>
        private void BuildPlant(Plant plant, int index)
        {
            if (plant.Leaves)
            {
                plant.Leaves.gameObject.SetActive(false);
                Destroy(plant.Leaves.gameObject);
            }
            if (plant.Number)
            {
                plant.Number.SetActive(false);
                Destroy(plant.Number);
            }
            plant.Leaves = Group(plant.Root, plant.Bad ? "Purple thorn weed" : "Protected green flower", Vector3.zero);
            Transform leaves = plant.Leaves;
            Material stemMaterial = plant.Bad ? stem : darkGreen;
            Material leafMaterial = plant.Bad ? purple : green;
            Tube(leaves, "Curving living stem", new[] { new Vector3(0f, .04f, 0f), new Vector3(.04f, .3f, 0f), new Vector3(-.035f, .58f, .02f), new Vector3(0f, .81f, 0f) }, .033f, stemMaterial);
            for (int leaf = 0; leaf < 5; leaf++)
            {
                float rotation = leaf * 137f;
                float height = .15f + leaf * .09f;
                Leaf(leaves, "Thick " + (plant.Bad ? "serrated thorn leaf" : "rounded green leaf"), new Vector3(0f, height, 0f), .48f, .21f, Quaternion.Euler(46f, rotation, leaf % 2 == 0 ? -30f : 30f), leafMaterial, plant.Bad);
                if (plant.Bad)
                {
                    GameObject thorn = Lathe(leaves, "Pale purple visible thorn", new[] { new Vector2(0f, -.02f), new Vector2(.055f, 0f), new Vector2(0f, .18f) }, lilac);
                    thorn.transform.localPosition = new Vector3(0f, height + .11f, 0f);
                    thorn.transform.localRotation = Quaternion.Euler(45f, rotation + 60f, 60f);
                }
            }
            if (!plant.Bad)
            {
                for (int petal = 0; petal < 5; petal++)
                {
                    float angle = petal / 5f * Mathf.PI * 2f;
                    Sphere(leaves, "Healthy flower petal", new Vector3(Mathf.Cos(angle) * .13f, .85f, Mathf.Sin(angle) * .13f), new Vector3(.18f, .06f, .14f), white);
                }
                Sphere(leaves, "Healthy flower center", Vector3.up * .88f, new Vector3(.14f, .09f, .14f), gold);
            }
            else Sphere(leaves, "Purple thorn bud", Vector3.up * .81f, new Vector3(.2f, .25f, .2f), purple);
            plant.Number = Marker((index + 1).ToString("00"), plant.Root.localPosition + Vector3.up * 1.12f, plant.Bad ? new Color(.58f, .31f, .68f) : new Color(.24f, .49f, .24f), 0.085f);
        }

        /// <summary>
        /// Scales a 2D outline by width and length. Two extra vertices at 47% of the length sit
        /// just in front of and behind the plane. Each outline edge makes one triangle with the
        /// front point and a reversed one with the back point, so both faces render.
        /// </summary>
        private GameObject Leaf(Transform parent, string name, Vector3 position, float length, float width, Quaternion rotation, Material material, bool spiked)
        {
            Vector2[] outline = spiked
                ? new[] { new Vector2(0f, 0f), new Vector2(-.46f, .23f), new Vector2(-.21f, .3f), new Vector2(-.53f, .55f), new Vector2(-.22f, .58f), new Vector2(0f, 1f), new Vector2(.22f, .58f), new Vector2(.53f, .55f), new Vector2(.21f, .3f), new Vector2(.46f, .23f) }
                : new[] { new Vector2(0f, 0f), new Vector2(-.35f, .2f), new Vector2(-.52f, .51f), new Vector2(-.32f, .79f), new Vector2(0f, 1f), new Vector2(.32f, .79f), new Vector2(.52f, .51f), new Vector2(.35f, .2f) };
            List<Vector3> vertices = new List<Vector3> { new Vector3(0f, length * .47f, .055f), new Vector3(0f, length * .47f, -.022f) };
            foreach (Vector2 point in outline) vertices.Add(new Vector3(point.x * width, point.y * length, 0f));
            List<int> triangles = new List<int>();
            for (int point = 0; point < outline.Length; point++)
            {
                int a = point + 2, b = ((point + 1) % outline.Length) + 2;
                triangles.AddRange(new[] { 0, a, b, 1, b, a });
            }
            GameObject result = MeshObject(name, parent, vertices, triangles, material);
            result.transform.localPosition = position;
            result.transform.localRotation = rotation;
            return result;
        }

        /// <summary>
        /// Spawns 9 pieces for a weed and 4 for a flower. Pieces 0–4 are soil crumbs, and 5–8,
        /// reached only by a weed, are purple leaves. Pieces are spread 2.4 radians apart and rise
        /// at 1.4, 1.64 or 1.88.
        /// </summary>
        private void Scatter(Vector3 at, bool success)
        {
            for (int piece = 0; piece < (success ? 9 : 4); piece++)
            {
                float angle = piece * 2.4f;
                GameObject thing;
                if (piece < 5)
                    thing = Sphere(transform, "Flying loose soil", Vector3.zero, Vector3.one * .085f, lightSoil);
                else
                    thing = Leaf(transform, "Flying pulled leaf", Vector3.zero, .2f, .12f, Quaternion.identity, purple, true);
                thing.transform.position = at + Vector3.up * .2f;
                debris.Add(new Debris { Root = thing.transform, Origin = thing.transform.position, Velocity = new Vector3(Mathf.Cos(angle) * (1f + piece * .06f), 1.4f + (piece % 3) * .24f, Mathf.Sin(angle) * (1f + piece * .06f)), Life = .65f + piece * .025f });
            }
        }

        private void AnimateGarden(float dt)
        {
            for (int index = 0; index < plants.Count; index++)
            {
                Plant plant = plants[index];
                plant.Shake = Mathf.Max(0f, plant.Shake - dt);
                if (plant.GrowLeft > 0f)
                {
                    plant.GrowLeft = Mathf.Max(0f, plant.GrowLeft - dt);
                    if (plant.PullAge >= 0f)
                    {
                        plant.PullAge += dt;
                        // Over 0.38 seconds the leaves arc up to 0.7, spin and shrink to zero,
                        // then hide while the regrow timer keeps running.
                        float percent = Mathf.Clamp01(plant.PullAge / .38f);
                        plant.Leaves.localPosition = Vector3.up * (Mathf.Sin(percent * Mathf.PI * .8f) * .7f);
                        plant.Leaves.localRotation = Quaternion.Euler(percent * 70f, percent * 140f, 0f);
                        plant.Leaves.localScale = Vector3.one * (1f - percent);
                        if (percent >= 1f)
                        {
                            plant.PullAge = -1f;
                            plant.Leaves.gameObject.SetActive(false);
                        }
                    }
                    if (plant.GrowLeft <= 0f)
                    {
                        // The regrown plant is a weed when fewer than four weeds are available,
                        // otherwise with 62% chance. The count includes this plant, which is
                        // already available and still marked as a weed.
                        int bad = 0;
                        foreach (Plant other in plants) if (Available(other) && other.Bad) bad++;
                        plant.Bad = bad < 4 || random.NextDouble() < .62;
                        BuildPlant(plant, index);
                        plant.PullAge = -1f;
                    }
                }
                else if (plant.Leaves)
                {
                    // Idle sway is a slow 3° wobble, which turns into a fast 14° shake while Shake
                    // is positive after a mistake.
                    plant.Leaves.localRotation = Quaternion.Euler(Mathf.Sin(clock * 2f + index) * 3f, 0f, Mathf.Sin(clock * (plant.Shake > 0f ? 38f : 2.1f) + index) * (plant.Shake > 0f ? 14f : 3f));
                }
            }
            // Walks backwards so RemoveAt skips nothing. The height falls as −4 × age², which is
            // gravity of 8, and pieces spin and shrink to 78% scale per second.
            for (int piece = debris.Count - 1; piece >= 0; piece--)
            {
                Debris target = debris[piece];
                target.Age += dt;
                if (!target.Root || target.Age >= target.Life)
                {
                    if (target.Root) Destroy(target.Root.gameObject);
                    debris.RemoveAt(piece);
                    continue;
                }
                target.Root.position = target.Origin + target.Velocity * target.Age + Vector3.down * 4f * target.Age * target.Age;
                target.Root.Rotate(100f * dt, 160f * dt, 80f * dt);
                target.Root.localScale *= Mathf.Pow(.78f, dt);
            }
            UpdateTargetMarker();
        }

        /// <summary>
        /// The ring and the floating E show only while the round runs and the selected plant is
        /// available. The letter bobs by 0.06 and copies the main camera's rotation.
        /// </summary>
        private void UpdateTargetMarker()
        {
            if (!targetRing || !targetLetter) return;
            bool available = !Finished && selected >= 0 && selected < plants.Count && Available(plants[selected]);
            targetRing.gameObject.SetActive(available);
            targetLetter.SetActive(available);
            if (!available) return;
            targetRing.position = plants[selected].Root.position + Vector3.up * .025f;
            targetLetter.transform.position = plants[selected].Root.position + Vector3.up * (1.4f + Mathf.Sin(clock * 3f) * .06f);
            if (Camera.main) targetLetter.transform.rotation = Camera.main.transform.rotation;
        }

        /// <summary>
        /// Only the markers are hidden; plants, score and timers remain.
        /// </summary>
        public override void End()
        {
            if (targetRing) targetRing.gameObject.SetActive(false);
            if (targetLetter) targetLetter.SetActive(false);
        }

        /// <summary>
        /// GrowLeft counts down regrowth, PullAge is −1 or the seconds into the pull animation, and
        /// Shake counts down the mistake wobble.
        /// </summary>
        private sealed class Plant { public Transform Root, Leaves; public GameObject Number; public bool Bad; public float GrowLeft, Shake, Strength; public Vector3 Base; public float PullAge = -1f; }
        private sealed class Debris { public Transform Root; public Vector3 Origin, Velocity; public float Age, Life; }
    }
}
