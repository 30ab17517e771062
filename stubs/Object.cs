// A stand-in for the Unity engine, not the engine: objects, components, behaviours and coroutines,
// as far as the game's scripts use them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null, as in Unity.
        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (ReferenceEquals(a, null) && !Alive(b)) || (ReferenceEquals(b, null) && !Alive(a));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        internal Object Copy() => (Object)MemberwiseClone();

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
                Engine.destroys.Add((obj, Engine.now + t));
        }

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Clone(original, position, rotation);

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Component =>
            FindObjectsOfType<T>(includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Component =>
            Engine.Found(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();

        public static void DontDestroyOnLoad(Object target) =>
            ((target as Component)?.gameObject ?? (GameObject)target).ownScene = Engine.dontDestroy;
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal List<Component> components = new List<Component>();
        internal SceneManagement.Scene ownScene = Engine.active;
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Engine.objects.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => transform.parent == null ? ownScene : transform.parent.gameObject.scene;

        public void SetActive(bool value)
        {
            // Only Awake is sent in this stub; Unity also sends OnEnable or OnDisable to the
            // object's enabled behaviours when it is switched on or off.
            active = value;
            Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class =>
            transform.GetComponentInChildren<T>(includeInactive);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.Found(false).Where(go => go.tag == tag).ToArray();

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public bool CompareTag(string tag) => gameObject.tag == tag;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        // Itself first, then its children, depth first.
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
                return null;
            return GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// Inactive parents are searched too in this stub; Unity's GetComponentInParent skips
        /// components on inactive objects unless asked to include them.
        /// </summary>
        public T GetComponentInParent<T>() where T : class =>
            GetComponent<T>() ?? (transform.parent == null ? null : transform.parent.GetComponentInParent<T>());
    }

    // Only world space is used.
    public enum Space { World }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // A child follows its parent's position and rotation.
        public Vector3 position
        {
            // Parent scale is ignored in this stub; Unity also scales a child's localPosition by
            // its parents' scale.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;

        internal IEnumerable<Transform> children => Engine.objects.Select(go => go.transform).Where(t => t.parent == this);

        public void Translate(Vector3 translation, Space relativeTo) => position += translation;

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        internal bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        // Messages are found by name, private or public.
        internal void Call(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Next();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Engine.coroutines.Remove(routine);

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.now + time));
    }

    public class Coroutine
    {
        /// <summary>
        /// A coroutine ends in this stub only when it finishes, is stopped or its owner is
        /// destroyed; Unity also stops a behaviour's coroutines when its GameObject is deactivated.
        /// </summary>
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        object waitingFor;
        double wakeAt;
        int frame;

        internal bool Due => waitingFor is WaitForSeconds wait ? Clock(wait) >= wakeAt - Engine.Epsilon : Engine.frame > frame;

        // Game time, or unscaled time for WaitForSecondsRealtime.
        static double Clock(WaitForSeconds wait) => wait is WaitForSecondsRealtime ? Engine.realtime : Engine.now;

        // Runs the routine to its next yield, or ends it.
        internal void Next()
        {
            if (!routine.MoveNext())
            {
                Engine.coroutines.Remove(this);
                return;
            }
            waitingFor = routine.Current;
            frame = Engine.frame;
            if (waitingFor is WaitForSeconds wait)
                wakeAt = Clock(wait) + wait.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time) { }
    }
}
