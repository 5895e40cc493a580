/*
 * Builds the seven accessory items from name and price arrays indexed by variant. Make checks the
 * variant and fills a new item with accessory kind, common rarity and zero bonuses. Catalog calls
 * Make once for each variant on every read.
 */
using System.Collections.Generic;

namespace ChiikawaAdventure
{
    /// <summary>치이카와 장신구(RPG 소유·코디) 카탈로그. Variant 0~6.
    /// 장신구는 공격·지식 보정이 없다(0).</summary>
    public static class ChiikawaAccessories
    {
        public const int Count = 7;

        static readonly string[] Names = {
            "핑크 곰돌이 크로스백", "나무 기타", "맥주 캔", "추억 카메라",
            "천사 날개", "딸기 롤리팝", "빨간 루돌프 코",
        };
        /// <summary>
        /// Indexed by the same variant as Names, so both arrays must keep Count entries in matching
        /// order.
        /// </summary>
        static readonly int[] Prices = { 800, 1500, 700, 2000, 3000, 500, 700 }; // 상점 가격

        /// <summary>순수 카탈로그(ReadOnly) — 전체 7종을 variant 순서로 담는다.</summary>
        public static IReadOnlyList<EquipmentItem> Catalog
        {
            get
            {
                var list = new EquipmentItem[Count];
                // Every read of Catalog builds fresh items through Make, so a caller changing one
                // item does not affect later reads.
                for (int v = 0; v < Count; v++) list[v] = Make(v);
                return System.Array.AsReadOnly(list);
            }
        }

        /// <summary>variant 장신구 판매가. 범위 밖이면 int.MaxValue.</summary>
        public static int Price(int variant) => variant >= 0 && variant < Count ? Prices[variant] : int.MaxValue;

        public static EquipmentItem Make(int variant)
        {
            // Out-of-range variants return null instead of throwing; for example, Make(7) is null.
            if (variant < 0 || variant >= Count) return null;
            // The Id appends the variant to a fixed prefix, so variant 3 gives "3-0-3".
            return new EquipmentItem
            {
                Id = "3-0-" + variant,
                Name = Names[variant],
                Kind = ItemKind.Accessory,
                Rarity = ItemRarity.Common,
                Variant = variant,
                AttackBonus = 0,
                KnowledgeBonus = 0,
            };
        }
    }
}
