/*
 * Stand-in for Unity: the host's part. Unity itself runs the player loop and loads scenes; here
 * whoever plays the host (the example, a test) gives the scene list and a builder for each scene,
 * feeds keys, and calls Frame to step one frame: Start for new behaviours, FixedUpdate for each
 * physics step due, Update, coroutines, delayed Destroys, then a level load that was asked for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>The build's scene list, by index.</summary>
        public static string[] Scenes = new string[0];

        /// <summary>Builds the named scene's objects when the game loads it.</summary>
        public static Action<string> SceneBuilder;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyLater = new List<KeyValuePair<Object, float>>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool inFixedUpdate;
        internal static int? pendingLevel;
        static float fixedTime;

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        /// <summary>Loads the scene at this index now, as Unity does at start with the first scene.</summary>
        public static void Load(int index)
        {
            // Every root object is destroyed here; Unity keeps the ones marked DontDestroyOnLoad.
            foreach (var go in Objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            coroutines.Clear();
            destroyLater.Clear();
            Application.loadedLevel = index;
            Application.loadedLevelName = Scenes[index];
            Time.timeSinceLevelLoad = 0;
            if (SceneBuilder != null) SceneBuilder(Scenes[index]);
        }

        /// <summary>Steps one frame of deltaTime seconds (before timeScale).</summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            // The scaled frame time is added uncapped; Unity limits deltaTime to
            // Time.maximumDeltaTime.
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;

            foreach (var b in Behaviours())
            {
                if (b.started || !Live(b)) continue;
                b.started = true;
                var routine = Call(b, "Start") as IEnumerator;
                if (routine != null) StartCoroutine(b, routine);
            }

            fixedTime += Time.deltaTime;
            while (fixedTime >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedTime -= Time.fixedDeltaTime;
                // Time.time keeps the frame's value during these steps, whereas Unity's Time.time
                // returns Time.fixedTime inside FixedUpdate.
                inFixedUpdate = true;
                try { Each("FixedUpdate"); } finally { inFixedUpdate = false; }
            }

            Each("Update");

            foreach (var co in coroutines.ToList())
            {
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
                if (Time.time + 1e-4f < co.resumeAt) continue;
                if (!Resume(co)) coroutines.Remove(co);
            }

            foreach (var entry in destroyLater.ToList())
            {
                if (Time.time + 1e-4f < entry.Value) continue;
                destroyLater.Remove(entry);
                DestroyNow(entry.Key);
            }

            if (pendingLevel.HasValue)
            {
                var level = pendingLevel.Value;
                pendingLevel = null;
                Load(level);
            }
            keysDown.Clear();
        }

        /// <summary>Ends everything: objects, time, settings and records, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToList()) DestroyNow(go);
            coroutines.Clear();
            destroyLater.Clear();
            keysDown.Clear();
            pendingLevel = null;
            fixedTime = 0;
            Time.Reset();
            Application.Reset();
            QualitySettings.SetQualityLevel(0);
            Graphics.Blits.Clear();
            Gizmos.Drawn.Clear();
            UnityEngine.EventSystems.EventSystem.current = null;
            Scenes = new string[0];
            SceneBuilder = null;
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList());
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy; }

        static void Each(string message)
        {
            foreach (var b in Behaviours())
                if (b.started && Live(b)) Call(b, message);
        }

        /// <summary>Calls the named method if the component has one; a parameter gets arg.</summary>
        internal static object Call(Component c, string methodName, object arg = null)
        {
            var method = Message(c.GetType(), methodName);
            if (method == null) return null;
            try
            {
                return method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>The nearest method of that name taking at most one parameter, looked up once per type.</summary>
        static MethodInfo Message(Type componentType, string methodName)
        {
            var key = new KeyValuePair<Type, string>(componentType, methodName);
            MethodInfo method;
            if (messages.TryGetValue(key, out method)) return method;
            for (var type = componentType; type != typeof(Component) && method == null; type = type.BaseType)
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
            return messages[key] = method;
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.destroyed) Call(c, "OnEnable");
        }

        /// <summary>Sends Awake/OnEnable or OnDisable down the hierarchy when it turns on or off.</summary>
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            var now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (var c in go.components.ToList())
            {
                if (now) Wake(c);
                else if (c.awoken && c is Behaviour b && b.enabled) Call(c, "OnDisable");
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, wasActive);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            if (Resume(co)) coroutines.Add(co);
            return co;
        }

        /// <summary>Runs the coroutine to its next yield; false when it has ended.</summary>
        static bool Resume(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    continue;
                }
                var wait = top.Current as WaitForSeconds;
                if (wait != null) co.resumeAt = Time.time + wait.seconds;
                var nested = top.Current as IEnumerator;
                if (nested == null) return true;
                co.stack.Push(nested);
            }
            return false;
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            destroyLater.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                Objects.Remove(go);
            }
            var comp = obj as Component;
            if (comp != null && !(comp is Transform && go == null))
            {
                if (comp.awoken && comp.gameObject.activeInHierarchy && comp is Behaviour b && b.enabled) Call(comp, "OnDisable");
                if (comp.awoken) Call(comp, "OnDestroy");
                if (go == null) comp.gameObject.components.Remove(comp);
            }
            obj.destroyed = true;
        }

        /// <summary>Clones a game object with its components and children, as Instantiate does.</summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(original, null, map);
            clone.name = original.name + "(Clone)";
            foreach (var c in map.Values.OfType<Component>())
                foreach (var f in Fields(c.GetType()))
                {
                    var value = f.GetValue(c) as Object;
                    Object mapped;
                    if (value != null && map.TryGetValue(value, out mapped)) f.SetValue(c, mapped);
                }
            clone.active = false;
            clone.SetActive(original.activeSelf);
            return clone;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            go.active = parent == null ? false : original.activeSelf;
            map[original] = go;
            map[original.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localRotation = original.transform.localRotation;
            go.transform.localScale = original.transform.localScale;
            foreach (var c in original.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                // Every instance field is copied as it stands, private and unserialized ones
                // included, so lists and arrays are shared with the original; Unity's Instantiate
                // copies only serialized fields and gives the clone its own collections.
                foreach (var f in Fields(c.GetType())) f.SetValue(copy, f.GetValue(c));
                copy.go = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in original.transform.children.ToList()) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>The instance fields of a component type and its bases, below Component.</summary>
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        /// <summary>Frames stepped since the process began; as in Unity, it never goes back.</summary>
        public static int frameCount { get; internal set; }

        /// <summary>The frame's time scaled by timeScale; the physics step inside FixedUpdate.</summary>
        public static float deltaTime { get { return Host.inFixedUpdate ? fixedDeltaTime : unscaledDeltaTime * timeScale; } }

        internal static void Reset()
        {
            timeScale = 1;
            fixedDeltaTime = 0.02f;
            unscaledDeltaTime = unscaledTime = time = timeSinceLevelLoad = 0;
        }
    }

    /// <summary>
    /// This enum has no Assert or Exception, so Warning and Log are 1 and 2 here, where Unity gives
    /// them 2 and 3.
    /// </summary>
    public enum LogType { Error, Warning, Log }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isEditor;
        public static bool isPlaying = true;
        public static int loadedLevel { get; internal set; }
        public static string loadedLevelName { get; internal set; }

        /// <summary>Set once Quit has been called; the host ends the run.</summary>
        public static bool quitRequested { get; private set; }

        /// <summary>Asks for the scene to be loaded at the end of this frame.</summary>
        public static void LoadLevel(int index) { Host.pendingLevel = index; }
        public static void LoadLevel(string name) { LoadLevel(Array.IndexOf(Host.Scenes, name)); }
        /// <summary>
        /// Quit here only sets quitRequested, and the run goes on; a Unity player shuts down.
        /// </summary>
        public static void Quit() { quitRequested = true; }

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            if (logMessageReceived != null) logMessageReceived(message, Environment.StackTrace, type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            isEditor = false;
            isPlaying = true;
            loadedLevel = 0;
            loadedLevelName = null;
            quitRequested = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(message + "", LogType.Log); }
        public static void LogWarning(object message) { Application.Log(message + "", LogType.Warning); }
        public static void LogError(object message) { Application.Log(message + "", LogType.Error); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
    }

    /// <summary>
    /// Only two key codes exist here, with Unity's values for None and Escape.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        public static bool touchSupported;
        public static bool multiTouchEnabled;

        public static bool GetKeyDown(KeyCode key) { return Host.keysDown.Contains(key); }
    }

    public enum CursorLockMode { None }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class QualitySettings
    {
        static int level;

        public static int GetQualityLevel() { return level; }
        /// <summary>
        /// The level's settings are not applied: only the index is stored, and
        /// applyExpensiveChanges is ignored.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
    }
}
