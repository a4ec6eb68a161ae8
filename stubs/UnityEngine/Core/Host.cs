// Stands in for Unity; not the engine. Host: the members Unity does not have, through which a program or a
// test plays the engine's part: start-up, the frame loop, input feed, scene and resource registration, reset.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        internal static List<GameObject> loadList = new List<GameObject>();
        internal static List<Component> loadComponents = new List<Component>();
        internal static bool loading;
        internal static Scene dontDestroyScene = new Scene(-1, "DontDestroyOnLoad", -1);
        internal static Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static List<(int index, AsyncOperation op)> pendingLoads = new List<(int, AsyncOperation)>();
        static readonly MainThreadContext context = new MainThreadContext();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static bool started;
        static readonly List<MethodInfo> initializers = new List<MethodInfo>();

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Every address given to Application.OpenURL, in order.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();
        /// <summary>A mixer exposing the named float parameters, each at 0, as the host's asset would.</summary>
        public static Audio.AudioMixer CreateMixer(params string[] exposedParameters) => new Audio.AudioMixer(exposedParameters);
        /// <summary>The texture last given to Cursor.SetCursor.</summary>
        public static Texture2D CursorImage => Cursor.texture;

        /// <summary>Starts play mode once: Application.isPlaying; every [RuntimeInitializeOnLoadMethod] of the program's assemblies
        /// (loaded now if need be) then runs once, as for AfterSceneLoad: after the first scene's sceneLoaded, or before the first Start.</summary>
        public static void Start()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            if (started) return;
            started = true;
            Application.isPlaying = true;
            static bool Skip(string name) => name.StartsWith("System") || name.StartsWith("Microsoft") || name == "netstandard" || name == "mscorlib";
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Append(Assembly.GetEntryAssembly()).Where(a => a != null));
            while (queue.Count > 0)
            {
                var asm = queue.Dequeue();
                if (asm.IsDynamic || Skip(asm.GetName().Name) || !seen.Add(asm.FullName)) continue;
                foreach (var name in asm.GetReferencedAssemblies())
                    if (!Skip(name.Name)) try { queue.Enqueue(Assembly.Load(name)); } catch (Exception) { }
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                // Only the attribute's presence is checked, so its RuntimeInitializeLoadType is
                // never read and BeforeSceneLoad or SubsystemRegistration methods run at the same
                // point as the rest, unlike Unity.
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) && m.GetParameters().Length == 0)
                            initializers.Add(m);
            }
        }
        static void RunInitializers()
        {
            var list = initializers.ToArray();
            initializers.Clear();
            foreach (var m in list) Invoke(null, m, null);
        }

        /// <summary>Ends the current play: every object not kept by DontDestroyOnLoad is gone, time, input and registrations start anew.</summary>
        public static void Reset()
        {
            Start();
            foreach (var go in objects.ToArray()) if (go.transform.parent == null && go.scene.name != "DontDestroyOnLoad") DestroyNow(go);
            destroyQueue.Clear(); loadList.Clear(); loadComponents.Clear(); pendingLoads.Clear(); scenes.Clear(); resources.Clear(); OpenedUrls.Clear();
            coroutines.RemoveAll(c => c.done);
            loading = false;
            QuitRequested = false;
            while (context.queue.TryDequeue(out _)) { }
            Time.Reset();
            Input.Reset();
            Application.logMessageReceived = null;
            SceneManager.Reset();
            foreach (var t in typeof(Host).Assembly.GetTypes())
                t.GetMethod("HostReset", BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null);
            SceneManager.RaiseLoaded(SceneManager.active);
            RunInitializers();
        }

        /// <summary>Runs one frame: fixed steps with physics, Update, coroutines, posted continuations, LateUpdate, destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            ProcessSceneLoads();
            RunInitializers();
            Time.frameCount++;
            Time.deltaTimeFrame = deltaTime;
            // Time moves by the whole deltaTime, and the loop below runs every fixed step that
            // fits, however many there are; Unity clamps a frame's delta to Time.maximumDeltaTime,
            // which also bounds the fixed steps.
            Time.time += deltaTime;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                RunStarts();
                Call("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            RunStarts();
            Call("Update");
            foreach (var co in coroutines.ToArray()) co.Step();
            coroutines.RemoveAll(c => c.done);
            context.Pump();
            Call("LateUpdate");
            foreach (var d in destroyQueue.ToArray())
                if (d.time <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            Input.EndFrame();
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-5f; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>Runs frames until the condition holds or the game time runs out; real time passes too, so awaited delays can end.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 60f, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds; t += deltaTime)
            {
                if (condition()) return true;
                Frame(deltaTime);
                Thread.Sleep(1);
            }
            return condition();
        }

        public static void Press(KeyCode key) { Input.down.Add(key); Input.held.Add(key); }
        public static void Release(KeyCode key) { if (Input.held.Remove(key)) Input.up.Add(key); }
        /// <summary>Presses the key for one frame and releases it in the next.</summary>
        public static void Tap(KeyCode key) { Press(key); Frame(); Release(key); }
        public static void SetAxis(string axis, float value) => Input.axes[axis] = value;
        public static Vector3 MousePosition { get => Input.mouse; set => Input.mouse = value; }
        public static List<Touch> Touches => Input.touchList;

        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);
        public static void RegisterResource(string path, Object asset) => resources[path] = asset;

        /// <summary>Builds objects as a scene load does: Awake and OnEnable wait until the builder has set every field, then run in creation order, parents first.</summary>
        public static void Load(Action build)
        {
            bool was = loading;
            loading = true;
            try { build(); }
            finally { loading = was; }
            if (loading) return;
            var list = loadList.ToArray();
            loadList.Clear();
            var set = new HashSet<GameObject>(list);
            foreach (var go in list)
                if (!go.destroyed && (go.transform.parent == null || !set.Contains(go.transform.parent.gameObject)) && go.activeInHierarchy)
                    Activate(go);
            var added = loadComponents.ToArray();
            loadComponents.Clear();
            foreach (var c in added) if (!c.destroyed && c.gameObject.activeInHierarchy) Wake(c);
        }

        static void ProcessSceneLoads()
        {
            foreach (var (index, op) in pendingLoads.ToArray())
            {
                pendingLoads.RemoveAll(p => p.op == op);
                foreach (var go in objects.ToArray()) if (go.scene.name != "DontDestroyOnLoad" && go.transform.parent == null) DestroyNow(go);
                var scene = new Scene(index, scenes[index].name, index);
                SceneManager.active = scene;
                Load(scenes[index].build);
                op.isDone = true;
                op.progress = 1f;
                SceneManager.RaiseLoaded(scene);
                RunInitializers();
                op.RaiseCompleted();
            }
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.gameObject = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is Transform && loading) loadList.Add(go);
            else if (loading) loadComponents.Add(c);
        }

        internal static void Wake(Component c)
        {
            if (loading || c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabledField && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
        }
        internal static void Enable(Behaviour b) { b.enableCalled = true; Send(b, "OnEnable"); }
        internal static void Disable(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Send(b, "OnDisable");
        }
        internal static void Activate(GameObject go)
        {
            if (loading) return;
            foreach (var c in go.components.ToArray()) if (go.activeInHierarchy) Wake(c);
            foreach (var child in go.transform.children.ToArray()) if (child.gameObject.selfActive && go.activeInHierarchy) Activate(child.gameObject);
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var child in go.transform.children.ToArray()) if (child.gameObject.selfActive) Deactivate(child.gameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            // A Transform here stands for its GameObject, which is destroyed whole; Unity refuses
            // to destroy a Transform component and logs an error instead.
            if (obj is Transform tr) obj = tr.gameObject;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c.awoken) Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                if (c is MonoBehaviour m) behaviours.Remove(m);
            }
            else obj.destroyed = true;
        }
        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.awoken) Send(c, "OnDestroy");
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); behaviours.Remove(mb); }
                c.destroyed = true;
            }
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void RunStarts()
        {
            foreach (var b in behaviours.ToArray())
                if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
        }
        /// <summary>
        /// Behaviours get each message in the order they were attached to the list; unlike Unity,
        /// no script execution order setting changes that order, and RunStarts follows the same
        /// order.
        /// </summary>
        static void Call(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && !b.destroyed && b.isActiveAndEnabled) Send(b, message);
        }

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            if (messages.TryGetValue((type, name, argCount), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
                if (found != null) break;
            }
            return messages[(type, name, argCount)] = found;
        }
        /// <summary>Sends a message as Unity does: the most derived method of that name, of any visibility.</summary>
        public static void Send(Object target, string message, params object[] args)
        {
            var m = FindMessage(target.GetType(), message, args.Length);
            if (m != null) Invoke(target, m, args);
        }
        static void Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                var result = m.Invoke(target, args);
                if (result is System.Collections.IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, map, typeof(ScriptableObject));
                copy.objectName = so.objectName + "(Clone)";
                return copy;
            }
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.instanceId = Object.NextId();
                copy.objectName = original.objectName + "(Clone)";
                return copy;
            }
            var source = original is Component oc ? oc.gameObject : (GameObject)original;
            bool was = loading;
            loading = true;
            GameObject root;
            try
            {
                root = CloneTree(source, map);
                foreach (var pair in map) if (pair.Key is Component from && !(from is Transform && from.GetType() == typeof(Transform))) CopyFields(from, pair.Value, map, from is MonoBehaviour ? typeof(MonoBehaviour) : from is Behaviour ? typeof(Behaviour) : from is Transform ? typeof(Transform) : typeof(Component));
                root.objectName = source.objectName + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally { loading = was; }
            if (!loading)
            {
                loadList.RemoveAll(g => map.ContainsValue(g));
                loadComponents.RemoveAll(c => map.ContainsValue(c));
                if (root.activeInHierarchy) Activate(root);
            }
            return map[original];
        }
        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.objectName) { layer = source.layer, tag = source.tag, selfActive = source.selfActive };
            map[source] = go;
            foreach (var c in source.components)
            {
                Component copy;
                if (c is Transform t)
                {
                    if (t.GetType() != typeof(Transform)) go.AddComponent(t.GetType());
                    copy = go.transform;
                    go.transform.localPos = t.localPos; go.transform.localRot = t.localRot; go.transform.localScl = t.localScl;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    Attach(go, copy);
                }
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentT = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, Type stopAt)
        {
            for (var t = from.GetType(); t != null && t != stopAt; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engine = t.Assembly == typeof(Host).Assembly;
                    if (!engine && ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.IsInitOnly)) continue;
                    f.SetValue(to, DeepCopy(f.GetValue(from), map, 0));
                }
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabledField;
        }
        /// <summary>As Unity's serializer leaves them: serialized fields of a script are never null, but for object references.</summary>
        internal static void FillSerialized(object target)
        {
            for (var t = target.GetType(); t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.IsInitOnly || f.GetValue(target) != null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(target, Activator.CreateInstance(ft));
                }
        }
        internal static object DeepCopy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: case Delegate _: return value;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(DeepCopy(a.GetValue(i), map, depth + 1), i);
                    return na;
            }
            var type = value.GetType();
            if (type.IsValueType || depth > 10) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var item in (System.Collections.IList)value) list.Add(DeepCopy(item, map, depth + 1));
                return list;
            }
            // A field of a type Unity does not serialize, such as a Dictionary or a class without
            // [Serializable], keeps the very same instance in the copy; Unity's Instantiate leaves
            // such fields at the value the new object's constructor gives them.
            if (!type.IsSerializable || type.Assembly == typeof(object).Assembly) return value;
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map, null);
            return copy;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            /// <summary>
            /// The callback runs at once on the calling thread, even when that is not the main
            /// thread; Unity's context instead queues work sent from another thread for the main
            /// thread and blocks until it has run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            internal void Pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
                {
                    try { work.callback(work.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
