using System;
using System.Text.RegularExpressions;

namespace TerraScape
{
    /// <summary>
    /// Turns one typed console line into a handler call, matching the first word to a command and
    /// the second word, if any, to one of that command's options.
    /// </summary>
    public class CommandInterpreter
    {
        private CommandController commandController;

        /// <summary>
        /// Passed as the show flag on every error result, so "Command not found" and similar
        /// messages stay hidden while this is false.
        /// </summary>
        private bool showOutputOnError = false;


        public CommandInterpreter()
        {
            commandController = new CommandController();
        }

        /// <summary>
        /// A null or empty input, or one that trims down to nothing, returns a null output with
        /// showOutput false.
        /// </summary>
        public CommandOutput InterpretCommand(string commandStr)
        {
            //Input should not be null
            if (commandStr != null && commandStr != "")
            {
                //Input should not be empty string or just spaces
                //Replace multiple spaces with single spaces
                commandStr = Regex.Replace(commandStr, @"\s+", " ");
                //Remove whitespaces
                //Remove trailing semiconum
                char[] charsToTrim = { ';', ' ' };
                // Only ';' and ' ' are trimmed from the end, so "kill;;" becomes "kill", while a
                // ';' in the middle stays part of a token.
                commandStr = commandStr.Trim().TrimEnd(charsToTrim);

                // The spaces were already collapsed to one, so no token here is empty unless the
                // whole string is.
                string[] tokens = commandStr.Split(" ");

                //First param is always command 
                string command = tokens[0].ToLower();
                // An input such as ";" trims to an empty string, so this check fails and the
                // method falls through to the silent null output.
                if (command != null && command != "")
                {
                    foreach (Command commandObj in commandController.commands)
                    {
                        //Check if this command is the one selected in command list
                        if (command.Equals(commandObj.command))
                        {
                            //command is found
                            //check if it has params
                            if (tokens.Length > 1)
                            {
                                //Check for option
                                //Remove trailing - and whitespaces
                                char[] charsToTrimOption = { '-', ' ' };
                                // Only leading dashes are stripped, so "-x", "--x" and "x" all
                                // match the option "x".
                                string commandOption = tokens[1].ToLower().TrimStart(charsToTrimOption);
                                // An option made only of dashes trims to empty, which skips every
                                // branch and falls through to "Command not found".
                                if (commandOption != null && commandOption != "")
                                {
                                    // HelpCommand
                                    if (commandOption.Equals(CommandController.helpCommand))
                                    {
                                        //Return help
                                        CommandOutput output = new CommandOutput(commandController.GetHelp(commandObj), true);
                                        // Help is checked before the command's own options, so an
                                        // option with the same name as the help word can never be
                                        // reached.
                                        return output;
                                    }

                                    //Check if command has options
                                    if (commandObj.options != null)
                                    {
                                        //If command has options, look for options
                                        foreach (CommandOption commandOptionObj in commandObj.options)
                                        {
                                            if (commandOption.Equals(commandOptionObj.option))
                                            {
                                                //If command options are found
                                                string[] param = null;
                                                //If command option has params
                                                if (tokens.Length > 2)
                                                {
                                                    //Remove first two param because they are the command and its params
                                                    param = new String[tokens.Length - 2];
                                                    // Everything after the option is handed over, for
                                                    // example "give --gold 5 10" gives the handler ["5",
                                                    // "10"]; with no extra words the handler gets null.
                                                    Array.Copy(tokens, 2, param, 0, tokens.Length - 2);
                                                }
                                                string callbackOutput = commandOptionObj.handler(param);
                                                return new CommandOutput(callbackOutput, commandOptionObj.showOutput);
                                            }
                                        }
                                        //No command options found
                                        return new CommandOutput("Command option not valid", showOutputOnError);
                                    }
                                    else
                                    {
                                        // This command has no options, so any second word counts
                                        // as an extra argument.
                                        return new CommandOutput("Too many arguments", showOutputOnError);
                                    }
                                }
                            }
                            else
                            {
                                //No more param found
                                string callbackOutput = commandObj.handler(null);
                                // A bare command calls the handler with null, never with an empty
                                // array.
                                return new CommandOutput(callbackOutput, commandObj.showOutput);
                            }

                        }
                    }
                    // Also reached when the first word matches no command in the list.
                    return new CommandOutput("Command not found", showOutputOnError);
                }
            }
            return new CommandOutput(null, false);
        }


        /// <summary>
        /// Accepts exactly one word of "y", "yes", "n" or "no". The match is case sensitive, unlike
        /// InterpretCommand, and runs of spaces are not collapsed, so "y  n" makes three tokens and
        /// counts as invalid.
        /// </summary>
        public YesNoOutput InterpretYeyNoInput(string commandStr, Action callbackYes = null, Action callbackNo = null)
        {
            //Input should not be null
            if (commandStr != null && commandStr != "")
            {
                //Input should not be empty string or just spaces
                //Remove whitespaces
                //Remove trailing semiconum
                char[] charsToTrim = { ';', ' ' };
                commandStr = commandStr.Trim().TrimEnd(charsToTrim);

                string[] tokens = commandStr.Split(" ");

                //First param is always command 
                if (tokens.Length == 1)
                {
                    //If the input contains only one word
                    string command = tokens[0];
                    if (command.Equals("y") || command.Equals("yes"))
                    {
                        if (callbackYes != null)
                        {
                            // The callbacks run before the result is returned, so the caller sees
                            // their side effects first.
                            callbackYes();
                        }
                        return new YesNoOutput(YesNoInput.yes, "");
                    }
                    else if (command.Equals("n") || command.Equals("no"))
                    {
                        if (callbackNo != null)
                        {
                            callbackNo();
                        }
                        return new YesNoOutput(YesNoInput.no, "");
                    }
                    else
                    {
                        //Input is something else
                        return new YesNoOutput(YesNoInput.invalid, "Invalid input");
                    }
                }
                else
                {
                    //Input contains more than one word
                    return new YesNoOutput(YesNoInput.invalid, "Invalid input");
                } 
            }
            //Input was null
            return new YesNoOutput(YesNoInput.invalid, "");
        }
    }
}
