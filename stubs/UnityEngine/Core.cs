// Stand-in for the Unity engine's object model (UnityEngine): Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform and RectTransform, with the MonoBehaviour life cycle
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy called by
// reflection) and Invoke by method name. Engine is the stand-in's own class: it lets the host
// load the scene it built and step frames.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// There is no == or bool operator here, so a destroyed object or component still differs from
    /// null, unlike Unity, where it compares equal to null after Destroy.
    /// </summary>
    public class Object
    {
        private string _name;
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Copies the whole object with its children and components; references inside the copy
        /// that point into the original are pointed at the copy, as Unity does.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Anything that is neither a GameObject nor a Component makes this cast throw, while
            // Unity's Instantiate also clones other objects such as ScriptableObjects.
            var src = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = GameObject.CloneTree(src, null, map);
            copy.name = src.name + "(Clone)";
            GameObject.FixReferences(map);
            if (Engine.loaded)
            {
                Engine.WakeTree(copy);
            }
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            // The object goes at once, with OnDisable and OnDestroy called inside this call, while
            // Unity delays destruction to the end of the frame; a Transform is silently ignored
            // here, where Unity logs an error.
            if (obj is GameObject go)
            {
                Engine.DestroyTree(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                Engine.DestroyComponent(c);
            }
        }

        public override string ToString()
        {
            // Only the name is returned here, while Unity's ToString also appends the type in
            // parentheses.
            return name;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            Engine.objects.Add(this);
            foreach (var t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        private GameObject(bool bare)
        {
            Engine.objects.Add(this);
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            Engine.ChangeActivation(this, () => active = value);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (c is MonoBehaviour mb && Engine.loaded && activeInHierarchy)
            {
                Engine.Wake(mb);
            }
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.behaviours.Add(mb);
            }
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        internal static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(true);
            go.name = src.name;
            go.active = src.active;
            map[src] = go;
            foreach (var c in src.components)
            {
                var copy = c.CloneFor(go);
                go.components.Add(copy);
                map[c] = copy;
                if (copy is MonoBehaviour mb)
                {
                    Engine.behaviours.Add(mb);
                }
            }
            go.transform = (Transform)map[src.transform];
            go.transform.parentRef = parent;
            if (parent != null)
            {
                parent.children.Add(go.transform);
            }
            foreach (var child in src.transform.children)
            {
                CloneTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        internal static void FixReferences(Dictionary<Object, Object> map)
        {
            foreach (var copy in map.Values)
            {
                if (!(copy is Component) || copy is Transform)
                {
                    continue;
                }
                for (var type = copy.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = f.GetValue(copy);
                        if (value is Object o && map.TryGetValue(o, out var mapped))
                        {
                            f.SetValue(copy, mapped);
                        }
                        else if (value is Object[] arr && Array.Exists(arr, e => e != null && map.ContainsKey(e)))
                        {
                            var newArr = (Object[])arr.Clone();
                            for (int i = 0; i < newArr.Length; i++)
                            {
                                if (newArr[i] != null && map.TryGetValue(newArr[i], out var m))
                                {
                                    newArr[i] = m;
                                }
                            }
                            f.SetValue(copy, newArr);
                        }
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        internal virtual Component CloneFor(GameObject go)
        {
            // MemberwiseClone copies every field, private and non-serialized ones too, and leaves
            // lists and arrays shared with the original. Unity's Instantiate copies only
            // serialized fields and gives the clone its own copy of serialized lists.
            // FixReferences remaps only Object and Object[] fields, so a List of objects still
            // points into the original.
            var c = (Component)MemberwiseClone();
            c.gameObject = go;
            return c;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public virtual bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        private bool _enabled = true;

        public override bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (awoken && Engine.loaded && gameObject.activeInHierarchy)
                {
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal bool Ready
        {
            get { return awoken && _enabled && !destroyed && gameObject.activeInHierarchy; }
        }

        internal override Component CloneFor(GameObject go)
        {
            var c = (MonoBehaviour)base.CloneFor(go);
            c.awoken = false;
            c.started = false;
            return c;
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Call { target = this, method = methodName, time = Time.time + time, rate = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Call { target = this, method = methodName, time = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke()
        {
            Engine.invokes.RemoveAll(c => c.target == this);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(c => c.target == this && c.method == methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class Transform : Component
    {
        internal Transform parentRef;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Transform parent
        {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        public Vector3 position
        {
            // World position and rotation ignore every parent's localScale here, unlike Unity,
            // where a parent's scale moves its children; so SetParent with worldPositionStays
            // keeps position and rotation but leaves localScale unchanged, where Unity would
            // adjust it.
            get { return parentRef == null ? localPosition : parentRef.position + parentRef.rotation * localPosition; }
            set { localPosition = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * (value - parentRef.position); }
        }

        public Quaternion rotation
        {
            get { return parentRef == null ? localRotation : parentRef.rotation * localRotation; }
            set { localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var wp = position;
            var wr = rotation;
            Engine.ChangeActivation(gameObject, () =>
            {
                if (parentRef != null)
                {
                    parentRef.children.Remove(this);
                }
                parentRef = p;
                if (p != null)
                {
                    p.children.Add(this);
                }
            });
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            // A root transform always reports 0 here, while Unity gives its index among the
            // scene's root objects.
            return parentRef == null ? 0 : parentRef.children.IndexOf(this);
        }

        /// <summary>
        /// Finds a direct child by name; a path such as "a/b" goes down one level per part.
        /// </summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        internal override Component CloneFor(GameObject go)
        {
            var t = (Transform)base.CloneFor(go);
            t.children = new List<Transform>();
            t.parentRef = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    /// <summary>
    /// The stand-in's own frame loop: Load wakes the scene the host built, Step runs one frame,
    /// Reset drops every object (for tests).
    /// </summary>
    public static class Engine
    {
        internal class Call
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float rate;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Call> invokes = new List<Call>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static float fixedTime;

        public static bool loaded { get; private set; }

        /// <summary>Exceptions thrown by scripts; like Unity, the frame goes on after logging them.</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        public static IReadOnlyList<GameObject> Objects
        {
            get { return objects; }
        }

        public static void Load()
        {
            loaded = true;
            foreach (var go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    WakeTree(go);
                }
            }
        }

        internal static void WakeTree(GameObject root)
        {
            foreach (var t in Walk(root.transform))
            {
                WakeAll(t.gameObject);
            }
        }

        public static void Step(float dt)
        {
            Time.time += dt;
            foreach (var mb in behaviours.ToArray())
            {
                RunStart(mb);
            }
            Time.deltaTime = Time.fixedDeltaTime;
            while (fixedTime + Time.fixedDeltaTime <= Time.time + 0.0001f)
            {
                fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
            }
            Time.deltaTime = dt;
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.Ready)
                {
                    RunStart(mb);
                    Send(mb, "Update");
                }
            }
            RunInvokes();
            Broadcast("LateUpdate");
            Broadcast("OnGUI");
        }

        /// <summary>Runs frames of the given step until the seconds have passed.</summary>
        public static void Run(float seconds, float step = 0.02f)
        {
            for (float t = 0; t < seconds - 0.0001f; t += step)
            {
                Step(step);
            }
        }

        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyTree(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            invokes.Clear();
            errors.Clear();
            loaded = false;
            fixedTime = 0;
            Time.time = 0;
            Time.deltaTime = 0;
        }

        private static void RunStart(MonoBehaviour mb)
        {
            if (!mb.started && mb.Ready)
            {
                mb.started = true;
                Send(mb, "Start");
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.Ready && mb.started)
                {
                    Send(mb, message);
                }
            }
        }

        private static void RunInvokes()
        {
            var due = invokes.FindAll(c => c.time <= Time.time + 0.0001f);
            due.Sort((a, b) => a.time.CompareTo(b.time));
            foreach (var call in due)
            {
                if (!invokes.Contains(call))
                {
                    continue;
                }
                if (call.rate >= 0)
                {
                    call.time += Math.Max(call.rate, 0.0001f);
                }
                else
                {
                    invokes.Remove(call);
                }
                Send(call.target, call.method);
            }
        }

        internal static IEnumerable<Transform> Walk(Transform root)
        {
            yield return root;
            foreach (var child in root.children.ToArray())
            {
                foreach (var t in Walk(child))
                {
                    yield return t;
                }
            }
        }

        /// <summary>
        /// Runs a change of active state or parent and then calls Awake/OnEnable or OnDisable on
        /// every object below that became active or inactive by it.
        /// </summary>
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var before = new List<(GameObject, bool)>();
            foreach (var t in Walk(root.transform))
            {
                before.Add((t.gameObject, t.gameObject.activeInHierarchy));
            }
            change();
            if (!loaded)
            {
                return;
            }
            foreach (var (go, was) in before)
            {
                var now = go.activeInHierarchy;
                if (now && !was)
                {
                    WakeAll(go);
                }
                else if (!now && was)
                {
                    foreach (var mb in go.GetComponents<MonoBehaviour>())
                    {
                        if (mb.awoken && mb.enabled)
                        {
                            Send(mb, "OnDisable");
                        }
                    }
                }
            }
        }

        private static void WakeAll(GameObject go)
        {
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                if (go.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                Send(mb, "OnEnable");
            }
        }

        internal static void DestroyTree(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (var t in Walk(go.transform))
            {
                foreach (var c in t.gameObject.components.ToArray())
                {
                    DestroyComponent(c);
                }
                t.gameObject.destroyed = true;
                objects.Remove(t.gameObject);
            }
            if (go.transform.parent != null)
            {
                go.transform.parent.children.Remove(go.transform);
                go.transform.parentRef = null;
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, "OnDisable");
                }
                Send(mb, "OnDestroy");
                behaviours.Remove(mb);
                invokes.RemoveAll(call => call.target == mb);
            }
            c.destroyed = true;
            if (!(c is Transform))
            {
                c.gameObject.components.Remove(c);
            }
        }

        /// <summary>
        /// Calls a message or an invoked method by name, private ones too; as in Unity, one that
        /// takes parameters can't be called and is logged. A script's exception is logged and
        /// kept, not rethrown.
        /// </summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            var m = FindMethod(mb.GetType(), message);
            if (m == null)
            {
                return;
            }
            if (m.GetParameters().Length > 0)
            {
                Debug.Log("Trying to Invoke method: " + mb.GetType().Name + "." + message + " couldn't be called.");
                return;
            }
            try
            {
                m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                errors.Add(e.InnerException);
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found))
            {
                return found;
            }
            MethodInfo m = null;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (candidate.Name == name)
                    {
                        m = candidate;
                        break;
                    }
                }
            }
            methods[(type, name)] = m;
            return m;
        }
    }
}
