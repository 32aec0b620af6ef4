using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A player's game as a process of its own: the built host program with its own data folder and the Steam store folder
    /// it shares with the other players of the test. Actions are typed into it as a player types them.
    /// </summary>
    sealed class HostProcess : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
        int sent, taken, read;

        /// <summary>Starts the game as the Steam user with that persona name, with the game's launch arguments.</summary>
        public HostProcess(string steamStore, string steamName = "Player", params string[] args)
        {
            Directory.CreateDirectory(dataPath);
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            info.Environment["PERSISTENT_DATA_PATH"] = dataPath;
            info.Environment["STEAM_STANDIN_DIR"] = steamStore;
            info.Environment["STEAM_PERSONA_NAME"] = steamName;
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => Append(e.Data, true);
            process.ErrorDataReceived += (sender, e) => Append(e.Data, false);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>A line the program printed; the echo of a typed action ("> action") means it took the action.</summary>
        void Append(string line, bool standardOutput)
        {
            if (line == null) return;
            lock (output)
            {
                output.AppendLine(line);
                if (standardOutput && line.StartsWith("> ")) taken++;
                Monitor.PulseAll(output);
            }
        }

        /// <summary>Types the actions, waits until the program has run them all, and returns what it printed since the last
        /// time (frames keep running in between while the network is active).</summary>
        public string Play(params string[] actions)
        {
            // The last line is a fence: its echo comes once every action before it has run.
            foreach (string action in actions) process.StandardInput.WriteLine(action);
            process.StandardInput.WriteLine("frames 1");
            sent += actions.Length + 1;
            lock (output)
            {
                while (taken < sent)
                    if (process.HasExited || !Monitor.Wait(output, TimeSpan.FromSeconds(120))) throw new TimeoutException("the program stopped answering:\n" + output);
                string printed = output.ToString(read, output.Length - read);
                read = output.Length;
                return printed;
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000)) process.Kill(true);
            }
            process.Dispose();
            Directory.Delete(dataPath, true);
        }
    }
}
