/*
 * Holds a costume shop catalog and the base class for field minigames. The costume class builds
 * items and prices from fixed tables of ten outfit and ten hat designs plus one cape. The minigame
 * base stores the world, state and player in Begin and leaves input, timing and display to
 * subclasses. It also provides helpers that pay rewards, play poses, move the player, end the game
 * and spawn floating text labels. Those helpers read the references set in Begin and do nothing
 * while they are missing.
 */
using UnityEngine;

namespace ChiikawaAdventure {
    public static class ChiikawaCostumes {
        public const int Count = 10;

        /// <summary>
        /// A new array is built on every read, with outfits at 0–9, hats at 10–19 and the cape at
        /// 20, and returned in a read-only wrapper.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<EquipmentItem> Catalog {
            get {
                var items = new EquipmentItem[Count * 2 + 1];
                for (int i = 0; i < Count; i++) items[i] = Make(ItemKind.Outfit, i);
                for (int i = 0; i < Count; i++) items[Count + i] = Make(ItemKind.Hat, i);
                items[Count * 2] = Make(ItemKind.Cape, 0);
                return System.Array.AsReadOnly(items);
            }
        }

        /// <summary>
        /// Unknown kinds and out-of-range designs are priced at int.MaxValue; for example, outfit
        /// or hat design 4 costs 1500.
        /// </summary>
        public static int Price(ItemKind kind, int design) {
            if (kind == ItemKind.Cape) return design == 0 ? 1500 : int.MaxValue;
            if ((kind != ItemKind.Outfit && kind != ItemKind.Hat) || design < 0 || design >= Count) return int.MaxValue;
            return Prices[design];
        }

        public static EquipmentItem Make(ItemKind kind, int design) {
            if (kind == ItemKind.Cape) {
                // Only cape design 0 exists; any other design gives null.
                if (design != 0) return null;
                return new EquipmentItem { Id = "4-0-0", Name = "포근한 크리스마스 망토",
                    Kind = kind, Rarity = ItemRarity.Common, Variant = 0,
                    AttackBonus = 0, KnowledgeBonus = 0 };
            }
            if ((kind != ItemKind.Outfit && kind != ItemKind.Hat) || design < 0 || design >= Count) return null;
            // Designs are shifted by 3 in both the Id and the Variant, so design 2 becomes variant
            // 5 with an Id ending in "-0-5".
            return new EquipmentItem { Id = ((int)kind) + "-0-" + (design + 3),
                Name = kind == ItemKind.Outfit ? OutfitNames[design] : HatNames[design],
                Kind = kind, Rarity = ItemRarity.Common, Variant = design + 3,
                AttackBonus = ChiikawaBalance.ItemAttack(kind), KnowledgeBonus = ChiikawaBalance.ItemKnowledge(kind) };
        }

