// Stand-in for UnityEngine's scene objects (engine): Object, GameObject, Component, Behaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] internal string _name;

        public string name
        {
            get => this is Component c ? c._go._name : _name;
            set { if (this is Component c) c._go._name = value; else _name = value; }
        }

        public static bool operator ==(Object a, Object b) =>
            a is null ? b is null || b._destroyed : b is null ? a._destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) { if (obj is not null) EngineHost._pendingDestroy.Add(obj); }
        /// <summary>
        /// Unity keeps the target alive across scene loads, but this stub's body is empty, so the
        /// call has no effect.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in EngineHost._roots)
                if (go.GetComponentInChildren<T>() is { } c) return c;
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is not GameObject && original is not Component)
            {
                // A non-scene object is copied with MemberwiseClone, which is a shallow copy:
                // arrays, lists and nested objects stay shared with the original. Unity instead
                // copies such objects through its serializer.
                var o = (Object)original.MemberwiseClone();
                o._destroyed = false;
                return (T)o;
            }
            var src = original as GameObject ?? (original as Component)._go;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var go = CloneTree(src, map);
            var active = go._activeSelf;
            go._activeSelf = false;
            go._name += "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src._name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = src.tag, _activeSelf = src._activeSelf
            };
            map[src] = go;
            foreach (var c in src._components)
                map[c] = c is Transform ? go.transform : go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in src.transform._children)
            {
                var t = CloneTree(child._go, map).transform;
                EngineHost._roots.Remove(t._go);
                t._parent = go.transform;
                go.transform._children.Add(t);
            }
            return go;
        }

        static readonly object Skip = new();

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field without NonSerialized is copied, private ones included.
                    // Unity copies only public fields and fields marked SerializeField.
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    var v = CloneValue(f.GetValue(src), map);
                    if (v != Skip) f.SetValue(dst, v);
                }
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null or string or ValueType: return v;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                // Delegate and UnityEvent fields keep whatever the fresh instance's constructor
                // gave them. Unity copies a UnityEvent's persistent listeners into the clone.
                case Delegate or Events.UnityEventBase: return Skip;
                case Array a:
                    var array = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < array.Length; i++) array.SetValue(Keep(CloneValue(a.GetValue(i), map)), i);
                    return array;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Keep(CloneValue(e, map)));
                    return list;
                case IEnumerable: return Skip;
                default:
                    if (!v.GetType().IsDefined(typeof(SerializableAttribute), false)) return Skip;
                    var copy = RuntimeHelpers.GetUninitializedObject(v.GetType());
                    CopyFields(v, copy, map);
                    return copy;
            }
        }

        static object Keep(object v) => v == Skip ? null : v;
    }

    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new();
        [NonSerialized] internal bool _activeSelf = true;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            _name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            EngineHost._roots.Add(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when a tag is set that the project
        /// has not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform._parent is null || transform._parent._go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var was = activeInHierarchy;
            _activeSelf = value;
            EngineHost.ActiveChanged(this, was);
        }

        internal Component Attach(Component c)
        {
            c._go = this;
            _components.Add(c);
            if (c is Behaviour b) EngineHost._behaviours.Add(b);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return ToRectTransform();
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is Behaviour b && activeInHierarchy) EngineHost.Wake(b);
            return c;
        }

        RectTransform ToRectTransform()
        {
            if (transform is RectTransform r) return r;
            var old = transform;
            r = new RectTransform { _go = this, _parent = old._parent, _children = old._children, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            foreach (var child in r._children) child._parent = r;
            if (old._parent is not null) old._parent._children[old._parent._children.IndexOf(old)] = r;
            _components[_components.IndexOf(old)] = r;
            old._destroyed = true;
            return (RectTransform)(transform = r);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => _components.Find(type.IsInstanceOfType);
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(_components.OfType<T>());
            foreach (var child in transform._children) child._go.Collect(list, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t is not null; t = t._parent)
                if ((includeInactive || t._go.activeInHierarchy) && t._go.TryGetComponent<T>(out var c)) return c;
            return default;
        }
    }

    public partial class Component : Object
    {
        [NonSerialized] internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go.transform;
        public string tag { get => _go.tag; set => _go.tag = value; }
        public T GetComponent<T>() => _go.GetComponent<T>();
        public Component GetComponent(Type type) => _go.GetComponent(type);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => _go.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _go.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        [SerializeField] bool _enabled = true;
        [NonSerialized] internal bool _awoken, _live, _started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!_awoken || !_go.activeInHierarchy) return;
                if (value) EngineHost.Wake(this);
                else if (_live) { _live = false; EngineHost.Call(this, "OnDisable"); }
            }
        }

        public bool isActiveAndEnabled => _live;
    }

    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> _children = new();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => _parent?.TransformPoint(localPosition) ?? localPosition;
            set => localPosition = _parent?.InverseTransformPoint(value) ?? value;
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent?.TransformPoint(v) ?? v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent is not null) p = _parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent?.root ?? this;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (ReferenceEquals(parent, _parent)) return;
            var was = _go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            var rot = rotation;
            if (_parent is null) EngineHost._roots.Remove(_go); else _parent._children.Remove(this);
            _parent = parent;
            if (parent is null) EngineHost._roots.Add(_go); else parent._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent?.lossyScale ?? Vector3.one;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            EngineHost.ActiveChanged(_go, was);
        }

        public int GetSiblingIndex() => _parent is null ? EngineHost._roots.IndexOf(_go) : _parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent is null) Move(EngineHost._roots, _go, index); else Move(_parent._children, this, index);
        }

        static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(Math.Clamp(index, 0, list.Count), item);
        }


        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t is not null; t = t._parent)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t._children.Find(c => c._go._name == part)) is null) return null;
            return t;
        }
    }

    public sealed partial class RectTransform : Transform
    {
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new(100, 100);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
