/*
 * Orbits the camera around a target and lets the mouse turn and zoom it, unless a modal is open or
 * a field game is running. Each LateUpdate eases a focus point 1.05 units above the target toward
 * its position, then finds the orbit point with an obstruction sphere cast, eases toward that
 * point and looks at the focus. On the first frame, or when the focus falls more than 65 units
 * behind, it snaps instead of easing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace ChiikawaAdventure
{
    [DisallowMultipleComponent, RequireComponent(typeof(Camera))]
    public sealed class ChiikawaCamera : MonoBehaviour
    {
        public Transform Target;
        public float Yaw = 25f, Pitch = 28f, Distance = 10.8f, FollowSmoothing = 0.13f;

        /// <summary>
        /// Reused buffer for the sphere cast, so only the first 40 hits each frame are checked.
        /// </summary>
        readonly RaycastHit[] obstructionHits = new RaycastHit[40];
        Vector3 focusPosition, focusVelocity, cameraVelocity;
        bool initialized;
        Camera view;

        void Awake()
        {
            view = GetComponent<Camera>();
            view.nearClipPlane = 0.1f;
            view.allowHDR = true;
        }

        void LateUpdate()
        {
            if (Target == null) return;
            // The step is capped at 0.05 s so a long frame cannot overshoot, and a zero step skips
            // the frame entirely.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            if (dt <= 0f) return;

            Mouse mouse = Mouse.current;
            if (mouse != null && (ChiikawaIdleState.Instance == null || !ChiikawaIdleState.Instance.ModalOpen)
                && (ChiikawaIdleWorld.Instance == null || !ChiikawaIdleWorld.Instance.FieldGameActive))
            {
                if (mouse.rightButton.isPressed)
                {
                    Vector2 pointer = mouse.delta.ReadValue();
                    Yaw += pointer.x * 0.16f;
                    Pitch = Mathf.Clamp(Pitch - pointer.y * 0.12f, 10f, 65f);
                }
                float scroll = mouse.scroll.ReadValue().y;
                if (Mathf.Abs(scroll) > 0.01f) Distance = Mathf.Clamp(Distance - scroll * 0.006f, 5f, 18f);
            }

            if (!initialized) { SnapToTarget(); return; }
            Vector3 desiredFocus = Target.position + Vector3.up * 1.05f;
            // 65 is compared squared, matching sqrMagnitude without a square root.
            if ((desiredFocus - focusPosition).sqrMagnitude > 65f * 65f) { SnapToTarget(); return; }
            focusPosition = Vector3.SmoothDamp(focusPosition, desiredFocus, ref focusVelocity, FollowSmoothing, Mathf.Infinity, dt);

            Vector3 cameraPosition = GetCameraPosition(focusPosition);
            Vector3 currentPosition = Vector3.SmoothDamp(transform.position, cameraPosition, ref cameraVelocity, 0.075f, Mathf.Infinity, dt);
            Vector3 focusOffset = currentPosition - focusPosition;
            float desiredOrbitDistance = (cameraPosition - focusPosition).magnitude;
            // If an obstruction has pulled the orbit in and the eased position still lags outside
            // the shortened radius, it is clamped onto that radius and its velocity is cleared, so
            // the camera does not sit behind the obstacle while easing in.
            if (focusOffset.magnitude > desiredOrbitDistance && desiredOrbitDistance < Distance - 0.05f)
            {
                currentPosition = focusPosition + focusOffset.normalized * desiredOrbitDistance;
                cameraVelocity = Vector3.zero;
            }
            transform.position = currentPosition;
            Vector3 lookDirection = focusPosition - transform.position;
            if (lookDirection.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.LookRotation(lookDirection, Vector3.up);
        }

        public void SnapToTarget()
        {
            if (Target == null) return;
            focusPosition = Target.position + Vector3.up * 1.05f;
            focusVelocity = Vector3.zero;
            cameraVelocity = Vector3.zero;
            transform.position = GetCameraPosition(focusPosition);
            transform.rotation = Quaternion.LookRotation(focusPosition - transform.position, Vector3.up);
            initialized = true;
        }

        Vector3 GetCameraPosition(Vector3 focus)
        {
            Vector3 direction = Quaternion.Euler(Pitch, Yaw, 0f) * Vector3.back;
            float effective = Distance;
            // The mask leaves out Unity's built-in layer 2, and trigger colliders are ignored.
            int hitCount = Physics.SphereCastNonAlloc(focus, 0.23f, direction, obstructionHits, Distance,
                ~(1 << 2), QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hitCount; i++)
            {
                Collider hit = obstructionHits[i].collider;
                // The target's own colliders, and those of its children, never shorten the
                // distance.
                if (hit == null || hit.transform == Target || hit.transform.IsChildOf(Target)) continue;
                // The camera stops 0.22 before the hit but never closer than 0.8: a hit at 3.0
                // gives 2.78, and a hit at 0.5 gives 0.8.
                effective = Mathf.Min(effective, Mathf.Max(0.8f, obstructionHits[i].distance - 0.22f));
            }
            return focus + direction * effective;
        }
    }
}
