// Stands in for Unity; not the engine. Object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        internal int instanceId = NextId();
        internal static int NextId() => Interlocked.Increment(ref nextId);
        internal bool destroyed;
        internal string objectName = "";

        public string name
        {
            get => this is Component c ? c.gameObject.objectName : objectName;
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) Host.destroyQueue.Add((obj, Time.time + t)); }
        /// <summary>
        /// The allowDestroyingAssets argument is ignored here, whereas Unity refuses to destroy an
        /// asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Host.DestroyNow(obj);
        /// <summary>
        /// For an object that is not a root, Unity only warns and leaves it in its scene, while
        /// this stub moves that object's whole root hierarchy instead.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null) go.transform.root.gameObject.scene = Host.dontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null, null, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Clone(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Host.Clone(original, parent, null, null, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Host.Clone(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Host.Clone(original, parent, position, rotation, true);
        public static Object Instantiate(Object original) => Host.Clone(original, null, null, null, true);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        /// <summary>
        /// Only components are searched, so asking for GameObject gives an empty array here, while
        /// Unity returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Host.objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().Where(x => !(x is Behaviour b) || b.enabled).ToArray();
        public static Object[] FindObjectsOfType(Type type) => Host.objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool selfActive = true;
        public SceneManagement.Scene scene { get; internal set; }
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when an undefined tag is
        /// assigned or searched for, and logs an error when CompareTag is given one.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; internal set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            objectName = name;
            scene = SceneManagement.SceneManager.GetActiveScene();
            Host.objects.Add(this);
            transform = new Transform();
            Host.Attach(this, transform);
            foreach (var t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            if (!was && activeInHierarchy) Host.Activate(this);
            else if (was && !activeInHierarchy) Host.Deactivate(this);
        }
        public bool CompareTag(string t) => tag == t;

        static readonly List<Type> adding = new List<Type>();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            adding.Add(type);
            try
            {
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                        if (req != null && !adding.Contains(req) && GetComponent(req) == null) AddComponent(req);
            }
            finally { adding.Remove(type); }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                var t = (Transform)Activator.CreateInstance(type);
                t.gameObject = this;
                transform.ReplaceWith(t);
                components[0] = t;
                transform = t;
                return t;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Host.FillSerialized(c);
            Host.Attach(this, c);
            Host.Send(c, "OnValidate");
            if (activeInHierarchy && !Host.loading) Host.Wake(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren<Component>(includeInactive).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                list.AddRange(t.gameObject.components.OfType<T>());
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return list.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.components.OfType<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) { foreach (var c in components.ToArray()) Host.Send(c, methodName); }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                var root = Host.objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.transform.parent == null && g.objectName == parts[0]);
                var t = root?.transform;
                for (int i = 1; t != null && i < parts.Length; i++) t = t.Find(parts[i]);
                return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            return Host.objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.objectName == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => Host.objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Host.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal bool awoken, started, enableCalled;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (!awoken || !gameObject.activeInHierarchy) return;
                if (value) Host.Enable(this); else Host.Disable(this);
            }
        }
        public bool isActiveAndEnabled => enabledField && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();
        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step(true);
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; coroutines.Remove(routine); } }
        public void StopAllCoroutines() { foreach (var co in coroutines) co.done = true; coroutines.Clear(); }
        /// <summary>
        /// Invoke runs as a coroutine here, so StopAllCoroutines also cancels it, while in Unity
        /// only CancelInvoke stops a pending Invoke.
        /// </summary>
        public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time));
        IEnumerator InvokeLater(string methodName, float time) { yield return new WaitForSeconds(time); Host.Send(this, methodName); }
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.FillSerialized(so);
            Host.Send(so, "Awake");
            Host.Send(so, "OnEnable");
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    /// <summary>
    /// These property attributes discard their constructor arguments, while Unity keeps them in
    /// public readonly fields such as height, header, tooltip, min and max.
    /// </summary>
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
