/*
 * Carries a command's result text and whether to show it, as built by
 * CommandInterpreter.InterpretCommand.
 */
using UnityEngine;
using TerraScape;

namespace TerraScape
{
    public struct CommandOutput
    {
        public string output;
        public bool showOutput;

        public CommandOutput(string output, bool showOutput)
        {
            this.output = output;
            this.showOutput = showOutput;
        }
    }
}
