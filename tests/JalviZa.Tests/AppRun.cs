using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit.Sdk;

namespace JalviZa.Tests
{
    /// <summary>
    /// The app (or its example scene) as a user runs it: started with its own data folder and driven
    /// with console device commands; each command gives back the screen printed after it.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> screens = new BlockingCollection<string>();
        readonly StringBuilder log = new StringBuilder();

        public string DataPath { get; }

        public AppRun(string arguments = "", string apiRoot = null, string dataPath = null)
        {
            DataPath = dataPath ?? Directory.CreateTempSubdirectory("jalviza-").FullName;
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "JalviZa.dll") + "\" " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = DataPath;
            start.Environment["JALVIZA_API_ROOT"] = apiRoot ?? "http://127.0.0.1:9/";
            process = Process.Start(start);
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginErrorReadLine();
            new Thread(ReadScreens) { IsBackground = true }.Start();
        }

        /// <summary>What the app logged (stderr) so far.</summary>
        public string Log { get { lock (log) return log.ToString(); } }

        void ReadScreens()
        {
            StringBuilder screen = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                if (line.Length == 0)
                {
                    screens.Add(screen.ToString());
                    screen.Clear();
                }
                else
                {
                    screen.AppendLine(line);
                }
            }
            screens.CompleteAdding();
        }

        /// <summary>Runs a command that asks for a line (the folder browser), answers it, and returns the screen.</summary>
        public string Answer(string command, string answer) => Do(command + "\n" + answer);

        /// <summary>Runs one command and returns the screen printed after it.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            if (!screens.TryTake(out string screen, TimeSpan.FromSeconds(60)))
                throw new XunitException("No screen after '" + command + "'. Log:\n" + Log);
            return screen;
        }

        /// <summary>Waits until the screen shows text, or fails with the last screen.</summary>
        public string WaitFor(string text, double seconds = 20) => WaitUntil(screen => screen.Contains(text), "'" + text + "'", seconds);

        /// <summary>Waits until the app has logged text.</summary>
        public void WaitForLog(string text, double seconds = 20) => WaitUntil(_ => Log.Contains(text), "the log line '" + text + "'", seconds);

        public string WaitUntil(Func<string, bool> condition, string what, double seconds = 20)
        {
            Stopwatch clock = Stopwatch.StartNew();
            string screen = Do("screen");
            while (!condition(screen))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    throw new XunitException("Waited for " + what + ". Last screen:\n" + screen + "\nLog:\n" + Log);
                screen = Do("wait 0.2");
            }
            return screen;
        }

        /// <summary>The line of the first visible element with this name.</summary>
        public static string Line(string screen, string name, int n = 1)
        {
            return screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(name + " [")).Skip(n - 1).FirstOrDefault();
        }

        public bool HasExited => process.WaitForExit(10000);

        public void Dispose()
        {
            try
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(10000)) process.Kill(true);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
