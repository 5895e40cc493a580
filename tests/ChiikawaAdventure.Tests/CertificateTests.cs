/*
 * Plays certificate exams through the UI by clicking visible labels, reading the live
 * ChiikawaExamSession from ChiikawaIdleUI to learn the right answer. Requirements are met by
 * granting rewards straight into ChiikawaIdleState; each test then opens the panel, starts one
 * job's exam and checks the recorded grade or, on a wrong answer, that no grade is kept and the
 * exam state is cleared.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    // Certificate exams driven through the 자격증 panel's buttons.
    public class CertificateTests : GameTest
    {
        /// <summary>
        /// Null until an exam starts; opening the requirements view alone leaves it null.
        /// </summary>
        static ChiikawaExamSession Exam => ChiikawaIdleUI.Instance.ActiveExam;

        // Level 5 (1500 XP), knowledge 1000 (attack about 535) and the money for fees.
        static void MeetRequirements(double money) => State.AddRewards(JobKind.Hunt, money, 1500, 1000, false, true);

        // The free 5급 buttons of the Weed, Hunt and Drink cards read alike; this clicks the n-th.
        static void ClickFreeExam(int card) => HostDriver.ClickAt(HostDriver.ScreenTexts().Where(t => t.text == "5급 응시 · 무료").ElementAt(card).screenRect.center);

        static void AnswerRight()
        {
            int right = Exam.CorrectChoice;
            // Answer buttons read the 1-based choice number, a dot and two spaces, then the choice
            // text, e.g. index 0 is "1.  " plus Choices[0].
            Click((right + 1) + ".  " + Exam.Choices[right]);
        }

        [Fact]
        public void WorkExamRefusedUntilRequirementsMetThenTakesFeeAndIssuesGrade()
        {
            Begin();
            Click("자격증");
            Click("응시 조건 보기");
            Assert.True(Shows("5급 응시 조건"));
            Assert.Null(Exam);

            MeetRequirements(1500);
            Click("×");
            Click("자격증");
            Click("5급 응시 · 1,000원");
            // 1500 granted minus the 1,000 fee leaves 500.
            Assert.Equal(500, State.Money);
            // The work exam asks five questions, all answered right here.
            for (int question = 0; question < 5; question++) AnswerRight();
            Assert.True(Shows("자격증 취득!"));
            Assert.Equal(5, State.CertificateGrade(JobKind.Work));
        }

        [Fact]
        public void HuntExamPassesOnBossHits()
        {
            Begin();
            MeetRequirements(0);
            Click("자격증");
            // Index 1 is the Hunt card, the second of the three identical free buttons.
            ClickFreeExam(1);
            Assert.Equal(JobKind.Hunt, Exam.Job);
            // At most 20 attacks, 0.45 s apart, stopping early once the exam finishes.
            for (int hit = 0; hit < 20 && !Exam.Finished; hit++) { Click("공격!   클릭"); HostDriver.Wait(0.45f, 0.05f); }
            Assert.True(Shows("자격증 취득!"));
            Assert.Equal(5, State.CertificateGrade(JobKind.Hunt));
        }

        [Fact]
        public void WeedExamPassesOnQuizAndRightPulls()
        {
            Begin();
            MeetRequirements(0);
            Click("자격증");
            ClickFreeExam(0);
            Assert.Equal(JobKind.Weed, Exam.Job);
            for (int question = 0; question < 3; question++) AnswerRight();
            for (int pull = 0; pull < 30 && !Exam.Finished; pull++)
            {
                // The pullable weed is the first text starting with "╲" and ending in 잡초; clicking
                // only those keeps Mistakes at 0.
                var weed = HostDriver.ScreenTexts().First(t => t.text.StartsWith("╲") && t.text.EndsWith("잡초"));
                HostDriver.ClickAt(weed.screenRect.center);
                HostDriver.Wait(0.2f, 0.05f);
            }
            Assert.True(Shows("자격증 취득!"));
            Assert.Equal(0, Exam.Mistakes);
            Assert.Equal(5, State.CertificateGrade(JobKind.Weed));
        }

        [Fact]
        public void WrongAnswerFailsTheExam()
        {
            Begin();
            MeetRequirements(0);
            Click("자격증");
            ClickFreeExam(2);
            Assert.Equal(JobKind.Drink, Exam.Job);
            // Adding 1 modulo 3 always lands on a wrong one of the drink exam's three choices.
            int wrong = (Exam.CorrectChoice + 1) % 3;
            Click((wrong + 1) + ".  " + Exam.Choices[wrong]);
            Assert.True(Shows("다시 도전해 봐요"));
            Assert.Equal(0, State.CertificateGrade(JobKind.Drink));
            // A failed exam records grade 0 and clears IsExam.
            Assert.False(State.IsExam);
        }
    }
}
