// Stand-in for the Unity engine: objects, game objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal readonly int _id = --s_nextId;
        internal bool _destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value ?? ""; }

        // Destroyed objects, and components made with new rather than AddComponent, count as null.
        internal static bool IsNull(Object o) => o is null || o._destroyed || (o is Component c && c._gameObject == null);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
                return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is null ? IsNull(this) : ReferenceEquals(this, other);
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
                Engine.DestroyNow(obj);
        }

        public static Object Instantiate(Object original) => Engine.Instantiate(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Engine.Instantiate(original, parent, false);

        // Clones a plain asset (material, texture ...); game objects and components go through Engine.Instantiate.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            typeof(Object).GetField(nameof(_id), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(copy, --s_nextId);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _inScene;
        internal bool _placeholder;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components) : this(name, true, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            if (components != null)
                foreach (var t in components)
                    AddComponent(t);
        }

        internal GameObject(string name, bool inScene, bool rect)
        {
            this.name = name;
            _inScene = inScene;
            var tr = rect ? new RectTransform() : new Transform();
            tr._gameObject = this;
            _components.Add(tr);
            if (inScene)
                Engine.AddObject(this);
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get => _tag; set => _tag = value; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && _inScene && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            Engine.ChangeActivation(this, () => _activeSelf = value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type, true);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (!c._destroyed && type.IsInstanceOfType(c))
                    return c;
            // On a placeholder, a missing component of a concrete type not named in
            // Engine.scriptsNotOnPrefabs is added and returned. Unity instead gives null for a
            // component the object lacks.
            if (_placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !Engine.scriptsNotOnPrefabs.Contains(type.Name))
            {
                // A placeholder's mesh is a quad and its renderer has a blank material.
                var added = AddComponent(type);
                if (added is MeshFilter mf)
                    mf.mesh = Mesh.Quad();
                else if (added is Renderer r)
                    r.sharedMaterial = new Material();
                return added;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in _components)
                if (!c._destroyed && c is T t)
                    list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = FindInChildren<T>(this, includeInactive);
            // When nothing is found under a placeholder, the lookup falls back to GetComponent,
            // which may add the component, where Unity would return null.
            if (found == null && _placeholder)
                return GetComponent<T>();
            return found;
        }

        static T FindInChildren<T>(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy && go._inScene)
                return default;
            foreach (var c in go._components)
                if (!c._destroyed && c is T t)
                    return t;
            foreach (var child in go.transform._children)
            {
                var r = FindInChildren<T>(child.gameObject, includeInactive);
                if (r != null)
                    return r;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy && go._inScene)
                return;
            foreach (var c in go._components)
                if (!c._destroyed && c is T t)
                    list.Add(t);
            foreach (var child in go.transform._children)
                CollectInChildren(child.gameObject, includeInactive, list);
        }

        /// <summary>
        /// Inactive parents are searched as well here. Unity's GetComponentInParent without
        /// includeInactive skips inactive game objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t._parent)
                foreach (var c in t.gameObject._components)
                    if (!c._destroyed && c is T r)
                        return r;
            return default;
        }

        public static GameObject Find(string name) => Engine.Find(name);
        public static GameObject FindGameObjectWithTag(string tag) => Engine.FindWithTag(tag);

        /// <summary>
        /// Every primitive type gets a quad mesh and a MeshCollider here. Unity gives each type its
        /// own mesh, and gives a cube, sphere or capsule a box, sphere or capsule collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = Mesh.Quad();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                if (this is MonoBehaviour mb)
                    Engine.ChangeEnabled(mb, value);
                else
                    _enabled = value;
            }
        }

        public bool isActiveAndEnabled => _enabled && !_destroyed && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _registered;
        internal Delegate[] _msg;
        internal bool _enabledSent;
        internal List<Coroutine> _coroutines;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here. Unity's CreateInstance also calls Awake and OnEnable on
        /// the new object.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null)
                p = _parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(_localRotation) * (p - localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent)
                return;
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            Engine.ChangeActivation(gameObject, () =>
            {
                _parent?._children.Remove(this);
                _parent = p;
                p?._children.Add(this);
                if (p != null && p.gameObject._inScene && !gameObject._inScene)
                    Engine.MoveToScene(gameObject);
            });
            if (worldPositionStays)
            {
                var ps = p == null ? Vector3.one : p.lossyScale;
                rotation = rot;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                position = pos;
            }
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetSiblingIndex(int index)
        {
            // A root object's order is left unchanged here, whereas Unity also reorders root
            // objects within the scene.
            if (_parent == null)
                return;
            var list = _parent._children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        // Finds a child by a relative path "a/b/c", active or not. In an instance of a placeholder
        // prefab a missing child is made, so layouts filled by name still run.
        public Transform Find(string n) => FindPath(n, true);

        internal Transform FindPath(string n, bool create)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (var c in t._children)
                    if (c.gameObject.name == part)
                    {
                        next = c;
                        break;
                    }
                if (next == null)
                {
                    if (!create || !t.gameObject._placeholder)
                        return null;
                    var go = new GameObject(part, false, true) { _placeholder = true };
                    go.transform.SetParent(t, false);
                    next = go.transform;
                }
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        internal virtual void CopyFrom(Transform src)
        {
            _localPosition = src._localPosition;
            _localRotation = src._localRotation;
            _localScale = src._localScale;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here; Unity keeps it in the attribute's header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only one required type per attribute is possible here; Unity's RequireComponent also has
        /// constructors taking two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal float _waitUntil;
        internal int _frame;
        internal bool _endOfFrame, _stopped, _done;
        internal Coroutine _waitFor;
    }

    public class AsyncOperation : YieldInstruction { }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    // Loads files from the Resources folder beside the program: .mat as a Material on a blank texture
    // (the art is not shipped), .prefab or no file as a blank placeholder prefab, anything else as a
    // TextAsset.
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (path == null)
                return null;
            if (s_cache.TryGetValue(path, out var cached) && !Object.IsNull(cached))
                return cached;
            var obj = LoadFile(path);
            s_cache[path] = obj;
            return obj;
        }

        /// <summary>
        /// Nothing is unloaded here, and the cache keeps its entries. Unity unloads assets that
        /// nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        // "PATH" makes the child; "PATH: Full.Type.member = VALUE" also sets a member of its component,
        // as the editor does: VALUE is true, false, a number, an enum value's name, "x, y" for a Vector2, or @PATH for
        // the component of the member's type at PATH (an empty PATH is the prefab itself).
        static void SetMember(GameObject prefab, string[] line)
        {
            var go = prefab.transform.Find(line[0].Trim()).gameObject;
            if (line.Length < 2)
                return;
            var sides = line[1].Split('=', 2);
            var name = sides[0].Trim();
            string typeName = name.Substring(0, name.LastIndexOf('.')), memberName = name.Substring(typeName.Length + 1);
            Type type = null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                type ??= assembly.GetType(typeName);
            var comp = go.GetComponent(type);
            var field = type.GetField(memberName);
            var property = type.GetProperty(memberName);
            var valueType = field?.FieldType ?? property.PropertyType;
            var text = sides[1].Trim();
            var value = text.StartsWith("@") ? prefab.transform.Find(text.Substring(1)).gameObject.GetComponent(valueType)
                      : valueType.IsEnum ? Enum.Parse(valueType, text)
                      : valueType == typeof(Vector2) ? new Vector2(Number(text.Split(',')[0]), Number(text.Split(',')[1]))
                                         : Convert.ChangeType(text, valueType, System.Globalization.CultureInfo.InvariantCulture);
            if (field != null)
                field.SetValue(comp, value);
            else
                property.SetValue(comp, value);
        }

        static float Number(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

        static Object LoadFile(string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            string file = null;
            var dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path) ?? "");
            if (System.IO.Directory.Exists(dir))
                foreach (var f in System.IO.Directory.GetFiles(dir, name + ".*"))
                    if (System.IO.Path.GetFileNameWithoutExtension(f) == name)
                    {
                        file = f;
                        break;
                    }
            // A path with no file gives a blank placeholder prefab rather than null as in Unity.
            // So a caller that casts the result, as with "as TextAsset", gets null from the cast,
            // not from Load.
            switch (file == null ? ".prefab" : System.IO.Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab":
                    // A prefab file lists the child paths the placeholder has from the start, one a line.
                    var prefab = new GameObject(name, false, true) { _placeholder = true };
                    if (file != null)
                        foreach (var line in System.IO.File.ReadAllLines(file))
                            if (line.Trim().Length > 0)
                                SetMember(prefab, line.Split(':', 2));
                    return prefab;
                case ".mat":
                    return new Material() { name = name, mainTexture = new Texture2D(1, 1) };
                default:
                    return new TextAsset(System.IO.File.ReadAllBytes(file)) { name = name };
            }
        }
    }
}
