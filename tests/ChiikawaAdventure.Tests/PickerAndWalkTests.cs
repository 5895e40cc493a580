/*
 * Drives the friend picker and the player by keys, mouse drags and the scroll wheel, checking
 * results through ChiikawaCharacterSelection, ChiikawaPlayer and the ChiikawaCamera on the main
 * camera. Walk measures a planar move and CameraAxis turns a local axis by the camera's yaw, so
 * each movement check compares a move's direction with where the camera faces. The picker test
 * also reboots on the same save folder to see the chosen friend kept.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>The friend picker (keys, Enter, the kept pick, Esc) and walking the world with the follow camera.</summary>
    public class PickerAndWalkTests : GameTest
    {
        /// <summary>
        /// Looked up on each use, so it follows the objects of whichever boot is running.
        /// </summary>
        static ChiikawaCharacterSelection Picker => Object.FindFirstObjectByType<ChiikawaCharacterSelection>();
        static ChiikawaCamera View => Camera.main.GetComponent<ChiikawaCamera>();

        // Holds a key (with Shift when running) and lets the player come to a stop; returns the planar move.
        static Vector3 Walk(Key key, float seconds, bool run = false)
        {
            Vector3 start = Player.transform.position;
            if (run) HostDriver.KeyDown(Key.LeftShift);
            HostDriver.KeyDown(key);
            HostDriver.Wait(seconds, 0.05f);
            HostDriver.KeyUp(key);
            // Shift is released even when it was never pressed.
            HostDriver.KeyUp(Key.LeftShift);
            // The extra 0.3 s lets the player come to rest, so the returned move includes slowing
            // down.
            HostDriver.Wait(0.3f, 0.05f);
            Vector3 moved = Player.transform.position - start;
            // Height is dropped so jumps and ground level don't affect the direction checks.
            moved.y = 0f;
            return moved;
        }

        /// <summary>
        /// Only yaw is applied, so the result stays on the ground plane; e.g. with Yaw 90, forward
        /// becomes +x.
        /// </summary>
        static Vector3 CameraAxis(Vector3 axis) => Quaternion.Euler(0f, View.Yaw, 0f) * axis;

        [Fact]
        public void PickerKeysChooseTheFriendKeptForTheNextBoot()
        {
            Boot();
            Assert.True(Picker.IsOpen);
            // The picker opens on boot with the first friend selected.
            Assert.Equal(0, Picker.SelectedIndex);

            // Digit keys are 1-based and the index 0-based: Digit4 selects index 3, shown as 04 of
            // 08.
            HostDriver.Press(Key.Digit4);
            Assert.Equal(3, Picker.SelectedIndex);
            Assert.True(Shows("04 / 08"));
            // RightArrow from index 3 wraps to 0 and DownArrow from 0 goes to 4, so the arrows
            // move through rows of four.
            HostDriver.Press(Key.RightArrow);
            Assert.Equal(0, Picker.SelectedIndex);
            HostDriver.Press(Key.DownArrow);
            Assert.Equal(4, Picker.SelectedIndex);
            HostDriver.Press(Key.Digit6);
            Assert.True(Shows("06 / 08"));
            Assert.True(Shows(ChiikawaRoster.Subtitle(5)));

            HostDriver.Press(Key.Enter);
            HostDriver.Wait(0.2f);
            Assert.False(Picker.IsOpen);
            // Enter closes the picker and sets both the player's character and its 3D model to
            // index 5.
            Assert.Equal(5, Player.CurrentCharacter);
            Assert.Equal(5, Player.GetComponentInChildren<Chiikawa3DCharacter>().CharacterIndex);
            Assert.True(Shows(ChiikawaRoster.Name(5) + "와 함께 출발!"));

            HostDriver.Press(Key.Escape);
            // Escape reopens the picker with the current friend still selected.
            Assert.True(Picker.IsOpen);
            Assert.True(Shows("오늘은 누구와 떠날까요?"));
            Assert.Equal(5, Picker.SelectedIndex);

            HostDriver.Shutdown();
            // After a reboot on the same save folder the picker opens again at index 5, so the
            // pick is kept across boots.
            Boot();
            Assert.True(Picker.IsOpen);
            Assert.Equal(5, Picker.SelectedIndex);
            Assert.True(Shows("06 / 08"));
        }

        [Fact]
        public void KeysWalkRelativeToTheCameraRunJumpRespawnAndStopAtTheWorldEdge()
        {
            Begin();

            Vector3 forward = Walk(Key.W, 0.6f);
            Assert.True(forward.magnitude > 1.5f, "W moved " + forward);
            // A dot product above 0.98 keeps the move within about 11.5° of the camera axis.
            Assert.True(Vector3.Dot(forward.normalized, CameraAxis(Vector3.forward)) > 0.98f, "W moved " + forward);
            Vector3 right = Walk(Key.D, 0.6f);
            Assert.True(Vector3.Dot(right.normalized, CameraAxis(Vector3.right)) > 0.98f, "D moved " + right);
            Vector3 back = Walk(Key.S, 0.6f);
            Assert.True(Vector3.Dot(back.normalized, CameraAxis(Vector3.back)) > 0.98f, "S moved " + back);
            Vector3 left = Walk(Key.A, 0.6f);
            Assert.True(Vector3.Dot(left.normalized, CameraAxis(Vector3.left)) > 0.98f, "A moved " + left);

            Vector3 run = Walk(Key.W, 0.6f, run: true);
            // Holding Shift must cover more than one and a half times the walking distance in the
            // same time.
            Assert.True(run.magnitude > forward.magnitude * 1.5f, "run " + run.magnitude + " vs walk " + forward.magnitude);

            // 0.3 s after Space the player is above 1 unit and airborne; a further second brings
            // it back to ground height and grounded.
            HostDriver.Press(Key.Space);
            HostDriver.Wait(0.3f, 0.05f);
            Assert.True(Player.transform.position.y > 1f, "jump reached " + Player.transform.position.y);
            Assert.False(Player.IsGrounded);
            HostDriver.Wait(1f, 0.05f);
            Assert.InRange(Player.transform.position.y, -0.05f, 0.05f);
            Assert.True(Player.IsGrounded);

            HostDriver.Press(Key.R);
            // R puts the player back within 0.1 of SpawnPoint.
            Assert.True(Vector3.Distance(Player.SpawnPoint, Player.transform.position) < 0.1f, "respawned at " + Player.transform.position);

            float limit = Player.WorldLimit;
            CharacterController capsule = Player.GetComponent<CharacterController>();
            // The CharacterController is disabled for the move, since an enabled controller can
            // override a directly set position.
            capsule.enabled = false; Player.transform.position = new Vector3(limit - 1f, 0f, 0f); capsule.enabled = true;
            Walk(Key.D, 1.5f);
            // Starting 1 unit inside WorldLimit, 1.5 s of D reaches the edge, and x must end
            // between limit - 0.01 and limit + 0.001.
            Assert.InRange(Player.transform.position.x, limit - 0.01f, limit + 0.001f);
        }

        [Fact]
        public void RightDragTurnsTheCameraAndTheScrollWheelZoomsWithinBounds()
        {
            Begin();
            float yaw = View.Yaw;

            HostDriver.Drag(new Vector2(700, 500), new Vector2(950, 500), button: 1);
            // A 250-pixel right-button drag to the right turns Yaw by 35 to 45 degrees.
            Assert.InRange(View.Yaw, yaw + 35f, yaw + 45f);
            Vector3 forward = Walk(Key.W, 0.6f);
            // W keeps following the camera after it turns.
            Assert.True(Vector3.Dot(forward.normalized, CameraAxis(Vector3.forward)) > 0.98f, "W moved " + forward);

            float distance = View.Distance;
            // A negative scroll zooms out.
            HostDriver.Scroll(-120f);
            Assert.True(View.Distance > distance, "scrolling back zooms out");
            // Scrolling far in clamps Distance at 5, and far out at 18.
            HostDriver.Scroll(5000f);
            Assert.Equal(5f, View.Distance);
            HostDriver.Scroll(-5000f);
            Assert.Equal(18f, View.Distance);
            HostDriver.Wait(1f, 0.05f);
            Vector3 focus = Player.transform.position + Vector3.up * 1.05f;
            // After a second to settle, the camera sits 17 to 18.1 from a focus 1.05 above the
            // player, close to the 18 limit.
            Assert.InRange(Vector3.Distance(Camera.main.transform.position, focus), 17f, 18.1f);
        }
    }
}
