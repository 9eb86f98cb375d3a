// Stand-in for the Unity engine (UnityEngine): EngineHost, the host's side of the engine (scenes, frame loop, messages, destruction).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        class Registered { public string name; public int index; public Action build; }
        class LoadRequest { public Registered scene; public LoadSceneMode mode; public AsyncOperation op; }

        /// <summary>
        /// Each Step passes this fixed length to Time.Advance, 1/60 s unless the host changes it;
        /// Unity measures each frame's real length instead.
        /// </summary>
        public static float FrameTime = 1 / 60f;
        public static bool QuitRequested { get; internal set; }
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>The project's script execution order: scripts of a lower number update first, unlisted ones at 0.</summary>
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

        static readonly List<Registered> registered = new List<Registered>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<Action> resetters = new List<Action>();
        static readonly List<Action> posts = new List<Action>();
        static readonly List<LoadRequest> loads = new List<LoadRequest>();
        static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        static readonly Stack<SceneData> building = new Stack<SceneData>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static SceneData dontDestroyScene, prefabs = new SceneData { name = "(prefabs)", loaded = false };
        static bool inStep, detached;
        static int dispatching;
        static double fixedAccumulator;
        internal static SceneData ActiveScene;

        static EngineHost() { Reset(); }

        public static void OnReset(Action reset) { resetters.Add(reset); }

        public static void Reset()
        {
            foreach (var s in AllScenes()) foreach (var r in s.roots) MarkDestroyed(r);
            foreach (var r in prefabs.roots) MarkDestroyed(r);
            prefabs.roots.Clear();
            registered.Clear(); scenes.Clear(); dispatching = 0; posts.Clear(); loads.Clear(); destroys.Clear(); building.Clear(); Exceptions.Clear();
            dontDestroyScene = null; ActiveScene = null; inStep = false; detached = false; fixedAccumulator = 0; QuitRequested = false;
            FrameTime = 1 / 60f;
            Time.Reset(); Input.Reset(); Coroutines.Reset(); Physics.Reset();
            Application.Reset(); Screen.Reset(); Resources.Reset();
            foreach (var r in resetters.ToArray()) r();
        }

        public static void RegisterScene(string name, int buildIndex, Action build)
        {
            registered.RemoveAll(r => r.name == name || r.index == buildIndex);
            registered.Add(new Registered { name = name, index = buildIndex, build = build });
        }

        public static GameObject CreatePrefab(string name) { return CreatePrefab(name, null); }
        public static GameObject CreatePrefab(string name, Transform parent)
        {
            var go = NewDetached(name, false);
            prefabs.roots.Add(go);
            go._scene = prefabs;
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        internal static GameObject NewDetached(string name, bool rect)
        {
            detached = true;
            try { return rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name); } finally { detached = false; }
        }

        public static void Post(Action action) { posts.Add(action); }

        public static void Step()
        {
            if (inStep) throw new InvalidOperationException("EngineHost.Step called during a frame");
            inStep = true;
            try
            {
                Time.Advance(FrameTime);
                Input.Frame();
                var posted = posts.ToArray();
                posts.Clear();
                foreach (var a in posted) Guard(a);
                // Async loads requested in an earlier Step complete here all at once, with isDone
                // set straight away; Unity's async loads may take several frames.
                RunLoads(false);
                StartPass();
                fixedAccumulator += Time._delta;
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6 && Time.fixedDeltaTime > 0)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time._inFixed = true;
                    try
                    {
                        Phase("FixedUpdate");
                        Physics.Step(Time.fixedDeltaTime);
                    }
                    finally { Time._inFixed = false; }
                }
                StartPass();
                Phase("Update");
                Coroutines.TickInvokes();
                Coroutines.Tick();
                Phase("LateUpdate");
                // OnGUI runs once per Step here; Unity calls it several times a frame, once per
                // GUI event.
                Phase("OnGUI");
                foreach (var d in destroys.ToArray())
                    if (d.due <= Time._time + 1e-9) { destroys.Remove(d); DestroyNow(d.obj); }
                RunLoads(true);
            }
            finally { inStep = false; }
        }

        static void RunLoads(bool syncOnly)
        {
            var due = loads.FindAll(r => !syncOnly || r.op == null);
            loads.RemoveAll(r => due.Contains(r));
            foreach (var r in due)
            {
                Load(r.scene, r.mode);
                if (r.op != null) r.op.isDone = true;
            }
        }

        public static void Quit() { Broadcast("OnApplicationQuit", null); }

        static void Broadcast(string message, object arg)
        {
            foreach (var c in ActiveComponents()) if (c is MonoBehaviour && Object.Alive(c)) CallMethod(c, message, arg == null ? null : new[] { arg }, false);
        }

        static void StartPass()
        {
            foreach (var c in ActiveComponents().OrderBy(c => ExecutionOrder.TryGetValue(c.GetType(), out var order) ? order : 0))
                if (c is MonoBehaviour b && !b._started && b._enabled && b._awoken && !b._destroyed && b._gameObject._activeNotified)
                {
                    b._started = true;
                    CallMethod(b, "Start", null, false);
                }
        }

        static void Phase(string message)
        {
            foreach (var c in ActiveComponents().OrderBy(c => ExecutionOrder.TryGetValue(c.GetType(), out var order) ? order : 0))
                if (c is MonoBehaviour b && b._started && b._enabled && !b._destroyed && b._gameObject._activeNotified)
                    CallMethod(b, message, null, false);
        }

        static List<Component> ActiveComponents()
        {
            var l = new List<Component>();
            foreach (var s in AllScenes()) foreach (var r in s.roots.ToArray()) AddActive(r, l);
            return l;
        }
        static void AddActive(GameObject go, List<Component> l)
        {
            if (!go._activeNotified) return;
            l.AddRange(go._components);
            foreach (var ch in go._transform._children) AddActive(ch._gameObject, l);
        }

        static IEnumerable<SceneData> AllScenes()
        {
            foreach (var s in scenes.ToArray()) yield return s;
            if (dontDestroyScene != null) yield return dontDestroyScene;
        }

        internal static IEnumerable<GameObject> LiveObjects(bool activeOnly)
        {
            foreach (var s in AllScenes())
                foreach (var r in s.roots.ToArray())
                    foreach (var go in Walk(r, activeOnly)) yield return go;
        }
        static IEnumerable<GameObject> Walk(GameObject go, bool activeOnly)
        {
            if (go._destroyed || go._dying || (activeOnly && !go._activeSelf)) yield break;
            yield return go;
            foreach (var ch in go._transform._children.ToArray())
                foreach (var g in Walk(ch._gameObject, activeOnly)) yield return g;
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var go in LiveObjects(true))
            {
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go._components.ToArray()) if (type.IsInstanceOfType(c) && !c._destroyed) yield return c;
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in LiveObjects(true))
            {
                if (go._name != parts[parts.Length - 1]) continue;
                var t = go._transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t._parent;
                    ok = t != null && t._gameObject._name == parts[i];
                }
                if (ok && (!rooted || t._parent == null)) return go;
            }
            return null;
        }

        internal static GameObject RootOf(GameObject go)
        {
            var t = go._transform;
            while (t._parent != null) t = t._parent;
            return t._gameObject;
        }

        internal static bool IsLive(GameObject go)
        {
            var t = go._transform;
            for (; ; t = t._parent)
            {
                if (t._gameObject._destroyed || t._gameObject._dying) return false;
                if (t._parent == null) break;
            }
            var s = t._gameObject._scene;
            return s != null && s.loaded;
        }

        internal static bool AddRoot(GameObject go)
        {
            if (detached) return false;
            SceneData s = building.Count > 0 ? building.Peek() : ActiveScene;
            if (s == null)
            {
                s = new SceneData { name = "Untitled", buildIndex = -1 };
                scenes.Add(s);
                ActiveScene = s;
            }
            go._scene = s;
            s.roots.Add(go);
            return true;
        }

        internal static void UpdateActivation(GameObject go)
        {
            if (building.Count > 0) return;
            Sync(go);
        }

        static void Sync(GameObject go)
        {
            bool active = IsLive(go) && go.activeInHierarchy;
            if (active != go._activeNotified)
            {
                go._activeNotified = active;
                foreach (var c in go._components.ToArray())
                {
                    if (go._activeNotified != active) break;
                    if (c._destroyed) continue;
                    if (active) Activate(c); else Deactivate(c);
                }
            }
            foreach (var ch in go._transform._children.ToArray()) Sync(ch._gameObject);
        }

        static void Activate(Component c)
        {
            if (!c._awoken)
            {
                c._awoken = true;
                if (c is MonoBehaviour) CallMethod(c, "Awake", null, false);
            }
            if (c is Behaviour b && b._enabled && !b._enableNotified && c._gameObject._activeNotified && !c._destroyed)
            {
                b._enableNotified = true;
                if (c is MonoBehaviour) CallMethod(c, "OnEnable", null, false);
            }
        }

        static void Deactivate(Component c)
        {
            if (c is Behaviour b) Disable(b);
            if (c is MonoBehaviour m) Coroutines.StopAll(m);
        }

        static void Disable(Behaviour b)
        {
            if (!b._enableNotified) return;
            b._enableNotified = false;
            if (b is MonoBehaviour) CallMethod(b, "OnDisable", null, false);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b._awoken || b._gameObject == null || !b._gameObject._activeNotified) return;
            if (b._enabled) Activate(b); else Disable(b);
        }

        internal static void ComponentAdded(Component c)
        {
            if (building.Count == 0 && c._gameObject._activeNotified) Activate(c);
        }

        internal static RectTransform MakeRect(GameObject go)
        {
            if (go._transform is RectTransform rt) return rt;
            var old = go._transform;
            var rect = new RectTransform { localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rect._gameObject = go;
            rect._parent = old._parent;
            rect._children.AddRange(old._children);
            foreach (var ch in rect._children) ch._parent = rect;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rect;
            go._components[go._components.IndexOf(old)] = rect;
            go._transform = rect;
            old._destroyed = true;
            return rect;
        }

        internal static void Reparent(Transform t, Transform parent, bool worldStays)
        {
            if (parent == t._parent) return;
            for (var p = parent; p != null; p = p._parent)
                if (p == t) { Debug.LogError("Cannot make a transform a child of itself"); return; }
            var go = t._gameObject;
            var worldPosition = t.position; var worldRotation = t.rotation; var worldScale = t.lossyScale;
            var scene = RootOf(go)._scene;
            if (t._parent != null) t._parent._children.Remove(t); else if (scene != null) scene.roots.Remove(go);
            t._parent = parent;
            if (parent != null) parent._children.Add(t);
            else { go._scene = scene; if (scene != null) scene.roots.Add(go); }
            if (worldStays)
            {
                t.position = worldPosition;
                t.rotation = worldRotation;
                t.localScale = parent == null ? worldScale : Transform.Divide(worldScale, parent.lossyScale);
            }
            UpdateActivation(go);
        }

        internal static void DontDestroy(Object target)
        {
            var go = target as GameObject ?? (target as Component)?._gameObject;
            if (go == null || go._destroyed) return;
            if (go._transform._parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            if (go._scene == null || !go._scene.loaded || go._scene == dontDestroyScene) return;
            if (dontDestroyScene == null) dontDestroyScene = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
            go._scene.roots.Remove(go);
            go._scene = dontDestroyScene;
            dontDestroyScene.roots.Add(go);
        }

        internal static void ScheduleDestroy(Object obj, float t) { destroys.Add((obj, Time._time + Math.Max(0f, t))); }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                if (go._dying) return;
                go._dying = true;
                Sync(go);
                foreach (var g in Subtree(go))
                    foreach (var c in g._components.ToArray())
                        if (c is MonoBehaviour m && m._awoken && !m._destroyed) CallMethod(m, "OnDestroy", null, false);
                var t = go._transform;
                if (t._parent != null) t._parent._children.Remove(t);
                else if (go._scene != null) go._scene.roots.Remove(go);
                MarkDestroyed(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component c)
            {
                if (c._gameObject != null && c._gameObject._activeNotified) Deactivate(c);
                if (c is MonoBehaviour && c._awoken) CallMethod(c, "OnDestroy", null, false);
                c._gameObject?._components.Remove(c);
                c._destroyed = true;
            }
            else obj._destroyed = true;
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var ch in go._transform._children.ToArray())
                foreach (var g in Subtree(ch._gameObject)) yield return g;
        }

        static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            go._activeNotified = false;
            foreach (var c in go._components) c._destroyed = true;
            foreach (var ch in go._transform._children) MarkDestroyed(ch._gameObject);
        }

        internal static SceneData LoadedScene(string name)
        {
            foreach (var s in scenes) if (s.name == name && s.loaded) return s;
            return null;
        }

        internal static AsyncOperation RequestLoad(string name, int index, LoadSceneMode mode, AsyncOperation op)
        {
            var reg = registered.Find(r => name != null ? r.name == name : r.index == index);
            if (reg == null)
            {
                Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            // Outside Step and outside any message, a synchronous load runs at once, unlike
            // Unity's LoadScene, which finishes only in the next frame; inside a frame it is
            // queued until the end of the current Step.
            if (op == null && !inStep && dispatching == 0 && building.Count == 0) Load(reg, mode);
            else loads.Add(new LoadRequest { scene = reg, mode = mode, op = op });
            return op;
        }

        static void Load(Registered reg, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in scenes.ToArray())
                {
                    foreach (var r in s.roots.ToArray()) DestroyNow(r);
                    s.loaded = false;
                }
                scenes.Clear();
            }
            var scene = new SceneData { name = reg.name, buildIndex = reg.index };
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single || ActiveScene == null || !ActiveScene.loaded) ActiveScene = scene;
            building.Push(scene);
            try { reg.build?.Invoke(); }
            catch (Exception e) { Report(e); }
            finally { building.Pop(); }
            if (building.Count == 0)
                foreach (var s in AllScenes()) foreach (var r in s.roots.ToArray()) Sync(r);
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            if (!Object.Alive(go) || !go._activeNotified) return;
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour && !c._destroyed) CallMethod(c, message, new[] { arg }, false);
        }

        internal static object CallMethod(object target, string name, object[] args, bool warnMissing)
        {
            var type = target.GetType();
            MethodInfo m;
            if (!methods.TryGetValue((type, name), out m))
            {
                for (var t = type; t != null && m == null && t != typeof(Object); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; if (mi.GetParameters().Length == (args?.Length ?? 0)) break; }
                methods[(type, name)] = m;
            }
            if (m == null)
            {
                if (warnMissing) Debug.LogError("Trying to Invoke method: " + type.Name + "." + name + " couldn't be called.");
                return null;
            }
            var parameters = m.GetParameters();
            dispatching++;
            try { return m.Invoke(target, parameters.Length == 0 ? null : new[] { args != null && args.Length > 0 ? args[0] : null }); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            finally { dispatching--; }
            return null;
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Report(e); }
        }
    }
}
