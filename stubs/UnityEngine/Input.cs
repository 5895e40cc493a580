// Stand-in for Unity's Input System (keyboard and mouse): plain code so the game builds and runs without the engine.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// This enum has fewer keys than Unity's, with no Meta or ContextMenu keys among others, so the
    /// numeric values from Escape onward don't match Unity's Key values.
    /// </summary>
    public enum Key
    {
        None,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        NumpadEnter, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public abstract class InputControl<TValue> where TValue : struct
    {
        // The value latched at the start of the frame.
        internal TValue value;
        public TValue ReadValue() => value;
    }

    public class Keyboard
    {
        internal const int KeyCount = (int)Key.F12 + 1;
        internal readonly KeyControl[] keys = new KeyControl[KeyCount];

        /// <summary>
        /// This is never null here, unlike Unity, where Keyboard.current is null while no keyboard
        /// is present.
        /// </summary>
        public static Keyboard current { get; private set; } = new Keyboard();

        /// <summary>
        /// Only these key properties exist here, while Unity's Keyboard has one for every key, so
        /// other keys can only be read through the Key indexer.
        /// </summary>
        public KeyControl aKey { get; protected set; }
        public KeyControl dKey { get; protected set; }
        public KeyControl eKey { get; protected set; }
        public KeyControl mKey { get; protected set; }
        public KeyControl rKey { get; protected set; }
        public KeyControl sKey { get; protected set; }
        public KeyControl wKey { get; protected set; }
        public KeyControl digit1Key { get; protected set; }
        public KeyControl digit2Key { get; protected set; }
        public KeyControl digit3Key { get; protected set; }
        public KeyControl digit4Key { get; protected set; }
        public KeyControl digit5Key { get; protected set; }
        public KeyControl digit6Key { get; protected set; }
        public KeyControl digit7Key { get; protected set; }
        public KeyControl digit8Key { get; protected set; }
        public KeyControl leftArrowKey { get; protected set; }
        public KeyControl rightArrowKey { get; protected set; }
        public KeyControl upArrowKey { get; protected set; }
        public KeyControl downArrowKey { get; protected set; }
        public KeyControl leftShiftKey { get; protected set; }
        public KeyControl rightShiftKey { get; protected set; }
        public KeyControl spaceKey { get; protected set; }
        public KeyControl enterKey { get; protected set; }
        public KeyControl numpadEnterKey { get; protected set; }
        public KeyControl escapeKey { get; protected set; }

        public KeyControl this[Key key] => keys[(int)key];

        internal Keyboard()
        {
            for (int i = 0; i < KeyCount; i++) keys[i] = new KeyControl((Key)i);
            aKey = this[Key.A]; dKey = this[Key.D]; eKey = this[Key.E]; mKey = this[Key.M];
            rKey = this[Key.R]; sKey = this[Key.S]; wKey = this[Key.W];
            digit1Key = this[Key.Digit1]; digit2Key = this[Key.Digit2]; digit3Key = this[Key.Digit3]; digit4Key = this[Key.Digit4];
            digit5Key = this[Key.Digit5]; digit6Key = this[Key.Digit6]; digit7Key = this[Key.Digit7]; digit8Key = this[Key.Digit8];
            leftArrowKey = this[Key.LeftArrow]; rightArrowKey = this[Key.RightArrow];
            upArrowKey = this[Key.UpArrow]; downArrowKey = this[Key.DownArrow];
            leftShiftKey = this[Key.LeftShift]; rightShiftKey = this[Key.RightShift];
            spaceKey = this[Key.Space]; enterKey = this[Key.Enter]; numpadEnterKey = this[Key.NumpadEnter];
            escapeKey = this[Key.Escape];
        }
    }

    public class Pointer
    {
        public Vector2Control position { get; protected set; } = new Vector2Control();
        public DeltaControl delta { get; protected set; } = new DeltaControl();

        internal Pointer() { }
    }

    public class Mouse : Pointer
    {
        /// <summary>
        /// This is never null here, unlike Unity, where Mouse.current is null while no mouse is
        /// present.
        /// </summary>
        public static Mouse current { get; private set; } = new Mouse();

        public ButtonControl leftButton { get; protected set; } = new ButtonControl();
        public ButtonControl rightButton { get; protected set; } = new ButtonControl();
        public ButtonControl middleButton { get; protected set; } = new ButtonControl();
        public DeltaControl scroll { get; protected set; } = new DeltaControl();

        internal Mouse() { }

        internal ButtonControl Button(int button) =>
            button == 0 ? leftButton : button == 1 ? rightButton : button == 2 ? middleButton : null;
    }

    // The host's side. Host calls land between frames; BeginFrame, at the start of each frame,
    // latches them into what the controls report for that frame.
    internal static class InputState
    {
        static readonly object gate = new object();
        static Vector2 rawPosition, latchedPosition, scrollSum;

        public static void SetKey(Key key, bool down)
        {
            if (key == Key.None) return;
            lock (gate) Keyboard.current[key].HostSet(down);
        }

        public static void SetMousePosition(Vector2 screenPos)
        {
            lock (gate) rawPosition = screenPos;
        }

        public static void SetMouseButton(int button, bool down)
        {
            lock (gate) Mouse.current.Button(button)?.HostSet(down);
        }

        public static void AddScroll(Vector2 delta)
        {
            lock (gate) scrollSum = new Vector2(scrollSum.x + delta.x, scrollSum.y + delta.y);
        }

        public static void BeginFrame()
        {
            lock (gate)
            {
                foreach (var k in Keyboard.current.keys) k.Latch();
                var m = Mouse.current;
                m.leftButton.Latch(); m.rightButton.Latch(); m.middleButton.Latch();
                m.position.value = rawPosition;
                m.delta.value = new Vector2(rawPosition.x - latchedPosition.x, rawPosition.y - latchedPosition.y);
                latchedPosition = rawPosition;
                m.scroll.value = scrollSum;
                scrollSum = new Vector2(0f, 0f);
            }
        }

        public static void Reset()
        {
            lock (gate)
            {
                foreach (var k in Keyboard.current.keys) k.Clear();
                var m = Mouse.current;
                m.leftButton.Clear(); m.rightButton.Clear(); m.middleButton.Clear();
                rawPosition = latchedPosition = scrollSum = new Vector2(0f, 0f);
                m.position.value = m.delta.value = m.scroll.value = rawPosition;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        // Transitions the host made since they were last latched, oldest first. Each frame latches
        // one, so a press and release between two frames shows the press, then the release.
        readonly Queue<bool> pending = new Queue<bool>();
        bool hostDown;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal ButtonControl() { }

        internal void HostSet(bool down)
        {
            if (down == hostDown) return;
            hostDown = down;
            pending.Enqueue(down);
        }

        internal void Latch()
        {
            wasPressedThisFrame = wasReleasedThisFrame = false;
            if (pending.Count == 0) return;
            isPressed = pending.Dequeue();
            if (isPressed) wasPressedThisFrame = true; else wasReleasedThisFrame = true;
            value = isPressed ? 1f : 0f;
        }

        internal void Clear()
        {
            pending.Clear();
            hostDown = isPressed = wasPressedThisFrame = wasReleasedThisFrame = false;
            value = 0f;
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; }

        internal KeyControl(Key key) { keyCode = key; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control() { }
    }

    public class DeltaControl : Vector2Control
    {
        internal DeltaControl() { }
    }
}
