/*
 * Pairs a parsed yes, no or invalid answer with a message, as returned by
 * CommandInterpreter.InterpretYeyNoInput.
 */
using UnityEngine;
using TerraScape;

namespace TerraScape
{
    public struct YesNoOutput
    {
        public YesNoInput input;
        public string output;

        public YesNoOutput(YesNoInput input, string output)
        {
            this.input = input;
            this.output = output;
        }
    }
}
