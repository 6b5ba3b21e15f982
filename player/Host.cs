using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Plays the host's part: loads the first scene, runs frames in real time (about 60 a second)
    /// and carries out the commands read from input, one a line, until quit or the end of input.
    /// </summary>
    public static class Host
    {
        public static void Run(string scene, TextReader input)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = input.ReadLine()) != null) lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            Engine.LoadSceneNow(scene);
            var clock = Stopwatch.StartNew();
            double last = 0, waitUntil = 0;
            var releases = new List<(KeyCode key, double at)>();
            while (!Engine.QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                while (now >= waitUntil && lines.TryTake(out var line))
                {
                    var wait = Execute(line.Trim(), now, releases);
                    if (wait < 0) { Application.Quit(); break; }
                    if (wait > 0) { waitUntil = now + wait; break; }
                }
                if (Engine.QuitRequested) break;
                if (lines.IsCompleted && lines.Count == 0 && now >= waitUntil && releases.Count == 0) { Application.Quit(); break; }
                Engine.Frame((float)(now - last));
                last = now;
                foreach (var r in releases.Where(r => clock.Elapsed.TotalSeconds >= r.at).ToList())
                {
                    Input.SetKey(r.key, false);
                    releases.Remove(r);
                }
                double rest = 1 / 60.0 - (clock.Elapsed.TotalSeconds - now);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }

        /// <summary>Carries out one command; gives the seconds to wait, or -1 to quit.</summary>
        static double Execute(string line, double now, List<(KeyCode, double)> releases)
        {
            if (line.Length == 0 || line.StartsWith("#")) return 0;
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => parts.Length > i ? parts[i] : null;
            try
            {
                switch (parts[0])
                {
                    case "quit": return -1;
                    case "wait": return double.Parse(Arg(1), CultureInfo.InvariantCulture);
                    case "click":
                        var go = Resolve(Arg(1));
                        if (go.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = true;
                        else go.GetComponent<Button>().onClick.Invoke();
                        break;
                    case "hover":
                        foreach (var h in Resolve(Arg(1)).GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData());
                        break;
                    case "leave":
                        foreach (var h in Resolve(Arg(1)).GetComponents<IPointerExitHandler>()) h.OnPointerExit(new PointerEventData());
                        break;
                    case "type":
                        Resolve(Arg(1)).GetComponent<TMP_InputField>().text = Arg(2) ?? "";
                        break;
                    case "choose":
                        Resolve(Arg(1)).GetComponent<TMP_Dropdown>().value = int.Parse(Arg(2));
                        break;
                    case "key":
                        var key = Enum.Parse<KeyCode>(Arg(1), true);
                        Input.SetKey(key, true);
                        releases.Add((key, now + (Arg(2) == null ? 0 : double.Parse(Arg(2), CultureInfo.InvariantCulture))));
                        break;
                    case "scroll": Input.Scroll(float.Parse(Arg(1), CultureInfo.InvariantCulture)); break;
                    case "mouse": Input.PressMouse(int.Parse(Arg(1))); break;
                    case "menu":
                        var name = line.Substring(line.IndexOf(Arg(1)) + Arg(1).Length).Trim();
                        foreach (var c in Resolve(Arg(1)).GetComponents<MonoBehaviour>())
                        foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            if (m.GetCustomAttribute<ContextMenu>()?.menuItem == name) m.Invoke(c, null);
                        break;
                    case "show": Console.Write(Show(Arg(1))); break;
                    default: Console.Error.WriteLine($"unknown command: {line}"); break;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{line}: {(e is TargetInvocationException t ? t.InnerException : e).Message}");
            }
            return 0;
        }

        static T[] GetComponents<T>(this GameObject go) => go.GetComponentsInChildren<T>(true).Where(c => (c as Component).gameObject == go).ToArray();

        /// <summary>Names joined by / from a root object; Name[2] is the third child of that name.</summary>
        public static GameObject Resolve(string path)
        {
            IEnumerable<Transform> level = Engine.Roots.Select(g => g.transform);
            Transform found = null;
            foreach (var part in path.Split('/'))
            {
                var name = part; int index = 0;
                int b = part.IndexOf('[');
                if (b > 0) { name = part.Substring(0, b); index = int.Parse(part.Substring(b + 1).TrimEnd(']')); }
                found = level.Where(t => t.name == name).Skip(index).FirstOrDefault()
                    ?? throw new ArgumentException($"no object {part} in {path}");
                level = Enumerable.Range(0, found.childCount).Select(found.GetChild);
            }
            return found.gameObject;
        }

        /// <summary>The active hierarchy under path (all roots without one), one object a line.</summary>
        public static string Show(string path)
        {
            var sb = new StringBuilder();
            void Walk(Transform t, int depth)
            {
                if (!t.gameObject.activeInHierarchy) return;
                sb.Append(new string(' ', depth * 2)).Append(t.name);
                var go = t.gameObject;
                if (go.GetComponent<TMP_Text>() is TMP_Text text && text.text.Length > 0) sb.Append($" \"{text.text}\"");
                if (go.GetComponent<TMP_InputField>() is TMP_InputField input) sb.Append($" [input \"{input.text}\"]");
                if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown drop)
                    sb.Append($" [dropdown {drop.value} \"{(drop.value < drop.options.Count ? drop.options[drop.value].text : "")}\"]");
                sb.AppendLine();
                for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), depth + 1);
            }
            if (path == null) foreach (var r in Engine.Roots) Walk(r.transform, 0);
            else Walk(Resolve(path).transform, 0);
            return sb.ToString();
        }
    }
}
