/*
 * Builds the in-game console's command table and implements the handler behind each entry. The
 * constructor registers every Command, several with CommandOption sub-commands, and each handler
 * takes the user's words as a string array and returns the text to print. Handlers read and change
 * the running game through Game.currentGame, the loaded save through GameData.loadedData, and the
 * static config tables under Configurations._configs. Most handlers check the argument count first
 * and answer "Too few arguments" or "Too many arguments" instead of acting. Save and quit are
 * asynchronous: they return an empty string at once and later append to the console output from
 * callbacks, and quitting may ask yes/no questions before Application.Quit.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape
{
    /// <summary>
    /// Owns the list of registered commands; each instance has its own list, which the constructor
    /// fills completely.
    /// </summary>
    public class CommandController
    {
        /// <summary>
        /// Name under which Help is registered; because this is a public static field, a different
        /// value set before a controller is constructed changes the word registered for help.
        /// </summary>
        public static string helpCommand = "help";

        /// <summary>
        /// Commands in registration order, which is also the order Help prints them in; only the
        /// constructor replaces the list, while RegisterCommand can still append to it later.
        /// </summary>
        public List<Command> commands { get; private set; }

        /// <summary>
        /// Registers the built-in commands in groups, and each block builds its option list first
        /// because the Command constructor takes the finished list.
        /// </summary>
        public CommandController()
        {
            commands = new List<Command>();

            {
                // Only help passes showOutput true in this group; exit and clear return an empty
                // string, and save and quit report later through AppendToConsoleOutput.
                RegisterCommand(helpCommand, "Prints help to the console", true, Help, null);

                RegisterCommand("exit", "Exits the console", false, Exit, null);
                RegisterCommand("clear", "Clears the console", false, Clear, null);

                RegisterCommand("save", "Saves the current game", false, Save, null);

                // The save option reaches QuitSave directly and skips the yes/no question that
                // plain quit asks.
                List<CommandOption> quitOptions = new List<CommandOption>();
                quitOptions.Add(new CommandOption("save", "Saves the game before quitting", false, QuitSave));
                RegisterCommand("quit", "Quits the game", false, Quit, quitOptions);
            }

            {
                // Plain points and its show option both end in PointsShow; set and add each need
                // exactly one integer argument.
                List<CommandOption> pointOptions = new List<CommandOption>();
                pointOptions.Add(new CommandOption("show", "Shows the current points", true, PointsShow));
                pointOptions.Add(new CommandOption("set", "{POINTS} Sets current points to given points", false, PointsSet));
                pointOptions.Add(new CommandOption("add", "{POINTS} Adds points to current points", false, PointsAdd));
                RegisterCommand("points", "Show or manipulate the current points", true, Points, pointOptions);
            }

            {
                // Same layout as points: plain level and its show option both end in LevelShow,
                // and set and add need one integer.
                List<CommandOption> levelOptions = new List<CommandOption>();
                levelOptions.Add(new CommandOption("show", "Shows current level", true, LevelShow));
                levelOptions.Add(new CommandOption("set", "{LEVEL} Sets current level to given level", false, LevelSet));
                levelOptions.Add(new CommandOption("add", "{LEVELS} Adds levels to current level", false, LevelAdd));
                RegisterCommand("level", "Show or manipulate the current level", true, Level, levelOptions);
            }

            {
                // Help texts mark required arguments with braces and optional ones with square
                // brackets, which matches the argument checks in the handlers below.
                List<CommandOption> buildingOptions = new List<CommandOption>();
                buildingOptions.Add(new CommandOption("list", "List all buildings", true, BuildingsList));
                buildingOptions.Add(new CommandOption("show", "{BUILDING NAME / TYPE} Show the specific building", true, BuildingsShow));
                buildingOptions.Add(new CommandOption("add", "{BUILDING NAME / TYPE [COUNT]} Add the specific building", true, BuildingsAdd));
                buildingOptions.Add(new CommandOption("built", "[BUILDING NAME / TYPE] Show infos about built buildings", true, BuildingsBuilt));
                RegisterCommand("buildings", "Show information about the buildings", true, Buildings, buildingOptions);
            }

            {
                List<CommandOption> extraOptions = new List<CommandOption>();
                extraOptions.Add(new CommandOption("list", "List all extras", true, ExtrasList));
                extraOptions.Add(new CommandOption("add", "{EXTRA NAME / TYPE [COUNT]} Add the specific extra", true, ExtrasAdd));
                extraOptions.Add(new CommandOption("built", "[EXTRA NAME / TYPE] Show infos about built extras", true, ExtrasBuilt));
                RegisterCommand("extras", "Show information about the extras", true, Extras, extraOptions);
            }

            {
                // None of the map options takes arguments, and the plain map command also ends in
                // MapInfo.
                List<CommandOption> infoOptions = new List<CommandOption>();
                infoOptions.Add(new CommandOption("info", "map infos", true, MapInfo));
                infoOptions.Add(new CommandOption("blocker", "List map blocker infos", true, MapBlocker));
                infoOptions.Add(new CommandOption("features", "List map feature infos", true, MapFeature));
                infoOptions.Add(new CommandOption("biomes", "List map biome infos", true, MapBiomes));
                infoOptions.Add(new CommandOption("buildings", "List map built buildings", true, MapBuildings));
                RegisterCommand("map", "Give information about the map", true, Map, infoOptions);
            }
        }

        #region General Commands

        #region Register

        /// <summary>
        /// Builds the Command from its parts, appends it through the other overload, and returns it
        /// so a caller can keep a reference.
        /// </summary>
        public Command RegisterCommand(string command, string help, bool showOutput, CommandHandler handler, List<CommandOption> options)
        {
            Command c = new Command(command, help, showOutput, handler, options);
            RegisterCommand(c);
            return c;
        }

        /// <summary>
        /// Appends without checking for an existing name, so the same word can be registered twice
        /// and Help will list both entries.
        /// </summary>
        public void RegisterCommand(Command command)
        {
            commands.Add(command);
        }

        /// <summary>
        /// Formats one command for Help. The command word is passed through ExtendWidth with 32 and
        /// a space, then its help text follows. Each option goes on its own line, indented one
        /// level, prefixed with a dash, passed through ExtendWidth with 30, and followed by a space
        /// and its info.
        /// </summary>
        public string GetHelp(Command command)
        {
            string commandStr = command.command.ToString().ExtendWidth(32, ' ') + command.help;

            // A null option list and an empty one are both accepted, and either gives a
            // single-line entry.
            if (command.options != null && command.options.Count > 0)
            {
                foreach (CommandOption option in command.options)
                {
                    commandStr += "\n" + Helper.GetIndentationStr(1) + "-" + option.option.ExtendWidth(30, ' ') + " " + option.info;
                }
            }

            return commandStr;
        }

        #endregion

        /// <summary>
        /// Ignores its arguments and lists every registered command, each entry after a newline, so
        /// a blank line follows the heading.
        /// </summary>
        public string Help(string[] args)
        {
            string helpText = "Available commands:\n";
            foreach (Command c in commands)
            {
                helpText += "\n" + GetHelp(c);
            }

            return helpText;
        }

        public string Exit(string[] args)
        {
            // Only switches the console view to inactive; there is nothing to print, so it returns
            // an empty string.
            Game.currentGame.gameMenu.ToggleConsoleView(UI.ConsoleView.inactive);
            return "";
        }

        #region Clear

        public string Clear(string[] args)
        {
            Game.currentGame.gameMenu.ClearConsole();
            return "";
        }

        #endregion

        #region Save

        /// <summary>
        /// Starts saving and returns at once. The outcome arrives later in the callback, which
        /// appends its own line, so the empty return value is the only immediate output.
        /// </summary>
        public string Save(string[] args)
        {
            Game.currentGame.gameMenu.AppendToConsoleOutput("Saving current game...");
            GameData.loadedData.Save(
                (success) =>
                {
                    // Each result message starts with a newline so it goes below the "Saving
                    // current game..." line written before the call.
                    if (success)
                    {
                        Game.currentGame.gameMenu.AppendToConsoleOutput("\nGame saved.");
                    }
                    else
                    {
                        Game.currentGame.gameMenu.AppendToConsoleOutput("\nGame could not be saved!");
                    }
                    
                },
                false
            );

            return "";
        }

        #endregion

        #region Quit

        /// <summary>
        /// Asks a yes/no question and returns straight away. The two callbacks handle the answer,
        /// so no code after WaitForYNInput may assume the user has replied.
        /// </summary>
        public string Quit(string[] args)
        {
            Game.currentGame.gameMenu.WaitForYNInput("Do you want to save the game before quitting? (y/n)",
                () =>
                {
                    Game.currentGame.gameMenu.AppendToConsoleOutput("\nyes\n");
                    // Passing null satisfies QuitSave's no-argument check, so the yes path saves
                    // and quits exactly as the save option of quit does.
                    QuitSave(null);
                },
                () =>
                {
                    Game.currentGame.gameMenu.AppendToConsoleOutput("\nno\nQuitting game...");
                    // Declining the save quits at once without saving.
                    Application.Quit();
                }
            );

            return "";
        }

        /// <summary>
        /// Saves and then quits, but only when called with no arguments.
        /// </summary>
        public string QuitSave(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                // Both a null array and an empty one reach this branch, which is why the yes path
                // of Quit can pass null.
                Game.currentGame.gameMenu.AppendToConsoleOutput("Saving current game before quitting...");
                GameData.loadedData.Save(
                    (success) =>
                    {
                        // Quitting happens inside the save callback, so the game does not close
                        // before the save result is known.
                        if (success)
                        {
                            Game.currentGame.gameMenu.AppendToConsoleOutput("\nGame saved.\nQuitting game...");
                            Application.Quit();
                        }
                        else
                        {
                            // A failed save asks whether to quit anyway. Answering no only echoes
                            // the answer and leaves the game running, so the user can try again.
                            Game.currentGame.gameMenu.WaitForYNInput("\nGame could not be saved!\nQuit anyway? (y/n)",
                                () =>
                                {
                                    Game.currentGame.gameMenu.AppendToConsoleOutput("\nyes\nQuitting game...");
                                    Application.Quit();
                                },
                                () =>
                                {
                                    Game.currentGame.gameMenu.AppendToConsoleOutput("\nno");
                                }
                            );
                        }
                    },
                    false
                );

                return "";
            }
            else
            {
                // Any argument stops the save, and nothing is written or quit.
                return "Too many arguments";
            }
        }

        #endregion

        #endregion

        #region Points Commands

        #region Show

        /// <summary>
        /// Ignores its own arguments and always shows the points, because PointsShow(null) passes
        /// the no-argument check.
        /// </summary>
        public string Points(string[] args)
        {
            return PointsShow(null);
        }

        public string PointsShow(string[] args)
        {
            // Null and empty arrays are treated alike here, as in every handler below that checks
            // its arguments.
            if (args == null || args.Length == 0)
            {
                return "Current points: " + Game.currentGame.localPlayer.GetCurrentPoints().ToString();
            }
            else
            {
                return "Too many arguments";
            }
        }

        #endregion

        #region Set

        /// <summary>
        /// Needs exactly one argument that int.TryParse accepts; for args {"50"} it calls
        /// SetPoints(50).
        /// </summary>
        public string PointsSet(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return "Too few arguments";
            }
            else if (args.Length > 1)
            {
                return "Too many arguments";
            }
            else
            {
                int points;
                // TryParse rejects non-numbers and values outside the int range, such as
                // "3000000000", and the reply is then "Invalid argument" with the points
                // unchanged. A leading minus sign, as in "-5", parses.
                if (int.TryParse(args[0], out points))
                {
                    Game.currentGame.SetPoints(points);
                    // The reply reads the points back from the local player instead of echoing the
                    // argument, so it shows the value actually stored after SetPoints.
                    return "Set current points to: " + Game.currentGame.localPlayer.GetCurrentPoints().ToString();
                }
                else
                {
                    return "Invalid argument";
                }
            }
        }

        #endregion

        #region Add

        public string PointsAdd(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return "Too few arguments";
            }
            else if (args.Length > 1)
            {
                return "Too many arguments";
            }
            else
            {
                int points;
                if (int.TryParse(args[0], out points))
                {
                    // The amount is passed exactly as parsed, so a negative number such as "-5"
                    // reaches AddPoints unchanged.
                    Game.currentGame.AddPoints(points);
                    return "Add " + points.ToString() + " point(s) -> Current points:" + Game.currentGame.localPlayer.GetCurrentPoints().ToString();
                }
                else
                {
                    return "Invalid argument";
                }
            }
        }

        #endregion

        #endregion

        #region Level Commands

        /// <summary>
        /// Like Points, ignores its arguments and shows the current level through LevelShow(null).
        /// </summary>
        public string Level(string[] args)
        {
            return LevelShow(null);
        }

        #region Levels

        public string LevelShow(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return "Current level: " + Game.currentGame.localPlayer.GetCurrentLevel().ToString();
            }
            else
            {
                return "Too many arguments";
            }
        }

        /// <summary>
        /// Same argument rules as PointsSet: exactly one integer, passed to SetCurrentLevel, and
        /// the reply reads the level back from the local player afterwards.
        /// </summary>
        public string LevelSet(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return "Too few arguments";
            }
            else if (args.Length > 1)
            {
                return "Too many arguments";
            }
            else
            {
                int level;
                if (int.TryParse(args[0], out level))
                {
                    Game.currentGame.SetCurrentLevel(level);
                    return "Set current level to: " + Game.currentGame.localPlayer.GetCurrentLevel().ToString();
                }
                else
                {
                    return "Invalid argument";
                }
            }
        }

        /// <summary>
        /// Passes the parsed count to AddToCurrentLevel; the reply shows that count and the level
        /// read back afterwards, so it reflects whatever was actually stored.
        /// </summary>
        public string LevelAdd(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return "Too few arguments";
            }
            else if (args.Length > 1)
            {
                return "Too many arguments";
            }
            else
            {
                int num;
                if (int.TryParse(args[0], out num))
                {
                    Game.currentGame.AddToCurrentLevel(num);
                    return "Add " + num.ToString() + " level(s) -> Current level:" + Game.currentGame.localPlayer.GetCurrentLevel().ToString();
                }
                else
                {
                    return "Invalid argument";
                }
            }
        }

        #endregion

        #endregion

        #region Building Commands

        /// <summary>
        /// Ignores its arguments and lists every configured building.
        /// </summary>
        public string Buildings(string[] args)
        {
            return BuildingsList(null);
        }

        #region Buildings

        /// <summary>
        /// Lists the buildings defined in the configuration, not the ones built. Each
        /// ToConsoleString entry follows a newline, which leaves a blank line after the heading.
        /// </summary>
        public string BuildingsList(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                string buildingsStr = "Available Buildings:\n";
                foreach (Building building in Configurations._configs.buildings.GetAllBuildings())
                {
                    buildingsStr += "\n" + building.ToConsoleString();
                }
                return buildingsStr;
            }
            else
            {
                return "Too many arguments";
            }
        }

        /// <summary>
        /// All arguments go to TryGetBuilding, so one word may be a type or a name, and several
        /// words form a name.
        /// </summary>
        public string BuildingsShow(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return "Too few arguments";
            }
            else
            {
                // A null result covers both an unknown word and an unknown multi-word name.
                Building building = TryGetBuilding(args);
                if (building != null)
                {
                    return building.ToConsoleString();
                }
                else
                {
                    return "There is no building with the given type or name";
                }
            }
        }

        /// <summary>
        /// Adds buildings through Game.AddBuilding, using the config's buildingName. One argument
        /// is either "all" or a building type or name. With several arguments, a trailing integer
        /// is taken as the count and the remaining words as the name.
        /// </summary>
        public string BuildingsAdd(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return "Too few arguments";
            }
            else
            {
                if (args.Length == 1)
                {
                    // ToLower makes "all", "ALL" and "All" equivalent, and this check runs before
                    // any lookup.
                    if (args[0].ToLower().Equals("all"))
                    {
                        foreach (Building building in Configurations._configs.buildings.GetAllBuildings())
                        {
                            // No count is given here, so each building goes through the
                            // single-argument AddBuilding.
                            Game.currentGame.AddBuilding(building.buildingName);
                        }

                        return $"Added all buildings";
                    }
                    else
                    {
                        // A single word other than "all" goes through TryGetBuilding, so it may be
                        // a type or a name.
                        Building building = TryGetBuilding(args);
                        if (building != null)
                        {
                            Game.currentGame.AddBuilding(building.buildingName);
                            return $"Added building {building.buildingName}";
                        }
                        else
                        {
                            return "There is no building with the given type or name";
                        }
                    }
                }
                else
                {
                    string name = "";
                    int number;
                    // If the last word is an integer, it becomes the count and is left out of the
                    // name: {"Wind","Mill","3"} gives the name "Wind Mill" and the count 3.
                    if (int.TryParse(args[args.Length - 1], out number))
                    {
                        for (int i = 0; i < args.Length - 1; i++)
                        {
                            name += args[i];
                            // A space goes between words but not after the last name word, whose
                            // index is Length - 2.
                            if (i < args.Length - 2) name += " ";
                        }
                    }
                    else
                    {
                        // Without a trailing integer the count defaults to 1 and every word is
                        // part of the name: {"Wind","Mill"} gives "Wind Mill" with count 1.
                        number = 1;
                        for (int i = 0; i < args.Length; i++)
                        {
                            name += args[i];
                            if (i < args.Length - 1) name += " ";
                        }
                    }

                    // With several arguments only the name lookup is tried, so a building type
                    // followed by a count is found only if the type's text is also a building
                    // name.
                    Building building;
                    // The joined name "all" adds every building with that count: {"all","2"} calls
                    // AddBuilding with 2 for each config.
                    if (name.ToLower().Equals("all"))
                    {
                        foreach (Building build in Configurations._configs.buildings.GetAllBuildings())
                        {
                            Game.currentGame.AddBuilding(build.buildingName, number);
                        }

                        return $"Added all buildings x {number}";
                    }
                    else if ((building = Configurations._configs.buildings.GetBuildingByName(name)) != null)
                    {
                        Game.currentGame.AddBuilding(building.buildingName, number);
                        return $"Added {number}x building {building.buildingName}";
                    }
                    else
                    {
                        return "There is no building with the given type or name";
                    }
                }
            }
        }

        /// <summary>
        /// Lists built buildings from the loaded save data, one ToConsoleString per line with no
        /// trailing newline. With no built buildings the result is an empty string with no heading.
        /// </summary>
        public string BuildingsBuilt(string[] args)
        {
            string buildingsStr = "";

            if (args == null || args.Length == 0)
            {
                List<BuiltBuilding> buiLBuildings = GameData.loadedData.GetBuiltBuildings();
                for (int i = 0; i < buiLBuildings.Count; i++)
                {
                    buildingsStr += buiLBuildings[i].ToConsoleString();
                    if (i < buiLBuildings.Count - 1) buildingsStr += "\n";
                }

                return buildingsStr;
            }
            else
            {
                // Every word is used to find the building config, and its name is then used to
                // filter, so a name of several words or a type both resolve to that building.
                Building building = TryGetBuilding(args);
                string name = building != null ? building.buildingName : null;

                if (building != null)
                {
                    List<BuiltBuilding> buiLBuildings = GameData.loadedData.GetBuiltBuildings().GetAllByName(name);
                    for (int i = 0; i < buiLBuildings.Count; i++)
                    {
                        buildingsStr += buiLBuildings[i].ToConsoleString();
                        if (i < buiLBuildings.Count - 1) buildingsStr += "\n";
                    }

                    return buildingsStr;
                }
                else
                {
                    return "There is no building with the given type or name";
                }
            }
        }

        #endregion

        /// <summary>
        /// Resolves one building config from console words. A single word is tried first as a
        /// BuildingType and then as a name. Several words are joined with single spaces and looked
        /// up by name only. An empty array returns null, and callers only call this after checking
        /// that the array is non-empty.
        /// </summary>
        Building TryGetBuilding(string[] args)
        {
            if (args.Length == 1)
            {
                string arg = args[0];
                Building b = null;
                try
                {
                    // This Enum.Parse overload is case-sensitive and throws on an unknown word,
                    // and the empty catch turns that into a fall-through to the name lookup. It
                    // also accepts a numeric string such as "2" as a type value.
                    BuildingType bType = (BuildingType)Enum.Parse(typeof(BuildingType), arg);
                    b = Configurations._configs.buildings.GetBuildingByType(bType);
                    // A type that parses but has no config gives null here and also falls through
                    // to the name lookup.
                    if (b != null) return b;
                } catch (Exception) { }

                if ((b = Configurations._configs.buildings.GetBuildingByName(arg)) != null) return b;
            }
            else if (args.Length > 1) // multiple args
            {
                string word = "";
                for (int i = 0; i < args.Length; i++)
                {
                    word += args[i];
                    // Words are rejoined with single spaces and no trailing space: {"Wind","Mill"}
                    // becomes "Wind Mill".
                    if (i < args.Length - 1) word += " ";
                }

                Building b;
                if ((b = Configurations._configs.buildings.GetBuildingByName(word)) != null) return b;
            }

            return null;
        }

        #endregion

        #region Extra Commands

        /// <summary>
        /// Ignores its arguments and lists every configured extra card.
        /// </summary>
        public string Extras(string[] args)
        {
            return ExtrasList(null);
        }

        #region Extras

        /// <summary>
        /// Lists the extras defined in the configuration, each after a newline, so a blank line
        /// follows the heading.
        /// </summary>
        public string ExtrasList(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                string extrasStr = "Available Extras:\n";
                foreach (ExtraCard extra in Configurations._configs.extraCards.GetAllExtras())
                {
                    extrasStr += "\n" + extra.ToConsoleString();
                }
                return extrasStr;
            }
            else
            {
                return "Too many arguments";
            }
        }

        /// <summary>
        /// Works like BuildingsAdd, but it adds extras by cardType through AddExtra and names them
        /// by cardName in the replies.
        /// </summary>
        public string ExtrasAdd(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return "Too few arguments";
            }
            else
            {
                if (args.Length == 1)
                {
                    // Case-insensitive "all" check, made before any card lookup.
                    if (args[0].ToLower().Equals("all"))
                    {
                        foreach (ExtraCard extra in Configurations._configs.extraCards.GetAllExtras())
                        {
                            Game.currentGame.AddExtra(extra.cardType);
                        }

                        return $"Added all extras";
                    }
                    else
                    {
                        // A single word other than "all" goes through TryGetExtra, so it may be a
                        // card type or a card name.
                        ExtraCard extraCard = TryGetExtra(args);
                        if (extraCard != null)
                        {
                            Game.currentGame.AddExtra(extraCard.cardType);
                            return $"Added extra {extraCard.cardName}";
                        }
                        else
                        {
                            return "There is no extra with the given type or name";
                        }
                    }
                }
                else
                {
                    string name = "";
                    int number;
                    // A trailing integer is the count: {"Big","Card","4"} gives the name "Big
                    // Card" and the count 4. Without one, the count is 1 and all words form the
                    // name.
                    if (int.TryParse(args[args.Length - 1], out number))
                    {
                        for (int i = 0; i < args.Length - 1; i++)
                        {
                            name += args[i];
                            if (i < args.Length - 2) name += " ";
                        }
                    }
                    else
                    {
                        number = 1;
                        for (int i = 0; i < args.Length; i++)
                        {
                            name += args[i];
                            if (i < args.Length - 1) name += " ";
                        }
                    }

                    // The joined name "all" adds each configured extra with that count.
                    if (name.ToLower().Equals("all"))
                    {
                        foreach (ExtraCard extra in Configurations._configs.extraCards.GetAllExtras())
                        {
                            Game.currentGame.AddExtra(extra.cardType, number);
                        }

                        return $"Added all extras x {number}";
                    }
                    else
                    {
                        ExtraCard extraCard;
                        // As with buildings, several words are looked up by card name only, never
                        // by type.
                        if ((extraCard = Configurations._configs.extraCards.GetCardByName(name)) != null)
                        {
                            Game.currentGame.AddExtra(extraCard.cardType, number);
                            return $"Added {number}x extra {extraCard.cardName}";
                        }
                        else
                        {
                            return "There is no extra with the given type or name";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors BuildingsBuilt: with arguments the card name found by TryGetExtra from all the
        /// arguments is used to filter.
        /// </summary>
        public string ExtrasBuilt(string[] args)
        {
            string extrasStr = "";

            if (args == null || args.Length == 0)
            {
                // Without arguments every built extra from the loaded save is listed, one per line
                // with no trailing newline; none gives an empty string.
                List<BuiltExtra> biltExtras = GameData.loadedData.GetBuiltExtras();
                for (int i = 0; i < biltExtras.Count; i++)
                {
                    extrasStr += biltExtras[i].ToConsoleString();
                    if (i < biltExtras.Count - 1) extrasStr += "\n";
                }

                return extrasStr;
            }
            else
            {
                ExtraCard extraCard = TryGetExtra(args);
                string name = extraCard != null ? extraCard.cardName : null;

                if (extraCard != null)
                {
                    List<BuiltExtra> builtExtras = GameData.loadedData.GetBuiltExtras().GetAllByName(name);
                    for (int i = 0; i < builtExtras.Count; i++)
                    {
                        extrasStr += builtExtras[i].ToConsoleString();
                        if (i < builtExtras.Count - 1)
                        {
                            extrasStr += "\n";
                        }
                    }

                    return extrasStr;
                }
                else
                {
                    return "There is no extra with the given type or name";
                }
            }
        }

        #endregion

        /// <summary>
        /// Extra-card counterpart of TryGetBuilding, with the same order. A single word is tried as
        /// an ExtraCardType first and then as a card name. Several words are joined with spaces and
        /// go to the name lookup only. An empty array gives null.
        /// </summary>
        ExtraCard TryGetExtra(string[] args)
        {
            if (args.Length == 1)
            {
                string arg = args[0];
                ExtraCard e = null;
                try
                {
                    // Case-sensitive parse; an unknown word throws and is caught so the name
                    // lookup still runs, and numeric strings are accepted as type values.
                    ExtraCardType eType = (ExtraCardType)Enum.Parse(typeof(ExtraCardType), arg);
                    e = Configurations._configs.extraCards.GetCardByType(eType);
                    if (e != null) return e;
                } catch (Exception)
                {
                }

                if ((e = Configurations._configs.extraCards.GetCardByName(arg)) != null) return e;
            }
            else if (args.Length > 1) // multiple args
            {
                string word = "";
                for (int i = 0; i < args.Length; i++)
                {
                    word += args[i];
                    if (i < args.Length - 1) word += " ";
                }

                ExtraCard e;
                if ((e = Configurations._configs.extraCards.GetCardByName(word)) != null) return e;
            }

            return null;
        }

        #endregion

        #region Map Commands

        /// <summary>
        /// Unlike the other plain commands, this forwards its own arguments, so any arguments given
        /// to it produce MapInfo's "Too many arguments".
        /// </summary>
        public string Map(string[] args)
        {
            return MapInfo(args);
        }

        #region Map Info

        /// <summary>
        /// Summarises cell counts from a single GetCellCount call. The return value is the total,
        /// and the out parameters fill in the original, free, blocker and feature counts.
        /// </summary>
        public string MapInfo(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                string info = "Map Info:";
                int originalLandCount = 0;
                int originalWaterCount = 0;
                int originalAllCount = 0;
                int freeCellCount = 0;
                int freeLandCount = 0;
                int freeWaterCount = 0;
                int blockersCount = 0;
                int originalFeatureCount = 0;
                int currentFeatureCount = 0;

                // Out arguments are positional, and here free water comes before free land. A
                // change to GetCellCount's parameter order must be matched here, or the land and
                // water lines swap.
                int cellCount = Game.currentGame.hexGrid.GetCellCount(out originalAllCount, out originalLandCount, out originalWaterCount, out freeCellCount, out freeWaterCount, out freeLandCount, out blockersCount, out originalFeatureCount, out currentFeatureCount);

                info += "\nTotal number of cells: " + cellCount.ToString();
                // Each free count is printed against its original count, for example "Free land
                // cells: 40 / 60 (original count)".
                info += "\nFree cells: " + freeCellCount.ToString() + " / " + originalAllCount.ToString() + " (original count)";
                info += "\nFree land cells: " + freeLandCount.ToString() + " / " + originalLandCount.ToString() + " (original count)";
                info += "\nFree water cells: " + freeWaterCount.ToString() + " / " + originalWaterCount.ToString() + " (original count)";
                info += "\nCells with features: " + currentFeatureCount.ToString() + " / " + originalFeatureCount.ToString() + " (original count)";
                info += "\nCells with blockers: " + blockersCount.ToString();

                return info;
            }
            else
            {
                return "Too many arguments";
            }
        }

        #endregion

        #region Map Blocker

        /// <summary>
        /// Counts cells whose BlockerType is not None and groups them by type, then prints an
        /// overall total and one line per blocker value from GameHelper.GetHexCellBlockerEnums.
        /// </summary>
        public string MapBlocker(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                string info = "Map Blockers:";

                int blockerCount = 0;
                Dictionary<HexCellFeature, List<HexCell>> cellsByBlockerType = new Dictionary<HexCellFeature, List<HexCell>>();
                // Walks every cell of the current grid once; the overall count and the groups come
                // from the same pass.
                foreach (HexCell cell in Game.currentGame.hexGrid.cells)
                {
                    if (cell.BlockerType != HexCellFeature.None)
                    {
                        blockerCount++;
                        List<HexCell> list;
                        // Creates the list when a type's first cell appears and appends to it for
                        // later cells.
                        if (cellsByBlockerType.TryGetValue(cell.BlockerType, out list))
                        {
                            list.Add(cell);
                            cellsByBlockerType[cell.BlockerType] = list;
                        }
                        else
                        {
                            list = new List<HexCell>();
                            list.Add(cell);
                            cellsByBlockerType.Add(cell.BlockerType, list);
                        }
                    }
                }

                info += "\n" + Helper.GetIndentationStr(1) + "Overall: " + blockerCount.ToString();
                // The lines come from GetHexCellBlockerEnums, not from the grouped cells. A listed
                // type with no cells prints 0, and a blocker type missing from that list is
                // counted in Overall but gets no line of its own.
                foreach (HexCellFeature blocker in GameHelper.GetHexCellBlockerEnums())
                {
                    // Enum.GetName returns null for a value that is not a named member, and such
                    // values are skipped, as is None.
                    string blockerName = Enum.GetName(typeof(HexCellFeature), blocker);
                    if (blocker != HexCellFeature.None && !string.IsNullOrEmpty(blockerName))
                    {
                        List<HexCell> blList;
                        if (cellsByBlockerType.TryGetValue(blocker, out blList))
                        {
                            info += "\n" + Helper.GetIndentationStr(1) + blockerName.ToUpperFirstChar() + ": " + blList.Count.ToString();
                        }
                        else
                        {
                            info += "\n" + Helper.GetIndentationStr(1) + blockerName.ToUpperFirstChar() + ": 0";
                        }
                    }
                }

                return info;
            }
            else
            {
                return "Too many arguments";
            }
        }

        #endregion

        #region Map Features

        /// <summary>
        /// Reports, for each feature type, how many cells still have a feature against how many had
        /// that feature originally.
        /// </summary>
        public string MapFeature(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                string info = "Map Features:";

                int currFeatureCount = 0;
                int origFeatureCount = 0;
                Dictionary<HexCellFeature, List<HexCell>> cellsByFeatureType = new Dictionary<HexCellFeature, List<HexCell>>();
                Dictionary<HexCellFeature, List<HexCell>> cellsByCurrFeatureType = new Dictionary<HexCellFeature, List<HexCell>>();
                foreach (HexCell cell in Game.currentGame.hexGrid.cells)
                {
                    // Only cells with an original FeatureType are counted, so a cell whose
                    // CurrentFeatureType is set but whose FeatureType is None is left out of both
                    // totals.
                    if (cell.FeatureType != HexCellFeature.None)
                    {
                        List<HexCell> list;
                        if (cellsByFeatureType.TryGetValue(cell.FeatureType, out list))
                        {
                            list.Add(cell);
                            cellsByFeatureType[cell.FeatureType] = list;
                        }
                        else
                        {
                            list = new List<HexCell>();
                            list.Add(cell);
                            cellsByFeatureType.Add(cell.FeatureType, list);
                        }
                        origFeatureCount++;

                        if (cell.CurrentFeatureType != HexCellFeature.None)
                        {
                            currFeatureCount++;
                            List<HexCell> list2;
                            // Current features are grouped under the original FeatureType, not
                            // under CurrentFeatureType, so both numbers on a line refer to the
                            // same original type.
                            if (cellsByCurrFeatureType.TryGetValue(cell.FeatureType, out list2))
                            {
                                list2.Add(cell);
                                cellsByCurrFeatureType[cell.FeatureType] = list2;
                            }
                            else
                            {
                                list2 = new List<HexCell>();
                                list2.Add(cell);
                                cellsByCurrFeatureType.Add(cell.FeatureType, list2);
                            }
                        }
                    }
                }
                // For example, 12 cells with an original feature, 9 of which still have one, give
                // "Overall: 9 / 12 (original count)".
                info += "\n" + Helper.GetIndentationStr(1) + "Overall: " + currFeatureCount.ToString() + " / " + origFeatureCount.ToString() + " (original count)";
                // Unlike MapBlocker, this lists every named HexCellFeature value except None, with
                // 0 for types no cell has.
                HexCellFeature[] values = (HexCellFeature[])Enum.GetValues(typeof(HexCellFeature));
                foreach (HexCellFeature feature in values)
                {
                    string featureName = Enum.GetName(typeof(HexCellFeature), feature);
                    if (feature != HexCellFeature.None && !string.IsNullOrEmpty(featureName))
                    {
                        List<HexCell> currList;
                        if (cellsByCurrFeatureType.TryGetValue(feature, out currList))
                        {
                            info += "\n" + Helper.GetIndentationStr(1) + featureName.ToUpperFirstChar() + ": " + currList.Count.ToString();
                        }
                        else
                        {
                            info += "\n" + Helper.GetIndentationStr(1) + featureName.ToUpperFirstChar() + ": 0";
                        }
                    }

                    // Repeats the first check so the original count is appended to the line just
                    // written. A type with 3 original cells, 2 of which still have a feature,
                    // reads "Name: 2 / 3 (original count)".
                    if (feature != HexCellFeature.None && !string.IsNullOrEmpty(featureName))
                    {
                        List<HexCell> list;
                        if (cellsByFeatureType.TryGetValue(feature, out list))
                        {
                            info += " / " + list.Count.ToString();
                        }
                        else
                        {
                            info += " / 0";
                        }
                        info += " (original count)";
                    }
                }

                return info;
            }
            else
            {
                return "Too many arguments";
            }
        }

        #endregion

        #region Map Biome

        /// <summary>
        /// Counts cells by OriginalBiome, skipping None, and prints one line for each named
        /// HexCellBiome value except None, with 0 for biomes no cell has. There is no overall line,
        /// and only the original biome is read.
        /// </summary>
        public string MapBiomes(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                string info = "Map Biomes:";

                Dictionary<HexCellBiome, List<HexCell>> cellsByBiomeType = new Dictionary<HexCellBiome, List<HexCell>>();
                foreach (HexCell cell in Game.currentGame.hexGrid.cells)
                {
                    if (cell.OriginalBiome != HexCellBiome.None)
                    {
                        List<HexCell> list;
                        if (cellsByBiomeType.TryGetValue(cell.OriginalBiome, out list))
                        {
                            list.Add(cell);
                            cellsByBiomeType[cell.OriginalBiome] = list;
                        }
                        else
                        {
                            list = new List<HexCell>();
                            list.Add(cell);
                            cellsByBiomeType.Add(cell.OriginalBiome, list);
                        }
                    }
                }

                // The output order follows the enum's values, not the order in which cells were
                // found.
                HexCellBiome[] values = (HexCellBiome[])Enum.GetValues(typeof(HexCellBiome));
                foreach (HexCellBiome biome in values)
                {
                    string biomeName = Enum.GetName(typeof(HexCellBiome), biome);
                    if (biome != HexCellBiome.None && !string.IsNullOrEmpty(biomeName))
                    {
                        List<HexCell> list;
                        if (cellsByBiomeType.TryGetValue(biome, out list))
                        {
                            info += "\n" + Helper.GetIndentationStr(1) + biomeName.ToUpperFirstChar() + ": " + list.Count.ToString();
                        }
                        else
                        {
                            info += "\n" + Helper.GetIndentationStr(1) + biomeName.ToUpperFirstChar() + ": 0";
                        }
                    }
                }

                return info;
            }
            else
            {
                return "Too many arguments";
            }
        }
        #endregion
        #region Map Buildings
        /// <summary>
        /// Counts the local player's built buildings and splits them by ground type with
        /// GetBuiltBuildingsByGroundType.
        /// </summary>
        public string MapBuildings(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                string info = "Map Buildings:";

                // Reads from Game.currentGame.localPlayer, whereas the built option of buildings
                // reads GameData.loadedData.
                List<BuiltBuilding> buildings = Game.currentGame.localPlayer.GetBuiltBuildings();
                List<BuiltBuilding> landBuildings = buildings.GetBuiltBuildingsByGroundType(GroundType.Land);
                List<BuiltBuilding> waterBuildings = buildings.GetBuiltBuildingsByGroundType(GroundType.Water);

                // The total is the whole list's count, not the sum of the land and water lists.
                info += "\nTotal number of buildings: " + buildings.Count.ToString();
                info += "\nBuilt land buildings: " + landBuildings.Count.ToString();
                info += "\nBuilt water buildings: " + waterBuildings.Count.ToString();

                return info;
            }
            else
            {
                return "Too many arguments";
            }
        }

        #endregion

        #endregion
    }
}
