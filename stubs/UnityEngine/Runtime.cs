// Stand-in for the Unity engine: application, time, input, screen, log and system information.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Always false here, while Unity reports true on handheld platforms.
        /// </summary>
        public static bool isMobilePlatform => false;
        public static int targetFrameRate { get; set; } = -1;

        // The folder named by GAME_DATA_PATH, else one under the user's home; made if missing.
        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                var path = !string.IsNullOrEmpty(env) ? env
                    : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "towergame");
                System.IO.Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// Only writes the address through Engine.Write; Unity opens it in the browser or the
        /// matching app.
        /// </summary>
        public static void OpenURL(string url) => Engine.Write("OpenURL: " + url);
        /// <summary>
        /// Only sets Engine.quitRequested; Unity's player closes the application, and the editor
        /// ignores the call.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;
    }

    // Time advances by a fixed step each frame (Engine.frameStep), scaled by timeScale.
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Both follow the stepped clock. In Unity, realtimeSinceStartup is wall-clock time and
        /// timeSinceLevelLoad restarts at each scene load.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    // Input state for the current frame, fed by the host through Engine; a press or release takes
    // effect at the start of the next frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down)> s_pending = new List<(KeyCode, bool)>();
        static readonly List<KeyCode> s_release = new List<KeyCode>();
        static float s_pendingScroll;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool anyKeyDown => s_down.Count > 0;

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        internal static void SetMousePosition(float x, float y) => mousePosition = new Vector3(x, y, 0);
        internal static void SetKey(KeyCode key, bool down) => s_pending.Add((key, down));
        internal static void PressKey(KeyCode key)
        {
            s_pending.Add((key, true));
            s_release.Add(key);
        }
        internal static void Scroll(float delta) => s_pendingScroll += delta;

        internal static void BeginFrame()
        {
            foreach (var (key, down) in s_pending)
            {
                if (down && s_held.Add(key))
                    s_down.Add(key);
                else if (!down && s_held.Remove(key))
                    s_up.Add(key);
            }
            s_pending.Clear();
            mouseScrollDelta = new Vector2(0, s_pendingScroll);
            s_pendingScroll = 0;
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            mouseScrollDelta = Vector2.zero;
            foreach (var key in s_release)
                s_pending.Add((key, false));
            s_release.Clear();
        }

        internal static void Reset()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_pending.Clear();
            s_release.Clear();
            s_pendingScroll = 0;
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }
    }

    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Period = 46,
        Alpha1 = 49, Alpha2, Alpha3,
        LeftBracket = 91, RightBracket = 93,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, Home = 278,
        F5 = 286, F8 = 289, F9, F10, F11, F12,
        RightShift = 303, LeftShift,
        Mouse0 = 323
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    // A fixed 1920x1080 screen.
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        /// <summary>
        /// Does nothing, so width and height stay 1920x1080; Unity changes the resolution and the
        /// full screen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Write(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Engine.Write("Warning: " + message);
        public static void LogError(object message) => Engine.Write("Error: " + message);
        public static void LogException(Exception exception) => Engine.Write("Exception: " + exception);
        public static void Assert(bool condition)
        {
            if (!condition)
                Engine.Write("Error: Assertion failed");
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        /// <summary>
        /// Fixed values for a device that draws nothing; Unity reports the real graphics device.
        /// </summary>
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static int maxTextureSize => 16384;
        public static int graphicsShaderLevel => 50;
    }

    public sealed class QualitySettings : Object
    {
        public static string[] names => new[] { "Default" };
        public static int GetQualityLevel() => 0;
    }

    public class GUIUtility
    {
        public static int hotControl { get; set; }
    }

    public sealed class WWW
    {
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");
    }
}
