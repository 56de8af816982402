// Stand-in for the Unity player: the typed commands (click, drag, tap, key, wait, show, quit) that stand in for a player's
// touches and eyes. The host reads them from standard input; the tests call the same class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
    public class CommandRunner
    {
        readonly TextWriter output;
        public float FrameTime = 1 / 60f;
        public int RealPauseMs = 1;

        public CommandRunner(TextWriter output) { this.output = output; }

        /// <summary>Echoes and runs one command line; false on quit.</summary>
        public bool Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return true;
            output.WriteLine("> " + line);
            var args = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var inv = CultureInfo.InvariantCulture;
            switch (args[0])
            {
                case "quit":
                    return false;
                case "click" when args.Length is 2 or 3:
                    int n = 1;
                    if (args.Length == 3 && (!int.TryParse(args[2], out n) || n < 1)) break;
                    Click(args[1], n);
                    return true;
                case "drag" when args.Length == 4 && float.TryParse(args[2], NumberStyles.Float, inv, out float dx) && float.TryParse(args[3], NumberStyles.Float, inv, out float dy):
                    Drag(args[1], dx, dy);
                    return true;
                case "tap" when args.Length == 3 && float.TryParse(args[1], NumberStyles.Float, inv, out float x) && float.TryParse(args[2], NumberStyles.Float, inv, out float y):
                    Tap(x, y);
                    return true;
                case "key" when args.Length == 2 && Enum.TryParse(args[1], true, out KeyCode key) && Enum.IsDefined(key):
                    Key(key);
                    return true;
                case "wait" when args.Length == 2 && float.TryParse(args[1], NumberStyles.Float, inv, out float seconds):
                    RunFrames(seconds);
                    return true;
                case "show" when args.Length <= 2:
                    output.Write(Show(args.Length == 2 ? args[1] : null));
                    return true;
                case "click" or "drag" or "tap" or "key" or "wait" or "show":
                    break;
                default:
                    output.WriteLine($"error: unknown command '{args[0]}' (click, drag, tap, key, wait, show, quit)");
                    return true;
            }
            output.WriteLine($"error: usage: click <name or path tail> [n] | drag <name or path tail> <dx> <dy> | tap <x> <y> | key <KeyCode> | wait <seconds> | show [name or path tail]");
            return true;
        }

        /// <summary>Runs frames of FrameTime for that many seconds of game time.</summary>
        public void RunFrames(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++) Frame();
        }

        void Frame()
        {
            EngineLoop.RunFrame(FrameTime);
            if (RealPauseMs > 0) Thread.Sleep(RealPauseMs);
        }

        /// <summary>The nth (1-based) active GameObject, in hierarchy order, whose name or path ends in these whole
        /// segments ("Slot_3", "Row_2/Slot_3"); null when there is none.</summary>
        public GameObject Find(string nameOrPathTail, int n = 1)
        {
            var tail = nameOrPathTail.Split('/');
            foreach (var go in ActiveObjects())
                if (EndsWith(go.transform, tail) && --n == 0) return go;
            return null;
        }

        /// <summary>The active UILabel, UISprite and UITexture widgets that draw something under the object (the whole
        /// scene by default) in hierarchy order, one a line: path, a label's "text", a sprite's [spriteName], then #RRGGBBAA when not white.</summary>
        public string Show(string nameOrPathTail = null)
        {
            var sb = new StringBuilder();
            IEnumerable<GameObject> roots = EngineLoop.Roots;
            if (nameOrPathTail != null)
            {
                var go = Find(nameOrPathTail);
                if (go == null) return $"error: no active object '{nameOrPathTail}'\n";
                roots = new[] { go };
            }
            foreach (var root in roots)
                foreach (var w in root.GetComponentsInChildren<UIWidget>())
                {
                    if (!w.enabled || w is not (UILabel or UISprite or UITexture)) continue;
                    // A label without text or a sprite without a sprite name draws nothing.
                    if (w is UILabel { text: null or "" } || w is UISprite { spriteName: null or "" }) continue;
                    sb.Append(PathOf(w.transform));
                    if (w is UILabel label) sb.Append(" \"").Append((label.text ?? "").Replace("\n", "\\n")).Append('"');
                    if (w is UISprite sprite) sb.Append(" [").Append(sprite.spriteName).Append(']');
                    if (w.color != Color.white) sb.Append(" #").Append(Hex(w.color.r)).Append(Hex(w.color.g)).Append(Hex(w.color.b)).Append(Hex(w.color.a));
                    sb.Append('\n');
                }
            return sb.ToString();
        }

        /// <summary>A tap on the object: one frame with the mouse down at its screen position, then NGUI's OnClick sent
        /// to it, then one more frame.</summary>
        public void Click(string nameOrPathTail, int n = 1)
        {
            var go = Find(nameOrPathTail, n);
            if (go == null)
            {
                output.WriteLine($"error: no active object '{nameOrPathTail}'" + (n > 1 ? $" #{n}" : ""));
                return;
            }
            Vector3 world = go.transform.position;
            var cam = Camera.main;
            EngineLoop.PressMouse(cam ? cam.WorldToScreenPoint(world) : world + new Vector3(Screen.width / 2f, Screen.height / 2f));
            Frame();
            if (go) go.SendMessage("OnClick");
            Frame();
        }

        /// <summary>A swipe from that active object: a frame with the mouse down at it, NGUI's OnDrag messages carrying the
        /// move over five frames, then OnDragEnd and one more frame.</summary>
        public void Drag(string nameOrPathTail, float dx, float dy)
        {
            const int steps = 5;
            var go = Find(nameOrPathTail);
            if (go == null)
            {
                output.WriteLine($"error: no active object '{nameOrPathTail}'");
                return;
            }
            var cam = Camera.main;
            Vector3 world = go.transform.position;
            EngineLoop.PressMouse(cam ? cam.WorldToScreenPoint(world) : world + new Vector3(Screen.width / 2f, Screen.height / 2f));
            Frame();
            for (int i = 0; i < steps; i++)
            {
                if (go) go.SendMessage("OnDrag", new Vector2(dx / steps, dy / steps));
                Frame();
            }
            if (go) go.SendMessage("OnDragEnd");
            Frame();
        }

        /// <summary>A tap at a screen point where nothing is hit: a frame with the mouse down there, then one more.</summary>
        public void Tap(float x, float y)
        {
            EngineLoop.PressMouse(new Vector3(x, y));
            Frame();
            Frame();
        }

        /// <summary>The key held for one frame.</summary>
        public void Key(KeyCode key)
        {
            EngineLoop.HoldKey(key);
            Frame();
        }

        static IEnumerable<GameObject> ActiveObjects()
        {
            var stack = new Stack<Transform>();
            var roots = EngineLoop.Roots;
            for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i].transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (!t.gameObject.activeSelf) continue;
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }

        static bool EndsWith(Transform t, string[] tail)
        {
            for (int i = tail.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != tail[i]) return false;
            return true;
        }

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        static string Hex(float channel) => Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
    }
}
