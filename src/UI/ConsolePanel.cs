/*
 * Wraps a Console component. It switches between single-line, full and inactive views, blocks
 * keyboard actions while the console is open, and passes input, history navigation, clearing and
 * yes/no prompts to the console. It also copies Unity log messages into the console output,
 * filtered by consoleLogType. Start subscribes to Application.logMessageReceived and OnDestroy
 * unsubscribes.
 */
using TerraScape.Gameplay;
using TerraScape.Settings;
using UnityEngine;

namespace TerraScape.UI
{
    public class ConsolePanel : Panel
    {
        /// <summary>
        /// Chooses which log types reach the console and whether a stack trace is added. With none,
        /// no case matches and nothing is appended.
        /// </summary>
        public enum ConsoleLogType
        {
            none,
            errors,
            errorsWithStack,
            warnings,
            logsAndErrorsWithStack,
            logs,
            logsWithStack
        }

        [SerializeField] private Console console;
        [SerializeField] private bool commandHistoryEnabled = true;
        [SerializeField] private bool closeOnReturn = false;
        [SerializeField] private bool resetTextOnClose = true;
        [Tooltip("This setting is used to print console logs/warnings/errors/ to this console")]
        [SerializeField] private ConsoleLogType consoleLogType;

        private ConsoleView currentConsoleView;
        /// <summary>
        /// Any view other than inactive counts as active, including single-line.
        /// </summary>
        public override bool isActive => currentConsoleView != ConsoleView.inactive;

        public override void Start()
        {
            base.Start();

            PlayerCommandData.loadedCommands.Load();
            // Paired with the removal in OnDestroy, so the static event doesn't keep calling a
            // destroyed panel.
            Application.logMessageReceived += AppendLogToConsoleOutput;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= AppendLogToConsoleOutput;
        }

        public void ToggleNextView()
        {
            int viewsCount = System.Enum.GetValues(typeof(ConsoleView)).Length;
            // Steps through ConsoleView in declared order and wraps around. For example, with
            // three values, index 2 becomes (2 + 1) % 3 = 0.
            ConsoleView nextView = (ConsoleView)(((int)currentConsoleView + 1) % viewsCount);
            ToggleView(nextView);
        }

        public void ToggleView(ConsoleView view)
        {
            console.ToggleView(view);
            currentConsoleView = view;
            switch (view)
            {
                case ConsoleView.singleLine:
                    console.gameObject.SetActive(true);
                    console.setFocus();
                    // Keyboard actions stay disabled while either open view has focus, so typing
                    // doesn't trigger game shortcuts. Only the inactive case turns them back on.
                    CurrentSettings.keyboardActionsDisabled = true;
                    break;
                case ConsoleView.full:
                    console.gameObject.SetActive(true);
                    console.setFocus();
                    CurrentSettings.keyboardActionsDisabled = true;
                    break;
                case ConsoleView.inactive:
                    console.gameObject.SetActive(false);
                    CurrentSettings.keyboardActionsDisabled = false;

                    if (resetTextOnClose)
                    {
                        console.resetText();
                    }
                    break;
            }
        }

        public void ProcessConsoleInput()
        {
            console.ProcessInput(commandHistoryEnabled);
            if (closeOnReturn)
            {
                // Closes through the game menu's toggle after each processed input.
                Game.currentGame.gameMenu.ToggleConsoleView(ConsoleView.inactive);
            }
        }

        public void AppendToConsoleOutput(string text)
        {
            console.AppendToConsoleOutput(text);
        }

        public void AppendLogToConsoleOutput(string logString, string stackTrace, LogType type)
        {
            string text = "";
            // Filters: errors takes Error and Exception; errorsWithStack also adds the stack.
            // warnings takes Error, Exception and Warning without a stack. logsAndErrorsWithStack
            // takes every type and adds the stack only for errors and exceptions. logs takes every
            // type without a stack, and logsWithStack takes every type with one.
            switch (consoleLogType)
            {
                case ConsoleLogType.errors:
                case ConsoleLogType.errorsWithStack:
                    if (type == LogType.Exception || type == LogType.Error)
                    {
                        text = logString;
                        if (consoleLogType == ConsoleLogType.errorsWithStack)
                        {
                            text += "\n" + stackTrace;
                        }
                    }
                    break;
                case ConsoleLogType.warnings:
                    if (type == LogType.Exception || type == LogType.Error || type == LogType.Warning)
                    {
                        text = logString;
                    }
                    break;
                case ConsoleLogType.logsAndErrorsWithStack:
                    if (type == LogType.Exception || type == LogType.Error)
                    {
                        text = logString;
                        if (consoleLogType == ConsoleLogType.logsAndErrorsWithStack)
                        {
                            text += "\n" + stackTrace;
                        }
                    }
                    else
                    {
                        text = logString;
                    }
                    break;
                case ConsoleLogType.logs:
                        text = logString;
                    break;
                case ConsoleLogType.logsWithStack:
                    text = logString + "\n" + stackTrace;
                    break;
            }

            // Messages filtered out stay empty and are skipped.
            if (!string.IsNullOrEmpty(text))
            {
                // Text longer than 5000 characters is cut to its first 4000. For example, a
                // 6000-character trace becomes 4000 characters, while a 4500-character one stays
                // whole.
                if (text.Length > 5000)
                {
                    text = text.Substring(0, 4000);
                }
                console.AppendToConsoleOutput("## " + text + "\n");
            }
        }

        public void WaitForYNInput(string text, System.Action callbackYes = null, System.Action callbackNo = null)
        {
            console.WaitForYNInput(text, callbackYes, callbackNo);
        }


        public void ClearConsole()
        {
            console.ClearConsole();
        }

        public void NavigateTroughHistory(ConsoleHistoryNavigation direction)
        {
            console.NavigateTroughHistory(direction);
        }
    }
}
