/*
 * Drives a started game through its console and checks the resulting game state, console text and
 * save file. Most tests feed scripted input lines (clicks, pointer positions, keys, console input)
 * through Play. Others call a fresh CommandInterpreter directly and read its CommandOutput. Every
 * test calls StartNewGame first, because the helpers read Game.currentGame and its local player.
 * The save file under dataPath is the one piece of disk state the tests create, check or block.
 */
using System.IO;
using System.Linq;
using Host;
using TerraScape;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ConsoleTests : EngineTest
    {
        /// <summary>
        /// Sums the counts of all selectable cards of the type, so several cards of one building
        /// type add up to one number.
        /// </summary>
        static int InHand(BuildingType type) =>
            Game.currentGame.localPlayer.GetCurrentSelectableBuildings().Where(c => c.buildingType == type).Sum(c => c.count);

        /// <summary>
        /// Reads the private outputText field of the Console. The true argument also finds an
        /// inactive console, so this still works after the console has been closed.
        /// </summary>
        static string ConsoleText() =>
            ((TMPro.TMP_Text)Build.Get(Object.FindObjectOfType<TerraScape.UI.Console>(true), "outputText")).text;

        /// <summary>
        /// The game's save name plus its appendix under dataPath; the tests check this exact path.
        /// </summary>
        string SaveFile => Path.Combine(dataPath, GameData.saveName + GameData.saveAppendix);

        [Fact]
        public void CommandsTypedInTheConsoleChangeTheGameAndTheHistoryRunsThemAgain()
        {
            StartNewGame();
            int houses = InHand(BuildingType.House);
            // The file must be missing at the start, so finding points in it later proves that
            // "console save" wrote it.
            Assert.False(File.Exists(SaveFile));

            // Places a Keep at 5 5, which is why "map buildings" later reports one built land
            // building.
            Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/Keep", "point 5 5", "key Build");
            // Points go set 50 then add 7, giving 57. Save runs after that, so 57 must show in the
            // player, the points panel and the file alike.
            Play("console buildings built Keep", "console map buildings", "console points set 50", "console points add 7",
                "console level set 2", "console buildings add House 2", "console extras add Destroy", "console points help",
                "console save", "console level");
            // Up twice reaches "save", down once comes back to "level", Submit runs it again.
            string screen = Play("key Navigate 0 1", "key Navigate 0 1", "key Navigate 0 -1", "key Submit", "screen");

            Assert.Equal(57, Game.currentGame.localPlayer.GetCurrentPoints());
            Assert.Contains("Canvas/GameMenu/PointsPanel/CurrentPoints: 57", screen);
            Assert.Equal(2, Game.currentGame.localPlayer.GetCurrentLevel());
            Assert.Equal(houses + 2, InHand(BuildingType.House));
            Assert.Equal(1, Game.currentGame.localPlayer.GetCurrentSelectableExtraCards(ExtraCardType.DestroyBuilding).count);
            Assert.Contains("\"currentPoints\":57", File.ReadAllText(SaveFile));

            string text = ConsoleText();
            Assert.Contains("> buildings built Keep\nKeep (Type: Keep)", text);
            Assert.Contains("Map Buildings:\nTotal number of buildings: 1\nBuilt land buildings: 1\n", text);
            Assert.Contains("> buildings add House 2\nAdded 2x building House\n", text);
            Assert.Contains("Added extra Destroy", text);
            Assert.Contains("\n    -set                            {POINTS} Sets current points to given points", text);
            Assert.Contains("Saving current game...\nGame saved.", text);
            // "level" ran once when typed and once from the history, so splitting on its echo
            // gives three pieces.
            Assert.Equal(2, text.Split("> level\nCurrent level: 2").Length - 1);

            // clear empties the output, exit closes the console; the Console key opens it again.
            Play("console clear");
            Assert.Equal("", ConsoleText());
            Play("console exit");
            Assert.False(Game.currentGame.gameMenu.isConsoleActive);
            Play("key Console");
            Assert.True(Game.currentGame.gameMenu.isConsoleActive);
        }

        [Fact]
        public void TheInterpreterMatchesCommandsAndOptionsAndHidesItsErrors()
        {
            StartNewGame();
            var interpreter = new CommandInterpreter();
            CommandOutput Run(string line) => interpreter.InterpretCommand(line);

            // Null, empty, blank and semicolon-only lines all give no output and are not shown.
            foreach (string nothing in new[] { null, "", "   ", ";;" })
            {
                Assert.Null(Run(nothing).output);
                Assert.False(Run(nothing).showOutput);
            }
            // Case, runs of spaces, trailing ';' and leading dashes of the option do not matter.
            Assert.Equal("Current points: 0", Run("  POINTS   --Show ;").output);
            Assert.True(Run("points").showOutput);
            Assert.StartsWith("Available commands:\n\nhelp", Run("help").output);
            // An option of -help prints that command's own help entry.
            Assert.StartsWith("level                           Show or manipulate", Run("level -help").output);

            // Errors of the interpreter are not shown.
            foreach (var (line, error) in new[] { ("foo", "Command not found"), ("points --", "Command not found"),
                ("points bogus", "Command option not valid"), ("exit now", "Too many arguments"), ("help points", "Too many arguments") })
            {
                // Each error line is checked both for its text and for being hidden.
                Assert.Equal(error, Run(line).output);
                Assert.False(Run(line).showOutput);
            }

            // The yes/no answer is one exact word.
            int yes = 0, no = 0;
            // The trailing " ;" is stripped, and each answer calls only its own callback once,
            // giving (1, 1).
            Assert.Equal(YesNoInput.yes, interpreter.InterpretYeyNoInput("yes ;", () => yes++, () => no++).input);
            Assert.Equal(YesNoInput.no, interpreter.InterpretYeyNoInput("n", () => yes++, () => no++).input);
            Assert.Equal((1, 1), (yes, no));
            Assert.Equal("Invalid input", interpreter.InterpretYeyNoInput("Y").output);
            Assert.Equal("Invalid input", interpreter.InterpretYeyNoInput("y n").output);
            // Null input gives an empty output here, not "Invalid input".
            Assert.Equal("", interpreter.InterpretYeyNoInput(null).output);
        }

        [Fact]
        public void TheHandlersCheckTheirArgumentsAndFindBuildingsAndExtrasByTypeOrName()
        {
            StartNewGame();
            var interpreter = new CommandInterpreter();
            string Run(string line) => interpreter.InterpretCommand(line).output;

            // The argument count is checked before parsing, and a fractional value is rejected as
            // an invalid argument.
            Assert.Equal("Too few arguments", Run("points set"));
            Assert.Equal("Too many arguments", Run("points set 1 2"));
            Assert.Equal("Invalid argument", Run("points set 2.5"));
            Assert.Equal("Too many arguments", Run("points show 1"));
            Assert.Equal("Set current points to: 10", Run("points set 10"));
            // From 10, adding -3 leaves 7.
            Assert.Equal("Add -3 point(s) -> Current points:7", Run("points add -3"));
            Assert.Equal("Invalid argument", Run("level add x"));
            // Adding 2 reaching 3 shows that a new game starts at level 1.
            Assert.Equal("Add 2 level(s) -> Current level:3", Run("level add 2"));
            Assert.Equal("Too many arguments", Run("map info x"));
            // With no option, map behaves exactly like map info.
            Assert.Equal(Run("map info"), Run("map"));
            // Ghost cells are left out of the reported cell total.
            int cells = Game.currentGame.hexGrid.cells.Count(cell => !cell.IsGhostCell);
            Assert.Contains($"Total number of cells: {cells}\n", Run("map"));

            Assert.Equal("Too few arguments", Run("buildings show"));
            Assert.Equal("There is no building with the given type or name", Run("buildings show Nothing"));
            Assert.StartsWith("Woodcutter (Type: Woodcutter)", Run("buildings show Woodcutter"));
            int sawmills = InHand(BuildingType.Sawmill), windmills = InHand(BuildingType.Windmill);
            Assert.Equal("Added all buildings x 2", Run("buildings add all 2"));
            Assert.Equal("Added building Windmill", Run("buildings add Windmill"));
            Assert.Equal("There is no building with the given type or name", Run("buildings add Nothing 3"));
            // Sawmills gain 2 from "add all 2". Windmills gain 2 plus 1 from "add Windmill", so 3.
            // The unknown name adds nothing.
            Assert.Equal((sawmills + 2, windmills + 3), (InHand(BuildingType.Sawmill), InHand(BuildingType.Windmill)));

            // One word is a type or a name; with a count only the name is looked up.
            Assert.Equal("Added extra Destroy", Run("extras add DestroyBuilding"));
            Assert.Equal("Added 2x extra Destroy", Run("extras add Destroy 2"));
            // With a count, the type name DestroyBuilding is not found, because only the name is
            // looked up.
            Assert.Equal("There is no extra with the given type or name", Run("extras add DestroyBuilding 2"));
            // Totals 1 from the single add plus 2 from the counted one.
            Assert.Equal(3, Game.currentGame.localPlayer.GetCurrentSelectableExtraCards(ExtraCardType.DestroyBuilding).count);
            Assert.Equal("There is no extra with the given type or name", Run("extras built Nothing"));
        }

        [Fact]
        public void QuitAsksToSaveAndAFailedSaveAsksAgain()
        {
            StartNewGame();
            // A folder where the save file goes makes the save fail.
            Directory.CreateDirectory(SaveFile);
            Play("console quit save");
            Assert.Contains("Game could not be saved!\nQuit anyway? (y/n)", ConsoleText());
            Play("console n");
            // Answering n to "Quit anyway?" keeps the game running.
            Assert.False(StandIn.QuitRequested);

            Directory.Delete(SaveFile);
            // "maybe" is rejected, and the question stays open for the next answer.
            Play("console points set 9", "console quit", "console maybe");
            Assert.EndsWith("Do you want to save the game before quitting? (y/n)\nInvalid input\n", ConsoleText());
            Assert.False(StandIn.QuitRequested);
            // Answering y saves the points set to 9 and then requests quitting.
            Play("console y");
            Assert.Contains("\"currentPoints\":9", File.ReadAllText(SaveFile));
            Assert.True(StandIn.QuitRequested);
        }
    }
}
