// Stand-in for UnityEngine's script lifecycle (engine): MonoBehaviour, coroutines, the frame loop and its SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!_go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineHost._coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null) routine._done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in EngineHost._coroutines)
                if (ReferenceEquals(c._owner, this)) c._done = true;
        }
    }

    public partial class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new();
        internal bool _done;
        int _frame;
        double _resumeAt;
        Coroutine _wait;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool Ready => !_done && Time.frameCount > _frame && Time._time >= _resumeAt && (_wait is null || _wait._done);

        internal void Step()
        {
            _wait = null;
            while (!_done)
            {
                if (_stack.Count == 0) { _done = true; return; }
                var e = _stack.Peek();
                try
                {
                    if (!e.MoveNext()) { _stack.Pop(); continue; }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    _done = true;
                    return;
                }
                _frame = Time.frameCount;
                _resumeAt = 0;
                switch (e.Current)
                {
                    case IEnumerator inner: _stack.Push(inner); continue;
                    case Coroutine c: _wait = c; return;
                    case WaitForSeconds w: _resumeAt = Time._time + w._seconds; return;
                    default: return;
                }
            }
        }
    }

    /// <summary>The host's side of the engine: runs frames, holds the scene roots.</summary>
    public static partial class EngineHost
    {
        internal static readonly List<GameObject> _roots = new();
        internal static readonly List<Behaviour> _behaviours = new();
        internal static readonly List<Coroutine> _coroutines = new();
        internal static readonly List<Object> _pendingDestroy = new();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new();
        static FrameContext _context = new();

        public static IReadOnlyList<GameObject> Roots => _roots;

        public static void Install() => SynchronizationContext.SetSynchronizationContext(_context);

        public static void Tick(float deltaTime)
        {
            Install();
            Time.deltaTime = deltaTime;
            Time._time += deltaTime;
            Time.frameCount++;
            for (int i = 0; i < _behaviours.Count; i++)
            {
                var b = _behaviours[i];
                if (b._live && !b._started) { b._started = true; Call(b, "Start"); }
            }
            var frame = _behaviours.ToArray();
            foreach (var b in frame)
                if (b._live && b._started) Call(b, "Update");
            foreach (var c in _coroutines.ToArray())
                if (c.Ready) c.Step();
            _coroutines.RemoveAll(c => c._done);
            foreach (var b in frame)
                if (b._live && b._started) Call(b, "LateUpdate");
            while (_pendingDestroy.Count > 0)
            {
                var list = _pendingDestroy.ToArray();
                _pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            for (int n = _context.Queue.Count; n > 0 && _context.Queue.TryDequeue(out var work); n--)
            {
                try { work.Callback(work.State); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            Input.EndFrame();
        }

        /// <summary>Clears the whole scene and the frame state.</summary>
        public static void Reset()
        {
            foreach (var go in _roots.ToArray()) DestroyNow(go);
            _roots.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            _context = new FrameContext();
            Install();
            Time._time = 0;
            Time.deltaTime = 0;
            Time.frameCount = 0;
            Input.EndFrame();
            Input.mousePosition = default;
            EventSystems.EventSystem.PointerTarget = null;
            EventSystems.EventSystem._systems.Clear();
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            var now = go.activeInHierarchy;
            if (now != was) SetActiveState(go, now);
        }

        static void SetActiveState(GameObject go, bool active)
        {
            foreach (var c in go._components.ToArray())
                if (c is Behaviour b && !b._destroyed && go.activeInHierarchy == active)
                {
                    if (active) Wake(b); else Sleep(b);
                }
            foreach (var t in go.transform._children.ToArray())
                if (t._go._activeSelf && t._go.activeInHierarchy == active) SetActiveState(t._go, active);
        }

        internal static void Wake(Behaviour b)
        {
            if (!b._awoken) { b._awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b._live && !b._destroyed && b._go.activeInHierarchy) { b._live = true; Call(b, "OnEnable"); }
        }

        static void Sleep(Behaviour b)
        {
            if (b._live) { b._live = false; Call(b, "OnDisable"); }
            if (b is MonoBehaviour m) m.StopAllCoroutines();
        }

        internal static void DestroyNow(Object o)
        {
            if (o._destroyed) return;
            switch (o)
            {
                case GameObject go:
                    foreach (var t in go.transform._children.ToArray()) DestroyNow(t._go);
                    foreach (var c in go._components.ToArray()) DestroyNow(c);
                    var p = go.transform._parent;
                    if (p is null) _roots.Remove(go); else p._children.Remove(go.transform);
                    go.transform._destroyed = true;
                    break;
                // A Transform is skipped without any message here; Unity also refuses to destroy a
                // Transform, but logs an error telling you to destroy the game object instead.
                case Transform:
                    return;
                case Component c:
                    if (c is Behaviour b)
                    {
                        Sleep(b);
                        if (b._awoken) Call(b, "OnDestroy");
                        _behaviours.Remove(b);
                    }
                    c._go._components.Remove(c);
                    break;
            }
            o._destroyed = true;
        }

        internal static void Call(object target, string method)
        {
            var type = target.GetType();
            if (!_methods.TryGetValue((type, method), out var m))
            {
                for (var t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _methods[(type, method)] = m;
            }
            if (m == null) return;
            try
            {
                // Any message method that returns IEnumerator, Update included, is started as a
                // coroutine here; Unity does this for Start but reports an error for an Update
                // written as a coroutine.
                if (m.Invoke(target, null) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        sealed class FrameContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> Queue = new();
            public override void Post(SendOrPostCallback d, object state) => Queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
