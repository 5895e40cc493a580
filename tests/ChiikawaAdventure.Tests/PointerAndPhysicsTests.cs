/*
 * Drives the game through the host driver. One test clicks the shop nav, then checks the shop
 * panel's tabs and hat prices. It also checks that clicking a nav label under the shop's veil
 * leaves the panel as it was. The other test holds W and presses Space, then reads the player's
 * position, grounding and travelled distance frame by frame.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>Clicks through the pointer path and the player's walk and jump through the physics path.</summary>
    public class PointerAndPhysicsTests : GameTest
    {
        [Fact]
        public void ShopNavOpensShopAndItsVeilStopsClicksOnTheHudBeneath()
        {
            Begin();
            Click("상점");
            Assert.Equal("Shop", ChiikawaIdleUI.Instance.CurrentPanel);
            Assert.All(new[] { "친구", "옷", "모자", "소품", "무기" }, tab => Assert.Contains(tab, Texts()));
            Click("모자");
            Assert.True(Shows("1,500원") && Shows("2,000원"), "the hat boxes show their prices");

            // The nav's 자격증 button lies outside the panel but under its full-screen veil.
            Click("자격증");
            // Waiting before the check gives a panel change time to show if the click caused one.
            HostDriver.Wait(0.3f, 0.1f);
            Assert.Equal("Shop", ChiikawaIdleUI.Instance.CurrentPanel);
            Assert.False(Shows("자격증 시험장"));
        }

        [Fact]
        public void HoldingWWalksForwardOnTheGroundAndSpaceJumpsAndLands()
        {
            Begin();
            Vector3 start = Player.transform.position;
            // The camera's forward, flattened onto the ground plane, is the direction W is
            // expected to move the player; the raw forward of a tilted camera would point into the
            // ground.
            Vector3 forward = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up).normalized;
            HostDriver.Hold(Key.W, 2f, 0.05f);
            Vector3 walked = Player.transform.position - start;
            // Only the distance along that direction counts, so sideways drift cannot pass: more
            // than 6 units over the 2 seconds held.
            Assert.True(Vector3.Dot(walked, forward) > 6f, "walked " + walked + " along " + forward);
            // A y within 0.05 of zero means the player stands on the ground plane.
            Assert.InRange(Player.transform.position.y, -0.05f, 0.05f);
            Assert.True(Player.IsGrounded);
            Assert.True(Player.DistanceTravelled > 6f);

            HostDriver.Press(Key.Space);
            float peak = Player.transform.position.y;
            // Thirty frames of 0.05 seconds give 1.5 seconds for the jump to rise and land, and
            // the highest y seen across them is taken as the peak.
            for (int frame = 0; frame < 30; frame++)
            {
                HostDriver.Frame(0.05f);
                peak = Math.Max(peak, Player.transform.position.y);
            }
            Assert.InRange(peak, 1f, 1.6f);
            Assert.InRange(Player.transform.position.y, -0.05f, 0.05f);
            Assert.True(Player.IsGrounded);
            // Still more than 6 units from the start after landing, so the jump did not put the
            // player back at the start point.
            Assert.True((Player.transform.position - start).magnitude > 6f, "no respawn");
        }
    }
}
