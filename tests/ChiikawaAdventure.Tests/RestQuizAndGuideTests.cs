/*
 * Plays the rest quiz and the guide's daily fortune by clicking labels, and reads the shared State
 * to check rewards and cooldowns. The quiz test answers three questions by clicking the text at
 * the correct index. It then checks that the start label is gone and that the cooldown label pays
 * nothing. The fortune test claims once, then checks that the claimed label adds no money.
 */
using UnityEngine;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    // The rest quiz in the 휴식 퀴즈 panel and the armoured guide's daily fortune.
    public class RestQuizAndGuideTests : GameTest
    {
        [Fact]
        public void RestQuizPaysPerRightAnswerAndLuckyMoneyAtThreeThenCoolsDown()
        {
            Begin();
            Click("휴식 퀴즈");
            Click("퀴즈 3문제 시작");
            Assert.True(State.RestQuizInProgress);
            // Starting a round sets the cooldown above 3500.
            Assert.True(State.DrinkQuizSecondsLeft > 3500);
            for (int question = 1; question <= 3; question++)
            {
                HostDriver.Wait(0.5f, 0.05f); // the answers take input after a short pause
                // Clicking the correct choice by its own text keeps the test independent of where
                // the choices are laid out.
                Click(State.RestQuizChoices[State.RestQuizCorrectChoice]);
                // Each right answer adds 4 experience and 4 knowledge, giving 4, 8 and 12 after
                // questions 1 to 3.
                Assert.Equal(4 * question, State.Experience);
                Assert.Equal(4 * question, State.Knowledge);
            }
            Assert.InRange(State.Money, 1, 500);
            Assert.True(Shows("행운돈  " + State.RestQuizBonusMoney + "원 획득!"));

            double money = State.Money;
            HostDriver.Wait(0.5f, 0.05f);
            // ClickLabel returning false means the start label is not on screen during the
            // cooldown.
            Assert.False(HostDriver.ClickLabel("퀴즈 3문제 시작"));
            Click("다음 퀴즈까지");
            Assert.False(State.RestQuizInProgress);
            Assert.Equal(3, State.RestQuizAnswered);
            Assert.Equal(money, State.Money);
        }

        [Fact]
        public void GuideGivesTheDailyFortuneOncePerDay()
        {
            Begin();
            Assert.True(HostDriver.ClickObject("Armoured guide · daily fortune and help"));
            Assert.True(Shows("무엇을 도와드릴까요?"));
            Click("오늘의 행운 돈 받기");
            double money = State.Money;
            Assert.InRange(money, 1, 5000);
            HostDriver.Wait(1.5f, 0.05f);
            // N0 groups digits, so 1234 is shown as 1,234.
            Assert.True(Shows(money.ToString("N0") + "원 획득!"));

            Click("오늘 수령 완료");
            Assert.Equal(money, State.Money);
            Assert.False(State.CanClaimDailyFortune);
        }
    }
}