        static readonly string[] OutfitNames = {
            "분홍 파자마", "하늘 파자마", "노랑 파자마", "민트 파자마", "너구리 의상",
            "분홍 요정 드레스", "하늘 요정 드레스", "노랑 요정 드레스", "크리스마스 산타복", "루돌프 의상" };
        static readonly string[] HatNames = {
            "분홍 파자마 모자", "하늘 파자마 모자", "노랑 파자마 모자", "민트 파자마 모자", "너구리 모자",
            "분홍 요정 모자", "하늘 요정 모자", "노랑 요정 모자", "크리스마스 산타 모자", "루돌프 모자" };
        /// <summary>
        /// Indexed by design and shared by outfits and hats.
        /// </summary>
        static readonly int[] Prices = { 1000, 1000, 1000, 1000, 1500, 2000, 2000, 2000, 1500, 1500 };
    }

    public abstract class ChiikawaFieldGame : ChiikawaGearPiece {
        protected ChiikawaIdleWorld World;
        protected ChiikawaIdleState State;
        protected ChiikawaPlayer Player;

        public abstract string Title { get; }
        public abstract string Instructions { get; }
        public abstract string Status { get; }
        public abstract float TimeRemaining { get; }
        public abstract float Progress { get; }
        public abstract string[] ActionLabels { get; }
        public abstract void Act(int index);
        public abstract void Tick(float deltaTime);
        public bool Finished { get; protected set; }
        public string Result { get; protected set; } = "";
        public Vector3 Focus { get; protected set; }
        public virtual float ViewDistance { get { return 13f; } }
        public virtual float ViewPitch { get { return 47f; } }
        public virtual bool AllowMovement { get { return true; } }

        public double EarnedMoney { get; protected set; }
        public double EarnedExperience { get; protected set; }
        public double EarnedKnowledge { get; protected set; }
        public virtual string Detail { get { return ""; } }
        /// <summary>
        /// By default every action index is allowed until the game finishes.
        /// </summary>
        public virtual bool CanAct(int index) { return !Finished; }
        public virtual bool UsesHold(int index) { return false; }
        /// <summary>
        /// By default, pressing acts once and releasing does nothing.
        /// </summary>
        public virtual void SetHeld(int index, bool held) { if (held) Act(index); }

        /// <summary>
        /// The helpers below depend on these references, so an override that skips the base call
        /// leaves Award, Pose and Teleport with no effect.
        /// </summary>
        public virtual void Begin(ChiikawaIdleWorld world, ChiikawaIdleState state, ChiikawaPlayer player) {
            World = world; State = state; Player = player;
        }
        public virtual void End() { }

        /// <summary>
        /// Each base reward is scaled by State.CalculateReward and then by units, so units 2
        /// doubles it; zero or negative units add nothing.
        /// </summary>
        protected void Award(JobKind job, double units = 1.0) {
            if (State == null || units <= 0.0) return;
            ChiikawaBalance.ActiveRewards(job, out double money, out double experience, out double knowledge);
            money = State.CalculateReward(job, money) * units;
            experience = State.CalculateReward(job, experience) * units;
            knowledge = State.CalculateReward(job, knowledge) * units;
            EarnedMoney += money; EarnedExperience += experience; EarnedKnowledge += knowledge;
            State.AddRewards(job, money, experience, knowledge, true, true);
        }

        protected void Pose(string action, float seconds = 0.6f) {
            // Unity's overloaded boolean test treats a destroyed player or character as absent.
            var character = Player ? Player.GetComponentInChildren<Chiikawa3DCharacter>() : null;
            if (character) character.SetAction(action, seconds);
        }

        protected void Teleport(Vector3 position) {
            if (!Player) return;
            Player.StopAutoMove();
            var controller = Player.GetComponent<CharacterController>();
            bool wasEnabled = controller && controller.enabled;
            // The CharacterController is turned off while the position is set directly, then
            // restored to whatever state it had before.
            if (controller) controller.enabled = false;
            Player.transform.position = position + Vector3.up * 0.05f;
            if (controller) controller.enabled = wasEnabled;
        }

        /// <summary>
        /// Also halts any automatic movement of the player.
        /// </summary>
        protected void Finish(string result) {
            Finished = true; Result = result;
            if (Player) Player.StopAutoMove();
        }

        /// <summary>
        /// Creates a child text label under this game at localPosition, tilted 55° to face a camera
        /// looking down. It uses the built-in font's material so the label renders.
        /// </summary>
        protected GameObject Marker(string text, Vector3 localPosition, Color color, float size = 0.25f) {
            var root = new GameObject(text);
            root.transform.SetParent(transform, false);
            root.transform.localPosition = localPosition;
            var label = root.AddComponent<TextMesh>();
            label.text = text; label.fontSize = 60; label.characterSize = size;
            label.anchor = TextAnchor.MiddleCenter; label.alignment = TextAlignment.Center; label.color = color;
            label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            root.GetComponent<MeshRenderer>().sharedMaterial = label.font.material;
            root.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
            return root;
        }
    }
}
