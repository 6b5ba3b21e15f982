// Stand-in for Unity's runtime services: Time, Input (fed by the host), Application, Debug,
// Resources (prefabs and placeholders read from Assets/Resources/<path>.json) and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        A = 97, D = 100, R = 114, S = 115, W = 119,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new(), pressed = new(), down = new();
        static readonly HashSet<int> mousePressed = new(), mouseDown = new();
        static float scrollPending;

        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);

        /// <summary>
        /// This returns -1, 0 or 1 at once, whereas Unity's default axes ramp toward those values
        /// according to their gravity and sensitivity settings.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A),
            "Vertical" => Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S),
            _ => throw new ArgumentException($"Input Axis {axisName} is not setup."),
        };

        static float Axis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;

        /// <summary>The host's part: a key goes down (it is down on the next frame) or up.</summary>
        public static void SetKey(KeyCode key, bool isDown)
        {
            lock (held)
            {
                if (isDown) { if (held.Add(key)) pressed.Add(key); }
                else held.Remove(key);
            }
        }

        public static void Scroll(float dy) { lock (held) scrollPending += dy; }
        public static void PressMouse(int button) { lock (held) mousePressed.Add(button); }

        internal static void BeginFrame()
        {
            lock (held)
            {
                down.Clear(); down.UnionWith(pressed); pressed.Clear();
                mouseDown.Clear(); mouseDown.UnionWith(mousePressed); mousePressed.Clear();
                mouseScrollDelta = new Vector2(0, scrollPending); scrollPending = 0;
            }
        }
    }

    public static class Application
    {
        static string dataPathValue;
        public static string dataPath
        {
            get => dataPathValue ??= Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
            // Unity's dataPath is read-only, but this stub lets the host set it.
            set => dataPathValue = value;
        }
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static void Quit() => Engine.Quit();
    }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
        static void Write(string kind, object m) { if (unityLogger.logEnabled) Console.Error.WriteLine($"[{kind}] {m}"); }
        public static void Log(object message) => Write("Log", message);
        public static void LogError(object message) => Write("Error", message);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new();
        static readonly Dictionary<string, Type> types = new();

        /// <summary>The project's Assets/Resources folder: the working directory's, else the program's.</summary>
        public static string Root { get; set; } = new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }
            .Select(d => Path.Combine(d, "Assets", "Resources")).FirstOrDefault(Directory.Exists) ?? "Assets/Resources";

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            var key = path.ToLowerInvariant() + "|" + (type == typeof(GameObject) ? "go" : "asset");
            if (loaded.TryGetValue(key, out var o)) return type.IsInstanceOfType(o) ? o : null;
            var file = FindFile(Root, path + ".json");
            if (file == null) return null;
            if (type == typeof(GameObject))
            {
                Engine.BuildingAsset++;
                try { o = BuildPrefab(JObject.Parse(File.ReadAllText(file)), Path.GetFileNameWithoutExtension(file)); }
                finally { Engine.BuildingAsset--; }
            }
            else
            {
                // Non-prefab assets are empty instances that carry only a name, made through a
                // non-public constructor, and nothing is read from the file's content.
                o = (Object)Activator.CreateInstance(type, true);
                o.name = Path.GetFileNameWithoutExtension(file);
            }
            return loaded[key] = o;
        }

        /// <summary>
        /// This completes at once and frees nothing: the loaded cache keeps every asset for the
        /// rest of the process, where Unity unloads assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static string FindFile(string root, string rel)
        {
            var dir = root;
            var parts = rel.Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(dir)) return null;
                var entries = i == parts.Length - 1 ? Directory.GetFiles(dir) : Directory.GetDirectories(dir);
                dir = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }

        static Type ComponentType(string name)
        {
            lock (types)
            {
                if (types.TryGetValue(name, out var t)) return t;
                t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
                    .FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                return types[name] = t ?? throw new InvalidOperationException($"No component type {name}");
            }
        }

        /// <summary>Builds a prefab from its JSON: name, active, tag, layer, components, children.</summary>
        static GameObject BuildPrefab(JObject json, string defaultName)
        {
            var fields = new List<(Component, JObject)>();
            var root = Node(json, defaultName, fields);
            foreach (var (c, j) in fields)
                foreach (var p in j.Properties().Where(p => p.Name != "type"))
                {
                    var t = c.GetType();
                    FieldInfo f = null; PropertyInfo pr = null;
                    for (var bt = t; bt != null && f == null && pr == null; bt = bt.BaseType)
                    {
                        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                        f = bt.GetField(p.Name, all);
                        pr = f == null ? bt.GetProperty(p.Name, all) : null;
                    }
                    var ft = f?.FieldType ?? pr?.PropertyType ?? throw new InvalidOperationException($"{t.Name} has no member {p.Name}");
                    var v = Convert(p.Value, ft, root);
                    if (f != null) f.SetValue(c, v); else pr.SetValue(c, v);
                }
            return root;
        }

        static GameObject Node(JObject j, string defaultName, List<(Component, JObject)> fields)
        {
            var go = new GameObject((string)j["name"] ?? defaultName)
            {
                tag = (string)j["tag"] ?? "Untagged",
                layer = (int?)j["layer"] ?? 0,
            };
            go.activeSelfValue = (bool?)j["active"] ?? true;
            foreach (JObject c in (j["children"] as JArray ?? new JArray()))
                Node(c, "GameObject", fields).transform.SetParent(go.transform, false);
            foreach (JObject c in (j["components"] as JArray ?? new JArray()))
            {
                var type = ComponentType((string)c["type"]);
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    if (type == typeof(RectTransform)) Engine.EnsureRectTransform(go);
                    fields.Add((go.transform, c));
                }
                else fields.Add((go.AddComponent(type), c));
            }
            return go;
        }

        static object Convert(JToken v, Type t, GameObject root)
        {
            if (v.Type == JTokenType.String && (string)v is var s && (s.StartsWith("@") || s.StartsWith("res:")))
            {
                if (s.StartsWith("res:")) return Load(s.Substring(4), t);
                var go = s == "@" ? root : root.transform.Find(s.Substring(1))?.gameObject
                    ?? throw new InvalidOperationException($"No object at {s} in {root.name}");
                if (t == typeof(GameObject)) return go;
                if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
                return go.GetComponent(t);
            }
            if (v is JArray arr && (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = arr.Select(e => Convert(e, et, root)).ToList();
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var i in items) l.Add(i);
                return l;
            }
            return v.ToObject(t);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(Engine.SceneNames[sceneBuildIndex]);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.LoadScene(sceneName);
    }
}
