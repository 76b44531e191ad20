// Stand-in for Unity's object model: Object (null once destroyed), GameObject, Component,
// Behaviour and MonoBehaviour, with Instantiate's copies, deferred Destroy and the script lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives only the bare name, whereas Unity's Object.ToString adds the object's full type
        /// name in parentheses after the name.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)World.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)World.Clone(original, null, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)World.Clone(original, parent, (position, rotation));

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            World.pendingDestroys.Add((obj, t > 0f ? Time.timeAsDouble + t : -1d));
        }
        public static void DestroyImmediate(Object obj) => World.DestroyNow(obj);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in World.sceneObjects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T asT) return asT;
                foreach (Component c in go.components)
                    if (c is T t) return t;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset, pendingAwake;
        [NonSerialized] bool active = true;
        /// <summary>
        /// A plain field that takes any int, whereas Unity's layer setter rejects a value outside 0
        /// to 31 with an error.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is stored here and compared by CompareTag, whereas Unity throws when a tag
        /// that is not defined in the project is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            World.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed) return false;
                Transform parent = transform.parent;
                return parent is null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            World.Refresh(this);
        }

        internal void SetActiveSilently(bool value) => active = value;

        public bool CompareTag(string tag) => this.tag == tag;

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t && components.Count > 0 && components[0] is Transform old)
            {
                // A RectTransform takes the place of the plain Transform, with its pose and family.
                t.TakeOver(old);
                old.destroyed = true;
                components[0] = t;
                return;
            }
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour m) World.behaviours.Add(m);
            World.Refresh(this, false);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components)
                if (!c.destroyed && c is T match) found.Add(match);
            foreach (Transform child in t.children.ToArray())
                Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            // Walks up through inactive objects too, starting with this one, whereas Unity's
            // GetComponentInParent returns only components on active GameObjects unless
            // includeInactive is true.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>
        /// Delivers the message even when this GameObject is inactive, whereas Unity sends no
        /// messages to inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed)
                    received |= World.Send(m, methodName, value);
            if (!received)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    public class Component : Object
    {
        [NonSerialized] GameObject owner;

        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public string tag { get => owner.tag; set => owner.tag = value; }

        public bool CompareTag(string tag) => owner.tag == tag;
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => owner.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour m) World.UpdateEnabled(m);
            }
        }
        internal void SetEnabledSilently(bool value) => isEnabled = value;
        public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enabledState;

        /// <summary>
        /// Runs the routine to its first yield even when the GameObject is inactive, whereas Unity
        /// logs an error that the coroutine couldn't be started and returns null.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }
    }

    /// <summary>The scene's objects, their lifecycle, coroutines and frame phases.</summary>
    internal static class World
    {
        public static readonly List<GameObject> sceneObjects = new List<GameObject>();
        public static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        public static readonly List<Coroutine> coroutines = new List<Coroutine>();
        public static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        /// <summary>While above zero, new objects wait for the loader before their Awake.</summary>
        public static int deferMessages;
        public static readonly List<GameObject> deferred = new List<GameObject>();
        public static string requestedScene;

        public static bool inFrame;
        public static FramePhase phase;

        public static void Register(GameObject go)
        {
            sceneObjects.Add(go);
            if (deferMessages == 0) return;
            go.pendingAwake = true;
            deferred.Add(go);
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (found != null) break;
            }
            methodCache[(type, name)] = found;
            return found;
        }

        /// <summary>Calls the named method if the script has one; an exception is logged, as Unity does.</summary>
        public static bool Send(MonoBehaviour m, string name, object arg = null)
        {
            MethodInfo method = FindMethod(m.GetType(), name);
            if (method == null) return false;
            try
            {
                method.Invoke(m, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        // ---- lifecycle ----

        static bool Live(GameObject go) => !go.isAsset && !go.destroyed && go.activeInHierarchy;

        /// <summary>Brings each script on go (and below, when deep) in line with its object's state.</summary>
        public static void Refresh(GameObject go, bool deep = true)
        {
            if (go.pendingAwake) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour m) || m.destroyed) continue;
                if (!m.awoken && Live(go))
                {
                    m.awoken = true;
                    Send(m, "Awake");
                }
                if (!Live(go))
                    foreach (Coroutine co in coroutines)
                        if (co.owner == m) co.done = true;
                UpdateEnabled(m);
            }
            if (deep)
                foreach (Transform child in go.transform.children.ToArray())
                    Refresh(child.gameObject);
        }

        public static void UpdateEnabled(MonoBehaviour m)
        {
            bool should = !m.destroyed && m.awoken && m.enabled && Live(m.gameObject);
            if (should == m.enabledState) return;
            m.enabledState = should;
            Send(m, should ? "OnEnable" : "OnDisable");
        }

        public static void RunStarts()
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (m.started || !m.enabledState || m.destroyed) continue;
                m.started = true;
                Send(m, "Start");
            }
        }

        public static void RunMessage(string name)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
                if (m.enabledState && m.started && !m.destroyed && Live(m.gameObject))
                    Send(m, name);
        }

        /// <summary>Runs Awake and OnEnable for the objects that a scene load or Instantiate made.</summary>
        public static void ActivateDeferred()
        {
            GameObject[] made = deferred.ToArray();
            deferred.Clear();
            foreach (GameObject go in made) go.pendingAwake = false;
            foreach (GameObject go in made)
                if (!go.destroyed) Refresh(go, false);
        }

        // ---- destroy ----

        public static void DestroyNow(Object obj)
        {
            if (!obj) return;
            // A Transform matches neither branch below, so nothing happens and nothing is logged,
            // whereas Unity logs an error that a Transform component can't be destroyed and the
            // GameObject must be destroyed instead.
            if (obj is GameObject go)
            {
                var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
                foreach (GameObject g in all) g.destroyed = true;
                // OnDisable for all, then OnDestroy for all.
                foreach (GameObject g in all)
                    foreach (Component c in g.components)
                        if (c is MonoBehaviour m) UpdateEnabled(m);
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        DestroyComponent(c);
                go.transform.Detach();
                foreach (GameObject g in all) sceneObjects.Remove(g);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                if (c is MonoBehaviour m) UpdateEnabled(m);
                DestroyComponent(c);
            }
        }

        static void DestroyComponent(Component c)
        {
            c.destroyed = true;
            if (!(c is MonoBehaviour m)) return;
            foreach (Coroutine co in coroutines)
                if (co.owner == m) co.done = true;
            if (m.awoken) Send(m, "OnDestroy");
            behaviours.Remove(m);
        }

        public static void RunDestroys()
        {
            double now = Time.timeAsDouble;
            var due = pendingDestroys.Where(p => p.due <= now + 1e-6).ToList();
            pendingDestroys.RemoveAll(p => p.due <= now + 1e-6);
            foreach (var p in due) DestroyNow(p.obj);
        }

        // ---- coroutines ----

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        public static void Resume(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                co.done = true;
                return;
            }
            object y = co.routine.Current;
            int frame = Time.frameCount;
            co.waitTime = -1d;
            co.waitRealtime = -1d;
            co.endOfFrame = false;
            if (y is WaitForSeconds ws)
            {
                co.waitTime = Time.timeAsDouble + ws.seconds;
                co.frame = frame + 1;
            }
            else if (y is WaitForSecondsRealtime wr)
            {
                co.waitRealtime = Time.realtimeSinceStartupAsDouble + wr.seconds;
                co.frame = frame + 1;
            }
            else if (y is WaitForEndOfFrame)
            {
                co.endOfFrame = true;
                co.frame = inFrame && phase < FramePhase.EndOfFrame ? frame : frame + 1;
            }
            else
            {
                // null and anything else: after the next Update.
                co.frame = inFrame && phase < FramePhase.Update ? frame : frame + 1;
            }
        }

        public static void RunCoroutines(bool endOfFrame)
        {
            coroutines.RemoveAll(c => c.done);
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame || Time.frameCount < co.frame) continue;
                if (co.waitTime >= 0 && Time.timeAsDouble + 1e-6 < co.waitTime) continue;
                if (co.waitRealtime >= 0 && Time.realtimeSinceStartupAsDouble + 1e-6 < co.waitRealtime) continue;
                Resume(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- Instantiate ----

        public static Object Clone(Object original, Transform parent, (Vector3 position, Quaternion rotation)? pose)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            deferMessages++;
            GameObject copy;
            try
            {
                copy = CloneTree(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            }
            finally
            {
                deferMessages--;
            }
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (pose.HasValue)
            {
                copy.transform.position = pose.Value.position;
                copy.transform.rotation = pose.Value.rotation;
            }
            else if (parent == null)
            {
                copy.transform.position = source.transform.position;
                copy.transform.rotation = source.transform.rotation;
            }
            if (deferMessages == 0)
            {
                foreach (var pair in map)
                    if (pair.Value is GameObject made) made.pendingAwake = false;
                deferred.RemoveAll(made => !made.pendingAwake);
                Refresh(copy);
            }
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component made;
                if (c is Transform)
                {
                    made = c.GetType() == typeof(Transform) ? copy.transform : copy.AddComponent(c.GetType());
                }
                else
                {
                    made = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(made);
                    if (made is MonoBehaviour m) behaviours.Add(m);
                }
                if (c is Behaviour b) ((Behaviour)made).SetEnabledSilently(b.enabled);
                map[c] = made;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>
        /// Scripts copy their public and [SerializeField] fields, built-in components all their
        /// settings; references into the copied hierarchy are pointed at the copies.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool script = from is MonoBehaviour;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (script && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object copy) ? copy : o;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Remap(item, map));
                    return newList;
                default:
                    // Any other reference, such as an instance of a [Serializable] class, ends up
                    // shared by the original and the copy, whereas Unity's Instantiate gives the
                    // copy its own instance of such a field.
                    return value;
            }
        }
    }

    internal enum FramePhase { Fixed, Start, Update, Late, EndOfFrame }
}
