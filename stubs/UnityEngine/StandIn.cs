// Stand-in for the Unity engine's player loop, and the host hooks that tests and the example use to
// build scenes, give input and step time (the engine's part; never called by the game's scripts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Coroutine> _routines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, double at, float rate)> _invokes = new List<(MonoBehaviour, string, double, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
        static double _fixedAccumulator;

        /// <summary>Build list of scene paths, such as "Assets/Scenes/MainMenu.unity".</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        /// <summary>What a scene file holds: run when the scene of that name loads.</summary>
        public static readonly Dictionary<string, Action> SceneContent = new Dictionary<string, Action>();
        public static readonly List<(Vector3 from, Vector3 to)> GizmoLines = new List<(Vector3, Vector3)>();
        public static bool QuitRequested { get; internal set; }
        internal static bool InFrame { get; private set; }

        internal static void Register(GameObject go) => _objects.Add(go);
        internal static IEnumerable<GameObject> LiveObjects() => _objects.Where(g => !g.destroyed).ToList();
        internal static IEnumerable<GameObject> ObjectsOf(SceneData s) => LiveObjects().Where(g => g.transform.root.gameObject.scene == s);

        /// <summary>Sets a field by name, private ones included, as a scene file sets serialized fields.</summary>
        public static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Marks a host-made object as a prefab asset: out of every scene, never ticked or found.</summary>
        public static GameObject Asset(GameObject go)
        {
            go.isAsset = true;
            go.active = true;
            _objects.Remove(go);
            return go;
        }

        public static void Reset()
        {
            foreach (var go in _objects.ToList()) DestroyGameObject(go);
            _objects.Clear();
            _routines.Clear();
            _invokes.Clear();
            _touching.Clear();
            BuildScenes.Clear();
            SceneContent.Clear();
            GizmoLines.Clear();
            SceneManager.ResetScenes();
            Time.now = 0; Time.deltaTime = 0; Time.frameCount = 0;
            _fixedAccumulator = 0;
            QuitRequested = false;
            Random.InitState(0);
        }

        public static void Run(float seconds, float dt = 0.02f)
        {
            double end = Time.now + seconds - dt * 0.5;
            while (Time.now < end) Step(dt);
        }

        /// <summary>One frame in Unity's order.</summary>
        public static void Step(float dt = 0.02f)
        {
            InFrame = true;
            Time.frameCount++;
            Time.now += dt;
            foreach (var b in Behaviours().OfType<MonoBehaviour>().Where(b => !b.started))
                if (b.isActiveAndEnabled && !b.destroyed) { b.started = true; Send(b, "Start"); }

            _fixedAccumulator += dt;
            // Fixed steps are not capped per frame here: a long dt runs as many FixedUpdate and
            // physics steps as fit. Unity stops at Time.maximumDeltaTime.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Tick("FixedUpdate");
                PhysicsStep(Time.fixedDeltaTime);
            }
            Time.deltaTime = dt;
            Tick("Update");
            RunInvokes();
            RunRoutines();
            Tick("LateUpdate");
            InFrame = false;
        }

        public static void DrawGizmos()
        {
            GizmoLines.Clear();
            foreach (var c in LiveObjects().SelectMany(g => g.components.ToList())) Send(c, "OnDrawGizmos");
        }

        static IEnumerable<Behaviour> Behaviours() =>
            LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList()).OfType<Behaviour>();

        static void Tick(string message)
        {
            foreach (var b in Behaviours().ToList())
                if (!b.destroyed && b.isActiveAndEnabled && (!(b is MonoBehaviour m) || m.started)) Send(b, message);
        }

        static void PhysicsStep(float dt)
        {
            foreach (var rb in LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToList())
                rb.Simulate(dt);
            var colliders = Physics.All().ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Overlap is judged only by axis-aligned bounds. Unity tests the colliders'
                    // real shapes.
                    if (a.gameObject != b.gameObject && (a.isTrigger || b.isTrigger) && a.bounds.Intersects(b.bounds) && (HasBody(a) || HasBody(b)))
                        now.Add((a, b));
                }
            // Only enter and exit messages are sent. Unity also sends OnTriggerStay on every
            // physics step while a pair keeps overlapping.
            foreach (var (a, b) in now.Where(p => !_touching.Contains(p)).ToList())
            {
                SendToObject(a.gameObject, "OnTriggerEnter", b);
                SendToObject(b.gameObject, "OnTriggerEnter", a);
            }
            foreach (var (a, b) in _touching.Where(p => !now.Contains(p)).ToList())
            {
                if (!a.Live || !b.Live) continue;
                SendToObject(a.gameObject, "OnTriggerExit", b);
                SendToObject(b.gameObject, "OnTriggerExit", a);
            }
            _touching.Clear();
            _touching.UnionWith(now);
        }

        /// <summary>Unity sends trigger messages only when one of the pair has a Rigidbody or CharacterController on it or a parent.</summary>
        static bool HasBody(Collider c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<Rigidbody>() != null || t.GetComponent<CharacterController>() != null) return true;
            return false;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return _methods[(type, name)] = m;
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            if (c.destroyed) return;
            var m = FindMethod(c.GetType(), message);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static void SendToObject(GameObject go, string message, params object[] args)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList())
                if (b.isActiveAndEnabled) Send(b, message, args);
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToList())
                if (go.activeInHierarchy) Wake(c);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList())
            {
                if (b.awoken && b.enabled) Send(b, "OnDisable");
                if (b is MonoBehaviour m) StopRoutines(m, null);
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToList()) DestroyGameObject(child.gameObject);
            bool wasActive = go.activeInHierarchy;
            foreach (var c in go.components.ToList())
                if (!(c is Transform)) DestroyComponent(c, wasActive);
            go.transform.parent?.children.Remove(go.transform);
            go.destroyed = true;
            go.transform.destroyed = true;
        }

        internal static void DestroyComponent(Component c) => DestroyComponent(c, c.gameObject.activeInHierarchy);

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && b.awoken)
            {
                if (wasActive && b.enabled) Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            if (c is MonoBehaviour m) { StopRoutines(m, null); CancelInvokes(m, null); }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        // ---- instantiate ----

        internal static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(original, null, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                CopyFields(pair.Key, pair.Value, map);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            // The clone always ends up active here. Unity's Instantiate keeps the active state of
            // the original.
            copy.active = false;
            copy.SetActive(true);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name,
                original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.active = original.active;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            if (parent != null) { copy.transform.SetParent(parent); copy.transform.localPosition = original.transform.localPosition; copy.transform.localRotation = original.transform.localRotation; }
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in original.transform.children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized;
                    bool engine = t.Assembly == typeof(StandIn).Assembly;
                    // Every public or [SerializeField] field is copied, even one of a type Unity
                    // cannot serialize, such as a dictionary. Unity's Instantiate would leave such
                    // a field at its initial value.
                    if (serialized || engine) f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Other values, such as instances of plain serializable classes, stay shared with the
            // original here. Unity gives the clone its own copies of them.
            return value;
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { owner = owner, routine = routine, methodName = name };
            _routines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            if (!c.routine.MoveNext()) { _routines.Remove(c); return; }
            // Any yielded value other than WaitForSeconds resumes on the next frame after Update,
            // including a nested Coroutine or WaitForEndOfFrame. Unity waits for a nested
            // coroutine to finish, and resumes WaitForEndOfFrame at the end of the same frame.
            bool timed = c.routine.Current is WaitForSeconds;
            c.resumeAt = timed ? Time.now + ((WaitForSeconds)c.routine.Current).seconds : 0;
            c.resumeFrame = timed ? 0 : Time.frameCount + 1;
        }

        static void RunRoutines()
        {
            foreach (var c in _routines.ToList())
            {
                if (!_routines.Contains(c)) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { _routines.Remove(c); continue; }
                if (Time.now + 1e-6 >= c.resumeAt && Time.frameCount >= c.resumeFrame) Advance(c);
            }
        }

        internal static void StopRoutines(MonoBehaviour owner, string name) =>
            _routines.RemoveAll(c => c.owner == (object)owner && (name == null || c.methodName == name));

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate) =>
            _invokes.Add((owner, method, Time.now + delay, rate));

        internal static void CancelInvokes(MonoBehaviour owner, string method) =>
            _invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            for (int i = 0; i < _invokes.Count; i++)
            {
                var inv = _invokes[i];
                if (inv.owner.destroyed) { _invokes.RemoveAt(i--); continue; }
                if (Time.now + 1e-6 < inv.at || !inv.owner.isActiveAndEnabled) continue;
                _invokes[i] = (inv.owner, inv.method, inv.at + inv.rate, inv.rate);
                Send(inv.owner, inv.method);
            }
        }
    }
}
