// Stands in for Unity; not the engine. Time, Input, Debug, Application, coroutines and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static float deltaTimeFrame = 1f / 60f;
        internal static bool inFixedStep;
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : deltaTimeFrame;
        /// <summary>
        /// Both unscaled properties return the scaled values themselves, whereas Unity's ignore
        /// timeScale.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static float unscaledTime => time;
        /// <summary>
        /// Unity resets timeSinceLevelLoad on each scene load, but here it always equals time.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static float realtimeSinceStartup => (float)(DateTime.Now - Process.StartTime).TotalSeconds;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        internal static void Reset() { time = fixedTime = 0f; frameCount = 0; inFixedStep = false; deltaTimeFrame = 1f / 60f; fixedDeltaTime = 0.02f; }
        static readonly System.Diagnostics.Process Process = System.Diagnostics.Process.GetCurrentProcess();
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public float radius { get; set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector3 mouse;
        internal static List<Touch> touchList = new List<Touch>();
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); axes.Clear(); mouse = Vector3.zero; touchList.Clear(); }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        /// <summary>
        /// An axis name that is not set up gives 0 here, where Unity throws, and Horizontal and
        /// Vertical jump straight between -1, 0 and 1 with no smoothing.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out var v)) return v;
            if (axisName == "Horizontal") return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
            if (axisName == "Vertical") return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0);
            return 0f;
        }
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static Vector3 mousePosition => mouse;
        public static Touch[] touches => touchList.ToArray();
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];
        /// <summary>
        /// Both are always true here, while Unity reports what the device supports.
        /// </summary>
        public static bool touchSupported => true;
        public static bool touchPressureSupported => true;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum StackTraceLogType { None, ScriptOnly, Full }

    public static class Debug
    {
        static void Write(LogType type, object message, string trace = null)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine($"[{type}] {text}");
            Application.logMessageReceived?.Invoke(text, trace ?? new System.Diagnostics.StackTrace(2, false).ToString(), type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// Every overload ignores the context object, which Unity uses to point at that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        /// <summary>
        /// DrawLine and DrawRay draw nothing here, while Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static LogCallback logMessageReceived;
        public static bool isPlaying { get; internal set; }
        /// <summary>
        /// isEditor is always false and platform can be set here, while in Unity platform is
        /// read-only and both reflect where the game runs.
        /// </summary>
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// version and productName are fixed strings here, while Unity takes them from the player
        /// settings.
        /// </summary>
        public static string version => "1.0";
        public static string productName => "ZendeVik";
        public static string persistentDataPath => Folder("persistent");
        public static string dataPath => Folder("data");
        /// <summary>
        /// Both data paths are folders under the system temp directory, created on each read,
        /// unlike Unity's platform-specific locations.
        /// </summary>
        static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-standin", name)).FullName;
        /// <summary>
        /// Quit only sets Host.QuitRequested and prints a line, rather than ending the player
        /// itself, and the overload that takes an exit code drops that code.
        /// </summary>
        public static void Quit() { Host.QuitRequested = true; Console.WriteLine("[Application] Quit"); }
        public static void Quit(int exitCode) => Quit();
        /// <summary>
        /// OpenURL only records and prints the URL instead of opening it.
        /// </summary>
        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); Console.WriteLine($"[Application] OpenURL {url}"); }
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => stackTraceTypes[logType] = stackTraceType;
        public static StackTraceLogType GetStackTraceLogType(LogType logType) => stackTraceTypes.TryGetValue(logType, out var t) ? t : StackTraceLogType.ScriptOnly;
        static readonly Dictionary<LogType, StackTraceLogType> stackTraceTypes = new Dictionary<LogType, StackTraceLogType>();
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly DateTime end;
        public WaitForSecondsRealtime(float time) { end = DateTime.Now.AddSeconds(time); }
        public override bool keepWaiting => DateTime.Now < end;
    }
    /// <summary>
    /// Coroutine.Ready has no case for these two, so a routine waiting on one resumes at its next
    /// step in a later frame, not at the end of the frame or after a fixed update.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> predicate; public WaitUntil(Func<bool> predicate) { this.predicate = predicate; } public override bool keepWaiting => !predicate(); }
    public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> predicate; public WaitWhile(Func<bool> predicate) { this.predicate = predicate; } public override bool keepWaiting => predicate(); }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void RaiseCompleted() => completed?.Invoke(this);
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float resumeAt;
        int stepFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); Host.coroutines.Add(this); }

        bool Ready()
        {
            switch (waiting)
            {
                case WaitForSeconds _: return Time.time >= resumeAt - 1e-5f;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal void Step(bool first = false)
        {
            if (owner == null) done = true;
            if (done || (!first && (Time.frameCount <= stepFrame || !Ready()))) return;
            stepFrame = Time.frameCount;
            while (true)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; owner.coroutines.Remove(this); return; }
                    continue;
                }
                waiting = top.Current;
                if (waiting is IEnumerator nested && !(waiting is CustomYieldInstruction)) { stack.Push(nested); continue; }
                if (waiting is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public class Resources
    {
        public static Object Load(string path) => Host.resources.TryGetValue(path, out var o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path, Type type) => type.IsInstanceOfType(Load(path)) ? Load(path) : null;
        public static T[] LoadAll<T>(string path) where T : Object => Host.resources.Where(r => r.Key.StartsWith(path)).Select(r => r.Value).OfType<T>().ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(int handle, string name, int buildIndex) { this.handle = handle; this.name = name; this.buildIndex = buildIndex; }
        public int handle { get; }
        public string name { get; }
        public int buildIndex { get; }
        public string path => name;
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() { var s = this; return Host.objects.Where(g => !g.destroyed && g.transform.parent == null && g.scene == s).ToArray(); }
        public int rootCount => GetRootGameObjects().Length;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle && a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene(0, "Untitled", 0);
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void Reset() { active = new Scene(0, "Untitled", 0); }
        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);
        public static Scene GetActiveScene() => active;
        /// <summary>
        /// sceneCount is always 1 here, whatever has been loaded.
        /// </summary>
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => Host.scenes.Count;
        public static Scene GetSceneByBuildIndex(int index) => Host.scenes.TryGetValue(index, out var s) ? new Scene(index, s.name, index) : default;
        /// <summary>
        /// The mode argument is ignored, so an Additive request is queued just like a Single one.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Host.scenes.ContainsKey(sceneBuildIndex)) { Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded."); return null; }
            var op = new AsyncOperation();
            Host.pendingLoads.Add((sceneBuildIndex, op));
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            foreach (var s in Host.scenes) if (s.Value.name == sceneName) return LoadSceneAsync(s.Key, mode);
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.scene = scene;
    }
}
