// Stand-in for the Unity player's host: boots a game assembly in the stand-in engine, steps frames,
// feeds keyboard and mouse input and reads the screen, so a console program or a test can play.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class HostDriver
    {
        public const float FrameSeconds = 1f / 60f;

        public static IReadOnlyList<Exception> Errors => Engine.Errors;

        public static void Boot(Assembly game, int width = 1920, int height = 1080)
        {
            if (Engine.IsPlaying) Shutdown();
            Screen.SetResolution(width, height, true);
            Engine.Boot(game);
        }

        public static void Shutdown() => Engine.Shutdown();

        public static void Frame(float seconds = FrameSeconds) => Engine.Step(seconds);

        public static void Wait(float seconds, float frame = FrameSeconds)
        {
            for (float passed = 0f; passed < seconds - 1e-4f; passed += frame) Frame(Mathf.Min(frame, seconds - passed));
        }

        public static void KeyDown(Key key) => InputState.SetKey(key, true);
        public static void KeyUp(Key key) => InputState.SetKey(key, false);
        public static void Press(Key key) { KeyDown(key); Frame(); KeyUp(key); Frame(); }
        public static void Hold(Key key, float seconds, float frame = FrameSeconds) => Hold(new[] { key }, seconds, frame);
        // Holds the keys together for the given time, then releases them.
        public static void Hold(Key[] keys, float seconds, float frame = FrameSeconds)
        {
            foreach (Key key in keys) KeyDown(key);
            Wait(seconds, frame);
            foreach (Key key in keys) KeyUp(key);
            Frame();
        }

        public static void MoveMouse(Vector2 screenPosition) { InputState.SetMousePosition(screenPosition); Frame(); }
        public static void MouseDown(int button = 0) { InputState.SetMouseButton(button, true); Frame(); }
        public static void MouseUp(int button = 0) { InputState.SetMouseButton(button, false); Frame(); }
        public static void ClickAt(Vector2 screenPosition, int button = 0) { MoveMouse(screenPosition); MouseDown(button); MouseUp(button); }
        // Turns the wheel by notches (positive away from the user); the mouse reports 120 a notch.
        public static void Scroll(float notches) { InputState.AddScroll(new Vector2(0f, notches * 120f)); Frame(); }

        public static void Drag(Vector2 from, Vector2 to, int button = 0, int steps = 10)
        {
            MoveMouse(from);
            MouseDown(button);
            for (int i = 1; i <= steps; i++) MoveMouse(Vector2.Lerp(from, to, i / (float)steps));
            MouseUp(button);
        }

        // Clicks the centre of the top-most visible UI text that reads the label.
        public static bool ClickLabel(string label)
        {
            Vector2? at = UI.UIQuery.FindLabel(label);
            if (at == null) return false;
            ClickAt(at.Value);
            return true;
        }

        // Clicks where the named world object (its collider, else its renderers, else its origin)
        // appears through Camera.main.
        public static bool ClickObject(string name)
        {
            Vector2? at = ObjectOnScreen(name);
            if (at == null) return false;
            ClickAt(at.Value);
            return true;
        }

        public static Vector2? ObjectOnScreen(string name)
        {
            GameObject target = Engine.Objects.Where(o => o.activeInHierarchy).FirstOrDefault(o => o.name == name)
                ?? Engine.Objects.Where(o => o.activeInHierarchy).FirstOrDefault(o => o.name.Contains(name));
            Camera camera = Camera.main;
            if (target == null || camera == null) return null;
            Collider collider = target.GetComponentInChildren<Collider>();
            Renderer renderer = target.GetComponentInChildren<Renderer>();
            Vector3 point = collider != null && collider.enabled ? collider.bounds.center
                : renderer != null ? renderer.bounds.center : target.transform.position;
            Vector3 screen = camera.WorldToScreenPoint(point);
            if (screen.z <= 0f) return null;
            return new Vector2(screen.x, screen.y);
        }

        public static List<(string canvas, string text, Rect screenRect)> ScreenTexts() => UI.UIQuery.VisibleTexts();
    }
}
