// Engine stand-in: replaces the engine's player loop (object registry, messages, frames, scene loading) and gives the start and the tests a host API, for running the game's scripts outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the start (player) and the tests drive the engine with.</summary>
    public static class EngineHost
    {
        /// <summary>Where Debug.Log, LogError, OpenURL, Quit, exceptions in scripts and the plug-in stand-ins print.</summary>
        public static Action<string> Log = Console.WriteLine;
        /// <summary>Debug.LogError messages and exceptions thrown by scripts since the last Reset.</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>How long a frame waits for the web requests made before it (then it runs on without them).</summary>
        public static TimeSpan WebWait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Destroys every object not kept with DontDestroyOnLoad, clears input, the pending level load and the
        /// error list, sets the data folder (created) and loads PlayerPrefs from it, makes the network
        /// reachable, clears the quit flag and reseeds Random. Game time keeps running.
        /// </summary>
        public static void Reset(string dataPath)
        {
            Runtime.ResetWorld();
            Application.dataFolder = Path.GetFullPath(dataPath);
            Directory.CreateDirectory(Application.dataFolder);
            PlayerPrefs.Load();
            Application.reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.quitRequested = false;
            Application.levelName = "";
            Random.seed = Random.DefaultSeed;
            UnityEngine.Time.timeScale = 1f;
            Input.orientation = DeviceOrientation.LandscapeLeft;
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Errors.Clear();
        }

        public static void RegisterScene(string name, Action build) => Runtime.scenes[name] = build;
        /// <summary>At once: destroys the objects not kept, builds the scene with Awake held back, then wakes the new objects in creation order.</summary>
        public static void LoadScene(string name) => Runtime.LoadScene(name);
        public static string LoadedScene => Application.levelName;

        /// <summary>One frame of 1/30 s: input, Start, Update, coroutines, LateUpdate, OnGUI, then a level load asked for during it.</summary>
        public static void Frame() => Runtime.Frame();
        /// <summary>Runs frames until s seconds of game time have passed or the game quits.</summary>
        public static void RunSeconds(float s)
        {
            int n = (int)Math.Round(s / UnityEngine.Time.FrameSeconds);
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        /// <summary>Feeds a touch for the next frame (engine screen pixels, y up). A finger held without news reads Stationary.</summary>
        public static void Touch(int fingerId, TouchPhase phase, Vector2 screenPosition) => Runtime.fedTouches[fingerId] = (phase, screenPosition);
        /// <summary>The key reads as down during the next frame.</summary>
        public static void PressKey(KeyCode key) => Runtime.fedKeys.Add(key);
        public static NetworkReachability Reachability { set => Application.reachability = value; }
        /// <summary>Sends OnApplicationPause(paused) to every live, enabled behaviour.</summary>
        public static void ApplicationPause(bool paused) => Runtime.Broadcast("OnApplicationPause", paused);
        public static bool QuitRequested => Application.quitRequested;
        public static float Time => UnityEngine.Time.time;

        /// <summary>The live GameObjects or components of a type, in creation order.</summary>
        public static IEnumerable<T> FindAll<T>() where T : Object => Runtime.LiveObjects(typeof(T)).Cast<T>();
    }

    /// <summary>The engine's side: every live object, the message loop, deferred destroys and scene loads.</summary>
    static class Runtime
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<int, (TouchPhase phase, Vector2 pos)> fedTouches = new Dictionary<int, (TouchPhase, Vector2)>();
        internal static readonly HashSet<KeyCode> fedKeys = new HashSet<KeyCode>();
        static readonly Dictionary<int, Vector2> heldFingers = new Dictionary<int, Vector2>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<MonoBehaviour> deferredAwake = new List<MonoBehaviour>();
        static readonly List<WWW> webRequests = new List<WWW>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool inFrame, loading;
        static string pendingLevel;

        public static void Register(GameObject go) => objects.Add(go);

        public static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            behaviours.Add(b);
            if (loading) deferredAwake.Add(b);
            else Awake(b);
        }

        static void Awake(MonoBehaviour b) { b.awoken = true; Send(b, "Awake"); }
        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.awoken;

        public static IEnumerable<Object> LiveObjects(Type type)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- messages ----
        /// <summary>The message as the most derived class declaring it has it (private ones included).</summary>
        static MethodInfo FindMessage(Type type, string name, int argc)
        {
            if (messages.TryGetValue((type, name + argc), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc);
                if (found != null) break;
            }
            return messages[(type, name + argc)] = found;
        }

        static void Send(MonoBehaviour b, string name, params object[] args)
        {
            var m = FindMessage(b.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                var result = m.Invoke(b, args.Length == 0 ? null : args);
                if (result is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { ReportException(e.InnerException ?? e, b, name); }
        }

        public static void ReportException(Exception e, MonoBehaviour owner, string where)
        {
            var stack = string.Join("\n", (e.StackTrace ?? "").Split('\n').Where(l => !l.Contains(" System.Reflection.") && !l.Contains("InvokeStub_")));
            var text = $"{e.GetType().Name}: {e.Message} (in {owner?.GetType().Name}.{where})\n{stack}";
            EngineHost.Errors.Add(text);
            EngineHost.Log("Exception: " + text);
        }

        public static void Broadcast(string name, object arg)
        {
            foreach (var b in behaviours.ToArray()) if (Live(b)) Send(b, name, arg);
            FlushDestroy();
        }

        // ---- destroy ----
        public static void Destroy(Object o, bool immediate)
        {
            if (inFrame && !immediate) { if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o); }
            else DestroyNow(o);
        }

        static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                var o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                    go.transform.destroyed = true;
                    go.transform.SetParentRaw(null);
                    objects.Remove(go);
                    go.destroyed = true;
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead: " + t.name);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
                    c.destroyed = true;
                    c.go.components.Remove(c);
                    if (c is MonoBehaviour b) behaviours.Remove(b);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        // ---- scenes ----
        public static void RequestLevel(string name) { if (inFrame) pendingLevel = name; else LoadScene(name); }

        static void DestroyUnkept()
        {
            FlushDestroy();
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
        }

        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) { Debug.LogError($"Level '{name}' couldn't be loaded because it is not registered"); return; }
            DestroyUnkept();
            loading = true;
            deferredAwake.Clear();
            try { build(); }
            finally { loading = false; }
            Application.levelName = name;
            var wake = deferredAwake.ToArray();
            deferredAwake.Clear();
            foreach (var b in wake) if (!b.destroyed && !b.awoken) Awake(b);
        }

        public static void ResetWorld()
        {
            inFrame = loading = false;
            pendingLevel = null;
            deferredAwake.Clear();
            DestroyUnkept();
            fedTouches.Clear(); fedKeys.Clear(); heldFingers.Clear();
            Input.current = new Touch[0];
            Input.keysDown.Clear();
        }

        // ---- web ----
        public static void WebRequestStarted(WWW w) => webRequests.Add(w);

        static void WaitForWeb()
        {
            foreach (var w in webRequests.ToArray())
                if (!w.Wait(EngineHost.WebWait)) Debug.LogWarning("WWW request still running: " + w.url);
            webRequests.RemoveAll(w => w.isDone);
        }

        // ---- frames ----
        static void ApplyInput()
        {
            var touches = new List<Touch>();
            foreach (var id in heldFingers.Keys.Union(fedTouches.Keys).OrderBy(i => i).ToArray())
            {
                var t = new Touch { fingerId = id };
                heldFingers.TryGetValue(id, out var last);
                if (fedTouches.TryGetValue(id, out var fed))
                {
                    t.phase = fed.phase;
                    t.position = fed.pos;
                    t.deltaPosition = fed.phase == TouchPhase.Began ? Vector2.zero : fed.pos - last;
                }
                else { t.phase = TouchPhase.Stationary; t.position = last; }
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) heldFingers.Remove(id);
                else heldFingers[id] = t.position;
                touches.Add(t);
            }
            fedTouches.Clear();
            Input.current = touches.ToArray();
            Input.keysDown.Clear();
            Input.keysDown.UnionWith(fedKeys);
            fedKeys.Clear();
        }

        public static void Frame()
        {
            WaitForWeb();
            Time.frames++;
            Time.gameTime += Time.FrameSeconds * Time.timeScale;
            Time.realTime += Time.FrameSeconds;
            ApplyInput();
            inFrame = true;
            try
            {
                var all = behaviours.ToArray();
                foreach (var b in all) if (Live(b) && !b.started) { b.started = true; Send(b, "Start"); }
                foreach (var b in all) if (Live(b) && b.started) Send(b, "Update");
                Coroutines.Pump();
                foreach (var b in all) if (Live(b) && b.started) Send(b, "LateUpdate");
                FlushDestroy();
                foreach (var b in all) if (Live(b) && b.started) Send(b, "OnGUI");
                FlushDestroy();
            }
            finally
            {
                inFrame = false;
                Input.current = new Touch[0];
                Input.keysDown.Clear();
            }
            if (pendingLevel != null) { var level = pendingLevel; pendingLevel = null; LoadScene(level); }
        }
    }
}
