// Not part of the Unity engine's API: the host side of the engine stand-in (UnityEngine). A program or a
// test plays the engine's part through it: Frame runs one frame, the setters feed input, resources and
// scenes, Reset drops every object and the static state of the stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<GameObject> dontDestroyOnLoad = new HashSet<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static int frameCount;

        static partial void ResetEngineParts();
        static partial void ResetSpine();
        static partial void ResetServices();

        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.Advance(deltaTime);
            List<Action> actions = nextFrame;
            nextFrame = new List<Action>();
            foreach (Action a in actions) Run(a);
            Input.BeginFrame();
            StartNewComponents();
            // FixedUpdate and the physics step run exactly once per Frame, whatever deltaTime is;
            // the engine runs them zero or more times a frame, on its fixed timestep.
            Broadcast("FixedUpdate");
            Physics2D.Step();
            Broadcast("Update");
            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && c.ReadyInFrame()) c.Step();
            coroutines.RemoveAll(c => c.done);
            Broadcast("LateUpdate");
            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && c.waitingOn is WaitForEndOfFrame) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var pair in destroyQueue.ToList())
                if (pair.Value <= Time.time)
                {
                    destroyQueue.Remove(pair);
                    DestroyNow(pair.Key);
                }
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) MarkDestroyed(go);
            foreach (Object o in resources.Values) if (o is GameObject go) MarkDestroyed(go); else o.isDestroyed = true;
            objects.Clear();
            dontDestroyOnLoad.Clear();
            coroutines.Clear();
            resources.Clear();
            scenes.Clear();
            destroyQueue.Clear();
            nextFrame.Clear();
            frameCount = 0;
            Time.ResetState();
            Input.ResetState();
            PlayerPrefs.ResetState();
            SceneManager.ResetState();
            Screen.ResetState();
            ResetEngineParts();
            ResetSpine();
            ResetServices();
        }

        static void MarkDestroyed(GameObject go)
        {
            go.isDestroyed = true;
            foreach (Component c in go.components) c.isDestroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        public static void SetMousePosition(Vector3 p) { Input.mousePositionField = p; }

        public static void SetMouseButton(int button, bool down) { Input.held[button] = down; }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.keysHeld.Add(key); else Input.keysHeld.Remove(key);
        }

        // The engine's asset database. A GameObject put here leaves the scene: it is a prefab.
        public static void SetResource(string path, Object asset)
        {
            resources[path] = asset;
            if (asset is GameObject go)
            {
                go.transform.Link(null, false);
                MarkAsset(go);
                Refresh(go);
            }
        }

        static void MarkAsset(GameObject go)
        {
            go.isAsset = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children) MarkAsset(child.gameObject);
        }

        public static void RegisterScene(int buildIndex, Action create) { scenes[buildIndex] = create; }

        public static void SetPlayerPrefsFile(string path) { PlayerPrefs.SetFile(path); }

        internal static void RunNextFrame(Action a) { nextFrame.Add(a); }

        internal static void SendMessageTo(GameObject go, string method, params object[] args)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList())
                if (!c.isDestroyed) Send(c, method, args);
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static bool Enabled(Component c) { return !(c is Behaviour b) || b.enabledField; }

        static List<Component> AllComponents()
        {
            return objects.ToList().SelectMany(go => go.components.ToList()).ToList();
        }

        static void StartNewComponents()
        {
            for (int round = 0; round < 10; round++)
            {
                List<Component> fresh = AllComponents().Where(c => c.awoken && !c.started).ToList();
                bool any = false;
                foreach (Component c in fresh)
                    if (!c.isDestroyed && !c.started && c.gameObject.activeInHierarchy && Enabled(c))
                    {
                        c.started = true;
                        any = true;
                        Send(c, "Start");
                    }
                if (!any) return;
            }
        }

        static void Broadcast(string method)
        {
            foreach (Component c in AllComponents())
                if (!c.isDestroyed && c.started && Enabled(c) && c.gameObject.activeInHierarchy) Send(c, method);
        }

        internal static void Send(Component c, string method, params object[] args)
        {
            Type type = c.GetType();
            var key = (type, method, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == method && mi.GetParameters().Length == args.Length);
                methods[key] = m;
            }
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, args);
                // Any message whose method returns an IEnumerator is run as a coroutine here,
                // Update and LateUpdate included; the engine does this only for some messages,
                // such as Start, and reports an error for Update.
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // Brings the messages of a hierarchy in line with its active and enabled state:
        // Awake and OnEnable where it became active, OnDisable (and stopped coroutines) where it did not.
        internal static void Refresh(GameObject go)
        {
            if (go == null || go.isDestroyed) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToList())
            {
                if (c.isDestroyed) continue;
                if (active && go.activeInHierarchy)
                {
                    if (!c.awoken)
                    {
                        c.awoken = true;
                        Send(c, "Awake");
                    }
                    if (!c.enableSent && Enabled(c) && go.activeInHierarchy && !c.isDestroyed)
                    {
                        c.enableSent = true;
                        Send(c, "OnEnable");
                    }
                }
                if (c.enableSent && (!go.activeInHierarchy || !Enabled(c)))
                {
                    c.enableSent = false;
                    if (!go.activeInHierarchy && c is MonoBehaviour mb) StopCoroutines(mb);
                    Send(c, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines) if (c.owner == (object)owner) c.done = true;
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj is null || obj.isDestroyed) return;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                for (int i = go.components.Count - 1; i > 0; i--) DestroyComponent(go.components[i]);
                if (go.transform.parentInternal != null) go.transform.parentInternal.children.Remove(go.transform);
                go.transform.isDestroyed = true;
                go.isDestroyed = true;
                objects.Remove(go);
                dontDestroyOnLoad.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                DestroyComponent(c);
            }
            else obj.isDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.isDestroyed) return;
            if (c is MonoBehaviour mb) StopCoroutines(mb);
            if (c.enableSent)
            {
                c.enableSent = false;
                Send(c, "OnDisable");
            }
            if (c.awoken) Send(c, "OnDestroy");
            c.isDestroyed = true;
            c.gameObject.components.Remove(c);
        }

        internal static IEnumerable<Object> FindComponents(Type type)
        {
            foreach (GameObject go in objects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToList())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // Single-mode scene load: every object not kept by DontDestroyOnLoad goes.
        internal static void UnloadScene()
        {
            foreach (GameObject go in objects.ToList())
                if (!go.isDestroyed && go.transform.parentInternal == null && !dontDestroyOnLoad.Contains(go)) DestroyNow(go);
        }
    }
}
