/*
 * Runs a timed boss fight on the field. Each Tick advances a four-phase cycle: Ready, then
 * Warning, then Danger, then Recovery. In Warning the boss marks one of three floor attacks aimed
 * at where the player stands, and when Danger runs out it checks whether the player is inside that
 * area. Act spends stamina on attacks, dodges and heavy attacks, called from action indices or
 * from keys and mouse read each tick, and hits landed during Recovery deal the most damage. Boss
 * health lives in World and is checked for victory after every hit and every tick, while losing
 * all hearts or the clock cancels the boss. Begin must run first, because it sets started and
 * builds the floor markers and health bar that End later destroys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace ChiikawaAdventure
{
    public sealed class ChiikawaBossFieldGame : ChiikawaFieldGame
    {
        /// <summary>
        /// Fight length in seconds; TimeRemaining counts down from it and Tick ends the fight as a
        /// loss once clock reaches it.
        /// </summary>
        private const float Duration = 72;
        private const float AttackCost = 8, DodgeCost = 26, HeavyCost = 36;
        private const float FloorMarkerHeight = 0.17f; // clearly above the visible bright floor
        /// <summary>
        /// Label order matches the indices Act and CanAct use: 0 attack, 1 dodge, 2 heavy attack.
        /// </summary>
        private readonly string[] actions = { "공격 [1] / 좌클릭", "회피 [2] / Shift", "강공격 [3]" };
        private readonly List<Particle> particles = new List<Particle>();
        private Phase phase;
        private Pattern pattern;
        private int patternIndex;
        /// <summary>
        /// Every timer except clock counts down and is clamped at zero in Tick; phaseClock alone
        /// may dip below zero for one tick before the phase switches.
        /// </summary>
        private float clock, phaseClock, attackCooldown, dodgeCooldown, heavyCooldown, invincible, dodgeSeconds, hintSeconds;
        private int hearts = 4;
        private float stamina = 100;
        private float pulse;
        private string hint = "";
        /// <summary>
        /// Chosen in PreparePattern and reused by Strike, so the hit test matches the marker as it
        /// was drawn even after the player moves.
        /// </summary>
        private Vector3 dodgeDirection, lineDirection, circleCenter;
        private int halfSide;
        private bool started, rewarded;
        private Transform geometry;
        private GameObject line, circle, half, safeCircle;
        private Material warningMaterial, safeMaterial, sparkMaterial, whiteMaterial;
        /// <summary>
        /// Fixed arena centre; attack range, the arena bound, markers and hit tests are all
        /// measured from it on the flat XZ plane.
        /// </summary>
        private static readonly Vector3 BossCenter = new Vector3(0, 0, 53);
        private RectTransform worldHealthRoot, worldHealthFill;
        private UnityEngine.UI.Text worldHealthLabel, worldHealthTitle;
        /// <summary>
        /// Empty until BuildWorldHealthBar has created the label.
        /// </summary>
        public string WorldHealthText => worldHealthLabel ? worldHealthLabel.text : "";

        public override string Title => "보스 토벌 · 숲의 그릇 수호자";
        public override string Instructions => "WASD 이동 · 노랑→빨강 바닥을 피하세요!  [1]/좌클릭 공격  [2]/Shift 회피  [3] 강공격. 빈틈에 공격하면 더 강해요.";
        public override string Status
        {
            get
            {
                if (Finished) return Result;
                if (hintSeconds > 0) return hint;
                if (phase == Phase.Warning) return PatternName() + " 전조! 안전한 바닥으로 이동하세요";
                if (phase == Phase.Danger) return "지금 회피! 빨간 바닥에 공격이 떨어져요";
                if (phase == Phase.Recovery) return "보스가 지쳤어요! 강공격을 넣을 기회예요";
                return "거리를 좁히며 다음 공격을 준비해요";
            }
        }
        public override string Detail
        {
            get
            {
                // Both counts are clamped because the string constructor throws on a negative
                // count; with hearts 3 this gives three filled and one empty symbol.
                var life = new string('♥', Mathf.Max(0, hearts)) + new string('♡', Mathf.Max(0, 4 - hearts));
                var hp = World ? ChiikawaBalance.Format(World.BossHealth) + " / " + ChiikawaBalance.Format(World.BossMaxHealth) : "—";
                return life + "   스태미나 " + Mathf.RoundToInt(stamina) + " / 100\n보스 체력 " + hp + "\n회피 " + (dodgeCooldown > 0 ? dodgeCooldown.ToString("0.0") + "초" : "준비") + "  ·  강공격 " + (heavyCooldown > 0 ? heavyCooldown.ToString("0.0") + "초" : "준비") + (phase == Phase.Recovery ? "  ·  빈틈 피해 ×1.5" : "");
            }
        }
        public override float TimeRemaining => Mathf.Max(0, Duration - clock);
        /// <summary>
        /// Share of boss health already removed: 300 left of 1000 gives 0.7. A missing World or a
        /// zero maximum gives 0 instead of dividing.
        /// </summary>
        public override float Progress { get { return World == null || World.BossMaxHealth <= 0 ? 0 : Mathf.Clamp01(1f - (float)(World.BossHealth / World.BossMaxHealth)); } }
        public override string[] ActionLabels => actions;
        public override float ViewDistance => 24;
        public override float ViewPitch => 42;
        public override bool AllowMovement => true;
        public int Hearts { get { return hearts; } }
        public float Stamina { get { return stamina; } }
        public string AttackPhase { get { return phase.ToString(); } }

        public override void Begin(ChiikawaIdleWorld world, ChiikawaIdleState state, ChiikawaPlayer player)
        {
            // Per-fight state is reset before the validity check, so a failed entry still reports
            // clean values; phaseClock 1.4 is the grace period before the first pattern.
            base.Begin(world, state, player); Finished = false; Result = ""; started = true; rewarded = false; hearts = 4; stamina = 100; clock = 0; phase = Phase.Ready; phaseClock = 1.4f; attackCooldown = dodgeCooldown = heavyCooldown = invincible = 0; patternIndex = 0; dodgeSeconds = 0; Focus = new Vector3(0, 2.2f, 51);
            if (!World || !State || !Player || !World.BossActive) { Finish("보스가 준비되지 않았어요. 다시 입장해 주세요."); return; }
            // Use the gameplay boss stats even if the compact idle display was disabled before entry.
            World.ConfigureFieldBoss(Math.Max(World.BossMaxHealth, State.Attack * 14));
            // BuildArena must run before the first PreparePattern, which positions and enables the
            // marker objects it creates.
            Player.StopAutoMove(); Teleport(ChiikawaIdleWorld.BossPosition); BuildArena(); BuildWorldHealthBar(); Hint("노란 전조를 보고, 빨강 공격 직전에 회피해요!", 2.2f);
        }
        public override bool CanAct(int index)
        {
            if (Finished || !started) return false;
            // Attacks are blocked while a dodge dash is moving; heavy attacks also wait on
            // attackCooldown, so one right after a light attack waits up to .42 s.
            switch (index) { case 0: return attackCooldown <= 0 && stamina >= AttackCost && dodgeSeconds <= 0; case 1: return dodgeCooldown <= 0 && stamina >= DodgeCost; case 2: return heavyCooldown <= 0 && attackCooldown <= 0 && stamina >= HeavyCost && dodgeSeconds <= 0; default: return false; }
        }
        public override void Act(int index)
        {
            if (Finished || !started || !World || !Player) return;
            // Picks the stamina message when stamina is below the cost of the requested action,
            // otherwise a generic not-ready hint.
            if (!CanAct(index)) { Hint(stamina < (index == 2 ? HeavyCost : index == 1 ? DodgeCost : AttackCost) ? "스태미나가 부족해요. 잠시 숨을 고르세요." : "아직 준비 중이에요.", .65f); return; }
            if (index == 1) { Dodge(); return; }
            if (index == 0 || index == 2)
            {
                // Flat distance from BossCenter; the heavy attack reaches a little farther than
                // the light one.
                float requiredRange = index == 2 ? 6.2f : 5.8f;
                if (FlatDistance(Player.transform.position, BossCenter) > requiredRange) { Hint("보스에게 조금 더 다가가 주세요.", .8f); Pose("attack", .35f); return; }
                // A heavy attack in Recovery deals 3.1 × 1.5 = 4.65 × Attack, a light attack in
                // Warning or Danger deals 0.45 × Attack, and Ready leaves the base value.
                double multiplier = index == 2 ? 3.1 : 1; if (phase == Phase.Recovery) multiplier *= 1.5; else if (phase == Phase.Warning || phase == Phase.Danger) multiplier *= 0.45;
                // Stamina and cooldowns are only spent when HitFieldBoss reports a hit.
                if (!World.HitFieldBoss(State.Attack * multiplier)) return;
                stamina = Mathf.Max(0, stamina - (index == 2 ? HeavyCost : AttackCost));
                attackCooldown = index == 2 ? .7f : .42f; if (index == 2) { heavyCooldown = 5f; Burst(BossCenter + new Vector3(0, 2, -1.9f), 11, true); Hint(phase == Phase.Recovery ? "빈틈 강공격! 크게 흔들렸어요!" : "강공격! 다음에는 보스의 빈틈을 노려 봐요.", .8f); }
                else Burst(BossCenter + new Vector3(0, 1.4f, -2), 4, false);
                UpdateWorldHealthBar(); CheckVictory();
            }
        }
        public override void Tick(float deltaTime)
        {
            // Refreshed before the started/Finished check, so the bar still shows the final state
            // after the fight ends.
            UpdateWorldHealthBar();
            if (!started || Finished) return;
            // A long frame advances at most 0.1 s, so a hitch cannot skip past the .42 s Danger
            // window in one step.
            float dt = Mathf.Clamp(deltaTime, 0, .1f); if (dt <= 0) return;
            // Stamina returns at 15 per second in Ready and Recovery and 8 otherwise; a full 1.65
            // s Recovery restores about 24.75.
            clock += dt; phaseClock -= dt; hintSeconds = Mathf.Max(0, hintSeconds - dt); attackCooldown = Mathf.Max(0, attackCooldown - dt); dodgeCooldown = Mathf.Max(0, dodgeCooldown - dt); heavyCooldown = Mathf.Max(0, heavyCooldown - dt); invincible = Mathf.Max(0, invincible - dt); stamina = Mathf.Min(100, stamina + dt * (phase == Phase.Ready || phase == Phase.Recovery ? 15 : 8));
            // The dodge moves before BoundPlayer so a dash cannot leave the arena. Victory is
            // checked before the time limit, so a killing blow on the last tick counts as a win.
            AnimateParticles(dt); UpdateDodge(dt); BoundPlayer(); ReadInput(); if (CheckVictory()) return;
            if (clock >= Duration) { Lose("시간이 끝났어요. 돈과 경험치를 잃지 않았어요. 다시 도전해요!"); return; }
            // Each phase resets phaseClock rather than adding to it: Warning 1.18 s, Danger .42 s,
            // Recovery 1.65 s, then Ready .85 s.
            if (phaseClock <= 0)
            {
                if (phase == Phase.Ready) PreparePattern();
                else if (phase == Phase.Warning) { phase = Phase.Danger; phaseClock = .42f; SetWarningColor(new Color(1f, .2f, .23f, .55f)); }
                else if (phase == Phase.Danger) { Strike(); if (Finished) return; phase = Phase.Recovery; phaseClock = 1.65f; HideWarnings(); Burst(BossCenter + new Vector3(0, 1.1f, 0), 7, false); }
                else { phase = Phase.Ready; phaseClock = .85f; }
            }
            // During Danger the red marker's alpha flickers between about .29 and .55.
            pulse += dt * 7; if (phase == Phase.Danger && warningMaterial) SetWarningColor(new Color(1f, .16f, .2f, .42f + Mathf.Sin(pulse) * .13f));
        }

        private void ReadInput()
        {
            var keyboard = Keyboard.current;
            // Shift goes through Act(1), so the same stamina and cooldown checks apply as for the
            // on-screen action.
            if (keyboard != null && (keyboard.leftShiftKey.wasPressedThisFrame || keyboard.rightShiftKey.wasPressedThisFrame)) Act(1);
            if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            {
                // Clicks over UI are skipped so pressing an action button does not also fire a
                // light attack.
                bool uiClick = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
                if (!uiClick) Act(0);
            }
        }
        private void Dodge()
        {
            Vector3 input = Vector3.zero; var keyboard = Keyboard.current;
            // Each axis is -1, 0 or 1; opposite keys held together cancel out.
            if (keyboard != null) input = new Vector3((keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed ? 1 : 0) - (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed ? 1 : 0), 0, (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed ? 1 : 0) - (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed ? 1 : 0));
            // Only the camera's yaw is used, so W dodges away from the camera on the flat ground;
            // with no main camera, world axes are used.
            Quaternion view = Camera.main ? Quaternion.Euler(0, Camera.main.transform.eulerAngles.y, 0) : Quaternion.identity;
            // With no direction held, the dodge goes to the camera's right.
            dodgeDirection = input.sqrMagnitude > .01f ? view * input.normalized : view * Vector3.right; dodgeDirection.y = 0; dodgeDirection.Normalize();
            // Invincibility (.48 s) outlasts the .24 s dash; Max keeps any longer post-hit
            // invincibility.
            stamina -= DodgeCost; dodgeCooldown = 1.15f; invincible = Mathf.Max(invincible, .48f); dodgeSeconds = .24f; Player.StopAutoMove(); Pose("walk", .35f); Burst(Player.transform.position + Vector3.up * .12f, 6, false); Hint("가볍게 회피! 잠깐 동안 공격을 받지 않아요.", .6f);
        }
        private void UpdateDodge(float dt)
        {
            // Moves at 11.5 units per second, capped by the remaining dash time, so a full dodge
            // covers about 2.76 units. A CharacterController is used when enabled so collisions
            // apply.
            if (dodgeSeconds <= 0 || !Player) return; float step = Mathf.Min(dt, dodgeSeconds); dodgeSeconds -= step; var move = dodgeDirection * (11.5f * step); var body = Player.GetComponent<CharacterController>(); if (body && body.enabled) body.Move(move); else Player.transform.position += move;
        }
        private void BoundPlayer()
        {
            // A player more than 11 flat units out is pulled back to 10.6, just inside the 10.7
            // ring drawn by BuildArena.
            if (!Player) return; Vector3 p = Player.transform.position - BossCenter; p.y = 0; if (p.magnitude > 11) { Teleport(BossCenter + p.normalized * 10.6f); Hint("전투 구역 안에서 수호자를 상대해요.", .8f); }
        }
        private void PreparePattern()
        {
            // Patterns rotate Line, Circle, Half by patternIndex modulo 3, aimed at the player's
            // position at this moment.
            HideWarnings(); pattern = (Pattern)(patternIndex++ % 3); phase = Phase.Warning; phaseClock = 1.18f; Vector3 target = Player.transform.position; target.y = 0;
            if (pattern == Pattern.Line)
            {
                // Standing exactly on the boss centre gives no direction, so it falls back to
                // Vector3.back.
                lineDirection = target - BossCenter; lineDirection.y = 0; if (lineDirection.sqrMagnitude < .01f) lineDirection = Vector3.back; lineDirection.Normalize();
                // The 12.1-long bar centred 5.45 out spans from -0.6 to 11.5 along the line, and
                // its 3.3 width gives 1.65 each side; these are the bounds Strike tests.
                line.transform.position = BossCenter + lineDirection * 5.45f + Vector3.up * FloorMarkerHeight; line.transform.rotation = Quaternion.LookRotation(lineDirection); line.SetActive(true);
                // The safe spot sits 4 units to the side, outside the 1.65 half-width.
                Vector3 side = Vector3.Cross(Vector3.up, lineDirection); safeCircle.transform.position = BossCenter + lineDirection * 4.7f + side * 4 + Vector3.up * FloorMarkerHeight;
            }
            else if (pattern == Pattern.Circle)
            {
                // The circle centre stays within 8.5 of the boss. Its 5.9 diameter gives the 2.95
                // radius Strike tests.
                Vector3 offset = target - BossCenter; if (offset.magnitude > 8.5f) offset = offset.normalized * 8.5f; circleCenter = BossCenter + offset;
                circle.transform.position = circleCenter + Vector3.up * FloorMarkerHeight; circle.SetActive(true);
                // The safe spot is 4 units from the circle centre toward the boss, outside the
                // 2.95 radius.
                Vector3 away = BossCenter - circleCenter; if (away.sqrMagnitude < .01f) away = Vector3.back; safeCircle.transform.position = circleCenter + away.normalized * 4 + Vector3.up * FloorMarkerHeight;
            }
            else
            {
                // halfSide is 1 when the player is at or right of the boss on x. The 11.7-wide
                // slab centred 5.7 out covers x offsets from -0.15 to 11.55, and its 22.5 depth
                // covers z ±11.25, matching Strike; the safe spot is on the other side.
                halfSide = target.x >= BossCenter.x ? 1 : -1; half.transform.position = BossCenter + new Vector3(halfSide * 5.7f, FloorMarkerHeight, 0); half.SetActive(true); safeCircle.transform.position = BossCenter + new Vector3(-halfSide * 5, FloorMarkerHeight, -3.5f);
            }
            safeCircle.SetActive(true); SetWarningColor(new Color(1, .77f, .16f, .44f));
        }
        private void Strike()
        {
            // Any remaining invincibility, from a dodge or an earlier hit, skips the whole check,
            // including the dodged hint.
            if (!Player || invincible > 0) return; Vector3 p = Player.transform.position; p.y = 0; bool hit;
            if (pattern == Pattern.Line)
            {
                // forward is the distance along the attack line; side is the unsigned distance
                // across it.
                Vector3 rel = p - BossCenter; float forward = Vector3.Dot(rel, lineDirection), side = Mathf.Abs(Vector3.Dot(rel, Vector3.Cross(Vector3.up, lineDirection)));
                hit = forward >= -.6f && forward <= 11.5f && side <= 1.65f;
            }
            else if (pattern == Pattern.Circle) hit = FlatDistance(p, circleCenter) <= 2.95f;
            else hit = (p.x - BossCenter.x) * halfSide >= -.15f && Mathf.Abs(p.z - BossCenter.z) <= 11.25f;
            if (!hit) { Hint("잘 피했어요! 보스가 지친 지금 공격하세요.", .9f); return; }
            // One second of invincibility after a hit, so overlapping checks cannot take two
            // hearts at once.
            hearts--; invincible = 1.0f; Burst(Player.transform.position + Vector3.up * .6f, 8, true); Hint("앗! 하트 -1. 바닥 표시를 보고 피하세요.", 1.1f);
            // Four hits end the fight from full hearts; Lose also cancels the boss in World.
            if (hearts <= 0) Lose("잠시 쉬어 가요. 돈·경험치·장비는 잃지 않았어요!");
        }
        private bool CheckVictory()
        {
            // Wins only when World reports the boss inactive and its health at or below zero; once
            // Finished it keeps returning true so Tick stops.
            if (Finished) return true; if (!World || World.BossActive || World.BossHealth > 0) return false;
            // rewarded keeps Award from running more than once.
            if (!rewarded) { rewarded = true; Award(JobKind.Hunt, 1); }
            HideWarnings(); Pose("cheer", 1.3f); Finish("토벌 성공! 돈 +" + ChiikawaBalance.Format(EarnedMoney) + " · 경험치 +" + ChiikawaBalance.Format(EarnedExperience)); return true;
        }
        private void Lose(string result)
        {
            HideWarnings(); if (World) World.CancelBoss(); Finish(result);
        }
        /// <summary>
        /// A newer hint replaces the old one; Status shows it over the phase text while hintSeconds
        /// is above zero.
        /// </summary>
        private void Hint(string text, float seconds) { hint = text; hintSeconds = seconds; }
        private string PatternName() { return pattern == Pattern.Line ? "직선 돌진" : pattern == Pattern.Circle ? "동그란 충격파" : "한쪽 휩쓸기"; }

        private void BuildArena()
        {
            // The group is placed at the world origin so marker positions can be given directly in
            // world coordinates.
            geometry = Group(transform, "Boss arena visible warnings", Vector3.zero);
            geometry.position = Vector3.zero; geometry.rotation = Quaternion.identity;
            // All three attack markers share this material, so SetWarningColor recolours whichever
            // one is shown.
            warningMaterial = Fabric("Boss floor telegraph", new Color(1f, .77f, .16f, .44f), .12f); Transparent(warningMaterial);
            safeMaterial = Fabric("Safe mint floor", new Color(.31f, .91f, .66f, .16f), .15f); Transparent(safeMaterial);
            sparkMaterial = Fabric("Warm impact sparks", new Color(1f, .77f, .38f), .36f); whiteMaterial = Fabric("Dodge mint puffs", new Color(.78f, 1f, .91f), .2f);
            line = Primitive(geometry, "Straight attack warning", Vector3.up * FloorMarkerHeight, new Vector3(3.3f, .025f, 12.1f), warningMaterial, PrimitiveType.Cube, false);
            circle = Primitive(geometry, "Circle attack warning", Vector3.up * FloorMarkerHeight, new Vector3(5.9f, .013f, 5.9f), warningMaterial, PrimitiveType.Cylinder, false);
            half = Primitive(geometry, "Half arena attack warning", Vector3.up * FloorMarkerHeight, new Vector3(11.7f, .025f, 22.5f), warningMaterial, PrimitiveType.Cube, false);
            safeCircle = Primitive(geometry, "Safe mint spot", Vector3.up * FloorMarkerHeight, new Vector3(2.2f, .012f, 2.2f), safeMaterial, PrimitiveType.Cylinder, false);
            // 81 points, with the last equal to the first, close the 10.7-radius ring.
            var ring = new List<Vector3>(); for (int i = 0; i <= 80; i++) { float angle = i * Mathf.PI * 2 / 80; ring.Add(BossCenter + new Vector3(Mathf.Cos(angle) * 10.7f, FloorMarkerHeight, Mathf.Sin(angle) * 10.7f)); }
            Tube(geometry, "Golden arena boundary", ring, .035f, Fabric("Arena boundary gold", new Color(.9f, .71f, .35f), .3f), 8);
            HideWarnings();
        }
        private static void Transparent(Material material)
        {
            // Switches the material to alpha-blended transparency with depth writes off, drawn in
            // the transparent render queue (3000).
            material.SetFloat("_Surface", 1f); material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha); material.SetFloat("_ZWrite", 0f);
            material.SetOverrideTag("RenderType", "Transparent"); material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.renderQueue = 3000;
        }
        /// <summary>
        /// Sets both the color property and _BaseColor, so the colour applies whichever one the
        /// shader reads.
        /// </summary>
        private void SetWarningColor(Color color) { if (warningMaterial) { warningMaterial.color = color; warningMaterial.SetColor("_BaseColor", color); } }
        /// <summary>
        /// Null checks let this run before BuildArena and after End has destroyed the objects.
        /// </summary>
        private void HideWarnings() { if (line) line.SetActive(false); if (circle) circle.SetActive(false); if (half) half.SetActive(false); if (safeCircle) safeCircle.SetActive(false); }
        private void Burst(Vector3 at, int count, bool strong)
        {
            // Particles are children of geometry, so none are made before the arena exists or
            // after it is destroyed.
            if (!geometry) return;
            for (int i = 0; i < count; i++)
            {
                float size = strong ? .12f : .075f; var root = Sphere(geometry, strong ? "Warm hit sparkle" : "Soft dodge puff", at, Vector3.one * size, strong ? sparkMaterial : whiteMaterial, false);
                // The upward speed is made positive plus .6 so every particle rises first.
                Vector3 velocity = UnityEngine.Random.insideUnitSphere * (strong ? 2.3f : 1.3f); velocity.y = Mathf.Abs(velocity.y) + .6f; particles.Add(new Particle { Root = root.transform, Velocity = velocity, Life = .55f, Max = .55f, Size = size });
            }
        }
        private void AnimateParticles(float dt)
        {
            // Walks backward so RemoveAt does not skip entries. Entries whose object is gone or
            // whose life is spent are dropped; the rest fall under gravity 3 and shrink with
            // remaining life.
            for (int i = particles.Count - 1; i >= 0; i--) { var item = particles[i]; item.Life -= dt; if (!item.Root || item.Life <= 0) { if (item.Root) Destroy(item.Root.gameObject); particles.RemoveAt(i); continue; } item.Velocity += Vector3.down * (dt * 3); item.Root.position += item.Velocity * dt; item.Root.localScale = Vector3.one * (item.Size * item.Life / item.Max); }
        }
        /// <summary>
        /// a and b are struct copies, so zeroing y does not touch the caller's vectors.
        /// </summary>
        private static float FlatDistance(Vector3 a, Vector3 b) { a.y = b.y = 0; return Vector3.Distance(a, b); }

        private void BuildWorldHealthBar()
        {
            // Reuses a font from the idle UI's first Text when one exists; otherwise creates an OS
            // font from a fallback name list.
            Font font = null; var ui = ChiikawaIdleUI.Instance;
            var sourceText = ui ? ui.GetComponentInChildren<UnityEngine.UI.Text>(true) : null;
            if (sourceText) font = sourceText.font;
            if (!font) font = Own(Font.CreateDynamicFontFromOSFont(new[] { "Malgun Gothic", "맑은 고딕", "Noto Sans CJK KR", "Arial" }, 40));
            // The 520 × 100 canvas at scale .018 is about 9.4 × 1.8 world units.
            var root = new GameObject("Boss large world health bar", typeof(RectTransform), typeof(Canvas)); root.transform.SetParent(transform, false); worldHealthRoot = (RectTransform)root.transform; worldHealthRoot.sizeDelta = new Vector2(520, 100); worldHealthRoot.localScale = Vector3.one * .018f;
            var canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.WorldSpace; canvas.worldCamera = Camera.main; canvas.overrideSorting = true; canvas.sortingOrder = 42;
            HealthImage(worldHealthRoot, "Cocoa health panel", Vector2.zero, new Vector2(520, 100), new Color(.26f, .17f, .13f));
            HealthImage(worldHealthRoot, "Cream health panel", new Vector2(0, 1), new Vector2(512, 92), new Color(1, .98f, .91f));
            worldHealthTitle = HealthText(worldHealthRoot, font, "숲의 그릇 수호자", new Vector2(0, 26), new Vector2(490, 35), 26, new Color(.27f, .19f, .14f));
            HealthImage(worldHealthRoot, "Dark empty boss health", new Vector2(0, -22), new Vector2(488, 38), new Color(.30f, .22f, .20f));
            // With its pivot on the left edge at x -240, the fill shrinks from the right as
            // UpdateWorldHealthBar changes its width.
            worldHealthFill = HealthImage(worldHealthRoot, "Visible red boss health", new Vector2(-240, -22), new Vector2(480, 30), new Color(.94f, .33f, .39f));
            worldHealthFill.pivot = new Vector2(0, .5f);
            worldHealthLabel = HealthText(worldHealthRoot, font, "", new Vector2(0, -22), new Vector2(470, 36), 26, Color.white);
            // Hides the floating bar under World children whose names start with the boss prefix,
            // so only this bar shows.
            foreach (Transform child in World.transform) if (child.name.StartsWith("Boss · ", StringComparison.Ordinal)) { var oldBar = child.Find("Floating health bar"); if (oldBar) oldBar.gameObject.SetActive(false); }
            UpdateWorldHealthBar();
        }
        private static RectTransform HealthImage(Transform parent, string name, Vector2 position, Vector2 size, Color color)
        {
            // Centred anchors make anchoredPosition an offset from the canvas centre;
            // raycastTarget off keeps the bar from catching pointer events.
            var rect = new GameObject(name, typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<RectTransform>(); rect.SetParent(parent, false); rect.anchorMax = rect.anchorMin = new Vector2(.5f, .5f); rect.pivot = new Vector2(.5f, .5f); rect.anchoredPosition = position; rect.sizeDelta = size;
            var image = rect.GetComponent<UnityEngine.UI.Image>(); image.color = color; image.raycastTarget = false; return rect;
        }
        private static UnityEngine.UI.Text HealthText(Transform parent, Font font, string value, Vector2 position, Vector2 size, int pixels, Color color)
        {
            // The text value doubles as the object name.
            var rect = new GameObject(value, typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<RectTransform>(); rect.SetParent(parent, false); rect.anchorMax = rect.anchorMin = new Vector2(.5f, .5f); rect.anchoredPosition = position; rect.sizeDelta = size;
            var text = rect.GetComponent<UnityEngine.UI.Text>(); text.font = font; text.fontSize = pixels; text.fontStyle = FontStyle.Bold; text.text = value; text.color = color; text.alignment = TextAnchor.MiddleCenter; text.raycastTarget = false;
            var shadow = rect.gameObject.AddComponent<UnityEngine.UI.Shadow>(); shadow.effectColor = new Color(0, 0, 0, .35f); shadow.effectDistance = new Vector2(1, -1); return text;
        }
        private void UpdateWorldHealthBar()
        {
            if (!worldHealthRoot || !World) return;
            double maximum = World.BossMaxHealth, current = World.BossHealth;
            // 250 of 1000 health gives a ratio of .25 and a fill 120 wide.
            float ratio = maximum > 0 ? Mathf.Clamp01((float)(current / maximum)) : 0;
            worldHealthFill.sizeDelta = new Vector2(480 * ratio, 30);
            worldHealthLabel.text = ChiikawaBalance.Format(current) + " / " + ChiikawaBalance.Format(maximum);
            if (worldHealthTitle) worldHealthTitle.text = rewarded ? "수호자를 물리쳤어요!" : "숲의 그릇 수호자";
            // After a win the bar stays with the victory title; after a loss it is hidden.
            worldHealthRoot.gameObject.SetActive(!Finished || rewarded);
            // Placed above the boss and turned to match the camera on every call.
            worldHealthRoot.position = BossCenter + Vector3.up * 6.2f;
            if (Camera.main) worldHealthRoot.rotation = Camera.main.transform.rotation;
        }
        /// <summary>
        /// Runs after the camera may have moved this frame, so the bar keeps facing it.
        /// </summary>
        private void LateUpdate() { UpdateWorldHealthBar(); }
        public override void End()
        {
            // started is cleared first so Tick and Act do nothing afterwards; particle objects go
            // with geometry, so the list only needs clearing.
            started = false; HideWarnings(); if (geometry) Destroy(geometry.gameObject); if (World) World.CancelBoss(); if (worldHealthRoot) Destroy(worldHealthRoot.gameObject); particles.Clear(); base.End();
        }
        /// <summary>
        /// Life counts down from Max, and their ratio sets the shrinking scale.
        /// </summary>
        private sealed class Particle { public Transform Root; public Vector3 Velocity; public float Life, Max, Size; }
        /// <summary>
        /// Declaration order matters: PreparePattern casts patternIndex modulo 3 to this enum.
        /// </summary>
        private enum Pattern { Line, Circle, Half }
        private enum Phase { Ready, Warning, Danger, Recovery }
    }
}
