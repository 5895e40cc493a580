/*
 * Runs one timed, single-attempt exam as a small state machine. The constructor clamps the grade
 * to 1–5 and picks the first stage from the job: Hunt starts in Battle, and every other job starts
 * in Questions. The grade then sets the time limit, question count, weed target and boss health.
 * The caller advances time with Tick and feeds input through Answer, Pull or HitBoss; each of
 * these returns false when the current stage does not match. Every outcome goes through Finish,
 * after which Tick does nothing and all inputs are rejected. One seeded Random draws the drink
 * offset, generates the questions and shuffles the answers.
 */
using System;
using UnityEngine;

namespace ChiikawaAdventure {
    /// <summary>
    /// One exam attempt. Hunt starts in Battle; Weed goes from Questions to Pulling; every other
    /// job is Questions only. A single wrong answer ends the attempt.
    /// </summary>
    public sealed class ChiikawaExamSession {
        public enum ExamStage { Questions, Pulling, Battle, Finished }
        public JobKind Job { get; private set; }
        public int Grade { get; private set; }
        public ExamStage Stage { get; private set; }
        public float SecondsLeft { get; private set; }
        public string Prompt { get; private set; }
        public string[] Choices { get; private set; }
        public int CorrectChoice { get; private set; }
        public int QuestionIndex { get; private set; }
        public int QuestionCount { get; private set; }
        public int WeedCorrect { get; private set; }
        public int WeedTarget { get; private set; }
        public int Mistakes { get; private set; }
        public double BossHealth { get; private set; }
        public double BossMaxHealth { get; private set; }
        public bool Passed { get; private set; }
        public bool Finished { get { return Stage == ExamStage.Finished; } }
        public string Result { get; private set; }
        /// <summary>
        /// Grades 1–3 switch the pulling prompt to picking out only the bad weeds.
        /// </summary>
        public bool IdentifyBadWeeds { get { return Grade <= 3; } }

        /// <summary>
        /// Damage dealt by each HitBoss; the constructor keeps it at 1 or more.
        /// </summary>
        double attack;
        System.Random random;
        /// <summary>
        /// Pull and HitBoss share this cooldown, and Tick counts it down; input is refused while it
        /// is above zero.
        /// </summary>
        float hitCooldown;
        /// <summary>
        /// Random starting point in the drink pool, so consecutive drink questions run from a
        /// random entry and wrap around.
        /// </summary>
        int drinkOffset;

        public ChiikawaExamSession(JobKind job, int grade, double attackValue, int seed = 0) {
            Job = job;
            // Every formula below assumes a grade from 1 to 5; for example, grade 0 becomes 1 and
            // grade 9 becomes 5.
            Grade = Mathf.Clamp(grade, 1, 5);
            attack = Math.Max(1.0, attackValue);
            // A seed of 0 means "use the clock", so only a nonzero seed gives a repeatable exam.
            random = new System.Random(seed == 0 ? Environment.TickCount : seed);
            Choices = new string[0];
            Result = "";
            // Grade 5 gives 5 + 3·1 = 8 weeds to pull, and grade 1 gives 5 + 3·5 = 20.
            WeedTarget = 5 + 3 * (6 - Grade);
            // This is the first value drawn from random, and it is drawn for every job, so it
            // shifts all later draws.
            drinkOffset = random.Next(0, DrinkPrompts.Length);
            if (Job == JobKind.Hunt) {
                Stage = ExamStage.Battle;
                SecondsLeft = 24 + Grade;
                // At grade 3 the boss has ExamAttack × 12 health, and the fight lasts 27 seconds.
                BossMaxHealth = ChiikawaBalance.ExamAttack(Job, Grade) * (10 + (5 - Grade));
                BossHealth = BossMaxHealth;
                Prompt = "보스의 빈틈을 노려 공격하세요!";
            } else {
                Stage = ExamStage.Questions;
                // Drink and any other job get 4 + (5 − grade) questions: 4 at grade 5 and 8 at
                // grade 1.
                QuestionCount = Job == JobKind.Weed ? 3 : (Job == JobKind.Work ? 5 : 4 + (5 - Grade));
                // Grade 2 gives 29 seconds for Drink and 45 seconds for the other question jobs.
                SecondsLeft = Job == JobKind.Drink ? 23 + Grade * 3 : 35 + Grade * 5;
                NextQuestion();
            }
        }

