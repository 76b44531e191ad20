// Stand-in for Unity's runtime services: Time, Random, Debug, Application, Input, Cursor, Screen,
// LayerMask, the script attributes, coroutines and their yields, Gizmos and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, fixedNow, realNow;
        internal static float frameDelta;
        internal static bool inFixedStep;
        internal static int frames;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float time => (float)now;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedTime => (float)fixedNow;
        public static int frameCount => frames;
        public static double timeAsDouble => now;
        public static double realtimeSinceStartupAsDouble => realNow;
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every run gives the same sequence, unlike Unity, which seeds its
        /// generator differently at startup.
        /// </summary>
        internal static System.Random generator = new System.Random(0);

        /// <summary>Leaves out max, as Unity's int overload does.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
        /// <summary>Keeps max, as Unity's float overload does.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static float value => (float)(generator.Next(0, 16777217) / 16777216.0);
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
        WebGLPlayer = 17,
    }

    public static class Application
    {
        /// <summary>
        /// Fixed to LinuxPlayer unless set internally, unlike Unity, which reports the platform it
        /// actually runs on.
        /// </summary>
        internal static RuntimePlatform currentPlatform = RuntimePlatform.LinuxPlayer;
        internal static bool playing = true;
        internal static string data, persistentData;

        public static RuntimePlatform platform => currentPlatform;
        public static bool isPlaying => playing;
        public static string dataPath => data;
        public static string persistentDataPath => persistentData;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 unless set internally, unlike Unity, which reports the real window
        /// size.
        /// </summary>
        internal static int screenWidth = 1280, screenHeight = 720;
        public static int width => screenWidth;
        public static int height => screenHeight;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        /// <summary>
        /// A plain field here: setting it moves or hides no cursor, unlike Unity, which locks and
        /// hides the cursor when Locked.
        /// </summary>
        public static CursorLockMode lockState;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        /// <summary>
        /// An axis name with no entry gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => buttonsUp.Contains(buttonName);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        internal static void EndFrame()
        {
            buttonsDown.Clear();
            buttonsUp.Clear();
            keysDown.Clear();
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        /// <summary>The layer's index in ProjectSettings/TagManager.asset, or -1.</summary>
        public static int NameToLayer(string layerName) => ProjectSettings.List("TagManager.asset", "layers:", "- ").IndexOf(layerName);
    }

    /// <summary>Reads the lists of the ProjectSettings files copied beside the build.</summary>
    internal static class ProjectSettings
    {
        static readonly Dictionary<string, List<string>> cache = new Dictionary<string, List<string>>();

        public static List<string> List(string file, string section, string itemPrefix)
        {
            if (cache.TryGetValue(file + section, out List<string> items)) return items;
            items = new List<string>();
            bool inSection = false;
            foreach (string line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", file)))
            {
                string trimmed = line.Trim();
                if (trimmed == section) inSection = true;
                else if (inSection && (line + " ").StartsWith("  " + itemPrefix)) items.Add(line.Substring(2 + itemPrefix.Length).Trim());
                else if (inSection) break;
            }
            return cache[file + section] = items;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done, endOfFrame;
        internal int frame;
        internal double waitTime, waitRealtime;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Draws nothing.</summary>
    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The load happens at the end of the current frame, or of the next when none runs.</summary>
        public static void LoadScene(string sceneName) => World.requestedScene = sceneName;
    }
}
