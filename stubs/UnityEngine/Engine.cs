// Stands in for Unity's player loop: the registry of live GameObjects, the frame loop (Start, Update,
// coroutines, Invoke, LateUpdate, end of frame, deferred Destroy, scene loads), the message calls found by
// reflection on the game's MonoBehaviours (private too), activation (Awake/OnEnable/OnDisable) and Destroy.
// Internal; the host program drives it through StandIn.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static partial class Engine
    {
        internal static int assetMode, batch;
        static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<(AsyncOperation op, Func<bool> ready, System.Threading.Tasks.Task work)> pendingOps = new List<(AsyncOperation, Func<bool>, System.Threading.Tasks.Task)>();
        class InvokeEntry { public MonoBehaviour mb; public string name; public float at, rate; public bool done; }
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        // ---- registry ----
        internal static void Register(GameObject g)
        {
            if (g.isAsset) return;
            g.sceneHandle = SceneManager.CreatingHandle;
            all.Add(g);
        }
        internal static GameObject[] Live() => all.ToArray();
        internal static IEnumerable<GameObject> Roots() => all.Where(g => g.transform.parentT == null).ToArray();
        internal static int RootIndex(GameObject g) => Roots().Where(r => r.sceneHandle == g.sceneHandle).ToList().IndexOf(g);
        internal static void SetRootIndex(GameObject g, int index)
        {
            if (g.isAsset) return;
            var roots = Roots().Where(r => r.sceneHandle == g.sceneHandle && r != g).ToList();
            all.Remove(g);
            if (index >= roots.Count) all.Add(g);
            else all.Insert(all.IndexOf(roots[Math.Max(0, index)]), g);
        }
        internal static void MoveRootToEnd(GameObject g) { if (!g.isAsset && all.Remove(g)) all.Add(g); }
        internal static void SetScene(GameObject g, int handle) { foreach (var s in Subtree(g)) s.sceneHandle = handle; }
        internal static List<GameObject> Subtree(GameObject g)
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.go); foreach (var c in t.children.ToArray()) Walk(c); }
            Walk(g.transform);
            return list;
        }
        static bool ActiveForSearch(GameObject g)
        {
            for (var t = g.transform; t != null; t = t.parentT) if (!t.go.selfActive) return false;
            return !g.destroyed;
        }
        internal static IEnumerable<Component> InChildren(GameObject g, Type type, bool includeInactive)
        {
            foreach (var s in Subtree(g))
                if (includeInactive || ActiveForSearch(s))
                    foreach (var c in s.comps.ToArray())
                        if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
        }
        internal static IEnumerable<Component> InParent(GameObject g, Type type, bool includeInactive)
        {
            for (var t = g.transform; t != null; t = t.parentT)
                if (includeInactive || ActiveForSearch(t.go))
                    foreach (var c in t.go.comps.ToArray())
                        if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
        }
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var g in Live())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.comps.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
        static Type[] gameTypes;
        static int assemblyCount;
        // The types of the stand-ins and of the assemblies built on them (the game's own classes).
        internal static Type[] GameTypes()
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            if (gameTypes != null && asms.Length == assemblyCount) return gameTypes;
            assemblyCount = asms.Length;
            typesByName.Clear();
            var stubs = typeof(Object).Assembly;
            return gameTypes = asms.Where(a => a == stubs || !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name)).SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
            }).ToArray();
        }
        internal static Type FindType(string name, Type baseType)
        {
            var types = GameTypes();
            string key = baseType.FullName + ":" + name;
            if (typesByName.TryGetValue(key, out var t)) return t;
            t = types.FirstOrDefault(x => (x.Name == name || x.FullName == name) && baseType.IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition);
            return typesByName[key] = t;
        }

        // ---- message calls by reflection ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Method(Type type, string name, bool oneArgOk)
        {
            if (methods.TryGetValue((type, name + oneArgOk), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition && (x.GetParameters().Length == 0 || (oneArgOk && x.GetParameters().Length == 1)))
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            return methods[(type, name + oneArgOk)] = m;
        }
        internal static object Call(Object target, string name)
        {
            var m = Method(target.GetType(), name, false);
            if (m == null) return null;
            var r = Invoke(m, target, null);
            // Any message whose method returns an IEnumerator is run as a coroutine here, Awake
            // and Update included. Unity runs only some messages, such as Start, as coroutines.
            if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            return r;
        }
        internal static bool HasMethod(Object target, string name, bool oneArgOk = true) => Method(target.GetType(), name, oneArgOk) != null;
        internal static object CallNamed(Object target, string name, object value)
        {
            var m = Method(target.GetType(), name, true);
            if (m == null) return null;
            var args = m.GetParameters().Length == 1 ? new[] { value } : null;
            return Invoke(m, target, args);
        }
        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            catch (ArgumentException e) { Debug.LogException(e); return null; }
        }

        // ---- components and activation ----
        internal static Component AddComponent(GameObject g, Type type)
        {
            if (g.destroyed) return null;
            if (type == typeof(Transform)) return g.transform;
            if (type == typeof(RectTransform)) return ToRect(g);
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: '" + type.Name + "' can't be added (abstract or not a component)");
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && g.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + g.objName + " because such a component is already added");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && g.GetComponent(req) == null && !req.IsAbstract) AddComponent(g, req);
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.go = g;
            try { type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            g.comps.Add(c);
            if (c is Behaviour b && batch == 0 && g.activeInHierarchy) ActivateOne(b);
            return c;
        }
        static RectTransform ToRect(GameObject g)
        {
            if (g.transform is RectTransform r) return r;
            var old = g.transform;
            var rt = (RectTransform)RuntimeHelpers.GetUninitializedObject(typeof(RectTransform));
            typeof(RectTransform).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(rt, null);
            rt.go = g;
            rt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            foreach (var c in old.children) { c.parentT = rt; rt.children.Add(c); }
            rt.lr = old.lr; rt.ls = old.ls; rt.localPosition = old.lp;
            g.comps[0] = rt;
            old.destroyed = true;
            return rt;
        }
        static void ActivateOne(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; if (b is MonoBehaviour) Call(b, "Awake"); }
            if (b.enabledFlag && !b.onEnableCalled && !b.destroyed && b.go.activeInHierarchy)
            {
                b.onEnableCalled = true;
                if (b is MonoBehaviour) Call(b, "OnEnable");
            }
        }
        internal static void Activate(GameObject g)
        {
            if (batch > 0) return;
            void Walk(Transform t)
            {
                if (t.destroyed || !t.go.activeInHierarchy) return;
                foreach (var c in t.go.comps.ToArray())
                {
                    if (!t.go.activeInHierarchy) return;
                    if (c is Behaviour b && !b.destroyed) ActivateOne(b);
                }
                foreach (var ch in t.children.ToArray()) Walk(ch);
            }
            Walk(g.transform);
        }
        internal static void Deactivate(GameObject g)
        {
            foreach (var s in Subtree(g))
                foreach (var c in s.comps.ToArray())
                    if (c is Behaviour b)
                    {
                        if (b.onEnableCalled) { b.onEnableCalled = false; if (b is MonoBehaviour) Call(b, "OnDisable"); }
                        if (b is MonoBehaviour mb) StopCoroutines(mb, x => true);
                    }
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object o, float t) => destroyQueue.Add((o, Time.time + t));
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.isAsset) { foreach (var s in Subtree(g)) { s.destroyed = true; foreach (var c in s.comps) c.destroyed = true; } return; }
                if (g.dying) return;
                var sub = Subtree(g);
                foreach (var s in sub) s.dying = true;
                Deactivate(g);
                foreach (var s in sub)
                    foreach (var c in s.comps.ToArray())
                        if (c is MonoBehaviour b && b.awoken && !b.destroyed) Call(b, "OnDestroy");
                foreach (var s in sub)
                {
                    foreach (var c in s.comps) { c.destroyed = true; if (c is MonoBehaviour mb) Forget(mb); }
                    s.destroyed = true;
                    all.Remove(s);
                }
                g.transform.parentT?.children.Remove(g.transform);
                return;
            }
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (o is Component comp)
            {
                if (comp is Behaviour b)
                {
                    if (b.onEnableCalled) { b.onEnableCalled = false; if (b is MonoBehaviour) Call(b, "OnDisable"); }
                    if (b is MonoBehaviour mb && b.awoken) { Call(b, "OnDestroy"); Forget(mb); }
                }
                comp.destroyed = true;
                comp.go?.comps.Remove(comp);
                return;
            }
            if (o is ScriptableObject) Call(o, "OnDestroy");
            o.destroyed = true;
        }
        static void Forget(MonoBehaviour mb)
        {
            StopCoroutines(mb, x => true);
            foreach (var i in invokes) if (i.mb == mb) i.done = true;
        }
        internal static void DontDestroy(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            if (Object.IsNull(g)) return;
            if (g.transform.parentT != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            SetScene(g, SceneManager.DontDestroyHandle);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.destroyed || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }
        static void Step(Coroutine c)
        {
            c.waitFor = null; c.atEndOfFrame = false; c.lastStep = Time.frameCount;
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator e2) { c.stack.Push(e2); continue; }
                c.waitFor = y;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                c.atEndOfFrame = y is WaitForEndOfFrame;
                return;
            }
        }
        static bool Ready(Coroutine c)
        {
            switch (c.waitFor)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case Coroutine o: return o.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }
        static void RunCoroutines(bool endOfFrame, int frame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.atEndOfFrame != endOfFrame || (!endOfFrame && c.lastStep == frame)) continue;
                if (Object.IsNull(c.owner)) { c.done = true; continue; }
                if (Ready(c)) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }
        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (c.owner == (object)mb && !c.done && which(c)) c.done = true;
        }

        // ---- invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
            => invokes.Add(new InvokeEntry { mb = mb, name = name, at = Time.time + time, rate = rate });
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var i in invokes) if (i.mb == (object)mb && (name == null || i.name == name)) i.done = true;
        }
        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.done || Time.time < i.at) continue;
                if (Object.IsNull(i.mb)) { i.done = true; continue; }
                if (i.rate > 0) i.at += i.rate; else i.done = true;
                // CallNamed also accepts a method with one parameter and passes it null. Unity's
                // Invoke calls only methods without parameters.
                var r = CallNamed(i.mb, i.name, null);
                if (r is IEnumerator e && i.mb.go.activeInHierarchy) StartCoroutine(i.mb, e);
            }
            invokes.RemoveAll(i => i.done);
        }

        // ---- async operations completed on the frame loop ----
        // work: a background task (an HTTP request) that the frame waits for, at most the frame's own length
        // in real time, so that game time doesn't run ahead of the network.
        internal static void AddPending(AsyncOperation op, Func<bool> ready, System.Threading.Tasks.Task work = null) => pendingOps.Add((op, ready, work));
        internal static bool AwaitRequests(double maxSeconds)
        {
            var working = pendingOps.Where(p => p.work != null && !p.work.IsCompleted).Select(p => p.work).ToArray();
            return working.Length == 0 || System.Threading.Tasks.Task.WaitAll(working, TimeSpan.FromSeconds(maxSeconds));
        }
        static void PollOps(float dt)
        {
            var working = pendingOps.Where(p => p.work != null && !p.work.IsCompleted).Select(p => p.work).ToArray();
            // The frame blocks in real time until one pending task completes or dt seconds pass,
            // with the wait capped at 0.1 s and never negative. For example, a dt of 0.25 waits at
            // most 0.1 s. Unity's frame loop never waits for a web request.
            if (working.Length > 0) System.Threading.Tasks.Task.WaitAny(working, TimeSpan.FromSeconds(Math.Min(Math.Max(dt, 0f), 0.1f)));
            foreach (var p in pendingOps.ToArray())
            {
                bool ready;
                try { ready = p.ready(); } catch (Exception e) { Debug.LogException(e); ready = true; }
                if (!ready) continue;
                pendingOps.Remove(p);
                try { p.op.Finish(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Broadcast(string name, object arg)
        {
            foreach (var b in all.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.comps.ToArray()).OfType<MonoBehaviour>())
                if (!b.destroyed && HasMethod(b, name)) CallNamed(b, name, arg);
        }
        static bool initDone, afterInitDone;
        internal static void RunInitializeOnLoad(bool afterScene)
        {
            if (afterScene ? afterInitDone : initDone) return;
            if (afterScene) afterInitDone = true; else initDone = true;
            // The player's runtime has the Windows code pages (GameUtil's 1252); .NET has them from this provider.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            foreach (var t in GameTypes())
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a == null || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                    // Every load type other than AfterSceneLoad runs in the pass before the scene,
                    // in the order the types and methods are found. Unity runs
                    // SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen and
                    // BeforeSceneLoad as separate stages in that order.
                    if ((a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterScene) Invoke(m, null, null);
                }
        }

        static void FlushDestroys()
        {
            foreach (var d in destroyQueue.ToArray())
                if (Time.time >= d.at) { destroyQueue.Remove(d); if (!Object.IsNull(d.obj)) DestroyNow(d.obj); }
        }

        // ---- the frame ----
        static bool inFrame;
        internal static void RunFrame(float dt)
        {
            if (inFrame) return;
            inFrame = true;
            try
            {
                // What a host command destroyed between frames (a touch, which Unity handles inside a frame) is gone
                // at that frame's end, before the next frame's Updates.
                FlushDestroys();
                Time.unscaledDeltaValue = dt;
                Time.unscaledValue += dt;
                Time.deltaValue = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
                Time.timeValue += Time.deltaValue;
                int frame = ++Time.frameCount;
                PollOps(dt);
                var behaviours = all.ToArray().SelectMany(g => g.comps.ToArray()).OfType<MonoBehaviour>().ToArray();
                foreach (var b in behaviours)
                    if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
                foreach (var b in behaviours)
                    if (b.started && b.isActiveAndEnabled) Call(b, "Update");
                RunInvokes();
                Animator.RaiseEvents();
                RunCoroutines(false, frame);
                foreach (var b in behaviours)
                    if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
                RunCoroutines(true, frame);
                FlushDestroys();
                SceneManager.ProcessPending();
            }
            finally { inFrame = false; }
        }
    }
}
