using System.Collections.Generic;

namespace TerraScape
{
    /// <summary>
    /// Command which is recognized by the console.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Specific command executed by the user.
        /// </summary>
        public string command;
        /// <summary>
        /// Information/help page of the command.
        /// </summary>
        public string help;
        /// <summary>
        /// Opens an extra text field to print the output if true.
        /// </summary>
        public bool showOutput;
        /// <summary>
        /// Handler triggered by the command.
        /// Called with the arguments passed by the user.
        /// </summary>
        public CommandHandler handler;
        /// <summary>
        /// Options of the command. To specify the action
        /// of the user.
        /// </summary>
        public List<CommandOption> options;

        /// <summary>
        /// Stores the references as given; the options list is not copied, and null means the
        /// command has no options.
        /// </summary>
        public Command(string command, string help, bool showOutput, CommandHandler handler, List<CommandOption> options)
        {
            this.command = command;
            this.help = help;
            this.showOutput = showOutput;
            this.handler = handler;
            this.options = options;
        }
    }

    /// <summary>
    /// Additinal options of the command.
    /// They are described in the main commands help.
    /// </summary>
    public class CommandOption
    {
        /// <summary>
        /// Name of the option.
        /// </summary>
        public string option;
        /// <summary>
        /// Their informations are included in the main commands help.
        /// </summary>
        public string info;
        /// <summary>
        /// Opens an extra text field to print the option output if true.
        /// </summary>
        public bool showOutput;
        /// <summary>
        /// Handler triggered by the option.
        /// Called with the arguments passed by the user.
        /// </summary>
        public CommandHandler handler;

        /// <summary>
        /// All values are stored as given. The option name is the word that follows the command, as
        /// in "points set".
        /// </summary>
        public CommandOption(string option, string info, bool showOutput, CommandHandler handler)
        {
            this.option = option;
            this.info = info;
            this.showOutput = showOutput;
            this.handler = handler;
        }
    }
}
