/*
 * Holds a fixed bank of 18 three-choice questions for the rest quiz and hands them out by index.
 * Indices wrap around the bank, so callers can keep counting up or down without bounds checks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ChiikawaAdventure
{
    /// <summary>
    /// 飲食店でのきゅうけい。18問の治癒クイズ設定。
    /// </summary>
    public static class ChiikawaRestQuiz
    {
        /// <summary>
        /// One question with exactly one correct answer and two distractors.
        /// </summary>
        private sealed class Entry
        {
            public readonly string Prompt, Correct, WrongOne, WrongTwo;
            public Entry(string prompt, string correct, string wrongOne, string wrongTwo)
            { Prompt = prompt; Correct = correct; WrongOne = wrongOne; WrongTwo = wrongTwo; }
        }

        private static readonly Entry[] Questions = new[]
        {
            new Entry("기본 모습이 흰색이고, 작고 둥근 귀가 달린 주인공은?", "치이카와", "우사기", "하치와레"),
            new Entry("머리 위에 파란 가르마 무늬가 있고 귀가 뾰족한 친구는?", "하치와레", "치이카와", "쿠리만쥬"),
            new Entry("연한 노란 몸에 길쭉한 두 귀가 눈에 띄는 친구는?", "우사기", "치이카와", "카니"),
            new Entry("복슬복슬하고 커다란 꼬리가 눈에 띄는 친구는?", "모몽가", "우사기", "쿠리만쥬"),
            new Entry("머리 위에 밤처럼 갈색인 둥근 무늬가 있는 친구는?", "쿠리만쥬", "하치와레", "시사"),
            new Entry("눈 위의 별 모양 무늬가 특징인 친구는?", "랏코", "치이카와", "모몽가"),
            new Entry("얼굴 양옆에 주황색 곱슬 갈기 같은 털이 있는 친구는?", "시사", "우사기", "카니"),
            new Entry("분홍색 몸과 게 집게 모양 머리띠가 특징인 친구는?", "카니", "치이카와", "하치와레"),
            new Entry("동굴에서 생활하는 파란 머리무늬의 친구는?", "하치와레", "우사기", "쿠리만쥬"),
            new Entry("라멘집에서 라멘 갑옷 씨의 조수로 일하는 친구는?", "시사", "모몽가", "카니"),
            new Entry("토벌에 능해 치이카와와 친구들이 동경하는 강한 친구는?", "랏코", "카니", "모몽가"),
            new Entry("헌책을 파는 일을 하는 분홍색 친구는?", "카니", "우사기", "쿠리만쥬"),
            new Entry("카니에게 게 모양 머리띠를 선물한 친구는?", "모몽가", "랏코", "하치와레"),
            new Entry("술 자격증이 있고 안주와 술을 즐기는 친구는?", "쿠리만쥬", "치이카와", "하치와레"),
            new Entry("하치와레·우사기와 단짝인 작은 흰색 주인공은?", "치이카와", "쿠리만쥬", "카니"),
            new Entry("검을 능숙하게 쓰며 친구들의 토벌을 도와주는 고수는?", "랏코", "카니", "모몽가"),
            new Entry("토벌 실력이 뛰어나고 달콤한 간식도 좋아하는 친구는?", "랏코", "카니", "시사"),
            new Entry("애니메이션 엔딩곡 '히토리고츠'를 부르는 친구는?", "하치와레", "우사기", "모몽가")
        };

        public static int Count { get { return Questions.Length; } }
        /// <summary>
        /// Wraps any int into range. With 18 entries, 19 gives 1 and -1 gives 17, because C# %
        /// keeps the sign of the dividend and the fix-up adds the length back.
        /// </summary>
        private static Entry At(int index) { int safe = index % Questions.Length; if (safe < 0) safe += Questions.Length; return Questions[safe]; }
        public static string Question(int index) { return At(index).Prompt; }
        /// <summary>
        /// Returns a fresh array on each call with the correct answer always at element 0, so
        /// callers can reorder their copy freely.
        /// </summary>
        public static string[] Choices(int index) { Entry q = At(index); return new[] { q.Correct, q.WrongOne, q.WrongTwo }; }
    }
}
