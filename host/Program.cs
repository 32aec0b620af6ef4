using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TerraScape.Configs;
using TerraScape.Map;
using TerraScape.UI;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The engine's part: starts the engine stand-in, registers the scene builders, loads the main menu, then reads
    /// one typed action a line from standard input and runs frames between them; while the network is active, frames
    /// keep running (paced to real time) while no line waits, so the game keeps answering the other players.
    /// </summary>
    public static class Program
    {
        /// <summary>Frames run after each action, so what it started shows.</summary>
        public const int FramesPerAction = 30;

        const string Help = @"actions:
  help                 this list
  frames N             run N frames
  wait SECONDS         run frames for that much game time
  screen               the texts a player sees (with their object paths), the open panels and the playing sounds
  click PATH           click the button or toggle at that object path
  hover PATH           put the pointer on the UI object at that path (off the UI when there is none)
  type PATH TEXT       fill the input field at PATH with TEXT and submit it
  select PATH N        open the dropdown at PATH and choose its option N (0 = first)
  slide PATH VALUE     drag the slider at PATH to VALUE
  key ACTION [X Y]     press and release an input action (e.g. Build, Cancel, PreviewRotate, Console);
                       X Y: the vector a two-axis action is pressed with (e.g. key Navigate 0 1 for up)
  hold ACTION [X Y]    press an input action and keep it pressed (e.g. hold LeftMouseButton, then point, to drag);
                       X Y: the vector a two-axis action is held at (e.g. hold CameraMove 0 1 pans the map up)
  release ACTION       let go of a held input action
  scroll DY            turn the mouse wheel by DY for one frame (120 a notch; e.g. scroll 120 zooms the map in)
  point X Z            put the pointer over the map's hex cell at coordinates (X, Z)
  console TEXT         open the game's console, type TEXT and submit it
  until TEXT [SECONDS] run frames until a screen text or a logged line holds TEXT (fails after SECONDS, 30 if not given)
  steam-invite LOBBY   accept, in Steam's overlay, an invitation to the Steam lobby with that id
  quit                 quit the game";

        static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double nextFrameDue;

        static bool NetworkActive => Mirror.NetworkServer.active || Mirror.NetworkClient.active;

        public static int Main(string[] args)
        {
            // The host's only argument is an editor scene's name; the game reads its own launch arguments (+connect_lobby ID).
            Start(args.FirstOrDefault(arg => arg == Scenes.MapEditorScene || arg == Scenes.MapEditorWfcScene));
            new Thread(() =>
            {
                string read;
                while ((read = System.Console.ReadLine()) != null) lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!StandIn.QuitRequested && NextLine(out string line))
            {
                if (line.Trim().Length == 0) continue;
                System.Console.WriteLine("> " + line.Trim());
                Execute(line.Trim());
            }
            if (!StandIn.QuitRequested) Application.Quit();
            return 0;
        }

        /// <summary>The next typed line (false at the end of the input); frames run while none waits and the network is active.</summary>
        static bool NextLine(out string line)
        {
            while (NetworkActive && !StandIn.QuitRequested)
            {
                if (lines.TryTake(out line)) return true;
                if (lines.IsCompleted) return false;
                PacedFrame();
            }
            line = null;
            return !StandIn.QuitRequested && lines.TryTake(out line, Timeout.Infinite);
        }

        /// <summary>One frame, not before its time has come in real time.</summary>
        static void PacedFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            if (now < nextFrameDue) Thread.Sleep(TimeSpan.FromSeconds(nextFrameDue - now));
            nextFrameDue = Math.Max(nextFrameDue, now) + StandIn.FrameStep;
            StandIn.Frame();
        }

        /// <summary>Runs frames (paced while the network is active) until a screen text or a logged line holds the text.</summary>
        static string Until(string rest)
        {
            string text = rest;
            float seconds = 30f;
            int space = rest.LastIndexOf(' ');
            if (space > 0 && float.TryParse(rest.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float given))
            {
                text = rest.Substring(0, space);
                seconds = given;
            }
            bool logged = false;
            Application.LogCallback onLog = (condition, stackTrace, type) => logged |= condition.Contains(text);
            Application.logMessageReceived += onLog;
            try
            {
                for (int frame = 0; !logged && (frame % 10 != 0 || !Screen().Contains(text)); frame++)
                {
                    if (frame * StandIn.FrameStep >= seconds) return $"until: '{text}' not seen in {seconds} s";
                    if (NetworkActive) PacedFrame();
                    else StandIn.Frame();
                }
                return null;
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }

        /// <summary>The engine starts and shows the main menu, or plays the named scene as the engine's editor plays an open
        /// scene (e.g. MapEditor).</summary>
        public static void Start(string scene = null)
        {
            StandIn.Start();
            // The pointer rests in the middle of the screen until the player moves it.
            StandIn.SetPointer(new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f));
            Scenes.Register();
            StandIn.LoadScene(scene ?? SceneLoader.GetSceneName(SceneLoader.Scene.MainMenuScene));
            // The menu shows after its loading screen and fade, as a player sees it start.
            StandIn.Run(3f);
        }

        public static void Execute(string line)
        {
            string[] parts = line.Split(' ', 2);
            string action = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (action)
            {
                case "help": System.Console.WriteLine(Help); return;
                case "frames" when int.TryParse(rest, out int frames): StandIn.Frames(frames); return;
                case "wait" when float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds): StandIn.Run(seconds); return;
                case "screen": System.Console.Write(Screen()); return;
                case "click": Report(Find(rest, out GameObject clicked) ?? StandIn.Click(clicked)); break;
                case "hover": Report(Find(rest, out GameObject hovered)); StandIn.PointerEnter(hovered); break;
                case "type":
                    string[] pathAndText = rest.Split(' ', 2);
                    Report(Find(pathAndText[0], out GameObject field) ?? StandIn.Type(field, pathAndText.Length > 1 ? pathAndText[1] : ""));
                    break;
                case "select":
                case "slide":
                    string[] pathAndValue = rest.Split(' ', 2);
                    string error = Find(pathAndValue[0], out GameObject control);
                    if (error == null && action == "select") error = int.TryParse(pathAndValue.Length > 1 ? pathAndValue[1] : "", out int option) ? StandIn.SelectOption(control, option) : "usage: select PATH N";
                    else if (error == null) error = float.TryParse(pathAndValue.Length > 1 ? pathAndValue[1] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? StandIn.Slide(control, value) : "usage: slide PATH VALUE";
                    Report(error);
                    break;
                case "key": Key(rest); break;
                case "hold": Hold(rest); break;
                case "release": StandIn.SetActionValue(rest, null); break;
                case "scroll" when float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float wheel): StandIn.SetScroll(new Vector2(0f, wheel)); break;
                case "point": Report(Point(rest)); break;
                case "console": Report(Console(rest)); break;
                case "until": Report(Until(rest)); return;
                case "steam-invite" when ulong.TryParse(rest, out ulong lobby): StandIn.AcceptSteamInvite(lobby); break;
                case "quit": Application.Quit(); return;
                default: System.Console.WriteLine($"unknown action '{line}' (help lists them)"); return;
            }
            StandIn.Frames(FramesPerAction);
        }

        /// <summary>Presses and releases the action; with X Y, holds it at that vector for one frame (as an arrow key would).</summary>
        static void Key(string rest)
        {
            string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 3 && float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                StandIn.SetActionValue(p[0], new Vector2(x, y));
                StandIn.Frame();
                StandIn.SetActionValue(p[0], null);
            }
            else StandIn.PerformAction(rest);
        }

        /// <summary>Presses the action and keeps it pressed; with X Y, at that vector.</summary>
        static void Hold(string rest)
        {
            string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 3 && float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                StandIn.SetActionValue(p[0], new Vector2(x, y));
            else StandIn.SetActionValue(rest, 1f);
        }

        static void Report(string problem)
        {
            if (problem != null) System.Console.WriteLine(problem);
        }

        /// <summary>The active object at the path; PATH#N is the N-th of several objects with that path.</summary>
        static string Find(string path, out GameObject found)
        {
            int index = 1, hash = path.LastIndexOf('#');
            string plain = hash > 0 && int.TryParse(path.Substring(hash + 1), out index) ? path.Substring(0, hash) : path;
            found = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => PathOf(t) == plain).Skip(index - 1).Select(t => t.gameObject).FirstOrDefault();
            return found == null ? $"no active object at '{path}'" : null;
        }

        public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>The active texts that canvas groups leave visible, with their object paths, then the open panels.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            var seen = new System.Collections.Generic.Dictionary<string, int>();
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
            {
                string shown = c is TMP_Text tmp ? tmp.text : c is UnityEngine.UI.Text uiText ? uiText.text : null;
                if (string.IsNullOrWhiteSpace(shown) || !((Behaviour)c).enabled || !StandIn.Seen(c.gameObject)) continue;
                // Several objects with one path are told apart as Find reads them: PATH#N.
                string path = PathOf(c.transform);
                seen[path] = seen.TryGetValue(path, out int count) ? count + 1 : 1;
                text.AppendLine($"{path}{(seen[path] > 1 ? "#" + seen[path] : "")}: {shown.TrimEnd().Replace("\n", "\n    ")}");
            }
            foreach (Panel panel in UnityEngine.Object.FindObjectsOfType<Panel>().Where(p => p.isActive))
                text.AppendLine($"[open] {PathOf(panel.transform)}");
            // What is heard: the audio sources that play, with their clips.
            foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying))
                text.AppendLine($"[playing] {PathOf(source.transform)} {(source.clip != null ? source.clip.name : "")}");
            return text.ToString();
        }

        /// <summary>Moves the pointer off the UI and over the cell, through the camera's projection.</summary>
        static string Point(string coordinates)
        {
            string[] xz = coordinates.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (xz.Length != 2 || !int.TryParse(xz[0], out int x) || !int.TryParse(xz[1], out int z)) return "usage: point X Z";
            HexGrid grid = UnityEngine.Object.FindObjectOfType<HexGrid>();
            HexCell cell = grid != null ? grid.GetCell(new HexCoordinates(x, z)) : null;
            if (cell == null) return $"no hex cell at ({x}, {z})";
            StandIn.PointerExit();
            Vector3 screen = Camera.main.WorldToScreenPoint(cell.transform.position);
            StandIn.SetPointer(new Vector2(screen.x, screen.y));
            return null;
        }

        /// <summary>Opens the game's console with its own input action, types the line into its field and submits it.</summary>
        static string Console(string command)
        {
            TerraScape.UI.Console console = UnityEngine.Object.FindObjectOfType<TerraScape.UI.Console>(true);
            if (console == null) return "there is no console in this scene";
            if (!console.gameObject.activeInHierarchy)
            {
                StandIn.PerformAction("Console");
                StandIn.Frames(3);
            }
            var input = (TMP_InputField)Build.Get(console, "inputField");
            string problem = StandIn.Type(input.gameObject, command, false);
            if (problem != null) return problem;
            StandIn.PerformAction("Submit");
            return null;
        }
    }
}
