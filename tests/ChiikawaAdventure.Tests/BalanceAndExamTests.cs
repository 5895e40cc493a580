/*
 * Checks balance arithmetic and exam sessions without booting the game: the XP curve, number
 * formatting, item ids and a work exam's pass and fail paths. The assembly attribute turns off
 * parallel runs for the whole test assembly, so game tests sharing the static HostDriver and the
 * process-wide save-path variable run one at a time.
 */
using ChiikawaAdventure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChiikawaAdventure.Tests
{
    public class BalanceTests
    {
        [Fact]
        public void XPRequiredDoublesToLevelFourThenTriples()
        {
            Assert.Equal(100, ChiikawaBalance.XPRequired(0));
            // 100 doubles per level up to 800 at index 4, then triples: index 5 is 2400 and index
            // 6 is 7200.
            Assert.Equal(800, ChiikawaBalance.XPRequired(4));
            Assert.Equal(7200, ChiikawaBalance.XPRequired(6));
            // A huge index clamps to NumberCap instead of growing without bound.
            Assert.Equal(ChiikawaBalance.NumberCap, ChiikawaBalance.XPRequired(100000));
        }

        [Fact]
        public void FormatUsesKoreanUnits()
        {
            Assert.Equal("12.5", ChiikawaBalance.Format(12.5));
            Assert.Equal("2,500", ChiikawaBalance.Format(2500));
            // From ten thousand up, 만 (10^4) is used: 12345 is 1.2345만, shown with two decimals; 억
            // is 10^8, so 350000000 reads 3.5억.
            Assert.Equal("1.23만", ChiikawaBalance.Format(12345));
            Assert.Equal("3.5억", ChiikawaBalance.Format(350000000));
            // Negative amounts print as 0.
            Assert.Equal("0", ChiikawaBalance.Format(-5));
        }

        [Fact]
        public void ItemIdsRoundTripAndBadIdsGiveNull()
        {
            EquipmentItem made = ChiikawaBalance.MakeItem(ItemKind.Hat, ItemRarity.Epic, 1);
            EquipmentItem read = ChiikawaBalance.ItemFromId(made.Id);
            Assert.Equal((made.Id, made.Name, made.Kind, made.Rarity, made.Variant), (read.Id, read.Name, read.Kind, read.Rarity, read.Variant));
            // Malformed or unknown ids yield null rather than throwing.
            Assert.Null(ChiikawaBalance.ItemFromId("1--2-1"));
            Assert.Null(ChiikawaBalance.ItemFromId("9-0-0"));
        }

        [Fact]
        public void BalanceValidates() => Assert.StartsWith("PASS", ChiikawaBalance.ValidateBalance());
    }

    public class ExamSessionTests
    {
        [Fact]
        public void HuntExamStartsInBattle()
        {
            var exam = new ChiikawaExamSession(JobKind.Hunt, 5, 100, 7);
            Assert.Equal(ChiikawaExamSession.ExamStage.Battle, exam.Stage);
            Assert.True(exam.BossHealth > 0);
        }

        [Fact]
        public void WorkExamPassesOnRightAnswersAndFailsOnOneWrong()
        {
            var passing = new ChiikawaExamSession(JobKind.Work, 3, 100, 11);
            while (!passing.Finished) Assert.True(passing.Answer(passing.CorrectChoice));
            Assert.True(passing.Passed);
            Assert.Equal(5, passing.QuestionIndex);

            var failing = new ChiikawaExamSession(JobKind.Work, 3, 100, 11);
            Assert.True(failing.Answer(failing.CorrectChoice));
            // Adding 1 modulo the choice count always gives a different valid choice, and one
            // wrong answer ends the session as failed.
            Assert.False(failing.Answer((failing.CorrectChoice + 1) % failing.Choices.Length));
            Assert.True(failing.Finished);
            Assert.False(failing.Passed);
        }
    }
}
