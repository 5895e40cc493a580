/*
 * Drives one player character and a drawn, camera-facing sprite for it, and adds a small UI drag
 * helper. ChiikawaPlayer reads keyboard, test fields or a pointer target each Update and moves a
 * CharacterController. It publishes Speed and IsGrounded, which ChiikawaPaperCharacter reads in
 * LateUpdate to bounce, squash and lean its sprite unless SetMotion supplied values for that
 * frame. ChiikawaPreviewDrag stands apart: it turns a left-button drag on a UI element into a
 * begin callback followed by rotate callbacks in canvas units.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;

namespace ChiikawaAdventure
{
    /// <summary>
    /// Execution order 120 places this component's LateUpdate after those of components with a
    /// lower order, so the player's movement for the frame is final before the sprite is posed.
    /// </summary>
    [UnityEngine.DisallowMultipleComponent, UnityEngine.DefaultExecutionOrder(120)]
    public sealed class ChiikawaPaperCharacter : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Clamped into 0..7 by SetCharacter; it selects the portrait, world height and breathing
        /// phase.
        /// </summary>
        [UnityEngine.SerializeField] private int characterIndex;
        private bool motionGrounded = true;
        private float motionSpeed;
        /// <summary>
        /// Set by SetMotion and cleared at the end of each LateUpdate, so supplied motion lasts
        /// exactly one frame before the component falls back to the player or to measured travel.
        /// </summary>
        private bool explicitMotion;
        private UnityEngine.SpriteRenderer illustration;
        private UnityEngine.SpriteRenderer groundShadow;
        private ChiikawaPlayer player;
        private UnityEngine.Camera viewCamera;
        /// <summary>
        /// World-space target height of the sprite; the sprite is scaled so its bounds match it,
        /// e.g. 2.05 over a 1.0-unit-tall sprite gives a scale of 2.05.
        /// </summary>
        private float height = 2.05f;
        /// <summary>
        /// Running phase in radians that drives bounce, squash and lean; it advances faster at
        /// higher speeds.
        /// </summary>
        private float stride;
        private float moveBlend;
        /// <summary>
        /// Last frame's position, used to derive travel when there is no player, and to derive
        /// sideways lean.
        /// </summary>
        private UnityEngine.Vector3 previousPosition;
        public int CharacterIndex => characterIndex;

        private void OnEnable()
        {
            previousPosition = transform.position;
            player = GetComponentInParent<ChiikawaPlayer>();
            ApplyCharacter();
        }

        public void SetCharacter(int index)
        {
            // Out-of-range indices are pinned rather than rejected: 9 becomes 7 and -1 becomes 0.
            characterIndex = UnityEngine.Mathf.Clamp(index, 0, 7);
            ApplyCharacter();
        }

        public void SetMotion(float speed, bool grounded)
        {
            // Negative speeds are treated as standing still.
            motionSpeed = UnityEngine.Mathf.Max(0f, speed);
            motionGrounded = grounded;
            explicitMotion = true;
        }

        private void ApplyCharacter()
        {
            // Reuses a child with the expected name before creating one, so repeated enables or
            // character changes do not stack duplicate sprites.
            if (illustration == null)
            {
                UnityEngine.Transform existing = transform.Find("Hand-drawn friend");
                if (existing != null) illustration = existing.GetComponent<UnityEngine.SpriteRenderer>();
                if (illustration == null)
                {
                    UnityEngine.GameObject painting = new UnityEngine.GameObject("Hand-drawn friend");
                    painting.transform.SetParent(transform, false);
                    illustration = painting.AddComponent<UnityEngine.SpriteRenderer>();
                }
            }
            illustration.sprite = ChiikawaRoster.Portrait(characterIndex);
            illustration.color = UnityEngine.Color.white;
            illustration.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            illustration.receiveShadows = false;
            if (ChiikawaRoster.SpriteMaterial != null)
                illustration.sharedMaterial = ChiikawaRoster.SpriteMaterial;
            height = ChiikawaRoster.WorldHeight(characterIndex);
            if (illustration.sprite != null)
            {
                // The 0.01 floor keeps a degenerate sprite from dividing by zero and producing an
                // enormous scale.
                float spriteHeight = UnityEngine.Mathf.Max(0.01f, illustration.sprite.bounds.size.y);
                illustration.transform.localScale = UnityEngine.Vector3.one * (height / spriteHeight);
            }
            if (groundShadow == null)
            {
                UnityEngine.Transform existing = transform.Find("Soft ground shadow");
                if (existing != null) groundShadow = existing.GetComponent<UnityEngine.SpriteRenderer>();
                if (groundShadow == null)
                {
                    UnityEngine.GameObject shadow = new UnityEngine.GameObject("Soft ground shadow");
                    shadow.transform.SetParent(transform, false);
                    groundShadow = shadow.AddComponent<UnityEngine.SpriteRenderer>();
                }
            }
            groundShadow.sprite = ChiikawaRoster.ShadowSprite;
            // Lifts the shadow slightly above the object's origin plane so it draws over ground
            // level at that height.
            groundShadow.transform.localPosition = UnityEngine.Vector3.up * 0.022f;
            // A 90-degree X rotation lays the sprite flat on the ground, and the scale stretches
            // it into an ellipse.
            groundShadow.transform.localRotation = UnityEngine.Quaternion.Euler(90f, 0f, 0f);
            groundShadow.transform.localScale = new UnityEngine.Vector3(1.45f, 0.9f, 1f);
            groundShadow.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            groundShadow.receiveShadows = false;
            if (ChiikawaRoster.SpriteMaterial != null)
                groundShadow.sharedMaterial = ChiikawaRoster.SpriteMaterial;
        }

        private void LateUpdate()
        {
            // Without a sprite there are no bounds to scale against, so the frame is skipped.
            if (illustration == null || illustration.sprite == null) return;
            if (viewCamera == null) viewCamera = UnityEngine.Camera.main;
            if (viewCamera != null)
            {
                UnityEngine.Vector3 planarForward = UnityEngine.Vector3.ProjectOnPlane(viewCamera.transform.forward, UnityEngine.Vector3.up);
                // Turns the whole object to face along the camera's ground-plane heading; when the
                // camera looks straight down the projection is near zero and the last rotation is
                // kept.
                if (planarForward.sqrMagnitude > 0.0001f)
                    transform.rotation = UnityEngine.Quaternion.LookRotation(planarForward, UnityEngine.Vector3.up);
            }

            // Capping the step at 0.05 s keeps a frame hitch from producing a huge measured speed
            // or phase jump.
            float dt = UnityEngine.Mathf.Min(UnityEngine.Time.deltaTime, 0.05f);
            if (dt <= 0f) return;
            UnityEngine.Vector3 travel = transform.position - previousPosition;
            // Updated before the early exits below so the next frame's travel covers only one
            // frame.
            previousPosition = transform.position;
            if (!explicitMotion)
            {
                if (player == null) player = GetComponentInParent<ChiikawaPlayer>();
                // Prefers the player's measured speed; otherwise speed is horizontal travel per
                // second, e.g. 0.1 units in 0.02 s is 5 units/s. With no player the sprite is
                // always treated as grounded.
                motionSpeed = player != null ? player.Speed : UnityEngine.Vector3.ProjectOnPlane(travel, UnityEngine.Vector3.up).magnitude / dt;
                motionGrounded = player == null || player.IsGrounded;
            }
            explicitMotion = false;
            // Smooths toward speed over 8.5, capped at 1; at 4.2 units/s the target is about 0.49,
            // and at 60 fps each frame closes about 18% of the gap.
            moveBlend = UnityEngine.Mathf.Lerp(moveBlend, UnityEngine.Mathf.Clamp01(motionSpeed / 8.5f), 1f - UnityEngine.Mathf.Exp(-12f * dt));
            // Phase rate runs from 7 rad/s at rest to 17 rad/s at 23 units/s; at 8 units/s it is
            // about 10.5 rad/s.
            stride += dt * UnityEngine.Mathf.Lerp(7f, 17f, UnityEngine.Mathf.Clamp01(motionSpeed / 23f));
            // Airborne the bounce and squash switch to fixed offsets, holding a steady pose
            // instead of cycling.
            float bounce = motionGrounded ? UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(stride)) * 0.065f * moveBlend : 0.035f;
            // The phase is offset by characterIndex, so different characters breathe out of step.
            float breathe = UnityEngine.Mathf.Sin(UnityEngine.Time.time * 2.2f + characterIndex * 0.7f) * 0.004f;
            float squash = motionGrounded ? UnityEngine.Mathf.Sin(stride * 2f) * 0.02f * moveBlend : 0.018f;
            float spriteHeight = UnityEngine.Mathf.Max(0.01f, illustration.sprite.bounds.size.y);
            float uniformScale = height / spriteHeight;
            illustration.transform.localPosition = UnityEngine.Vector3.up * bounce;
            // Squash stretches height and narrows width by 40% as much; a squash of 0.02 gives x
            // 0.992 and y 1.02 before breathing and base scale.
            illustration.transform.localScale = new UnityEngine.Vector3(1f - squash * 0.4f + breathe, 1f + squash + breathe, 1f) * uniformScale;

            float lean = UnityEngine.Mathf.Sin(stride) * 3.2f * moveBlend;
            if (viewCamera != null && travel.sqrMagnitude > 0.000001f)
            {
                float sideways = UnityEngine.Vector3.Dot(travel / dt, viewCamera.transform.right);
                // Tilts against sideways screen motion: 8 units/s to the right subtracts 1.76
                // degrees, and the clamp caps the effect at 4 degrees from about 18 units/s.
                lean -= UnityEngine.Mathf.Clamp(sideways * 0.22f, -4f, 4f);
            }
            illustration.transform.localRotation = UnityEngine.Quaternion.Euler(0f, 0f, lean);
            if (groundShadow != null)
            {
                // The shadow fades to half alpha while airborne.
                groundShadow.color = new UnityEngine.Color(1f, 1f, 1f, motionGrounded ? 1f : 0.5f);
                groundShadow.transform.localPosition = UnityEngine.Vector3.up * 0.022f;
            }
        }
    }
    [UnityEngine.DisallowMultipleComponent, UnityEngine.RequireComponent(typeof(UnityEngine.CharacterController))]
    public sealed class ChiikawaPlayer : UnityEngine.MonoBehaviour
    {
        public float WalkSpeed = 4.2f;
        public float SprintSpeed = 8.0f;
        public float JumpHeight = 1.45f;
        /// <summary>
        /// Half-width of the square play area on X and Z, applied to move targets and to the
        /// position after every move.
        /// </summary>
        public float WorldLimit = 87f;
        public UnityEngine.Vector3 SpawnPoint;
        public int CurrentCharacter => currentCharacter;
        [UnityEngine.SerializeField] private int currentCharacter;
        public string CharacterName => ChiikawaBalance.CharacterName(currentCharacter);
        public float DistanceTravelled { get; private set; }
        public bool IsGrounded { get; private set; }
        public float Speed { get; private set; }
        public UnityEngine.Transform VisualRoot { get; private set; }

        // Test-only input controls (left at zero/false in normal play).
        public UnityEngine.Vector2 TestMove;
        public bool TestSprint;
        public bool TestJump;
        /// <summary>While set, the character ignores field input and stands still.</summary>
        [System.NonSerialized] public bool FieldControlsLocked;
        /// <summary>
        /// Uses unscaled time, so the 2.2 s window after the last key, jump or test input still
        /// runs out when the time scale is zero.
        /// </summary>
        public bool ManualInputActive => UnityEngine.Time.unscaledTime - lastManual < 2.2f;
        private UnityEngine.CharacterController controller;
        private UnityEngine.Camera viewCamera;
        private ChiikawaCamera followCamera;
        /// <summary>
        /// Starts far in the past so manual input is not considered active at startup.
        /// </summary>
        private float lastManual = -100f;
        private UnityEngine.Vector3 planarVelocity;
        private UnityEngine.Vector3 autoTarget;
        private bool hasAutoTarget;
        private float verticalVelocity;
        public bool AutoMoving { get; private set; }

        public static UnityEngine.GameObject CreateCharacter(UnityEngine.Vector3 position)
        {
            // AddComponent below runs Awake immediately on this active object, so Awake reads the
            // position set here and finds the VisualRoot child created first; the fields are then
            // overwritten with the same values.
            UnityEngine.GameObject gameObject = new UnityEngine.GameObject("Chiikawa · 치이카와");
            gameObject.transform.position = position;
            var capsule = gameObject.AddComponent<UnityEngine.CharacterController>();
            ConfigureController(capsule);
            UnityEngine.Transform visual = new UnityEngine.GameObject("VisualRoot").transform;
            visual.SetParent(gameObject.transform, false);
            // Sets an initial facing; Update re-aims the root whenever there is movement
            // direction.
            visual.localRotation = UnityEngine.Quaternion.Euler(0f, 205f, 0f);
            var player = gameObject.AddComponent<ChiikawaPlayer>();
            player.SpawnPoint = position;
            player.VisualRoot = visual;
            return gameObject;
        }

        private static void ConfigureController(UnityEngine.CharacterController capsule)
        {
            capsule.height = 1.65f;
            capsule.radius = 0.38f;
            capsule.center = new UnityEngine.Vector3(0f, 0.825f, 0f);
            capsule.stepOffset = 0.35f;
            capsule.slopeLimit = 55f;
            capsule.skinWidth = 0.035f;
            // A zero minimum distance keeps the small per-frame steps of slow or nearly finished
            // moves from being discarded.
            capsule.minMoveDistance = 0f;
        }

        private void Awake()
        {
            controller = GetComponent<UnityEngine.CharacterController>();
            // Applies the same capsule settings to a controller added by other means, such as in
            // the editor.
            ConfigureController(controller);
            VisualRoot = transform.Find("VisualRoot");
            SpawnPoint = transform.position;
            SetCharacter(0);
        }

        public void SetCharacter(int index)
        {
            currentCharacter = UnityEngine.Mathf.Clamp(index, 0, 7);
            if (VisualRoot == null) VisualRoot = transform.Find("VisualRoot");
            if (VisualRoot == null)
            {
                VisualRoot = new UnityEngine.GameObject("VisualRoot").transform;
                VisualRoot.SetParent(transform, false);
            }
            // Walks backwards so removing children does not shift the indices still to be visited.
            for (int i = VisualRoot.childCount - 1; i >= 0; i--)
            {
                UnityEngine.GameObject child = VisualRoot.GetChild(i).gameObject;
                // Destroy is deferred to the end of the frame, so the child is deactivated at once
                // to keep it from showing alongside the new visual; edit mode needs
                // DestroyImmediate because Destroy is not allowed there.
                child.SetActive(false);
                if (UnityEngine.Application.isPlaying) UnityEngine.Object.Destroy(child);
                else UnityEngine.Object.DestroyImmediate(child);
            }
            VisualRoot.localPosition = UnityEngine.Vector3.zero;
            VisualRoot.localScale = UnityEngine.Vector3.one;
            ChiikawaRoster.CreateVisual(VisualRoot, currentCharacter);
        }

        /// <summary>Rebuilds the equipped gear after loadout visibility settings change.</summary>
        public void RefreshEquipment()
        {
            var animated = GetComponentInChildren<Chiikawa3DCharacter>();
            // If no such component is found below this object nothing happens, and only the first
            // one found is refreshed.
            if (animated != null) animated.RefreshEquipment();
        }

        public void MoveTo(UnityEngine.Vector3 target)
        {
            // Only X and Z are clamped; height is left to the controller and gravity.
            target.x = UnityEngine.Mathf.Clamp(target.x, -WorldLimit, WorldLimit);
            target.z = UnityEngine.Mathf.Clamp(target.z, -WorldLimit, WorldLimit);
            autoTarget = target;
            hasAutoTarget = true;
        }

        public void StopAutoMove()
        {
            hasAutoTarget = false;
            AutoMoving = false;
            // Leaves the current velocity alone while the player is steering, so manual movement
            // is not cut off.
            if (!ManualInputActive) planarVelocity = UnityEngine.Vector3.zero;
        }

        private void Update()
        {
            if (controller == null || !controller.enabled) return;
            var idle = ChiikawaIdleState.Instance;
            if (FieldControlsLocked || (idle != null && idle.IsExam))
            {
                // While locked, all motion is zeroed and the pending test jump is dropped, so it
                // cannot fire once controls return.
                Speed = 0f; AutoMoving = false; planarVelocity = UnityEngine.Vector3.zero; verticalVelocity = -2f;
                TestJump = false;
                return;
            }
            float dt = UnityEngine.Mathf.Min(UnityEngine.Time.deltaTime, 0.05f);
            if (dt <= 0f) return;
            UnityEngine.InputSystem.Keyboard k = UnityEngine.InputSystem.Keyboard.current;
            // A modal reader/card has keyboard focus too; never turn that into character energy.
            bool open = idle == null || !idle.ModalOpen;
            // Test input takes priority; the keyboard is only read when TestMove is effectively
            // zero.
            UnityEngine.Vector2 move = open ? TestMove : UnityEngine.Vector2.zero;
            if (open && move.sqrMagnitude < 0.0001f && k != null)
            {
                move.x = (k.dKey.isPressed || k.rightArrowKey.isPressed ? 1f : 0f) - (k.aKey.isPressed || k.leftArrowKey.isPressed ? 1f : 0f);
                move.y = (k.wKey.isPressed || k.upArrowKey.isPressed ? 1f : 0f) - (k.sKey.isPressed || k.downArrowKey.isPressed ? 1f : 0f);
            }
            // Keeps diagonal input from being faster: (1, 1) becomes about (0.707, 0.707).
            move = UnityEngine.Vector2.ClampMagnitude(move, 1f);
            bool sprint = open && (TestSprint || (k != null && (k.leftShiftKey.isPressed || k.rightShiftKey.isPressed)));
            bool jump = open && (TestJump || (k != null && k.spaceKey.wasPressedThisFrame));
            TestJump = false;
            // Any movement or jump restarts the manual window, which suspends pointer-driven
            // movement for 2.2 s.
            if (move.sqrMagnitude > 0.001f || jump) lastManual = UnityEngine.Time.unscaledTime; // pointer targets yield to manual control
            if (open && k != null && k.rKey.wasPressedThisFrame)
            {
                lastManual = UnityEngine.Time.unscaledTime;
                Respawn();
                return;
            }
            if (viewCamera == null)
            {
                viewCamera = UnityEngine.Camera.main;
                if (viewCamera != null) followCamera = viewCamera.GetComponent<ChiikawaCamera>();
            }
            // Movement is relative to the follow camera's yaw, then the main camera's yaw, and
            // otherwise a fixed 25 degrees when no camera is found.
            float cameraYaw = followCamera != null ? followCamera.Yaw : viewCamera != null ? viewCamera.transform.eulerAngles.y : 25f;
            UnityEngine.Vector3 moveDirection = UnityEngine.Quaternion.Euler(0f, cameraYaw, 0f) * new UnityEngine.Vector3(move.x, 0f, move.y);
            float targetSpeed = sprint ? SprintSpeed : WalkSpeed;
            AutoMoving = false;
            // Auto-move only steers when there is no key input and the manual window has expired.
            if (move.sqrMagnitude < 0.001f && !ManualInputActive && hasAutoTarget)
            {
                UnityEngine.Vector3 toTarget = autoTarget - transform.position; toTarget.y = 0f;
                float distance = toTarget.magnitude;
                if (distance > 0.32f)
                {
                    moveDirection = toTarget / distance;
                    // Walks at 83% of WalkSpeed (about 3.49 units/s by default), but never asks
                    // for more than the distance minus 0.2 in one frame, so the step does not
                    // carry past the target; within 0.32 units the target counts as reached and is
                    // cleared.
                    targetSpeed = UnityEngine.Mathf.Min(WalkSpeed * 0.83f, UnityEngine.Mathf.Max(0f, distance - 0.2f) / dt);
                    AutoMoving = true;
                }
                else { hasAutoTarget = false; moveDirection = UnityEngine.Vector3.zero; }
            }
            UnityEngine.Vector3 goal = moveDirection * targetSpeed;
            // Accelerates at 24 units/s² toward the goal and brakes at 32 when there is no
            // direction; from rest to the default 4.2 walk speed takes about 0.175 s.
            planarVelocity = UnityEngine.Vector3.MoveTowards(planarVelocity, goal, (moveDirection.sqrMagnitude > 0.001f ? 24f : 32f) * dt);
            IsGrounded = controller.isGrounded;
            // A small constant downward pull while grounded keeps the capsule pressed to the
            // floor, so isGrounded stays true on the next Move.
            if (IsGrounded && verticalVelocity < 0f) verticalVelocity = -2f;
            // With gravity 20, launch speed is sqrt(2·g·h); the default 1.45 height gives
            // sqrt(58), about 7.62 units/s.
            if (jump && IsGrounded) verticalVelocity = UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Max(0f, JumpHeight) * 2f * 20f);
            // Falling speed is capped at 40 units/s.
            verticalVelocity = UnityEngine.Mathf.Max(verticalVelocity - 20f * dt, -40f);
            UnityEngine.Vector3 before = transform.position;
            UnityEngine.CollisionFlags flags = controller.Move((planarVelocity + UnityEngine.Vector3.up * verticalVelocity) * dt);
            // Hitting a ceiling cancels upward speed so the character does not stick under it.
            if ((flags & UnityEngine.CollisionFlags.Above) != 0 && verticalVelocity > 0f) verticalVelocity = 0f;
            IsGrounded = (flags & UnityEngine.CollisionFlags.Below) != 0 || controller.isGrounded;
            UnityEngine.Vector3 travelled = transform.position - before; travelled.y = 0f;
            DistanceTravelled += travelled.magnitude;
            // Speed is the measured horizontal displacement, not the requested velocity, so
            // pushing into a wall reports near zero.
            Speed = travelled.magnitude / dt;
            UnityEngine.Vector3 bounded = transform.position;
            bounded.x = UnityEngine.Mathf.Clamp(bounded.x, -WorldLimit, WorldLimit);
            bounded.z = UnityEngine.Mathf.Clamp(bounded.z, -WorldLimit, WorldLimit);
            // Pushes back inside the boundary through the controller rather than by setting the
            // transform, so the correction still respects collisions.
            if ((bounded - transform.position).sqrMagnitude > 0.0001f) controller.Move(bounded - transform.position);
            // Falling below -15 returns the character to the spawn point.
            if (transform.position.y < -15f) { Respawn(); return; }
            if (VisualRoot != null && moveDirection.sqrMagnitude > 0.001f)
            {
                UnityEngine.Quaternion target = UnityEngine.Quaternion.LookRotation(moveDirection, UnityEngine.Vector3.up);
                // Turns the visual toward the movement direction; about 18% of the remaining angle
                // is closed per frame at 60 fps.
                VisualRoot.rotation = UnityEngine.Quaternion.Slerp(VisualRoot.rotation, target, 1f - UnityEngine.Mathf.Exp(-12f * dt));
            }
        }

        public void Respawn()
        {
            if (controller == null) controller = GetComponent<UnityEngine.CharacterController>();
            // The controller is disabled while the transform is set, because an enabled
            // CharacterController can override direct position changes; its earlier enabled state
            // is then restored.
            bool was = controller.enabled; controller.enabled = false; transform.position = SpawnPoint; controller.enabled = was;
            verticalVelocity = -2f; planarVelocity = UnityEngine.Vector3.zero; hasAutoTarget = false; AutoMoving = false; Speed = 0f;
            // Moves the camera at once so it does not sweep across the map to the spawn point.
            if (followCamera != null) followCamera.SnapToTarget();
        }
    }

    /// <summary>Turns a left-button drag on a UI element into begin and rotate callbacks.</summary>
    [UnityEngine.DisallowMultipleComponent]
    public sealed class ChiikawaPreviewDrag : UnityEngine.MonoBehaviour,
        UnityEngine.EventSystems.IPointerDownHandler,
        UnityEngine.EventSystems.IPointerUpHandler,
        UnityEngine.EventSystems.IInitializePotentialDragHandler,
        UnityEngine.EventSystems.IBeginDragHandler,
        UnityEngine.EventSystems.IDragHandler,
        UnityEngine.EventSystems.IEndDragHandler
    {
        private System.Action begin;
        private System.Action<UnityEngine.Vector2> rotate;
        /// <summary>
        /// armed means a left press began on this element; dragging means the drag was accepted and
        /// begin has fired.
        /// </summary>
        private bool armed, dragging;
        private int pointerId;
        private UnityEngine.Canvas canvas;
        public void Configure(System.Action onBegin, System.Action<UnityEngine.Vector2> onRotate)
        {
            begin = onBegin; rotate = onRotate;
            canvas = GetComponentInParent<UnityEngine.Canvas>();
        }
        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData data)
        {
            // Ignores new presses during a drag, so a second pointer cannot take over the tracked
            // pointerId.
            if (data.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left || dragging) return;
            armed = true; pointerId = data.pointerId;
        }
        public void OnInitializePotentialDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            // Keeps the event system's drag threshold on, so a small jitter during a click does
            // not start a rotation.
            if (data.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left) data.useDragThreshold = true;
        }
        public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            if (!armed || data.pointerId != pointerId || data.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left) return;
            dragging = true; begin?.Invoke();
        }
        public void OnDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            if (!armed || !dragging || data.pointerId != pointerId || data.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left) return;
            // Dividing by the canvas scale factor turns screen-pixel deltas into canvas units;
            // e.g. a 20-pixel move on a canvas scaled by 2 reports 10. The 0.01 floor keeps a zero
            // factor from dividing by zero.
            float scale = canvas != null ? UnityEngine.Mathf.Max(0.01f, canvas.scaleFactor) : 1f;
            rotate?.Invoke(data.delta / scale);
        }
        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData data)
        {
            // Releasing only disarms; an active drag stays live until OnEndDrag clears it.
            if (data.pointerId == pointerId && data.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left) armed = false;
        }
        public void OnEndDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            if (data.pointerId == pointerId && data.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left) armed = dragging = false;
        }
        /// <summary>
        /// Clears both flags so a drag interrupted by disabling does not resume when the element is
        /// enabled again.
        /// </summary>
        private void OnDisable() { armed = dragging = false; }
    }
}
