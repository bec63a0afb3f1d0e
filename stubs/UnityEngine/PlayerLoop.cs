// Stands in for the Unity engine: the player loop and its console (the host's screen, touch and keys).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Runs frames, and between them does the typed lines of a console: click, type, drag, key, frames, wait, screen, quit.</summary>
    public static class PlayerLoop
    {
        internal static bool quitRequested;
        static bool quitSent;
        static bool paced;

        /// <summary>True once Application.Quit or the console's quit has been asked for.</summary>
        public static bool QuitRequested => quitRequested;

        /// <summary>One frame: the clock, scene loads, Start/Update/coroutines/LateUpdate, end of frame and destroys.</summary>
        public static void RunFrame()
        {
            Time.Advance();
            SceneManagement.SceneManager.Update();
            World.Frame();
            Input.EndFrame();
        }

        public static void RunFrames(int count)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (var i = 0; i < count && !quitRequested; i++)
            {
                RunFrame();
                // The console runs frames at a device's pace, so what the game waits for outside (the server) comes in time.
                var ahead = (i + 1) * Time.FrameLength * 1000f - clock.ElapsedMilliseconds;
                if (paced && ahead > 0f)
                    System.Threading.Thread.Sleep((int)ahead);
            }
        }

        /// <summary>Does each line of input until quit or the end of input, then sends the quit messages.</summary>
        public static void Run(TextReader input)
        {
            paced = true;
            string line;
            while (!quitRequested && (line = input.ReadLine()) != null)
            {
                try
                {
                    var why = Execute(line);
                    if (why != null)
                        Console.Out.WriteLine(why);
                }
                catch (Exception e)
                {
                    // As in Unity, an exception that nothing catches is logged with its stack and the run goes on.
                    Debug.LogException(e);
                }
            }
            Quit();
        }

        /// <summary>Sends OnApplicationQuit to all behaviours and raises Application.quitting, once.</summary>
        public static void Quit()
        {
            if (quitSent)
                return;
            quitSent = true;
            quitRequested = true;
            World.SendToAll("OnApplicationQuit");
            Application.RaiseQuitting();
        }

        /// <summary>Does one console line; null when done, else why it could not be done.</summary>
        public static string Execute(string line)
        {
            var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
                return null;
            var args = parts.Skip(1).ToArray();
            switch (parts[0].ToLowerInvariant())
            {
                case "click":
                    return args.Length >= 1 ? Click(string.Join(" ", args)) : "usage: click PATH";
                case "type":
                    if (args.Length < 2)
                        return "usage: type PATH TEXT";
                    var rest = line.Trim().Substring(parts[0].Length).TrimStart();
                    return Type(args[0], rest.Substring(args[0].Length).Trim());
                case "drag":
                    return args.Length >= 3 && TryFloat(args[args.Length - 2], out var dx) && TryFloat(args[args.Length - 1], out var dy)
                        ? Drag(string.Join(" ", args, 0, args.Length - 2), new Vector2(dx, dy))
                        : "usage: drag PATH DX DY";
                case "key":
                    return args.Length == 1 ? Key(args[0]) : "usage: key NAME";
                case "frames":
                    if (args.Length != 1 || !int.TryParse(args[0], out var n) || n < 0)
                        return "usage: frames N";
                    RunFrames(n);
                    return null;
                case "wait":
                    if (args.Length != 1 || !TryFloat(args[0], out var seconds) || seconds < 0f)
                        return "usage: wait SECONDS";
                    RunFrames(Mathf.CeilToInt(seconds / Time.FrameLength - 0.001f));
                    return null;
                case "screen":
                    Console.Out.Write(Screenshot());
                    return null;
                case "quit":
                    Quit();
                    return null;
                default:
                    return $"unknown command '{parts[0]}' (click, type, drag, key, frames, wait, screen, quit)";
            }
        }

        static bool TryFloat(string s, out float f) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);

        /// <summary>
        /// The active object at a path from a scene root ("UIRoot/Canvas/OkButton"), or null. "Name#n" is the n-th
        /// active one of that name among its siblings ("Item(Clone)#2"); a name alone is the first.
        /// </summary>
        public static GameObject FindActive(string path)
        {
            var names = path.Trim('/').Split('/');
            var at = Nth(World.roots.Select(r => r.transform), names[0]);
            for (var i = 1; at != null && i < names.Length; i++)
                at = Nth(at.children, names[i]);
            return at?.gameObject;
        }

        static Transform Nth(System.Collections.Generic.IEnumerable<Transform> among, string name)
        {
            var n = 1;
            var hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var k) && k > 0)
            {
                name = name.Substring(0, hash);
                n = k;
            }
            return among.Where(t => t.name == name && t.gameObject.activeInHierarchy).Skip(n - 1).FirstOrDefault();
        }

        /// <summary>Where an object is on the screen: canvases are in screen pixels, other objects go through the main camera.</summary>
        public static Vector2 ScreenPoint(GameObject go)
        {
            if (go.transform is RectTransform rt)
                return rt.TransformPoint(rt.rect.center);
            var cam = Camera.main;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(go.transform.position) : (Vector2)go.transform.position;
        }

        static string Click(string path)
        {
            var go = FindActive(path);
            if (go == null)
                return $"click: no active object at '{path}'";
            var p = ScreenPoint(go);
            Press(p, TouchPhase.Began, true);
            var why = PointerInput.Click(go);
            Press(p, TouchPhase.Ended, false);
            return why == null ? null : "click: " + why;
        }

        /// <summary>Clicks the field at the path, as a finger does to focus it, then types the text into it.</summary>
        static string Type(string path, string text)
        {
            var field = FindActive(path)?.GetComponent<UI.InputField>();
            if (field == null)
                return $"type: no active input field at '{path}'";
            var why = Click(path);
            if (why != null)
                return "type: " + why;
            if (!field.Type(text))
                return "type: the field did not take the focus";
            RunFrame();
            return null;
        }

        static string Drag(string path, Vector2 delta)
        {
            var go = FindActive(path);
            if (go == null)
                return $"drag: no active object at '{path}'";
            var p = ScreenPoint(go);
            Press(p, TouchPhase.Began, true);
            var why = PointerInput.Drag(go, delta, at =>
            {
                Input.SetTouch(at, TouchPhase.Moved);
                RunFrame();
            });
            Press(p + delta, TouchPhase.Ended, false);
            return why == null ? null : "drag: " + why;
        }

        static void Press(Vector2 p, TouchPhase phase, bool down)
        {
            Input.SetTouch(p, phase);
            Input.SetKey(KeyCode.Mouse0, down);
            RunFrame();
        }

        static string Key(string name)
        {
            if (!Enum.TryParse<KeyCode>(name, true, out var key) || int.TryParse(name, out _))
                return $"key: no key named '{name}'";
            Input.SetKey(key, true);
            RunFrame();
            Input.SetKey(key, false);
            RunFrame();
            return null;
        }

        /// <summary>The active hierarchy, one object a line, with its components' texts and [click] where it takes clicks.</summary>
        public static string Screenshot()
        {
            var sb = new StringBuilder();
            foreach (var root in World.roots.ToArray())
                if (root.activeInHierarchy && (root.hideFlags & HideFlags.HideInHierarchy) == 0)
                    Describe(root.transform, 0, sb);
            return sb.ToString();
        }

        static void Describe(Transform t, int depth, StringBuilder sb, int nth = 1)
        {
            sb.Append(' ', depth * 2).Append(t.name);
            if (nth > 1)
                sb.Append('#').Append(nth);
            if (PointerInput.IsClickable(t.gameObject))
                sb.Append(" [click]");
            foreach (var c in t.gameObject.components)
            {
                var p = c.GetType().GetProperties().FirstOrDefault(x => x.Name == "text" && x.PropertyType == typeof(string) && x.CanRead);
                if (p != null && (!(c is Behaviour b) || b.enabled) && p.GetValue(c) is string s && s.Length > 0)
                    sb.Append(" \"").Append(s.Replace("\n", "\\n")).Append('"');
            }
            sb.AppendLine();
            var shown = t.children.Where(c => c.gameObject.activeInHierarchy).ToList();
            for (var i = 0; i < shown.Count; i++)
                Describe(shown[i], depth + 1, sb, shown.Take(i + 1).Count(c => c.name == shown[i].name));
        }
    }
}
