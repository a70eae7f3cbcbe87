// Stand-in for the Unity engine's player loop: runs frames and carries out the typed commands.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Player
{
    public static class Host
    {
        static readonly StringWriter s_log = new StringWriter();

        // Runs n frames and returns what they printed.
        public static string RunFrames(int n) => Capture(() => Frames(n));

        // Carries out one command line and returns what it printed.
        public static string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
                return "";
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            return Capture(() =>
            {
                switch (parts[0])
                {
                    case "frames": Frames(int.Parse(arg)); return;
                    case "click": Click(arg); break;
                    case "key": Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
                    case "mouse":
                        var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Engine.SetMousePosition(Number(xy[0]), Number(xy[1]));
                        break;
                    case "down": Engine.SetMouseButton(0, true); break;
                    case "up": Engine.SetMouseButton(0, false); break;
                    case "scroll": Engine.Scroll(Number(arg)); break;
                    case "type": Type(arg); break;
                    case "slide": Slide(arg); break;
                    case "ui": Engine.output.Write(Ui(arg)); return;
                    case "quit": Application.Quit(); return;
                    default: Engine.output.WriteLine("unknown command: " + parts[0]); return;
                }
                Frames(1);
            });
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n && !Engine.quitRequested; i++)
                Engine.RunFrame();
        }

        static string Capture(Action action)
        {
            var previous = Engine.output;
            Engine.output = s_log;
            try
            {
                action();
            }
            catch (Exception e)
            {
                s_log.WriteLine("error: " + e.Message);
            }
            finally
            {
                Engine.output = previous;
            }
            var text = s_log.ToString();
            s_log.GetStringBuilder().Clear();
            return text;
        }

        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static GameObject Canvas => GameObject.FindGameObjectWithTag("MainCanvas");

        // An object under the canvas by hierarchy path, from the canvas or else from the nearest
        // object under it (so a dialog's own paths work); a part also matches a name without its
        // "(Clone)" suffix, and active objects are preferred.
        public static GameObject Find(string path)
        {
            var canvas = Canvas?.transform;
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var roots = new System.Collections.Generic.Queue<Transform>();
            GameObject inactive = null;
            if (canvas != null && parts.Length > 0)
                roots.Enqueue(canvas);
            while (roots.Count > 0)
            {
                var root = roots.Dequeue();
                var t = FindFrom(root, parts);
                if (t != null && t.gameObject.activeInHierarchy)
                    return t.gameObject;
                inactive ??= t?.gameObject;
                foreach (Transform child in root)
                    roots.Enqueue(child);
            }
            return inactive;
        }

        // A part "Name[N]" is the Nth (from 1) of the children so named.
        static Transform FindFrom(Transform t, string[] parts)
        {
            foreach (var p in parts)
            {
                int n = 0, bracket = p.LastIndexOf('[');
                bool indexed = p.EndsWith("]") && bracket > 0 && int.TryParse(p.Substring(bracket + 1, p.Length - bracket - 2), out n);
                var part = indexed ? p.Substring(0, bracket) : p;
                Transform found = null;
                foreach (Transform child in t)
                    if ((child.name == part || child.name == part + "(Clone)") && (indexed ? --n == 0 : found == null || !found.gameObject.activeInHierarchy))
                        found = child;
                t = found;
                if (t == null)
                    break;
            }
            return t;
        }

        static GameObject Require(string path)
        {
            var go = Find(path);
            if (go == null)
                throw new ArgumentException("nothing at " + path);
            if (!go.activeInHierarchy)
                throw new ArgumentException(path + " is not active");
            return go;
        }

        static void Click(string path)
        {
            if (!EventSystem.Click(Require(path)))
                throw new ArgumentException("nothing to click at " + path);
        }

        // The path is the longest leading part that names an object (paths may hold spaces).
        static (string path, string rest) Split(string arg)
        {
            for (int sp = arg.LastIndexOf(' '); sp > 0; sp = arg.LastIndexOf(' ', sp - 1))
                if (Find(arg.Substring(0, sp)) != null)
                    return (arg.Substring(0, sp), arg.Substring(sp + 1));
            return (arg, "");
        }

        static void Type(string arg)
        {
            var (path, text) = Split(arg);
            var field = Require(path).GetComponentInChildren<InputField>() ?? throw new ArgumentException("no input field at " + path);
            field.ActivateInputField();
            field.text = text;
            field.DeactivateInputField();
        }

        static void Slide(string arg)
        {
            var (path, text) = Split(arg);
            var go = Require(path);
            // GetComponents, as GetComponent would add a missing one to a placeholder.
            var comps = go.GetComponents<Component>();
            if (Array.Find(comps, c => c is Slider) is Slider slider)
                slider.value = Number(text);
            else if (Array.Find(comps, c => c is Scrollbar) is Scrollbar bar)
                bar.value = Number(text);
            else if (Array.Find(comps, c => c is Dropdown) is Dropdown dropdown)
                dropdown.value = (int)Number(text);
            else
                throw new ArgumentException("no slider at " + path);
        }

        // The active UI under the path (or the whole canvas), one object a line, with texts and states.
        public static string Ui(string path)
        {
            var root = string.IsNullOrEmpty(path) ? Canvas : Require(path);
            var sb = new StringBuilder();
            if (root != null)
                foreach (Transform child in root.transform)
                    Print(child, 0, sb);
            return sb.ToString();
        }

        static void Print(Transform t, int depth, StringBuilder sb)
        {
            if (!t.gameObject.activeSelf)
                return;
            sb.Append(' ', depth * 2).Append(t.name);
            foreach (var c in t.GetComponents<Component>())
                switch (c)
                {
                    case Button b: sb.Append(b.interactable ? " [button]" : " [button, disabled]"); break;
                    case Toggle tg: sb.Append(tg.isOn ? " [on]" : " [off]").Append(tg.interactable ? "" : " [disabled]"); break;
                    case Slider s: sb.Append(" [slider ").Append(s.value.ToString(CultureInfo.InvariantCulture)).Append(']'); break;
                    case Dropdown d: sb.Append(" [dropdown ").Append(d.value).Append(d.options.Count > d.value ? ": " + d.options[d.value].text : "").Append(']'); break;
                    case InputField f: sb.Append(" [input \"").Append(f.text).Append("\"]"); break;
                    case TMP_Text x when x.text.Length > 0: sb.Append(" \"").Append(x.text.Replace("\n", "\\n")).Append('"'); break;
                    case Text x when x.text.Length > 0: sb.Append(" \"").Append(x.text.Replace("\n", "\\n")).Append('"'); break;
                }
            sb.AppendLine();
            foreach (Transform child in t)
                Print(child, depth + 1, sb);
        }
    }
}
