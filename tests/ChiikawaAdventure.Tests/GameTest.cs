using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>
    /// Boots the game through its start in the stand-in engine, with its own save folder, and shuts
    /// it down after the test; an exception thrown inside the game's frames fails the test.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "chiikawa-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest() => Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);

        protected static ChiikawaIdleState State => ChiikawaIdleState.Instance;
        protected static ChiikawaPlayer Player => UnityEngine.Object.FindFirstObjectByType<ChiikawaPlayer>();

        protected static void Boot()
        {
            HostDriver.Boot(typeof(ChiikawaPlayer).Assembly);
            HostDriver.Wait(0.5f);
        }

        // Boots and begins the adventure with the friend the digit key picks.
        protected static void Begin(Key friend = Key.Digit1)
        {
            Boot();
            HostDriver.Press(friend);
            HostDriver.Press(Key.Enter);
            HostDriver.Wait(0.5f);
        }

        protected static string[] Texts() => HostDriver.ScreenTexts().Select(t => t.text).ToArray();
        protected static bool Shows(string text) => Texts().Any(t => t.Contains(text));
        protected static void Click(string label) => Assert.True(HostDriver.ClickLabel(label), "no visible text reads " + label);

        public virtual void Dispose()
        {
            var errors = HostDriver.Errors.ToArray();
            HostDriver.Shutdown();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
            Assert.Empty(errors);
        }
    }
}
