using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LyncConsole.Tests
{
    /// <summary>
    /// LyncConsole.exe, built in src/, run under mono; its standard output is read line by line.
    /// </summary>
    class ConsoleRun : IDisposable
    {
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/bin/Debug/net48/LyncConsole.exe"));
        readonly BlockingCollection<string> output = new BlockingCollection<string>();
        public readonly Process Process;

        public ConsoleRun(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            Process = Process.Start(start);
            Process.OutputDataReceived += (sender, e) => { if (e.Data != null) output.Add(e.Data); };
            Process.BeginOutputReadLine();
        }

        /// <summary>The next line of output that holds the text, or null when none comes in time.</summary>
        public string WaitFor(string text, double seconds = 10)
        {
            string line;
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (output.TryTake(out line, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                if (line.Contains(text)) return line;
            }
            return null;
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill();
        }
    }

    public class ProgramTests
    {
        [Fact]
        public void BadStartOptionsEndTheProgram()
        {
            foreach (string arguments in new[] { "t", "t:5:1", "x:1", "t:x" })
            {
                using (ConsoleRun run = new ConsoleRun("d:1 " + arguments))
                {
                    Assert.NotNull(run.WaitFor("Invalid parameters, exiting"));
                    Assert.True(run.Process.WaitForExit(10000), arguments);
                }
            }
        }
    }
}
