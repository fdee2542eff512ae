// Stand-in for Unity's engine (UnityEngine): Debug, Time, Input, Application, SystemInfo, WWW and the attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace UnityEngine {
    public static class Debug {
        public static void Log(object message) => Console.Error.WriteLine(Str(message));
        public static void LogWarning(object message) => Console.Error.WriteLine("[W] " + Str(message));
        public static void LogError(object message) => Console.Error.WriteLine("[E] " + Str(message));
        public static void LogException(Exception e) {
            string at = e.StackTrace?.Split('\n')[0].Trim();
            LogError(e.GetType().Name + ": " + e.Message + (string.IsNullOrEmpty(at) ? "" : " (" + at + ")"));
        }
        static string Str(object m) => m?.ToString() ?? "Null";
    }

    public static class Time {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        internal static double t;
        public static float deltaTime { get; internal set; }
        public static float time => (float)t;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input {
        internal static List<KeyCode> keys;
        public static string inputString { get; internal set; } = "";
        public static bool GetKeyDown(KeyCode key) => keys != null && keys.Contains(key);
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public static class Application {
        public static bool isQuitRequested;
        /// <summary>
        /// Settable here and defaulting to LinuxPlayer; in Unity, platform and isEditor are
        /// read-only and report where the game actually runs.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get; set; }
        /// <summary>
        /// Only raises isQuitRequested for the host to see; Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit() => isQuitRequested = true;
    }

    public static class SystemInfo {
        static int? mhz;
        public static string deviceModel => Environment.MachineName;
        /// <summary>
        /// Fixed values here; Unity reads these from the graphics device.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static int supportedRenderTargetCount => 1;
        public static int processorFrequency => mhz ??= ReadMhz();

        static int ReadMhz() {
            try {
                foreach (var l in File.ReadLines("/proc/cpuinfo"))
                    if (l.StartsWith("cpu MHz")) return (int)Math.Round(double.Parse(l.Substring(l.IndexOf(':') + 1), CultureInfo.InvariantCulture));
            } catch (Exception) { }
            return 0;
        }
    }

    public class WWW {
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute {
        public readonly float height;
        public SpaceAttribute() : this(8f) { }
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ContextMenuAttribute : Attribute {
        public readonly string menuItem;
        public ContextMenuAttribute(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}
