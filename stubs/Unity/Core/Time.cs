// Stand-in for Unity's UnityEngine.Time and Debug: time advances by the frames the host runs
// (Host.RunFrame); Debug.Log* write to the console.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_DeltaTime;
        internal static bool s_InFixedUpdate;
        public static float deltaTime { get => s_InFixedUpdate ? fixedDeltaTime : s_DeltaTime; private set => s_DeltaTime = value; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;
        // Never behind the frames' time, as in Unity (a host may run frames faster than real time)
        public static float realtimeSinceStartup => Math.Max((float)s_Clock.Elapsed.TotalSeconds, unscaledTime);
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        static float s_LevelLoadTime;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
            frameCount++;
        }
        internal static void LevelLoaded() => s_LevelLoadTime = time;
    }

    internal enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>
        /// Fixed at true here; in Unity it is false in a release player build and true in the
        /// editor and development builds.
        /// </summary>
        public static bool isDebugBuild => true;

        static void Write(LogType type, string text)
        {
            var line = type == LogType.Log ? text : $"[{type}] {text}";
            if (type == LogType.Log) Console.WriteLine(line);
            else Console.Error.WriteLine(line);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context is ignored here; in Unity it links the console entry to that object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString()); }
        /// <summary>
        /// The Draw methods have empty bodies here; in Unity they draw lines shown in the editor's
        /// Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
