/*
 * Boots the game and checks what it builds before play: a grounded player near the origin and a
 * main camera that follows it at its set distance and faces it. It also checks that the character
 * picker is open and the adventure HUD hidden. Pressing Enter then closes the picker and shows the
 * HUD.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>What the start builds: the player on the ground, the following camera, the picker over a hidden HUD.</summary>
    public class StartTests : GameTest
    {
        /// <summary>
        /// The adventure HUD counts as shown when any on-screen text belongs to the canvas named
        /// Adventure Canvas.
        /// </summary>
        static bool AdventureHudShown() => HostDriver.ScreenTexts().Any(t => t.canvas == "Adventure Canvas");

        [Fact]
        public void BootStandsThePlayerOnTheGroundUnderTheCameraWithThePickerOpen()
        {
            Boot();
            HostDriver.Wait(2.5f, 0.05f);

            ChiikawaPlayer player = Player;
            Vector3 at = player.transform.position;
            Assert.True(player.IsGrounded);
            Assert.InRange(at.y, -0.05f, 0.05f);
            // The player must stay within 12 units of the origin across the ground.
            Assert.True(new Vector2(at.x, at.z).magnitude < 12f, "player wandered to " + at);

            Camera camera = Camera.main;
            ChiikawaCamera follow = camera.GetComponent<ChiikawaCamera>();
            Assert.Same(player.transform, follow.Target);
            // Distance is measured to a point 1.05 above the player's position and must be within
            // 1 of the camera's Distance.
            Assert.InRange(Vector3.Distance(camera.transform.position, at + Vector3.up * 1.05f), follow.Distance - 1f, follow.Distance + 1f);
            // A dot above 0.95 keeps the view within about 18 degrees of the direction to the
            // player.
            Assert.True(Vector3.Dot(camera.transform.forward, (at - camera.transform.position).normalized) > 0.95f);

            ChiikawaCharacterSelection picker = Object.FindFirstObjectByType<ChiikawaCharacterSelection>();
            Assert.True(picker.IsOpen);
            Assert.True(Shows("오늘은 누구와 떠날까요?"));
            Assert.True(Shows("이 친구와 모험 시작"));
            Assert.False(AdventureHudShown());

            // Enter confirms the picker's current friend without a click.
            HostDriver.Press(Key.Enter);
            HostDriver.Wait(0.2f);

            Assert.False(picker.IsOpen);
            Assert.False(Shows("오늘은 누구와 떠날까요?"));
            Assert.True(AdventureHudShown());
            Assert.True(Shows("치이카와와 함께 출발!"));
        }
    }
}
