// Stand-in for Unity: the host's interface (scenes, frame loop, reset) and message dispatch.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static string activeScene = "";

        public static bool QuitRequested { get; internal set; }
        public static string Version { get; set; } = "1.0";
        // Debug.Log lines; printed to the console when nobody listens.
        public static event Action<string> Log;

        public static void RegisterScene(string name, Action setup) => scenes[name] = setup;
        internal static bool HasScene(string name) => name != null && scenes.ContainsKey(name);

        // Loads the first scene now, then runs the RuntimeInitializeOnLoadMethod(AfterSceneLoad) statics.
        public static void LoadFirstScene(string name)
        {
            if (!HasScene(name)) throw new ArgumentException("Scene '" + name + "' is not registered.");
            LoadNow(name);
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var an = asm.GetName().Name;
                if (asm.IsDynamic || an.StartsWith("System") || an.StartsWith("Microsoft") || an.StartsWith("xunit")
                    || an.StartsWith("Newtonsoft") || an == "netstandard" || an == "mscorlib") continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                {
                    if (t == null || t.ContainsGenericParameters) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        // Only methods marked AfterSceneLoad are run, once, after the first scene
                        // has loaded. Methods marked for other load types, such as
                        // BeforeSceneLoad, are never called here, whereas Unity runs each of them
                        // at its own point during start-up.
                        if (a == null || a.loadType != RuntimeInitializeLoadType.AfterSceneLoad || m.GetParameters().Length != 0) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { LogException(e.InnerException ?? e, null, t.Name + "." + m.Name); }
                    }
                }
            }
        }

        // A prefab asset: the hierarchy leaves the scene (not found, sent nothing, kept across loads) and
        // Instantiate copies it active. Build it inactive so nothing in it wakes first.
        public static GameObject MakePrefab(GameObject root)
        {
            var all = new List<GameObject>();
            Gather(root, all);
            foreach (var g in all)
            {
                gameObjects.Remove(g);
                foreach (var c in g.components)
                    if (c is MonoBehaviour mb) { behaviours.Remove(mb); starting.Remove(mb); }
            }
            root.isAsset = true;
            root.selfActive = true;
            return root;
        }

        // One frame of 1/60 s.
        public static void Step()
        {
            InputFeed.BeginFrame();
            Time.Advance();
            RunStarts();
            Broadcast("Update", true);
            RunCoroutines();
            Broadcast("LateUpdate", true);
            // Physics is stepped once per frame, after LateUpdate, using the frame's delta time.
            // Unity instead simulates physics in its fixed-timestep loop before Update, which can
            // run several times or not at all in a frame.
            try { Physics.StepFrame(Time.deltaTime); }
            catch (Exception e) { LogException(e, null, "Physics.StepFrame"); }
            Broadcast("OnGUI", true);
            FlushDestroys();
            while (loads.Count > 0 && loads[0].allowSceneActivation)
            {
                var op = loads[0];
                loads.RemoveAt(0);
                LoadNow(op.sceneName);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 60.0 - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        // Drops the whole world: objects (with OnDisable/OnDestroy), loaded scene, time, input, physics, prefs cache.
        public static void Reset(int seed = 1)
        {
            loads.Clear();
            doomed.Clear();
            for (int pass = 0; pass < 3; pass++)
            {
                var roots = gameObjects.FindAll(g => !g.isDestroyed && g.transform.parent is null);
                if (roots.Count == 0) break;
                foreach (var r in roots) DestroyTree(r);
            }
            foreach (var g in gameObjects)
            {
                g.isDestroyed = true;
                foreach (var c in g.components) c.isDestroyed = true;
            }
            foreach (var c in coroutines) c.Stop();
            gameObjects.Clear();
            behaviours.Clear();
            starting.Clear();
            coroutines.Clear();
            doomed.Clear();
            loads.Clear();
            activeScene = "";
            QuitRequested = false;
            Object.nextId = 0;
            Time.Reset();
            Cursor.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            PlayerPrefs.DropCache();
            InputFeed.Reset();
            Physics.ResetStandIn();
            UnityEngine.Random.Seed(seed);
        }

        internal static void Write(string line)
        {
            var handler = Log;
            if (handler != null) handler(line);
            else Console.WriteLine(line);
        }

        internal static void LogException(Exception e, Object context, string where)
        {
            string who = context is null ? "" : context.GetType().Name + ".";
            Debug.LogError("Exception in " + who + where + ": " + e);
        }

        // Calls a public or private instance method by name with a matching parameter count; logs what it throws.
        internal static object Invoke(Object target, string message, params object[] args)
        {
            var type = target.GetType();
            var key = (type, message, args.Length);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = type; method == null && !Serialization.IsCoreBase(t); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == args.Length)
                        {
                            method = m;
                            break;
                        }
                methods[key] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e, target, message); }
            catch (ArgumentException e) { LogException(e, target, message); }
            return null;
        }

        // A message to one component: only a live Behaviour, or another component of an active object.
        internal static void Send(Component target, string message, params object[] args)
        {
            if (target is null || target.isDestroyed || target.owner is null) return;
            if (target is Behaviour b ? !b.isActiveAndEnabled : !target.owner.activeInHierarchy) return;
            Invoke(target, message, args);
        }

        internal static void Broadcast(string message, bool startedOnly)
        {
            foreach (var b in behaviours.ToArray())
                if (b.live && !b.isDestroyed && (b.started || !startedOnly)) Invoke(b, message);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16 && starting.Count > 0; pass++)
            {
                bool any = false;
                foreach (var b in starting.ToArray())
                {
                    if (b.isDestroyed) { starting.Remove(b); continue; }
                    if (!b.live) continue;
                    starting.Remove(b);
                    b.started = true;
                    any = true;
                    if (Invoke(b, "Start") is System.Collections.IEnumerator routine && b.live) b.StartCoroutine(routine);
                }
                if (!any) break;
            }
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.isDestroyed) c.Stop();
                else if (c.Ready()) c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines) if (ReferenceEquals(c.owner, owner)) c.Stop();
        }

        // A finished coroutine resumes the ones yielding on it at once.
        internal static void WakeWaiters(Coroutine finished)
        {
            foreach (var w in coroutines.ToArray())
                if (!w.done && ReferenceEquals(w.wait, finished)) w.Advance();
        }

        internal static void RefreshTree(GameObject g)
        {
            if (g.isDestroyed || g.constructing) return;
            foreach (var c in g.components.ToArray()) c.Refresh();
            var t = g.transform;
            var kids = new List<GameObject>();
            for (int i = 0; i < t.childCount; i++) kids.Add(t.GetChild(i).gameObject);
            foreach (var k in kids) RefreshTree(k);
        }

        internal static void QueueDestroy(Object o)
        {
            if (!(o is null) && !o.isDestroyed) doomed.Add(o);
        }

        static void FlushDestroys()
        {
            for (int guard = 0; guard < 64 && doomed.Count > 0; guard++)
            {
                var batch = doomed.ToArray();
                doomed.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            Sweep();
        }

        static void DestroyNow(Object o)
        {
            if (o.isDestroyed) return;
            switch (o)
            {
                case GameObject g:
                    DestroyTree(g);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed (" + t.name + ").");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) Farewell(mb);
                    c.isDestroyed = true;
                    c.owner?.components.Remove(c);
                    break;
                case ScriptableObject so:
                    Invoke(so, "OnDisable");
                    Invoke(so, "OnDestroy");
                    so.isDestroyed = true;
                    break;
                default:
                    o.isDestroyed = true;
                    break;
            }
        }

        static void Farewell(MonoBehaviour mb)
        {
            if (mb.live)
            {
                mb.live = false;
                Invoke(mb, "OnDisable");
            }
            if (mb.awoken) Invoke(mb, "OnDestroy");
            StopCoroutines(mb);
        }

        // A whole hierarchy: OnDisable for all, then OnDestroy for all, then detached and marked destroyed.
        static void DestroyTree(GameObject root)
        {
            var all = new List<GameObject>();
            Gather(root, all);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.live) { mb.live = false; Invoke(mb, "OnDisable"); }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.isDestroyed) Farewell(mb);
            foreach (var g in all) g.constructing = true;
            if (!(root.transform.parent is null)) root.transform.SetParent(null, false);
            foreach (var g in all)
            {
                foreach (var c in g.components) c.isDestroyed = true;
                g.isDestroyed = true;
            }
        }

        static void Gather(GameObject g, List<GameObject> all)
        {
            if (g.isDestroyed) return;
            all.Add(g);
            var t = g.transform;
            for (int i = 0; i < t.childCount; i++) Gather(t.GetChild(i).gameObject, all);
        }

        static void Sweep()
        {
            gameObjects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            starting.RemoveAll(b => b.isDestroyed);
            foreach (var c in coroutines) if (c.owner.isDestroyed) c.Stop();
            coroutines.RemoveAll(c => c.done);
        }

        // Queued by SceneManager; done at the end of the frame once activation is allowed.
        internal static AsyncOperation QueueLoad(string name)
        {
            var op = new AsyncOperation { sceneName = name };
            loads.Add(op);
            return op;
        }

        internal static void LoadNow(string name)
        {
            FlushDestroys();
            foreach (var g in gameObjects.ToArray())
                if (!g.isDestroyed && !g.dontDestroy && g.transform.parent is null) DestroyTree(g);
            Sweep();
            activeScene = name;
            try { scenes[name](); }
            catch (Exception e) { LogException(e, null, "scene set-up '" + name + "'"); }
        }
    }
}