        public void Tick(float seconds) {
            if (Finished) return;
            hitCooldown = Mathf.Max(0f, hitCooldown - seconds);
            SecondsLeft = Mathf.Max(0f, SecondsLeft - seconds);
            // Running out of time passes only in Pulling, with the target met and at most two
            // mistakes; every other stage fails.
            if (SecondsLeft <= 0f) {
                if (Stage == ExamStage.Pulling && WeedCorrect >= WeedTarget && Mistakes <= 2) Finish(true, "제초 실기 합격!");
                else Finish(false, "시간이 끝났어요. 연습하고 다시 도전해요.");
            }
        }

        /// <summary>
        /// An out-of-stage or out-of-range choice returns false and changes nothing, while a wrong
        /// answer fails the whole attempt at once.
        /// </summary>
        public bool Answer(int choice) {
            if (Stage != ExamStage.Questions || choice < 0 || choice >= Choices.Length) return false;
            if (choice != CorrectChoice) {
                Mistakes++;
                Finish(false, "아쉬워요! 이번 문항은 오답이에요. 다시 도전할 수 있어요.");
                return false;
            }
            QuestionIndex++;
            if (QuestionIndex < QuestionCount) NextQuestion();
            else if (Job == JobKind.Weed) {
                // Weed moves to the pulling stage with a fresh 30 seconds, replacing whatever quiz
                // time was left.
                Stage = ExamStage.Pulling;
                SecondsLeft = 30f;
                Prompt = IdentifyBadWeeds ? "보라색 가시가 있는 나쁜 풀만 골라 뽑으세요!" :
                         "초록 잡초를 빠르게 뽑으세요! 분홍 꽃은 지켜 주세요.";
            } else Finish(true, Job == JobKind.Work ? "계산 5문항을 모두 맞혔어요! 실기 합격!" :
                           "종류와 지식을 모두 확인했어요! 실기 합격!");
            return true;
        }

        /// <summary>
        /// Returns false both for a rejected pull and for a wrong one, so callers cannot tell these
        /// apart from the return value.
        /// </summary>
        public bool Pull(bool correct) {
            if (Stage != ExamStage.Pulling || hitCooldown > 0f) return false;
            hitCooldown = 0.16f;
            if (correct) WeedCorrect++; else Mistakes++;
            // A third wrong pull fails the exam before the target is checked.
            if (Mistakes > 2) Finish(false, "소중한 식물을 세 번 뽑았어요. 풀의 모양을 잘 살펴봐요.");
            else if (WeedCorrect >= WeedTarget) Finish(true, "퀴즈와 30초 제초 실기 목표를 달성했어요!");
            return correct;
        }

        /// <summary>
        /// Example: with a boss maximum of 120 and an attack of 15, it takes 8 hits spaced at least
        /// 0.45 s apart.
        /// </summary>
        public bool HitBoss() {
            if (Stage != ExamStage.Battle || hitCooldown > 0f) return false;
            hitCooldown = 0.45f;
            BossHealth = Math.Max(0.0, BossHealth - attack);
            if (BossHealth <= 0.0) Finish(true, "보스를 쓰러뜨렸어요! 토벌 실기 합격!");
            return true;
        }

