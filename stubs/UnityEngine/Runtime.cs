// Stand-in for UnityEngine's runtime services (engine): Debug, Time, Input, KeyCode, Application, ScreenCapture, attributes, ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Debug
    {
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
        public static bool GetKey(KeyCode key) => _keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => _buttons.Contains(button);
        public static bool GetMouseButton(int button) => _buttons.Contains(button);

        internal static void EndFrame()
        {
            _keys.Clear();
            _buttons.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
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
