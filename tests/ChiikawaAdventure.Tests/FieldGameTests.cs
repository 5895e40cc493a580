using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>The three map minigames, started from the HUD's activity buttons and played by keys and clicks.</summary>
    public class FieldGameTests : GameTest
    {
        // The number the first screen text matching the pattern shows in its group, else -1.
        static int Number(string pattern) =>
            Texts().Select(t => Regex.Match(t, pattern)).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).DefaultIfEmpty(-1).First();

        // Walks with WASD (the weeding camera looks along +z) until the player stands on the point.
        static void WalkTo(Vector3 target)
        {
            var keys = new[] { Key.W, Key.S, Key.D, Key.A };
            for (int frame = 0; frame < 200; frame++)
            {
                Vector3 d = target - Player.transform.position;
                bool[] held = { d.z > 0.3f, d.z < -0.3f, d.x > 0.3f, d.x < -0.3f };
                if (!held.Contains(true)) break;
                for (int i = 0; i < 4; i++) if (held[i]) HostDriver.KeyDown(keys[i]); else HostDriver.KeyUp(keys[i]);
                HostDriver.Frame(0.05f);
            }
            foreach (Key key in keys) HostDriver.KeyUp(key);
            HostDriver.Wait(0.2f, 0.05f);
        }

        static Vector3 Plant(string kind)
        {
            Transform garden = Object.FindFirstObjectByType<ChiikawaWeedFieldGame>().transform;
            return Enumerable.Range(1, 12).Select(n => garden.Find("Interactive garden plant " + n))
                .Where(p => p.Find(kind) != null).OrderBy(p => Vector3.Distance(p.position, Player.transform.position)).First().position;
        }

        // Ends the minigame and begins the same component again, as a replay on it would.
        static void BeginAgain(ChiikawaFieldGame game)
        {
            game.End();
            game.Begin(ChiikawaIdleWorld.Instance, State, Player);
            HostDriver.Wait(0.2f, 0.05f);
        }

        [Fact]
        public void WeedingPaysForWeedsCostsTimeForFlowersAndEndsWithResultCard()
        {
            Begin();
            Click("잡초 정원");
            Assert.True(Shows("30초 남음"));

            WalkTo(Plant("Purple thorn weed"));
            HostDriver.Press(Key.E);
            Assert.True(Shows("뽑은 잡초 1  ·  실수 0"));
            Assert.True(Shows("획득  돈 +4 · 경험치 +2"));
            Assert.Equal(4, State.Money);

            WalkTo(Plant("Protected green flower"));
            int before = Number(@"(\d+)초 남음");
            HostDriver.Press(Key.E);
            Assert.True(Shows("뽑은 잡초 1  ·  실수 1"));
            Assert.True(before - Number(@"(\d+)초 남음") >= 3, "a flower takes 3 s off the round");
            Assert.Equal(4, State.Money);

            HostDriver.Wait(before, 0.08f);
            Assert.True(Shows("활동 완료 · 이번에 모은 보상"));
            Assert.True(Shows("정원 돌보기 완료! 잡초 1개 · 실수 1회"));
            Assert.True(Shows("+4원"));

            // Begun again after the round, the same garden plays a fresh 30-second round.
            var garden = Object.FindFirstObjectByType<ChiikawaWeedFieldGame>();
            BeginAgain(garden);
            Assert.True(Shows("30초 남음"));
            Assert.True(Shows("뽑은 잡초 0  ·  실수 0"));
            Assert.True(Shows("획득  돈 +0 · 경험치 +0"));
            HostDriver.Wait(30f, 0.08f);
            Assert.True(Shows("정원 돌보기 완료! 잡초 0개 · 실수 0회"));
            Click("자유 활동으로");
            HostDriver.Wait(0.3f, 0.05f);
            Assert.False(Shows("활동 완료"));
            Assert.True(Shows("● 자동 제초"));
        }

        // Past the short lock after starting, waits for the sweeping gauge to sit well inside the green
        // 60–90% band, then presses the key.
        static void StopInGreen(string gauge, Key key)
        {
            HostDriver.Wait(0.2f, 0.05f);
            for (int frame = 0; frame < 200; frame++)
            {
                HostDriver.Frame(0.05f);
                int percent = Number(gauge + @" (\d+)%");
                if (percent >= 66 && percent <= 84) { HostDriver.Press(key); return; }
            }
            Assert.Fail(gauge + " never reached the green band");
        }

        static void CookBowl()
        {
            HostDriver.Press(Key.Digit1);
            StopInGreen("면 삶기", Key.Digit1);
            HostDriver.Wait(0.6f, 0.05f);
            HostDriver.Press(Key.Digit2);
            StopInGreen("육수 붓기", Key.Digit2);
            HostDriver.Wait(0.5f, 0.05f);
            HostDriver.Press(Key.Digit3);
            HostDriver.Wait(0.5f, 0.05f);
            HostDriver.Press(Key.Digit4);
        }

        [Fact]
        public void RamenServesTheOrderedBowlForRewardsAndAWrongToppingMissesTheGuest()
        {
            Begin();
            Click("라멘 알바");
            Assert.True(Shows("주문: 계란 라멘 · 선택: 계란"));

            CookBowl();
            Assert.True(Shows("완성 1그릇"));
            Assert.True(State.Money > 0 && State.Experience > 0);
            double money = State.Money;

            HostDriver.Wait(1f, 0.05f);
            Assert.True(Shows("주문: 차슈 라멘 · 선택: 계란"));
            CookBowl();
            Assert.True(Shows("주문과 토핑이 달랐어요"));
            Assert.True(Shows("완성 1그릇"));
            Assert.Equal(money, State.Money);

            // After the shift, End and a new Begin on the same stand start a full shift with an
            // empty score and the one queue of three guests.
            var ramen = Object.FindFirstObjectByType<ChiikawaRamenFieldGame>();
            int parts = ramen.transform.childCount;
            HostDriver.Wait(ramen.TimeRemaining + 0.5f, 0.08f);
            Assert.True(Shows("교대 완료! 1그릇"));
            BeginAgain(ramen);
            Assert.True(Shows("70초 남음"));
            Assert.True(Shows("주문: 계란 라멘 · 선택: 계란"));
            Assert.True(Shows("완성 0그릇 · 0콤보"));
            Assert.Equal((3, parts), (ramen.GuestOrderCount, ramen.transform.childCount));
        }

        [Fact]
        public void BossFightLowersHealthSpendsStaminaPaysTheHuntAndOffersResultChoices()
        {
            Begin();
            // Knowledge (hours of quizzes) raises attack, so the guardian scales to 14 plain hits.
            State.AddRewards(JobKind.Drink, 0, 0, 20);
            Click("보스 토벌");
            int full = Number(@"보스 체력 (\d+)");

            HostDriver.Press(Key.Digit1);
            int health = Number(@"보스 체력 (\d+)");
            Assert.True(health < full);
            HostDriver.Wait(0.5f, 0.05f);
            HostDriver.ClickAt(new Vector2(Screen.width / 2f, Screen.height / 2f));
            Assert.True(Number(@"보스 체력 (\d+)") < health, "a left click on the field attacks");

            // Dodging toward the guardian (W held) keeps it in reach for the fight below.
            int stamina = Number(@"스태미나 (\d+)");
            HostDriver.KeyDown(Key.W);
            HostDriver.Press(Key.Digit2);
            HostDriver.KeyUp(Key.W);
            Assert.True(Number(@"스태미나 (\d+)") <= stamina - 20, "a dodge spends stamina");

            for (int i = 0; i < 60 && !Shows("토벌 성공"); i++)
            {
                HostDriver.Press(Key.Digit3);
                HostDriver.Press(Key.Digit1);
                HostDriver.Wait(0.32f, 0.08f);
            }
            Assert.True(Shows("토벌 성공! 돈 +30 · 경험치 +160"));
            Assert.Equal((30d, 2), (State.Money, State.Level));

            Assert.True(Shows("활동 완료 · 이번에 모은 보상"));
            Assert.True(Shows("재도전 29:") || Shows("재도전 30:00"));
            Click("재도전");
            Assert.True(Shows("활동 완료 · 이번에 모은 보상"));
            Assert.True(Shows("자유 활동으로"));
            Click("홈으로");
            HostDriver.Wait(0.3f, 0.05f);
            Assert.False(Shows("활동 완료"));
            Assert.True(Shows("● 자동 토벌 · 작은 몬스터에게 다가가요"));
        }
    }
}
