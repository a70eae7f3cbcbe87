// Stand-in for the Unity engine: the frame loop the host drives (messages, coroutines, invokes, destroys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    // The host's handle on the engine: run frames, feed input, read the log and the errors.
    public static class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Only these messages are ever sent in this stub, so a FixedUpdate method or a physics,
        /// collision or trigger message is never called, unlike Unity, which calls FixedUpdate on
        /// each physics step.
        /// </summary>
        enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy }
        static readonly string[] s_msgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> s_msgCache = new Dictionary<Type, MethodInfo[]>();

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> s_destroy = new List<(Object, float)>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float time)> s_invokes = new List<(MonoBehaviour, string, float)>();

        // Seconds of game time per frame (before Time.timeScale).
        public static float frameStep = 1f / 30f;
        // Where Debug.Log and the engine's messages go.
        public static TextWriter output = Console.Out;
        // Exceptions thrown by the game's messages, coroutines and invokes (each is also logged).
        public static readonly List<Exception> errors = new List<Exception>();
        // Set by Application.Quit; the host ends its loop.
        public static bool quitRequested;
        // Names of the game's scripts that no prefab carries, so a placeholder never makes one up.
        public static readonly HashSet<string> scriptsNotOnPrefabs = new HashSet<string>();

        public static IReadOnlyList<GameObject> sceneObjects => s_objects;

        // One frame: Start, Update, invokes and coroutines, tweens, LateUpdate, OnGUI, end-of-frame
        // coroutines and destroys; then the frame's one-shot input is cleared.
        public static void RunFrame()
        {
            Time.Advance(frameStep);
            Input.BeginFrame();
            var list = s_behaviours.ToArray();
            foreach (var mb in list)
                if (!mb._started && !mb._destroyed && mb.isActiveAndEnabled)
                {
                    mb._started = true;
                    Send(mb, Msg.Start);
                }
            foreach (var mb in list)
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled)
                    Send(mb, Msg.Update);
            RunInvokes();
            RunCoroutines(false);
            LeanTween.UpdateTweens();
            foreach (var mb in list)
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled)
                    Send(mb, Msg.LateUpdate);
            // OnGUI is sent once per frame in this stub, unlike Unity, which can call it several
            // times per frame, once for each GUI event such as layout and repaint.
            foreach (var mb in list)
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled)
                    Send(mb, Msg.OnGUI);
            RunCoroutines(true);
            RunDestroys();
            s_objects.RemoveAll(o => o._destroyed);
            s_behaviours.RemoveAll(b => b._destroyed);
            s_coroutines.RemoveAll(c => c._done || c._stopped);
            Input.EndFrame();
        }

        // Empties the scene (each object destroyed at once) and resets time, input and the quit flag.
        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
                if (!go._destroyed && go.transform._parent == null)
                    DestroyNow(go);
            s_objects.Clear();
            s_behaviours.Clear();
            s_destroy.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            errors.Clear();
            LeanTween.Clear();
            quitRequested = false;
            Time.Reset();
            Input.Reset();
        }

        // Input for the next frame: the mouse position (in screen pixels, from the bottom left)
        // applies at once, buttons, keys and scrolling at the start of the next frame.
        public static void SetMousePosition(float x, float y) => Input.SetMousePosition(x, y);
        public static void SetMouseButton(int button, bool down) => Input.SetKey(KeyCode.Mouse0 + button, down);
        // Down for the next frame, released the frame after.
        public static void PressKey(KeyCode key) => Input.PressKey(key);
        public static void Scroll(float delta) => Input.Scroll(delta);

        internal static void Write(string line) => output.WriteLine(line);

        internal static void Fail(Exception e)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null)
                e = tie.InnerException;
            errors.Add(e);
            Debug.LogException(e);
        }

        //------------------------------------------------------------------
        // Scene registry

        internal static void AddObject(GameObject go) => s_objects.Add(go);

        internal static void MoveToScene(GameObject go)
        {
            if (!go._inScene)
            {
                go._inScene = true;
                s_objects.Add(go);
            }
            foreach (var c in go.transform._children)
                MoveToScene(c.gameObject);
        }

        internal static GameObject Find(string name)
        {
            string first = name.TrimStart('/'), rest = null;
            int slash = first.IndexOf('/');
            if (slash >= 0)
            {
                rest = first.Substring(slash + 1);
                first = first.Substring(0, slash);
            }
            foreach (var go in s_objects)
            {
                if (go._destroyed || go.name != first || !go.activeInHierarchy || (name.StartsWith("/") && go.transform._parent != null))
                    continue;
                if (rest == null)
                    return go;
                var t = go.transform.FindPath(rest, false);
                if (t != null && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            return null;
        }

        internal static GameObject FindWithTag(string tag)
        {
            foreach (var go in s_objects)
                if (!go._destroyed && go.tag == tag && go.activeInHierarchy)
                    return go;
            return null;
        }

        //------------------------------------------------------------------
        // Components and messages

        internal static Component AddComponent(GameObject go, Type type, bool sync)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform))
                {
                    var old = go.transform;
                    var rt = new RectTransform { _gameObject = go, _parent = old._parent };
                    rt.CopyFrom(old);
                    rt._children.AddRange(old._children);
                    foreach (var c in old._children)
                        c._parent = rt;
                    if (old._parent != null)
                        old._parent._children[old._parent._children.IndexOf(old)] = rt;
                    go._components[0] = rt;
                    old._destroyed = true;
                }
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(req.m_Type0) == null)
                    AddComponent(go, req.m_Type0, sync);
            var comp = (Component)Activator.CreateInstance(type, true);
            InitCollections(comp);
            comp._gameObject = go;
            go._components.Add(comp);
            if (sync && comp is MonoBehaviour mb)
                Sync(mb);
            return comp;
        }

        // As Unity's serializer does, a new component's serialized lists and arrays start empty.
        static void InitCollections(Component comp)
        {
            for (var t = comp.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                    if (IsSerialized(f) && f.GetValue(comp) == null && (f.FieldType.IsArray || typeof(IList).IsAssignableFrom(f.FieldType)))
                        f.SetValue(comp, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
        }

        static MethodInfo[] Messages(Type type)
        {
            if (s_msgCache.TryGetValue(type, out var found))
                return found;
            var result = new MethodInfo[s_msgNames.Length];
            for (int i = 0; i < s_msgNames.Length; i++)
                for (var t = type; t != null && t != typeof(MonoBehaviour) && result[i] == null; t = t.BaseType)
                    result[i] = t.GetMethod(s_msgNames[i], Members, null, Type.EmptyTypes, null);
            s_msgCache[type] = result;
            return result;
        }

        static void Register(MonoBehaviour mb)
        {
            mb._registered = true;
            var methods = Messages(mb.GetType());
            mb._msg = new Delegate[methods.Length];
            for (int i = 0; i < methods.Length; i++)
            {
                var m = methods[i];
                if (m == null)
                    continue;
                mb._msg[i] = m.ReturnType == typeof(IEnumerator)
                    ? m.CreateDelegate(typeof(Func<IEnumerator>), mb)
                    : m.ReturnType == typeof(void) ? m.CreateDelegate(typeof(Action), mb) : null;
            }
            s_behaviours.Add(mb);
        }

        static void Send(MonoBehaviour mb, Msg msg)
        {
            var d = mb._msg?[(int)msg];
            if (d == null)
                return;
            try
            {
                if (d is Action a)
                    a();
                else if (((Func<IEnumerator>)d)() is IEnumerator e)
                    StartCoroutine(mb, e);
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        // Brings a behaviour's messages in line with its state: Awake once its object is active,
        // OnEnable/OnDisable when it becomes active and enabled or stops being so.
        static void Sync(MonoBehaviour mb)
        {
            var go = mb._gameObject;
            if (mb._destroyed || !go._inScene)
                return;
            if (!mb._registered)
                Register(mb);
            bool active = go.activeInHierarchy;
            if (active && !mb._awoken)
            {
                mb._awoken = true;
                Send(mb, Msg.Awake);
                if (mb._destroyed)
                    return;
                active = go.activeInHierarchy;
            }
            bool now = active && mb._enabled;
            if (now != mb._enabledSent)
            {
                mb._enabledSent = now;
                Send(mb, now ? Msg.OnEnable : Msg.OnDisable);
            }
            if (!go.activeInHierarchy && mb._coroutines != null)
                StopCoroutines(mb);
        }

        static void SyncTree(GameObject go)
        {
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour mb)
                    Sync(mb);
            foreach (var child in go.transform._children.ToArray())
                SyncTree(child.gameObject);
        }

        internal static void ChangeActivation(GameObject go, Action change)
        {
            change();
            SyncTree(go);
        }

        internal static void ChangeEnabled(MonoBehaviour mb, bool value)
        {
            mb._enabled = value;
            Sync(mb);
        }

        //------------------------------------------------------------------
        // Destroy

        internal static void ScheduleDestroy(Object obj, float t) => s_destroy.Add((obj, Time.time + t));

        static void RunDestroys()
        {
            var due = s_destroy.FindAll(d => d.time <= Time.time);
            s_destroy.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due)
                DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
                return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (var g in all)
                        foreach (var c in g._components.ToArray())
                            if (c is MonoBehaviour mb && mb._enabledSent)
                            {
                                mb._enabledSent = false;
                                Send(mb, Msg.OnDisable);
                            }
                    foreach (var g in all)
                        foreach (var c in g._components.ToArray())
                            if (c is MonoBehaviour mb && mb._awoken)
                                Send(mb, Msg.OnDestroy);
                    go.transform._parent?._children.Remove(go.transform);
                    foreach (var g in all)
                    {
                        foreach (var c in g._components)
                        {
                            c._destroyed = true;
                            if (c is MonoBehaviour mb && mb._coroutines != null)
                                StopCoroutines(mb);
                        }
                        g._destroyed = true;
                    }
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component comp:
                    if (comp is MonoBehaviour m)
                    {
                        if (m._enabledSent)
                        {
                            m._enabledSent = false;
                            Send(m, Msg.OnDisable);
                        }
                        if (m._awoken)
                            Send(m, Msg.OnDestroy);
                        if (m._coroutines != null)
                            StopCoroutines(m);
                    }
                    // This stub removes the component even when another component on the same
                    // object requires it through RequireComponent, unlike Unity, which refuses the
                    // removal and logs an error.
                    comp._destroyed = true;
                    comp._gameObject._components.Remove(comp);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var c in go.transform._children)
                Collect(c.gameObject, all);
        }

        //------------------------------------------------------------------
        // Instantiate: clones the hierarchy and its components, copying their serialized fields
        // (public or [SerializeField]); references inside the hierarchy point to the copies.

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace)
        {
            if (Object.IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?._gameObject;
            if (src == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(src, map);
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform))
                    CopyFields(c, pair.Value, map);
            clone.name = src.name + "(Clone)";
            if (parent != null)
            {
                clone.transform._parent = parent;
                parent._children.Add(clone.transform);
                if (worldSpace)
                {
                    clone.transform.rotation = src.transform.rotation;
                    clone.transform.position = src.transform.position;
                }
            }
            if (parent == null || parent.gameObject._inScene)
            {
                MoveToScene(clone);
                SyncTree(clone);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false, src.transform is RectTransform)
            {
                _activeSelf = src._activeSelf, _placeholder = src._placeholder, tag = src.tag
            };
            go.transform.CopyFrom(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed)
                    continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._gameObject = go;
                go._components.Add(n);
                map[c] = n;
            }
            foreach (var child in src.transform._children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                    if (IsSerialized(f))
                        f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType);

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType)
                return false;
            return t.Namespace == "UnityEngine" || (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"));
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var m) ? m : o;
                case string _:
                    return v;
                case Events.UnityEventBase _:
                    // A clone gets a new, empty event in this stub, unlike Unity, whose
                    // Instantiate copies the event's persistent listeners and points any that
                    // target the copied hierarchy at the copies.
                    return Activator.CreateInstance(v.GetType());
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                        arr.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList list:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list)
                        nl.Add(CloneValue(e, map, depth));
                    return nl;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || type.Namespace == "UnityEngine" || depth > 7)
                return type.IsValueType ? v : null;
            var copy = type.IsValueType || type.GetConstructor(Type.EmptyTypes) == null
                ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        //------------------------------------------------------------------
        // Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!mb._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = mb };
            co._stack.Push(routine);
            (mb._coroutines ??= new List<Coroutine>()).Add(co);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in mb._coroutines)
                co._stopped = true;
            mb._coroutines.Clear();
        }

        static void Step(Coroutine co)
        {
            co._waitUntil = 0;
            co._endOfFrame = false;
            co._waitFor = null;
            co._frame = Time.frameCount;
            while (co._stack.Count > 0 && !co._stopped)
            {
                var top = co._stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        co._stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Fail(e);
                    co._stopped = true;
                    break;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        co._waitUntil = Time.time + w._seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co._endOfFrame = true;
                        return;
                    case Coroutine c:
                        co._waitFor = c;
                        return;
                    case IEnumerator nested:
                        co._stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
            co._done = true;
            co._owner._coroutines?.Remove(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co._done || co._stopped || co._endOfFrame != endOfFrame)
                    continue;
                if (!endOfFrame && (co._frame == Time.frameCount || Time.time < co._waitUntil
                                    || (co._waitFor != null && !co._waitFor._done && !co._waitFor._stopped)))
                    continue;
                Step(co);
            }
        }

        internal static void Invoke(MonoBehaviour mb, string method, float time) => s_invokes.Add((mb, method, Time.time + time));

        static void RunInvokes()
        {
            var due = s_invokes.FindAll(i => i.time <= Time.time);
            s_invokes.RemoveAll(i => i.time <= Time.time);
            foreach (var (mb, method, _) in due)
            {
                if (Object.IsNull(mb))
                    continue;
                MethodInfo m = null;
                for (var t = mb.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, Members, null, Type.EmptyTypes, null);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called.");
                    continue;
                }
                try
                {
                    m.Invoke(mb, null);
                }
                catch (Exception e)
                {
                    Fail(e);
                }
            }
        }
    }
}
