// Stand-in for UnityEngine's runtime services (engine): Debug, Time, Input, KeyCode, Application, ScreenCapture, attributes, ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Debug
    {
        /// <summary>
        /// Messages go to standard output through Console, with no context object or stack trace,
        /// unlike Unity's log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => LogError(exception);
    }

    public static partial class Time
    {
        internal static double _time;
        public static float time => (float)_time;
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>Input fed by the host; a press lasts the frame that follows it.</summary>
    public static partial class Input
    {
        static readonly HashSet<KeyCode> _keys = new();
        static readonly HashSet<int> _buttons = new();

        public static Vector3 mousePosition { get; set; }
        public static void PressKey(KeyCode key) => _keys.Add(key);
        public static void PressMouseButton(int button) => _buttons.Add(button);
        public static bool GetKeyDown(KeyCode key) => _keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => _buttons.Contains(button);

        internal static void EndFrame()
        {
            _keys.Clear();
            _buttons.Clear();
        }
    }

    public enum KeyCode
    {
        S = 115, V = 118,
        UpArrow = 273, DownArrow
    }

    public static partial class Application
    {
        static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "MapClipEditor", "Data");

        /// <summary>Settable by the host; the folder is created on access.</summary>
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(_persistentDataPath).FullName;
            set => _persistentDataPath = value;
        }

        public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MapClipEditor", "Cache")).FullName;
    }

    public static partial class ScreenCapture
    {
        /// <summary>Writes a blank 1x1 PNG placeholder: nothing is rendered.</summary>
        public static void CaptureScreenshot(string filename) =>
            File.WriteAllBytes(filename, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNgYGAAAAAEAAH2FzhVAAAAAElFTkSuQmCC"));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            EngineHost.Call(o, "Awake");
            EngineHost.Call(o, "OnEnable");
            return o;
        }
    }
}

namespace UnityEngine.Networking
{
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.Serialization
{
    internal static class NamespaceAnchor { }
}
