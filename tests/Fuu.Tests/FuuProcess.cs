using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Fuu.Tests
{
    /// <summary>
    /// Runs the program as a user would (mono bin/Fuu.exe ...) in a user folder of its own. A failure
    /// also shows a message box that waits for a click: the run ends at the expected text.
    /// </summary>
    public class FuuProcess : IDisposable
    {
        public static readonly string Root = FindRoot();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "fuu-test-" + Guid.NewGuid().ToString("N"));
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();

        public FuuProcess()
        {
            Directory.CreateDirectory(Folder);
            Environment["XDG_CONFIG_HOME"] = Folder;
            Environment["FUU_BENCH"] = Path.Combine(Folder, "bench.txt");
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        public string File(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        public string Bench(params string[] lines)
        {
            return File("bench.txt", string.Join("\n", lines) + "\n");
        }

        public Process Start(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "bin", "Fuu.exe") + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            foreach (KeyValuePair<string, string> e in Environment)
                psi.EnvironmentVariables[e.Key] = e.Value;
            return Process.Start(psi);
        }

        /// <summary>
        /// The output (and errors) of a run: until it exits, or until expected shows (then the run is
        /// ended), or the timeout. ExitCode is -1 when the run was ended.
        /// </summary>
        public string Run(out int exitCode, string expected, params string[] args)
        {
            StringBuilder output = new StringBuilder();
            using (Process p = Start(args))
            {
                p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();

                DateTime end = DateTime.Now.AddSeconds(60);
                while (!p.WaitForExit(100) && DateTime.Now < end)
                {
                    lock (output)
                        if (expected != null && output.ToString().Contains(expected))
                            break;
                }
                exitCode = -1;
                if (p.HasExited)
                    exitCode = p.ExitCode;
                else
                    Thread.Sleep(200);
                Stop(p);
            }
            lock (output)
                return output.ToString();
        }

        /// <summary>
        /// Ends a run that is still going, then gives the X server the moment it takes to reset
        /// once its last client is gone: a window opened meanwhile fails.
        /// </summary>
        public static void Stop(Process p)
        {
            try { p.Kill(); } catch (InvalidOperationException) { }
            p.WaitForExit();
            Thread.Sleep(500);
        }

        /// <summary>
        /// Answers the dialog of that title, once it shows, with keys (Return: OK, Escape: Cancel);
        /// the run goes on meanwhile.
        /// </summary>
        public static Process Answer(string title, string keys)
        {
            return Process.Start("xdotool", "search --sync --name \"" + title + "\" windowfocus key " + keys);
        }

        /// <summary>
        /// Starts a stand-in server of stubs/servers; its first line says that it listens.
        /// </summary>
        public static Process Server(string script, string args, string ready)
        {
            ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "servers", script) + "\" " + args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            Process server = Process.Start(psi);
            Xunit.Assert.Contains(ready, server.StandardOutput.ReadLine());
            return server;
        }

        public string Run(params string[] args)
        {
            int exitCode;
            return Run(out exitCode, null, args);
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (Exception) { }
        }
    }
}
