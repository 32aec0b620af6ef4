using System;
using TerraScape.Gameplay;
using TMPro;
using UnityEngine;

namespace TerraScape.UI
{
    /// <summary>
    /// The in-game console: one input line, an output text and the command history. A submitted
    /// line is echoed and run through the CommandInterpreter; while a yes/no question is pending,
    /// the next line answers it instead. The history is the saved PlayerCommandData list, newest
    /// first.
    /// </summary>
    public class Console : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private TextMeshProUGUI outputText;
        [Tooltip("Shown in the full view, and in the single line view once a command prints output")]
        [SerializeField] private GameObject outputContainer;
        [SerializeField] private string inputPrefix = "> ";
        [Tooltip("Oldest text is cut off beyond this length")]
        [SerializeField] private int maxOutputLength = 20000;

        private CommandInterpreter commandInterpreter;
        private string output = "";

        /// <summary>
        /// -1 is the line being typed; 0 is the newest history entry.
        /// </summary>
        private int historyIndex = -1;

        private bool waitingForYesNo;
        private Action yesCallback;
        private Action noCallback;

        private CommandInterpreter Interpreter
        {
            get
            {
                if (commandInterpreter == null)
                {
                    commandInterpreter = new CommandInterpreter();
                }
                return commandInterpreter;
            }
        }

        /// <summary>
        /// The full view always shows the output; the single line view hides it until a command
        /// with output runs; inactive hides it.
        /// </summary>
        public void ToggleView(ConsoleView view)
        {
            ShowOutput(view == ConsoleView.full);
        }

        public void setFocus()
        {
            if (inputField != null && gameObject.activeInHierarchy)
            {
                inputField.Select();
                inputField.ActivateInputField();
            }
        }

        /// <summary>
        /// Empties the input line and goes back to the end of the history.
        /// </summary>
        public void resetText()
        {
            inputField.text = "";
            historyIndex = -1;
        }

        /// <summary>
        /// Runs the typed line. An empty line does nothing unless a yes/no answer is awaited.
        /// </summary>
        public void ProcessInput(bool commandHistoryEnabled)
        {
            string input = inputField.text;

            if (waitingForYesNo)
            {
                AnswerYesNo(input);
            }
            else if (!string.IsNullOrWhiteSpace(input))
            {
                if (commandHistoryEnabled)
                {
                    PlayerCommandData.loadedCommands.AddToCommandHistory(input);
                }

                AppendLine(inputPrefix + input);
                CommandOutput commandOutput = Interpreter.InterpretCommand(input);
                if (commandOutput.showOutput && !string.IsNullOrEmpty(commandOutput.output))
                {
                    AppendLine(commandOutput.output);
                    ShowOutput(true);
                }
            }

            resetText();
            setFocus();
        }

        /// <summary>
        /// The callbacks are taken off before the answer is read, so a callback may ask the next
        /// question. An invalid answer keeps the question open.
        /// </summary>
        private void AnswerYesNo(string input)
        {
            Action yes = yesCallback;
            Action no = noCallback;
            waitingForYesNo = false;
            yesCallback = null;
            noCallback = null;

            YesNoOutput answer = Interpreter.InterpretYeyNoInput(input, yes, no);
            if (answer.input == YesNoInput.invalid)
            {
                if (!string.IsNullOrEmpty(answer.output))
                {
                    AppendLine(answer.output);
                }
                if (!waitingForYesNo)
                {
                    waitingForYesNo = true;
                    yesCallback = yes;
                    noCallback = no;
                }
            }
        }

        /// <summary>
        /// Prints the question and sends the next submitted line to one of the callbacks.
        /// </summary>
        public void WaitForYNInput(string text, Action callbackYes = null, Action callbackNo = null)
        {
            waitingForYesNo = true;
            yesCallback = callbackYes;
            noCallback = callbackNo;
            AppendToConsoleOutput(text);
            ShowOutput(true);
        }

        /// <summary>
        /// Adds the text as it is; callers put in their own line breaks.
        /// </summary>
        public void AppendToConsoleOutput(string text)
        {
            output += text;
            if (output.Length > maxOutputLength)
            {
                output = output.Substring(output.Length - maxOutputLength);
            }
            outputText.text = output;
        }

        private void AppendLine(string text)
        {
            if (output.Length > 0 && !output.EndsWith("\n"))
            {
                text = "\n" + text;
            }
            AppendToConsoleOutput(text + "\n");
        }

        public void ClearConsole()
        {
            output = "";
            outputText.text = output;
        }

        /// <summary>
        /// prev steps to older entries, next back toward the line being typed, which comes back
        /// empty.
        /// </summary>
        public void NavigateTroughHistory(ConsoleHistoryNavigation direction)
        {
            var history = PlayerCommandData.loadedCommands.GetCommandHistory();
            if (direction == ConsoleHistoryNavigation.prev)
            {
                historyIndex = Mathf.Min(historyIndex + 1, history.Count - 1);
            }
            else
            {
                historyIndex = Mathf.Max(historyIndex - 1, -1);
            }

            inputField.text = historyIndex >= 0 ? history[historyIndex] : "";
        }

        private void ShowOutput(bool show)
        {
            if (outputContainer != null)
            {
                outputContainer.SetActive(show);
            }
        }
    }
}
