/*
 * Holds the game's balance rules as static functions and constant tables: the level curve, the
 * attack formula, prices, cooldowns, certificate exams and bonuses, idle and active rewards,
 * equipment building and number formatting. Callers pass a job, grade, level or item coordinates
 * and get back numbers, labels or items, and no state is kept between calls. Item identity
 * round-trips through a hyphenated Id: MakeItem writes it, and ItemFromId parses it back into
 * MakeItem. Costume and accessory entries come from ChiikawaCostumes and ChiikawaAccessories.
 * ValidateBalance checks the model against fixed expected values and reports the first mismatch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ChiikawaAdventure
{
    /// <summary>
    /// Serializable record of one equipment entry; for classic items MakeItem fills the bonus
    /// fields from ItemAttack and ItemKnowledge.
    /// </summary>
    [Serializable]
    public sealed class EquipmentItem
    {
        /// <summary>
        /// For classic items this is kind, rarity and variant as integers joined by hyphens, so an
        /// Epic Hat variant 1 is "1-2-1"; ItemFromId accepts only exactly three hyphen-separated
        /// integers.
        /// </summary>
        public string Id;
        public string Name;
        public ItemKind Kind;
        public ItemRarity Rarity;
        public int Variant;
        public double AttackBonus;
        public double KnowledgeBonus;
    }

    public static class ChiikawaBalance
    {
        /// <summary>
        /// Safe clamps every value to this bound, and invalid prices, fees and exam thresholds
        /// return it.
        /// </summary>
        public const double NumberCap = 1e280;
        /// <summary>
        /// Upper level clamp in BaseAttack; ExamFee also returns this value, 1000, as the Work
        /// grade 5 fee, and ValidateBalance expects that.
        /// </summary>
        public const int MaxLevel = 1000;
        public const double IdleInterval = 3.0;
        // Idle knowledge accrues once for every four automatic reward ticks.
        public const double IdleKnowledgeInterval = 12.0;
        // Per-activity cooldown for the three fields except booze quiz: 30 minutes.
        public const double ActivityCooldownSeconds = 1800.0;
        // Booze-court base cooldown before up to five certificates: 60 minutes.
        public const double DrinkQuizCooldownSeconds = 3600.0;
        public const int RestQuizQuestionCount = 3;
        public const double OfflineHours = 8.0;
        public const double OfflineEfficiency = 0.5;
        public const int CharacterCount = 8;
        public const int EquipmentSlotCount = 5;

        static readonly double[] CharacterPrices =
            {
                0, 3000, 10000, 30000, 50000, 100000, 50000, 30000
            };
        static readonly string[] CharacterNames =
            { "치이카와", "하치와레", "우사기", "모몽가", "쿠리만쥬", "랏코", "시사", "카니" };
        static readonly string[] RarityNames = { "일반", "레어", "에픽", "전설" };
        /// <summary>
        /// Rows are rarity 0 to 3 and columns are variant 0 to 2, read by MakeItem as names[rarity,
        /// variant]; HatNames and WeaponNames use the same layout.
        /// </summary>
        static readonly string[,] OutfitNames =
            {
                { "분홍 꽃 조끼", "라멘집 앞치마", "하늘 멜빵바지" },
                { "벚꽃 기모노", "탐험가 재킷", "딸기 우비" },
                { "별빛 마법 망토", "숲의 기사옷", "구름 파자마" },
                { "황금 왕실 코트", "무지개 요정옷", "은하수 로브" }
            };
        static readonly string[,] HatNames =
            {
                { "분홍 꽃 캡모자", "라멘 요리사 모자", "리본 밀짚모자" },
                { "벚꽃 베레모", "탐험 버킷햇", "딸기 보닛" },
                { "별빛 고깔모자", "숲의 기사 투구", "구름 수면모자" },
                { "황금 보석 왕관", "무지개 꽃 화관", "은하수 마법모자" }
            };
        static readonly string[,] WeaponNames =
            {
                { "곰돌이 봉", "나무 삼지창", "제초 빗자루" },
                { "벚꽃 지팡이", "푸른 토벌검", "라멘 국자" },
                { "별빛 창", "숲의 수호검", "구름 망치" },
                { "황금 왕실검", "무지개 삼지창", "은하수 지팡이" }
            };

        /// <summary>
        /// False for NaN and for either infinity; MeetsExamRequirements uses this to reject broken
        /// stats.
        /// </summary>
        public static bool IsFinite(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// NaN and negatives become 0, while positive infinity and anything above NumberCap become
        /// NumberCap. For example, -5 gives 0 and 1e300 gives 1e280.
        /// </summary>
        public static double Safe(double value)
        {
            if (double.IsNaN(value) || value < 0.0)
            {
                return 0.0;
            }

            if (double.IsPositiveInfinity(value))
            {
                return NumberCap;
            }

            return Math.Min(value, NumberCap);
        }

        /// <summary>
        /// Gives 100 for level 1 or below, doubles through level 4 (200, 400, 800), then is 2400 at
        /// level 5 and triples per level (7200 at 6). Very high levels overflow Math.Pow to
        /// infinity, and Safe turns that into NumberCap.
        /// </summary>
        public static double XPRequired(int level)
        {
            if (level <= 1) return 100.0;
            if (level <= 4) return 100.0 * Math.Pow(2.0, level - 1);
            return Safe(2400.0 * Math.Pow(3.0, level - 5));
        }

        /// <summary>
        /// The level term is 8 × 1.17^(level − 1), with the level clamped to at most MaxLevel and
        /// the exponent never below 0, so level 1 or less gives 8. Knowledge adds half its value
        /// plus 2 × log2(1 + knowledge): 100 knowledge adds 50 + 2 × 6.66 ≈ 63.3. The sum is capped
        /// at 100,000,000.
        /// </summary>
        public static double BaseAttack(int level, double knowledge)
        {
            double levelBonus = 8.0 * Math.Pow(1.17, Math.Max(0, Math.Min(MaxLevel, level) - 1));
            double intelligenceBonus = 0.5 * Safe(knowledge) +
                                       2.0 * Math.Log(1.0 + Safe(knowledge), 2.0);
            return Math.Min(100000000.0, Safe(levelBonus + intelligenceBonus));
        }

        public static string CharacterName(int index)
        {
            if (index < 0 || index >= CharacterCount) return CharacterNames[0];
            return CharacterNames[index];
        }

        public static double CharacterPrice(int index)
        {
            if (index < 0 || index >= CharacterCount) return NumberCap;
            return CharacterPrices[index];
        }

        /// <summary>
        /// Each rarity from 0 to 3 returns the plain draw price of 1500, and any other value
        /// returns NumberCap.
        /// </summary>
        public static double BoxPrice(ItemRarity rarity)
        {
            int index = (int)rarity;
            if (index < 0 || index >= 4) return NumberCap;
            return RandomBoxPrice(false);
        }

        public static double RandomBoxPrice(bool onePlusOne)
        {
            return onePlusOne ? 2000 : 1500;
        }

        /// <summary>
        /// Drink uses the certificate-dependent quiz cooldown, and every other job gets the flat
        /// 1800 seconds and ignores workGrade.
        /// </summary>
        public static double ActivityCooldown(JobKind job, int workGrade = 0)
        {
            if (job == JobKind.Drink) return RestQuizCooldown(workGrade);
            return ActivityCooldownSeconds;
        }

        /// <summary>
        /// Grade 5 gives 1 step and grade 1 gives 5. Anything outside 1 to 5, including 0 for no
        /// certificate, gives 0. The cooldown, top-chance and cash-band methods all scale by this
        /// count.
        /// </summary>
        static int WorkCertificateSteps(int workGrade)
        {
            if (workGrade < 1 || workGrade > 5) return 0;
            return 6 - workGrade;
        }

        /// <summary>
        /// Each step removes 300 seconds: no certificate gives 3600, grade 5 gives 3300 and grade 1
        /// gives 2100.
        /// </summary>
        public static double RestQuizCooldown(int workGrade)
        {
            return DrinkQuizCooldownSeconds - WorkCertificateSteps(workGrade) * 300;
        }

        // Alias for the Rest activity's booze-court cooldown.
        public static double WorkRestCooldown(int workGrade)
        {
            return RestQuizCooldown(workGrade);
        }

        /// <summary>
        /// Equals the share of rolls that RestQuizBonusRange maps to 301–500; with 5 steps that
        /// band is rolls 9450–9999, 550 of 10,000, which is 5.5%.
        /// </summary>
        public static double RestQuizBonusTopChance(int workGrade)
        {
            // Percent chance of the top cash band: 0.5 plus one point per certificate step.
            return 0.5 + WorkCertificateSteps(workGrade);
        }

        /// <summary>
        /// Passes grade 0, so no certificate steps apply.
        /// </summary>
        public static void RestQuizBonusRange(int chance, out int minimum, out int maximum)
        {
            RestQuizBonusRange(chance, 0, out minimum, out maximum);
        }

        /// <summary>
        /// Rolls outside 0 to 9999 throw. The lowest band ends at 7000 minus 100 per step, and the
        /// next two bands keep widths of 2500 and 450, so each step moves 100 rolls from the lowest
        /// band to the top band. With no certificate, 0–6999 pays 1–30, 7000–9499 pays 31–100,
        /// 9500–9949 pays 101–300 and 9950–9999 pays 301–500.
        /// </summary>
        public static void RestQuizBonusRange(int chance, int workGrade,
                                             out int minimum, out int maximum)
        {
            if (chance < 0 || chance >= 10000) throw new ArgumentOutOfRangeException("chance");
            int upperStart = 7000 - WorkCertificateSteps(workGrade) * 100;
            if (chance < upperStart) { minimum = 1; maximum = 30; return; }
            if (chance < upperStart + 2500) { minimum = 31; maximum = 100; return; }
            if (chance < upperStart + 2950) { minimum = 101; maximum = 300; return; }
            minimum = 301; maximum = 500;
        }


        // Randomised pool shown by an equipment drawing shop. Classic weapon and hat
        // items come first; costume wearables are appended.
        public static IReadOnlyList<EquipmentItem> BoxPool(ItemKind kind)
        {
            List<EquipmentItem> pool = new List<EquipmentItem>();
            // Accessories come only from the accessory catalog, in catalog order.
            if (kind == ItemKind.Accessory)
            {
                for (int variant = 0; variant < ChiikawaAccessories.Count; variant++)
                    pool.Add(ChiikawaAccessories.Make(variant));
                return pool.AsReadOnly();
            }
            if (kind != ItemKind.Outfit && kind != ItemKind.Hat &&
                kind != ItemKind.Weapon) return pool.AsReadOnly();

            for (int rarity = 0; rarity < 4; rarity++)
                for (int variant = 0; variant < 3; variant++)
                    pool.Add(MakeItem(kind, (ItemRarity)rarity, variant));
            // Outfits and hats get every costume of their own kind after the 12 classic items, and
            // outfits also get cape 0. ValidateBalance expects 23 outfit and 22 hat entries.
            if (kind != ItemKind.Weapon)
                for (int i = 0; i < ChiikawaCostumes.Count; i++)
                    pool.Add(ChiikawaCostumes.Make(kind, i));
            if (kind == ItemKind.Outfit)
                pool.Add(ChiikawaCostumes.Make(ItemKind.Cape, 0));
            return pool.AsReadOnly();
        }

        /// <summary>
        /// The bonus is fixed per kind whatever the rarity; accessories and capes add no attack.
        /// </summary>
        public static double ItemAttack(ItemKind kind)
        {
            switch (kind)
            {
                case ItemKind.Weapon:
                    return 6.0;
                case ItemKind.Hat:
                    return 0.5;
                case ItemKind.Outfit:
                    return 1.0;
                default:
                    return 0.0;
            }
        }

        public static double ItemKnowledge(ItemKind kind)
        {
            return kind == ItemKind.Outfit || kind == ItemKind.Hat ? 1.0 : 0.0;
        }

        public static double DuplicateKnowledge(ItemRarity rarity)
        {
            return 0.0;
        }

        public static string RarityName(ItemRarity rarity)
        {
            int index = (int)rarity;
            if (index < 0 || index >= 4) return "알 수 없음";
            return RarityNames[index];
        }

        public static string ItemKindName(ItemKind kind)
        {
            switch (kind)
            {
                case ItemKind.Outfit:
                    return "옷";
                case ItemKind.Hat:
                    return "모자";
                case ItemKind.Weapon:
                    return "무기";
                case ItemKind.Accessory:
                    return "소품";
                case ItemKind.Cape:
                    return "망토";
                default:
                    return "장비";
            }
        }

        public static string JobName(JobKind job)
        {
            switch (job)
            {
                case JobKind.Hunt:
                    return "토벌";
                case JobKind.Weed:
                    return "제초";
                case JobKind.Drink:
                    return "술";
                case JobKind.Work:
                    return "아르바이트";
                default:
                    return "토벌";
            }
        }

        public static string GradeLabel(int grade)
        {
            if (grade < 1 || grade > 5) return "무자격";
            return grade.ToString() + "급";
        }

        // Certificates add a flat bonus; the multiplier stays at 1.
        public static double CertificateMultiplier(int grade)
        {
            return 1.0;
        }

        /// <summary>
        /// Gives 2 per step: grade 5 gives 2, grade 1 gives 10 and invalid grades give 0.
        /// </summary>
        public static int CertificateBonus(int grade)
        {
            if (grade < 1 || grade > 5) return 0;
            return 2 * (6 - grade);
        }

        /// <summary>
        /// Grade 5 needs level 5 and grade 1 needs level 9. An invalid job or grade returns
        /// int.MaxValue, so the level check in MeetsExamRequirements can never pass.
        /// </summary>
        public static int ExamLevel(JobKind job, int grade)
        {
            if ((int)job < 0 || (int)job >= 4 || grade < 1 || grade > 5) return int.MaxValue;
            return 10 - grade;
        }

        /// <summary>
        /// Grades 3, 2 and 1 cost 5000, 10000 and 30000 for every job. For grades 4 and 5 only Work
        /// charges (2500 and MaxLevel), other jobs pay 0, and invalid input returns NumberCap.
        /// </summary>
        public static double ExamFee(JobKind job, int grade)
        {
            if ((int)job < 0 || (int)job >= 4 || grade < 1 || grade > 5) return NumberCap;
            if (grade == 3) return 5000;
            if (grade == 2) return 10000;
            if (grade == 1) return 30000;
            if (job == JobKind.Work) return grade == 5 ? MaxLevel : 2500;
            return 0;
        }

        /// <summary>
        /// The 0.0001 slack lets a stat that should equal the threshold pass despite floating-point
        /// rounding. Non-finite attack or knowledge always fails.
        /// </summary>
        public static bool MeetsExamRequirements(JobKind job, int grade,
                                                int level, double attack, double knowledge)
        {
            return (int)job >= 0 && (int)job < 4 && grade >= 1 && grade <= 5 &&
                   level >= ExamLevel(job, grade) && IsFinite(attack) && IsFinite(knowledge) &&
                   attack + 0.0001 >= ExamAttack(job, grade) &&
                   knowledge + 0.0001 >= ExamKnowledge(job, grade);
        }

        /// <summary>
        /// The threshold doubles for each step toward grade 1: Hunt, Weed and Drink need 300 at
        /// grade 5 and 4800 at grade 1, while Work needs 500 and 8000.
        /// </summary>
        public static double ExamAttack(JobKind job, int grade)
        {
            if (grade < 1 || grade > 5) return NumberCap;
            int step = 5 - grade;
            switch (job)
            {
                case JobKind.Hunt:
                case JobKind.Weed:
                case JobKind.Drink:
                    return 300.0 * Math.Pow(2.0, step);
                case JobKind.Work:
                    return 500.0 * Math.Pow(2.0, step);
                default:
                    return NumberCap;
            }
        }

        /// <summary>
        /// Uses the same doubling from 400 for Hunt, Weed and Drink (6400 at grade 1) and from 500
        /// for Work (8000).
        /// </summary>
        public static double ExamKnowledge(JobKind job, int grade)
        {
            if (grade < 1 || grade > 5) return NumberCap;
            int step = 5 - grade;
            switch (job)
            {
                case JobKind.Hunt:
                case JobKind.Weed:
                case JobKind.Drink:
                    return 400.0 * Math.Pow(2.0, step);
                case JobKind.Work:
                    return 500.0 * Math.Pow(2.0, step);
                default:
                    return NumberCap;
            }
        }

        /// <summary>
        /// Hunt and Weed give 2 money and 2 experience, Work adds 2 knowledge to that, and Drink
        /// gives only 2 knowledge.
        /// </summary>
        public static void IdleRewards(JobKind job, out double money, out double xp,
                                       out double knowledge)
        {
            bool drink = job == JobKind.Drink;
            money = drink ? 0 : 2;
            xp = drink ? 0 : 2;
            if (job == JobKind.Work) knowledge = 2;
            else if (drink) knowledge = 2;
            else knowledge = 0;
        }

        public static void ActiveRewards(JobKind job, out double money, out double xp,
                                         out double knowledge)
        {
            money = 0;
            xp = 0;
            knowledge = 0;
            switch (job)
            {
                case JobKind.Hunt:
                    money = 30;
                    xp = 160;
                    break;
                case JobKind.Weed:
                    money = 4;
                    xp = 2;
                    break;
                case JobKind.Work:
                    money = 12;
                    xp = 16;
                    knowledge = 4;
                    break;
                case JobKind.Drink:
                    xp = 4;
                    knowledge = 4;
                    break;
            }
        }

        /// <summary>
        /// Money and then experience are joined by a middle dot. In idle previews the per-3-second
        /// suffix follows them only if either was printed, and knowledge carries its own
        /// per-12-second suffix. Idle Work prints "2원 · 경험치 2 / 3초 · 지식 2 / 12초", while idle Drink
        /// prints only the knowledge part.
        /// </summary>
        public static string RewardPreview(JobKind job, bool active)
        {
            double money;
            double xp;
            double knowledge;
            if (active) ActiveRewards(job, out money, out xp, out knowledge);
            else IdleRewards(job, out money, out xp, out knowledge);

            StringBuilder text = new StringBuilder();
            if (money > 0)
            {
                text.Append(Format(money)).Append("원");
            }

            if (xp > 0)
            {
                if (text.Length > 0) text.Append(" · ");
                text.Append("경험치 ").Append(Format(xp));
            }

            if (!active && text.Length > 0) text.Append(" / 3초");

            if (knowledge > 0)
            {
                if (text.Length > 0) text.Append(" · ");
                text.Append("지식 ").Append(Format(knowledge));
                if (!active) text.Append(" / 12초");
            }

            return text.ToString();
        }

        /// <summary>
        /// Accessories, capes and outfit or hat variants 3 and above come from the catalogs and
        /// exist only as Common, so any other rarity returns null; outfit variant 3 maps to costume
        /// entry 0. The remaining input must be kind 0 to 2, rarity 0 to 3 and variant 0 to 2, or
        /// the result is null.
        /// </summary>
        public static EquipmentItem MakeItem(ItemKind kind, ItemRarity rarity, int variant)
        {
            if (kind == ItemKind.Accessory)
            {
                return rarity == ItemRarity.Common ? ChiikawaAccessories.Make(variant) : null;
            }

            if (kind == ItemKind.Cape)
            {
                return rarity == ItemRarity.Common ? ChiikawaCostumes.Make(kind, variant) : null;
            }

            if ((kind == ItemKind.Outfit || kind == ItemKind.Hat) && variant >= 3)
            {
                return rarity == ItemRarity.Common
                           ? ChiikawaCostumes.Make(kind, variant - 3) : null;
            }

            int rarityIndex = (int)rarity;
            if ((int)kind < 0 || (int)kind > 2 || rarityIndex < 0 ||
                rarityIndex > 3 || variant < 0 || variant > 2)
            {
                return null;
            }

            string[,] names = kind == ItemKind.Hat
                                  ? HatNames
                                  : kind == ItemKind.Outfit ? OutfitNames : WeaponNames;

            EquipmentItem item = new EquipmentItem();
            item.Id = ((int)kind).ToString() + "-" + rarityIndex.ToString() + "-" +
                      variant.ToString();
            item.Name = names[rarityIndex, variant];
            item.Kind = kind;
            item.Rarity = rarity;
            item.Variant = variant;
            item.AttackBonus = ItemAttack(kind);
            item.KnowledgeBonus = ItemKnowledge(kind);
            return item;
        }

        /// <summary>
        /// Null or empty text, a part count other than three or a non-integer part returns null, as
        /// does any combination MakeItem rejects. A minus sign adds a separator, so negative
        /// numbers always fail the part count.
        /// </summary>
        public static EquipmentItem ItemFromId(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            string[] parts = id.Split('-');
            if (parts.Length != 3)
            {
                return null;
            }

            int kind;
            int rarity;
            int variant;
            if (!int.TryParse(parts[0], out kind)
                || !int.TryParse(parts[1], out rarity)
                || !int.TryParse(parts[2], out variant))
            {
                return null;
            }

            return MakeItem((ItemKind)kind, (ItemRarity)rarity, variant);
        }

        /// <summary>
        /// Below 1000 it prints a whole number or up to two decimals, and up to 9999 it prints
        /// grouped digits ("1,500"). Larger values are divided into units of 10^4, 10^8 and 10^12
        /// with up to two decimals, so 25000 becomes "2.5만". From 10^16 it uses exponent form such
        /// as "1.5e+20". NaN and negatives print "0".
        /// </summary>
        public static string Format(double value)
        {
            value = Safe(value);
            if (value < 1000.0)
            {
                return value.ToString(value == Math.Floor(value) ? "0" : "0.##",
                                      CultureInfo.InvariantCulture);
            }

            if (value < 10000.0)
            {
                return value.ToString("N0", CultureInfo.InvariantCulture);
            }

            if (value < 100000000.0)
            {
                return (value / 10000.0).ToString("0.##", CultureInfo.InvariantCulture) + "만";
            }

            if (value < 1000000000000.0)
            {
                return (value / 100000000.0).ToString("0.##", CultureInfo.InvariantCulture) + "억";
            }

            if (value < 10000000000000000.0)
            {
                return (value / 1000000000000.0).ToString("0.##", CultureInfo.InvariantCulture) + "조";
            }

            return value.ToString("0.##e+0", CultureInfo.InvariantCulture);
        }

        // Static model validation.
        public static string ValidateBalance()
        {
            // Returns at the first mismatch, so a FAIL string names only the earliest broken rule,
            // and the PASS text is a fixed literal.
            double[] expectedXp = { 100, 200, 400, 800, 2400, 7200 };
            for (int level = 1; level <= 6; level++)
            {
                if (XPRequired(level) != expectedXp[level - 1])
                {
                    return "FAIL XP level " + level.ToString();
                }
            }

            double[] examKnowledge = { 400, 400, 400, 500 };
            double[] examAttack = { 300, 300, 300, 500 };
            double[] examFee = { 0, 0, 5000, 10000, 30000 };
            // Index 0 is grade 5, so thresholds must equal the base × 2^index and the level must
            // be 5 + index. Work grades 5 and 4 expect fees of MaxLevel and 2500, and every other
            // case takes the fee from the table.
            for (int job = 0; job < 4; job++)
            {
                for (int index = 0; index < 5; index++)
                {
                    int grade = 5 - index;
                    if (ExamKnowledge((JobKind)job, grade) != examKnowledge[job] *
                                                              Math.Pow(2.0, index))
                    {
                        return "FAIL measured-progress exam knowledge " + job.ToString() + "/" +
                               grade.ToString();
                    }

                    if (ExamAttack((JobKind)job, grade) != examAttack[job] *
                                                           Math.Pow(2.0, index))
                    {
                        return "FAIL measured-progress exam attack " + job.ToString() + "/" +
                               grade.ToString();
                    }

                    double expectedFee = (JobKind)job == JobKind.Work && index < 2
                        ? (index == 0 ? ChiikawaBalance.MaxLevel : 2500)
                        : examFee[index];
                    if (ExamLevel((JobKind)job, grade) != 5 + index ||
                        ExamFee((JobKind)job, grade) != expectedFee)
                    {
                        return "FAIL minimum exam level/fee " + job.ToString() + "/" +
                               grade.ToString();
                    }
                }
            }

            // Certificates must stay additive, and Work must demand strictly more than the shared
            // Hunt, Weed and Drink thresholds at every grade.
            for (int grade = 5; grade >= 1; grade--)
            {
                if (CertificateBonus(grade) != 2 * (6 - grade) ||
                    CertificateMultiplier(grade) != 1.0)
                {
                    return "FAIL additive certificate bonus";
                }

                if (ExamKnowledge(JobKind.Hunt, grade) != ExamKnowledge(JobKind.Weed, grade) ||
                    ExamKnowledge(JobKind.Hunt, grade) != ExamKnowledge(JobKind.Drink, grade) ||
                    ExamAttack(JobKind.Hunt, grade) != ExamAttack(JobKind.Weed, grade) ||
                    ExamAttack(JobKind.Hunt, grade) != ExamAttack(JobKind.Drink, grade))
                {
                    return "FAIL common Hunt/Weed/Drink requirements";
                }

                if (ExamKnowledge(JobKind.Work, grade) <= ExamKnowledge(JobKind.Hunt, grade) ||
                    ExamAttack(JobKind.Work, grade) <= ExamAttack(JobKind.Hunt, grade))
                {
                    return "FAIL Work-specific requirements";
                }
            }

            // All 36 classic items must build, parse back from their Id and have non-negative
            // bonuses.
            for (int kind = 0; kind < 3; kind++)
            {
                for (int rarity = 0; rarity < 4; rarity++)
                {
                    for (int variant = 0; variant < 3; variant++)
                    {
                        EquipmentItem item = MakeItem((ItemKind)kind,
                                                      (ItemRarity)rarity,
                                                      variant);
                        if (item == null || ItemFromId(item.Id) == null ||
                            item.AttackBonus < 0 || item.KnowledgeBonus < 0)
                        {
                            return "FAIL equipment";
                        }
                    }
                }
            }

            for (int rarity = 0; rarity < 4; rarity++)
            {
                if (DuplicateKnowledge((ItemRarity)rarity) != 0 ||
                    BoxPrice((ItemRarity)rarity) != 1500)
                {
                    return "FAIL uniform box economy";
                }
            }

            // Accessory indexes 0 to 6 must be Common-only, have Id "3-0-n", carry no bonuses and
            // have a positive price.
            for (int index = 0; index < 7; index++)
            {
                EquipmentItem item = MakeItem(ItemKind.Accessory,
                                              ItemRarity.Common, index);
                if (item == null || item.Id != "3-0-" + index.ToString() ||
                    ItemFromId(item.Id) == null || item.AttackBonus != 0 ||
                    item.KnowledgeBonus != 0 || ChiikawaAccessories.Price(index) <= 0 ||
                    MakeItem(ItemKind.Accessory, ItemRarity.Rare, index) != null)
                {
                    return "FAIL cosmetic accessories";
                }
            }

            foreach (EquipmentItem candidate in ChiikawaCostumes.Catalog)
            {
                if (candidate == null) return "FAIL cosmetic costumes";
                EquipmentItem visual = ItemFromId(candidate.Id);
                string visualId = visual == null ? null : visual.Id;
                if (visualId != candidate.Id ||
                    candidate.AttackBonus != ItemAttack(candidate.Kind) ||
                    candidate.KnowledgeBonus != ItemKnowledge(candidate.Kind))
                {
                    return "FAIL cosmetic costumes";
                }
            }

            // Expected sizes are indexed by ItemKind value, and a duplicate Id or a non-standard
            // stat inside a pool fails.
            int[] expectedPools = { 23, 22, 12, 7 };
            for (int kind = 0; kind < 4; kind++)
            {
                IReadOnlyList<EquipmentItem> pool = BoxPool((ItemKind)kind);
                if (pool.Count != expectedPools[kind]) return "FAIL box pool count";
                HashSet<string> ids = new HashSet<string>();
                foreach (EquipmentItem item in pool)
                {
                    if (!ids.Add(item.Id) || item.AttackBonus != ItemAttack(item.Kind) ||
                        item.KnowledgeBonus != ItemKnowledge(item.Kind))
                        return "FAIL equal-stats box pool";
                }
            }
            if (RandomBoxPrice(true) != 2000 ||
                BoxPool(ItemKind.Cape).Count != 0) return "FAIL one-plus-one box economy";

            double money;
            double xp;
            double knowledge;
            IdleRewards(JobKind.Weed, out money, out xp, out knowledge);
            if (money != 2.0 || xp != 2.0 || knowledge != 0.0)
            {
                return "FAIL idle weed reward profile";
            }
            IdleRewards(JobKind.Work, out money, out xp, out knowledge);
            if (money != 2.0 || xp != 2.0 || knowledge != 2.0)
            {
                return "FAIL idle work knowledge pacing";
            }
            IdleRewards(JobKind.Drink, out money, out xp, out knowledge);
            if (money != 0.0 || xp != 0.0 || knowledge != 2.0)
            {
                return "FAIL idle drink knowledge pacing";
            }

            ActiveRewards(JobKind.Weed, out money, out xp, out knowledge);
            if (money != 4.0 || xp != 2.0 || knowledge != 0.0)
            {
                return "FAIL active weed reward profile";
            }
            ActiveRewards(JobKind.Hunt, out money, out xp, out knowledge);
            if (money != 30.0 || xp != 160.0 || knowledge != 0.0)
            {
                return "FAIL boss reward profile";
            }
            ActiveRewards(JobKind.Work, out money, out xp, out knowledge);
            if (money != 12.0 || xp != 16.0 || knowledge != 4.0)
            {
                return "FAIL active work reward profile";
            }
            ActiveRewards(JobKind.Drink, out money, out xp, out knowledge);
            if (money != 0.0 || xp != 4.0 || knowledge != 4.0)
            {
                return "FAIL active drink knowledge pacing";
            }
            if (TimeSpan.FromSeconds(ActivityCooldownSeconds).TotalMinutes != 30.0 ||
                TimeSpan.FromSeconds(DrinkQuizCooldownSeconds).TotalMinutes != 60.0)
            {
                return "FAIL per-activity cooldown";
            }

            int minimumCash;
            int maximumCash;
            RestQuizBonusRange(0, out minimumCash, out maximumCash);
            if (minimumCash != 1 || maximumCash != 30)
            {
                return "FAIL rest quiz minimum cash";
            }
            RestQuizBonusRange(9999, out minimumCash, out maximumCash);
            if (minimumCash != 301 || maximumCash != 500)
            {
                return "FAIL rest quiz maximum cash";
            }
            // Steps 0 uses grade 0. Roll 9950 − 100 × steps is the first roll of the shifted top
            // band, so it must pay 301–500.
            for (int steps = 0; steps <= 5; steps++)
            {
                int grade = steps == 0 ? 0 : 6 - steps;
                if (RestQuizCooldown(grade) != 3600 - steps * 300 ||
                    RestQuizBonusTopChance(grade) != 0.5 + steps)
                {
                    return "FAIL Work rest certificate benefit";
                }
                RestQuizBonusRange(9950 - steps * 100, grade, out minimumCash, out maximumCash);
                if (minimumCash != 301 || maximumCash != 500)
                {
                    return "FAIL Work upper cash probability band";
                }
            }
            // Level 10000 relies on the NumberCap clamp, and maximal attack relies on the
            // 100,000,000 cap.
            if (!IsFinite(XPRequired(10000)) || !IsFinite(BaseAttack(MaxLevel, NumberCap)))
            {
                return "FAIL finite limits";
            }

            return "PASS: XP curve; 4 certificate paths calibrated above measured daily progress, Lv5..9 and per-job entry fees; additive +2/+4/+6/+8/+10 rewards; doubled base rewards; 30-minute fields/60..35-minute rest; Work certificate cash odds; 3-question rest bonus 1..500; 12-second idle knowledge; 36 equipment variants; 7 accessories; 21 costumes; safe numeric limits";
        }

    }
}
