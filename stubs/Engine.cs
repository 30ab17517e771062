// A stand-in for the Unity engine, not the engine: the host's calls (scenes, frames, held keys,
// contacts), time, input, logging and scene loading. It draws nothing and computes no contacts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal const double Epsilon = 1e-4;
        internal static List<GameObject> objects;
        internal static List<Coroutine> coroutines;
        internal static List<(MonoBehaviour owner, string method, double due)> invokes;
        internal static List<(Object obj, double due)> destroys;
        internal static List<(string name, Action build)> scenes;
        internal static HashSet<KeyCode> keys;
        internal static Scene active, dontDestroy;
        internal static int? pendingLoad;
        internal static bool building;
        internal static int frame;
        internal static double now, realtime, fixedNow;

        static Engine() => Reset();

        // Empties the engine: every object is destroyed, scenes and time start over.
        public static void Reset()
        {
            objects?.ForEach(MarkDestroyed);
            objects = new List<GameObject>();
            coroutines = new List<Coroutine>();
            invokes = new List<(MonoBehaviour, string, double)>();
            destroys = new List<(Object, double)>();
            scenes = new List<(string, Action)>();
            keys = new HashSet<KeyCode>();
            active = null;
            dontDestroy = new Scene { name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            pendingLoad = null;
            frame = 0;
            now = realtime = fixedNow = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            SceneManager.sceneLoaded = null;
            SceneManager.sceneUnloaded = null;
        }

        // Registers a scene; build indexes follow the order of registration.
        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        // A GameObject that belongs to no scene: never updated, found, awakened or unloaded.
        public static GameObject Prefab(string name) => new GameObject(name) { ownScene = null };

        public static void Hold(params KeyCode[] held) => keys = new HashSet<KeyCode>(held);

        public static void Touch(Collider2D a, Collider2D b) => Contact(a, b, true);

        public static void Leave(Collider2D a, Collider2D b) => Contact(a, b, false);

        public static void Quit()
        {
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                behaviour.Call("OnApplicationQuit");
        }

        // Plays one frame of the given length.
        public static void Step(float seconds)
        {
            // Destroys asked for by the host between frames take effect first.
            FlushDestroys();
            frame++;
            realtime += seconds;
            Time.deltaTime = seconds * Time.timeScale;
            now += Time.deltaTime;
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (behaviour.awoken && !behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            // Physics runs in fixed steps of game time, however long the frame; meanwhile
            // Time.deltaTime reads the step.
            float frameTime = Time.deltaTime;
            // Every due fixed step runs here however long the frame is; Unity caps a frame's game
            // time at Time.maximumDeltaTime, which limits the number of fixed steps a long frame
            // can take.
            for (Time.deltaTime = Time.fixedDeltaTime; fixedNow + Time.fixedDeltaTime <= now + Epsilon; fixedNow += Time.fixedDeltaTime)
            {
                CallStarted("FixedUpdate");
                foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
                    body.Move();
            }
            Time.deltaTime = frameTime;
            CallStarted("Update");
            foreach (var coroutine in coroutines.ToArray())
                if (!coroutine.owner)
                    coroutines.Remove(coroutine);
                else if (coroutines.Contains(coroutine) && coroutine.Due)
                    coroutine.Next();
            foreach (var invoke in invokes.Where(i => i.due <= now + Epsilon).ToArray())
            {
                invokes.Remove(invoke);
                if (invoke.owner)
                    invoke.owner.Call(invoke.method);
            }
            FlushDestroys();
            if (pendingLoad is int index)
            {
                pendingLoad = null;
                Load(index);
                FlushDestroys();
            }
        }

        // Sends a per-frame message to every started, active and enabled behaviour.
        static void CallStarted(string message)
        {
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (behaviour.started && behaviour.isActiveAndEnabled)
                    behaviour.Call(message);
        }

        internal static GameObject[] Found(bool includeInactive) =>
            objects.Where(go => go.scene != null && go.scene.isLoaded && (includeInactive || go.activeInHierarchy)).ToArray();

        // Awake, once, on each behaviour of an active object in a scene, then on its children.
        internal static void Wake(GameObject go)
        {
            if (building || go.scene == null || !go.activeInHierarchy)
                return;
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToArray())
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    behaviour.Call("Awake");
                }
            foreach (var child in go.transform.children.ToArray())
                Wake(child.gameObject);
        }

        internal static T Clone<T>(T original, Vector3? position, Quaternion rotation) where T : Object
        {
            var copies = new Dictionary<Object, Object>();
            var source = original as GameObject ?? (original as Component).gameObject;
            var root = Copy(source, copies);
            root.name = source.name + "(Clone)";
            root.ownScene = active;
            // References inside the copied hierarchy point at the copies.
            foreach (var copy in copies.Values)
                for (var type = copy.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                        if (field.GetValue(copy) is Object value && copies.TryGetValue(value, out var replacement))
                            field.SetValue(copy, replacement);
            if (position is Vector3 at)
            {
                root.transform.position = at;
                root.transform.rotation = rotation;
            }
            Wake(root);
            return (T)copies[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            var children = source.transform.children.ToArray();
            var go = (GameObject)source.Copy();
            copies[source] = go;
            go.components = source.components.Select(c =>
            {
                var copy = (Component)c.Copy();
                if (copy is MonoBehaviour behaviour)
                    behaviour.awoken = behaviour.started = false;
                copies[c] = copy;
                return copy;
            }).ToList();
            objects.Add(go);
            foreach (var child in children)
                Copy(child.gameObject, copies);
            return go;
        }

        static void FlushDestroys()
        {
            foreach (var destroy in destroys.Where(d => d.due <= now + Epsilon).ToArray())
            {
                destroys.Remove(destroy);
                if (destroy.obj is GameObject go)
                    DestroyNow(go);
                else
                    DestroyNow((Component)destroy.obj);
            }
        }

        // A component alone leaves its object, which stays.
        static void DestroyNow(Component component)
        {
            if (!component)
                return;
            if (component is MonoBehaviour behaviour && behaviour.awoken)
                behaviour.Call("OnDestroy");
            component.gameObject.components.Remove(component);
            component.destroyed = true;
        }

        // Takes the children with it and calls OnDestroy.
        static void DestroyNow(GameObject go)
        {
            if (!go)
                return;
            foreach (var child in go.transform.children.ToArray())
                DestroyNow(child.gameObject);
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().Where(b => b.awoken))
                behaviour.Call("OnDestroy");
            objects.Remove(go);
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
        }

        static void Load(int index)
        {
            if (active != null)
            {
                SceneManager.sceneUnloaded?.Invoke(active);
                foreach (var go in objects.Where(go => go.scene == active).ToArray())
                    DestroyNow(go);
                active.isLoaded = false;
            }
            active = new Scene { name = scenes[index].name, buildIndex = index, isLoaded = true };
            building = true;
            scenes[index].build();
            building = false;
            foreach (var go in objects.Where(go => go.scene == active).ToArray())
                Wake(go);
            SceneManager.sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        // Where either collider is a trigger, the trigger messages; else the collision message.
        static void Contact(Collider2D a, Collider2D b, bool start)
        {
            if (!a.isActiveAndEnabled || !b.isActiveAndEnabled)
                return;
            bool trigger = a.isTrigger || b.isTrigger;
            // A collision that ends sends nothing in this stub, while Unity sends
            // OnCollisionExit2D; OnTriggerStay2D and OnCollisionStay2D are never sent here either.
            if (!trigger && !start)
                return;
            string message = !trigger ? "OnCollisionEnter2D" : start ? "OnTriggerEnter2D" : "OnTriggerExit2D";
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                foreach (var behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToArray())
                    behaviour.Call(message, trigger ? other : new Collision2D { collider = other });
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This gives the frame's time even inside FixedUpdate, where Unity's Time.time returns
        /// Time.fixedTime instead.
        /// </summary>
        public static float time => (float)Engine.now;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
    }

    /// <summary>
    /// Only four keys exist in this stub; Unity's KeyCode names every keyboard, mouse and joystick
    /// button.
    /// </summary>
    public enum KeyCode { Space, Return, Tab, Backspace }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.keys.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Warnings and errors print the same plain line as Log in this stub; Unity marks their
        /// level in its console.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
        /// <summary>
        /// Draws nothing in this stub; in Unity the line shows in the Scene view for the given
        /// duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static Action<Scene, LoadSceneMode> sceneLoaded;
        public static Action<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => Engine.active;

        // Takes effect at the end of the frame.
        public static void LoadScene(string sceneName) => LoadScene(Engine.scenes.FindIndex(s => s.name == sceneName));

        /// <summary>
        /// An unregistered name arrives here as -1. Load then unloads the active scene and throws
        /// when it indexes the scene list, whereas Unity logs an error and keeps the current scene.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingLoad = sceneBuildIndex;
    }
}
