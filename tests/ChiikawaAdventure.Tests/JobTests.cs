using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    // The idle world: auto-hunt, clicks on creatures, idle jobs and the E interaction points.
    public class JobTests : GameTest
    {
        const float Step = 0.05f; // the player caps its step at 0.05 s, the world at 0.08 s

        static ChiikawaIdleWorld World => ChiikawaIdleWorld.Instance;
        static TextMesh[] DamageLabels() => World.GetComponentsInChildren<TextMesh>().Where(t => t.text == "-8").ToArray(); // attack 8

        [Fact]
        public void AutoHuntKillsCreaturesForMoneyAndExperience()
        {
            Begin();
            HostDriver.Wait(8f, Step);
            Assert.True(World.Kills >= 1, "no creature was hunted down");
            Assert.Equal(2 * World.Kills, State.Money);
            Assert.Equal(2 * World.Kills, State.Experience);
        }

        [Fact]
        public void LeftClickNearCreatureHitsIt()
        {
            Begin();
            // A step of manual walking pauses the auto-hunt for two seconds, so only the click can hit.
            HostDriver.Hold(Key.W, 0.1f, Step);
            TextMesh[] before = DamageLabels();
            Vector3 creature = World.GetComponentsInChildren<Transform>()
                .Where(t => t.name.StartsWith("Monster · "))
                .OrderBy(t => (t.position - Player.transform.position).sqrMagnitude).First().position;
            Vector3 screen = Camera.main.WorldToScreenPoint(creature + Vector3.up * 0.5f);
            HostDriver.ClickAt(new Vector2(screen.x, screen.y));
            Assert.Single(DamageLabels().Except(before));
        }

        [Fact]
        public void IdleWorkPaysEveryThreeSecondsAndKnowledgeEveryTwelve()
        {
            Begin();
            Click("라멘 알바");          // the ramen field game takes the hero to the work area
            Assert.True(World.FieldGameActive);
            Click("끝내기");              // leaving it resumes Work as the idle job
            Assert.Equal(JobKind.Work, State.CurrentJob);
            for (int i = 0; i < 100 && !World.ActivityLabel.StartsWith("자동 알바"); i++) HostDriver.Frame(Step); // walks to the stall
            double money = State.Money, knowledge = State.Knowledge;
            HostDriver.Wait(2.9f, Step);
            Assert.Equal(money, State.Money);
            HostDriver.Wait(0.2f, Step);
            Assert.Equal(money + 2, State.Money);
            Assert.Equal(knowledge, State.Knowledge);
            HostDriver.Wait(9f, Step);
            Assert.Equal(money + 8, State.Money);
            Assert.Equal(knowledge + 2, State.Knowledge);
        }

        [Fact]
        public void PressingENearAPointOpensItsPanelOrFieldGame()
        {
            Begin();
            Teleport(new Vector3(-17f, 0f, -25f)); // the rest sign
            HostDriver.Press(Key.E);
            Assert.True(Shows("휴식 · 먼작귀 퀴즈"));
            Click("×");
            Teleport(new Vector3(-14f, 0f, 10f));  // the garden sign
            HostDriver.Press(Key.E);
            Assert.IsType<ChiikawaWeedFieldGame>(World.FieldGame);
        }

        static void Teleport(Vector3 at)
        {
            var controller = Player.GetComponent<CharacterController>();
            controller.enabled = false;
            Player.transform.position = at;
            controller.enabled = true;
            HostDriver.Frame();
        }
    }
}
