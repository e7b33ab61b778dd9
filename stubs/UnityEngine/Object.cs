// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject): lifecycle messages, components, finding, instantiating and destroying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static GameObject Instantiate(GameObject original) => StandIn.Clone(original, null, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            StandIn.Clone(original, position, rotation);

        public static void Destroy(Object obj)
        {
            // A Transform is silently left alone here, whereas Unity logs an error instead of
            // destroying it.
            if (obj is GameObject go) StandIn.DestroyGameObject(go);
            else if (obj is Component c && !(c is Transform)) StandIn.DestroyComponent(c);
            else if (!(obj is null)) obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A non-root object moves its whole root hierarchy here, unlike Unity, which only
            // warns and leaves a non-root object in its scene.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) SceneManagement.SceneManager.MoveToDontDestroy(go.transform.root.gameObject);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Only components are searched, so asking for GameObject or ScriptableObject finds nothing
        /// here, unlike Unity.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            StandIn.LiveObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.ToList()).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isAsset;
        internal SceneManagement.SceneData scene;
        string _tag = "Untagged";

        public Transform transform { get; private set; }
        public string tag { get => _tag; set => _tag = value; }
        public int layer;
        public GameObject gameObject => this;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.Attach(this);
            this.components.Add(transform);
            scene = SceneManagement.SceneManager.SceneForNewObject();
            StandIn.Register(this);
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy =>
            !destroyed && active && !transform.root.gameObject.isAsset &&
            (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) StandIn.Activate(this);
            else if (was && !activeInHierarchy) StandIn.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (activeInHierarchy) StandIn.Wake(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        static IEnumerable<GameObject> Active() => StandIn.LiveObjects().Where(g => g.activeInHierarchy);
        /// <summary>
        /// The name must match exactly here; Unity's slash-separated path lookups are not
        /// supported.
        /// </summary>
        public static GameObject Find(string name) => Active().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Active().FirstOrDefault(g => g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Active().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public override string name { get => _gameObject?.name; set => _gameObject.name = value; }

        internal void Attach(GameObject go) => _gameObject = go;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awoken && gameObject.activeInHierarchy)
                    StandIn.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartRoutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = StandIn.FindMethod(GetType(), methodName);
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return StandIn.StartRoutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) => StandIn.StopRoutines(this, methodName);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            StandIn.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke(string methodName) => StandIn.CancelInvokes(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            // The new instance is named after its type here, whereas Unity leaves the name empty.
            so.name = type.Name;
            return so;
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string methodName;
        internal double resumeAt;
        internal int resumeFrame;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
