using System;
using System.Globalization;
using System.Linq;
using System.Text;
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
    /// one typed action a line from standard input and runs frames between them.
    /// </summary>
    public static class Program
    {
        /// <summary>Frames run after each action, so what it started shows.</summary>
        public const int FramesPerAction = 30;

        const string Help = @"actions:
  help                 this list
  frames N             run N frames
  wait SECONDS         run frames for that much game time
  screen               the texts a player sees (with their object paths) and the open panels
  click PATH           click the button or toggle at that object path
  type PATH TEXT       fill the input field at PATH with TEXT and submit it
  key ACTION           press and release an input action (e.g. Build, Cancel, PreviewRotate, Console)
  point X Z            put the pointer over the map's hex cell at coordinates (X, Z)
  console TEXT         open the game's console, type TEXT and submit it
  quit                 quit the game";

        public static int Main()
        {
            Start();
            string line;
            while (!StandIn.QuitRequested && (line = System.Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                System.Console.WriteLine("> " + line.Trim());
                Execute(line.Trim());
            }
            if (!StandIn.QuitRequested) Application.Quit();
            return 0;
        }

        /// <summary>The engine starts and shows the main menu.</summary>
        public static void Start()
        {
            StandIn.Start();
            // The pointer rests in the middle of the screen until the player moves it.
            StandIn.SetPointer(new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f));
            Scenes.Register();
            StandIn.LoadScene(SceneLoader.GetSceneName(SceneLoader.Scene.MainMenuScene));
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
                case "type":
                    string[] pathAndText = rest.Split(' ', 2);
                    Report(Find(pathAndText[0], out GameObject field) ?? StandIn.Type(field, pathAndText.Length > 1 ? pathAndText[1] : ""));
                    break;
                case "key": StandIn.PerformAction(rest); break;
                case "point": Report(Point(rest)); break;
                case "console": Report(Console(rest)); break;
                case "quit": Application.Quit(); return;
                default: System.Console.WriteLine($"unknown action '{line}' (help lists them)"); return;
            }
            StandIn.Frames(FramesPerAction);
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

        /// <summary>The active texts with their object paths, then the open panels.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            var seen = new System.Collections.Generic.Dictionary<string, int>();
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
            {
                string shown = c is TMP_Text tmp ? tmp.text : c is UnityEngine.UI.Text uiText ? uiText.text : null;
                if (string.IsNullOrWhiteSpace(shown) || !((Behaviour)c).enabled) continue;
                // Several objects with one path are told apart as Find reads them: PATH#N.
                string path = PathOf(c.transform);
                seen[path] = seen.TryGetValue(path, out int count) ? count + 1 : 1;
                text.AppendLine($"{path}{(seen[path] > 1 ? "#" + seen[path] : "")}: {shown.TrimEnd().Replace("\n", "\n    ")}");
            }
            foreach (Panel panel in UnityEngine.Object.FindObjectsOfType<Panel>().Where(p => p.isActive))
                text.AppendLine($"[open] {PathOf(panel.transform)}");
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
