using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>The exploration HUD: star candies and places found by walking the map.</summary>
    public class AdventureHudTests : GameTest
    {
        static Transform Candy(int number) =>
            Object.FindFirstObjectByType<ChiikawaAdventureHUD>().transform.Find("24 Star Candies/Star Candy " + number.ToString("00"));

        // Sets the player down like the game's own teleports do (the controller off for the move).
        static void PlaceAt(float x, float z)
        {
            var controller = Player.GetComponent<CharacterController>();
            controller.enabled = false;
            Player.transform.position = new Vector3(x, 0.05f, z);
            controller.enabled = true;
        }

        [Fact]
        public void WalkingOntoCandiesAndPlacesCountsThemOnTheHud()
        {
            Begin();
            Assert.True(Shows("별사탕  0 / 24"));
            Assert.True(Shows("발견한 장소  1 / 5"));

            // Candy 03 floats at (7, 17), straight ahead of the home spot along the camera's 25° view.
            HostDriver.Press(Key.R);
            HostDriver.Hold(Key.W, 4.5f, 0.05f);
            Assert.True(Shows("별사탕  1 / 24"));
            Assert.False(Candy(3).gameObject.activeSelf);
            Assert.DoesNotMatch(@"걸은 거리  0 m", string.Join("\n", Texts()));

            // Candy 08 lies at (-160, 120), inside the pink blossom grove.
            PlaceAt(-159f, 121f);
            HostDriver.Wait(0.2f, 0.05f);
            Assert.True(Shows("별사탕  2 / 24"));
            Assert.False(Candy(8).gameObject.activeSelf);
            Assert.True(Shows("발견한 장소  2 / 5"));
            Assert.True(Shows("분홍 벚꽃 숲"));
        }
    }
}