        void NextQuestion() {
            string[] options;
            if (Job == JobKind.Work) {
                // Random.Next excludes its upper bound: grade 5 draws a from 2–11 and b from 2–7,
                // and grade 1 draws a from 2–35 and b from 2–19.
                int severity = 6 - Grade;
                int a = random.Next(2, 6 + severity * 6);
                int b = random.Next(2, 5 + severity * 3);
                int correct;
                // Grades 4–5 ask for a sum, grades 2–3 a product, and grade 1 a product plus c
                // from 3 to 19.
                if (Grade >= 4) {
                    correct = a + b;
                    Prompt = a + " + " + b + " = ?";
                } else if (Grade >= 2) {
                    correct = a * b;
                    Prompt = a + " × " + b + " = ?";
                } else {
                    int c = random.Next(3, 20);
                    correct = a * b + c;
                    Prompt = "(" + a + " × " + b + ") + " + c + " = ?";
                }
                // The correct answer is at least 4, so the distractors, one 1–7 above and one 1–7
                // below (never under 0), are always distinct from it.
                options = new[] { correct.ToString(), (correct + random.Next(1, 8)).ToString(),
                                 Math.Max(0, correct - random.Next(1, 8)).ToString() };
            } else if (Job == JobKind.Weed) {
                // Grade 5 starts at story 0, while grade 1 starts at story 4 and wraps, giving
                // stories 4, 5 and 0.
                int index = (QuestionIndex + (5 - Grade)) % StoryPrompts.Length;
                Prompt = StoryPrompts[index];
                options = StoryChoices[index];
            } else {
                int index = (drinkOffset + QuestionIndex) % DrinkPrompts.Length;
                Prompt = DrinkPrompts[index];
                options = DrinkChoices[index];
            }
            // The three options are rotated so that options[0] lands at CorrectChoice. For example,
            // with CorrectChoice 2, options[0] goes to slot 2, options[1] to 0 and options[2] to 1.
            CorrectChoice = random.Next(0, 3);
            Choices = new string[3];
            for (int i = 0; i < 3; i++) Choices[(i + CorrectChoice) % 3] = options[i];
        }

        /// <summary>
        /// Counters and SecondsLeft are left as they were; only the verdict, message and stage
        /// change.
        /// </summary>
        void Finish(bool passed, string result) {
            Passed = passed;
            Result = result;
            Stage = ExamStage.Finished;
        }

        static readonly string[] StoryPrompts = {
            "치이카와와 늘 함께 모험하는 파란 가르마 친구는?", "긴 귀와 노란 몸을 가진 자유로운 친구는?",
            "시사가 배우며 일하는 가게의 음식은?", "친구들이 안전하게 풀을 뽑으려면 먼저 무엇을 볼까요?",
            "동료가 토벌에서 곤란해졌어요. 어떤 행동이 좋을까요?", "랏코가 친구들에게 잘 가르쳐 주는 일은?" };
        /// <summary>
        /// Each row matches the prompt at the same index, and its first entry is the one
        /// NextQuestion treats as correct.
        /// </summary>
        static readonly string[][] StoryChoices = {
            new[] { "하치와레", "우사기", "모몽가" }, new[] { "우사기", "쿠리만쥬", "카니" },
            new[] { "라멘", "아이스크림", "솜사탕" }, new[] { "위험한 풀인지 살펴보기", "눈을 감고 뽑기", "꽃까지 모두 뽑기" },
            new[] { "함께 도와주기", "멀리서 구경하기", "장비 숨기기" }, new[] { "토벌", "낚싯배 운전", "비행기 만들기" } };
        static readonly string[] DrinkPrompts = {
            "황금빛이고 거품이 풍성한 보리 음료는?", "포도를 발효해 만들고 잔에 따라 즐기는 종류는?",
            "쌀을 발효해 만들며 하얗고 탁한 전통주는?", "쌀로 빚는 일본의 맑은 전통주는?",
            "위스키에 탄산수를 섞은 음료는?", "과일과 술 등을 섞어 만드는 음료는?",
            "보리 등을 증류하고 나무통에서 숙성하는 종류는?", "휴식 중 가장 바람직한 행동은?"
        };
        /// <summary>
        /// Parallel to DrinkPrompts by index; the first entry of each row is the answer the
        /// rotation marks as correct.
        /// </summary>
        static readonly string[][] DrinkChoices = {
            new[] { "맥주", "와인", "막걸리" }, new[] { "와인", "사케", "맥주" },
            new[] { "막걸리", "위스키", "하이볼" }, new[] { "사케", "칵테일", "와인" },
            new[] { "하이볼", "맥주", "막걸리" }, new[] { "칵테일", "사케", "탄산수" },
            new[] { "위스키", "포도 주스", "막걸리" }, new[] { "물도 마시며 쉬기", "무리해서 계속하기", "휴식을 건너뛰기" } };

    }
}
