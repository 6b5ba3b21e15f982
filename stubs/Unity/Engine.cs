// Stand-in for Unity's player loop: the scene's objects, lifecycle calls found by reflection,
// Instantiate, end-of-frame Destroy and scene loads, coroutines, Invoke, and the frame step that
// the host (player/) and the tests drive. Callbacks from other threads are posted to the main thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new();
        internal static int BuildingAsset;
        static bool loadingScene;
        static readonly List<Object> toDestroy = new();
        static readonly List<Coroutine> coroutines = new();
        static readonly List<(MonoBehaviour target, string method, float at)> invokes = new();
        static readonly ConcurrentQueue<Action> posted = new();
        static readonly Dictionary<string, Action> scenes = new(StringComparer.Ordinal);
        static (string name, AsyncOperation op)? pendingScene;
        internal static string activeScene = "";
        internal static int frameCount;

        /// <summary>Registers the builder that creates a scene's objects (the host's part).</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static IReadOnlyList<string> SceneNames => scenes.Keys.ToList();
        public static IReadOnlyList<GameObject> Roots => roots.ToList();

        /// <summary>Runs an action on the main thread in the next frame (safe from any thread).</summary>
        public static void Post(Action action) => posted.Enqueue(action);

        // ---------------------------------------------------------------- lifecycle
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        internal static MethodInfo Method(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (m != null) break;
                }
                return methods[(type, name)] = m;
            }
        }

        internal static object Call(object target, string name)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            return null;
        }

        internal static void Report(Exception e) => Console.Error.WriteLine($"Exception: {e.GetType().Name}: {e.Message}\n{e.StackTrace}");

        internal static void Awaken(MonoBehaviour mb)
        {
            if (loadingScene) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabled && !mb.onEnabled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnabled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Awaken(mb); else Disable(mb);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            foreach (var g in Tree(go, true).ToList())
            {
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (now && g.activeInHierarchy) Awaken(mb);
                    else if (!now) Disable(mb);
                }
            }
        }

        internal static IEnumerable<GameObject> Tree(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            yield return go;
            foreach (var c in go.transform.children.ToList())
                foreach (var g in Tree(c.gameObject, includeInactive))
                    yield return g;
        }

        internal static IEnumerable<GameObject> ActiveObjects() => roots.ToList().SelectMany(r => Tree(r, false));

        internal static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            if (parts.Length == 1) return ActiveObjects().FirstOrDefault(g => g.name == name);
            var root = roots.FirstOrDefault(r => r.activeInHierarchy && r.name == parts[0]);
            var t = root?.transform.Find(string.Join("/", parts.Skip(1)));
            return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
        }

        // ---------------------------------------------------------------- Instantiate
        internal static bool NeedsRectTransform(Type t) =>
            typeof(EventSystems.UIBehaviour).IsAssignableFrom(t) || typeof(Canvas).IsAssignableFrom(t);

        internal static void EnsureRectTransform(GameObject go)
        {
            var old = go.transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rt.gameObject = go;
            rt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            foreach (var c in old.children) { c.parentT = rt; rt.children.Add(c); }
            go.components[0] = rt;
        }

        internal static T Instantiate<T>(T original, Transform parent, bool worldStays, (Vector3, Quaternion)? place) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) throw new ArgumentException($"Cannot instantiate {original.GetType().Name}");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var clone = CloneTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component oc && !(oc is Transform)) CopyFields(oc, (Component)pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, worldStays);
            else roots.Add(clone);
            if (place is var (pos, rot)) { clone.transform.position = pos; clone.transform.rotation = rot; }
            foreach (var g in Tree(clone, false).ToList())
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                    if (g.activeInHierarchy) Awaken(mb);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer };
            go.isAsset = false;
            go.activeSelfValue = src.activeSelfValue;
            if (src.transform is RectTransform srt)
            {
                EnsureRectTransform(go);
                var rt = (RectTransform)go.transform;
                rt.rect = srt.rect; rt.anchoredPosition = srt.anchoredPosition; rt.offsetMax = srt.offsetMax;
            }
            var t = go.transform;
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            map[src] = go;
            map[src.transform] = t;
            foreach (var c in src.components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentT = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serializable(f.FieldType))
                        yield return f;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // A type marked [Serializable] is copied here only when it is a class, so custom
            // [Serializable] structs are left out of Instantiate; Unity serializes such structs
            // too.
            return (t.IsValueType && t.Namespace == "UnityEngine") || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.IsClass);
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(Remap(e, map));
                    return nl;
                // An instance of a [Serializable] class, alone or inside an array or list, is
                // assigned by reference, so the clone shares it with the original; Unity's
                // Instantiate gives the clone its own copy of such plain serialized objects.
                default: return v;
            }
        }

        // ---------------------------------------------------------------- Destroy
        internal static void Destroy(Object obj)
        {
            if (obj != null) toDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
            if (obj is GameObject go)
            {
                var all = Tree(go, true).ToList();
                foreach (var g in all)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList()) Disable(mb);
                foreach (var g in all)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken) Call(mb, "OnDestroy");
                go.transform.parentT?.children.Remove(go.transform);
                roots.Remove(go);
                foreach (var g in all)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // ---------------------------------------------------------------- coroutines and Invoke
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner).ToList()) StopCoroutine(co);
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); StopCoroutine(co); return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { StopCoroutine(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                // A yielded value that is neither an IEnumerator nor a WaitForSeconds only waits
                // for the next frame, whatever its type; Unity gives its other yield instructions,
                // such as an AsyncOperation, their own wait.
                co.waitFor = y is WaitForSeconds w ? Time.time + w.seconds : y;
                co.frame = frameCount;
                return;
            }
        }

        static bool Ready(Coroutine co) => co.waitFor switch
        {
            float at => Time.time >= at - 1e-6f,
            _ => co.frame < frameCount,
        };

        internal static void Invoke(MonoBehaviour target, string method, float time) => invokes.Add((target, method, Time.time + time));
        internal static void CancelInvoke(MonoBehaviour target, string method) => invokes.RemoveAll(i => i.target == target && i.method == method);

        // ---------------------------------------------------------------- scenes and quit
        internal static AsyncOperation LoadScene(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            pendingScene = (name, op);
            return op;
        }

        /// <summary>Loads a scene at once (the host's start and the tests use it).</summary>
        public static void LoadSceneNow(string name)
        {
            var op = LoadScene(name);
            if (op != null) FinishSceneLoad();
        }

        static void FinishSceneLoad()
        {
            var (name, op) = pendingScene.Value;
            pendingScene = null;
            foreach (var r in roots.ToList())
                if (!r.dontDestroy) DestroyNow(r);
            activeScene = name;
            loadingScene = true;
            try { scenes[name](); }
            catch (Exception e) { Report(e); }
            finally { loadingScene = false; }
            foreach (var r in roots.ToList())
                foreach (var g in Tree(r, false).ToList())
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                        if (g.activeInHierarchy) Awaken(mb);
            op.Complete();
        }

        public static bool QuitRequested { get; private set; }

        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (var g in roots.ToList().SelectMany(r => Tree(r, true)).ToList())
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                    if (mb.awoken) Call(mb, "OnApplicationQuit");
        }

        // ---------------------------------------------------------------- the frame
        /// <summary>Runs one frame that lasts dt seconds.</summary>
        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            frameCount++;
            Input.BeginFrame();
            while (posted.TryDequeue(out var action))
            {
                try { action(); } catch (Exception e) { Report(e); }
            }
            var all = ActiveObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in all)
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled) { mb.started = true; Call(mb, "Start"); }
            // FixedUpdate runs exactly once per frame here, before Update and whatever dt is;
            // Unity runs it zero or more times per frame on its fixed timestep, 0.02 s by default.
            foreach (var mb in all)
                if (!mb.destroyed && mb.isActiveAndEnabled) Call(mb, "FixedUpdate");
            foreach (var mb in all)
                if (!mb.destroyed && mb.isActiveAndEnabled && mb.started) Call(mb, "Update");
            // No LateUpdate pass follows Update in this stub, while Unity calls LateUpdate on each
            // active, enabled script after all Update calls of the frame.
            foreach (var inv in invokes.ToList())
            {
                if (Time.time < inv.at - 1e-6f) continue;
                invokes.Remove(inv);
                if (inv.target == null) continue;
                var m = inv.target.GetType().GetMethod(inv.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A method name that doesn't resolve is skipped without any message here; Unity
                // logs an error for it.
                try { m?.Invoke(inv.target, null); } catch (TargetInvocationException e) { Report(e.InnerException); }
            }
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { StopCoroutine(co); continue; }
                if (Ready(co)) Advance(co);
            }
            DG.Tweening.DOTween.Update(dt);
            foreach (var d in toDestroy.ToList())
            {
                toDestroy.Remove(d);
                DestroyNow(d);
            }
            if (pendingScene != null) FinishSceneLoad();
        }

        /// <summary>Runs the given number of frames of dt seconds each.</summary>
        public static void Step(int frames, float dt = 1 / 60f)
        {
            for (int i = 0; i < frames; i++) Frame(dt);
        }

        /// <summary>Runs the frames of the given seconds of game time.</summary>
        public static void StepSeconds(float seconds, float dt = 1 / 60f) => Step((int)MathF.Ceiling(seconds / dt - 1e-4f), dt);

        /// <summary>
        /// Runs frames of dt seconds, each also waiting dt of real time so that network replies keep
        /// pace, until the condition holds; false when timeout seconds pass first.
        /// </summary>
        public static bool StepUntil(Func<bool> condition, float timeout = 10, float dt = 1 / 60f)
        {
            var end = DateTime.UtcNow.AddSeconds(timeout);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Frame(dt);
                Thread.Sleep((int)(dt * 1000));
            }
            return true;
        }
    }
}
