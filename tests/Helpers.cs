using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The WMI watch sees every lync.exe on the machine: tests that start stand-in clients run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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

        public ConsoleRun(string arguments, string pipe = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            if (pipe != null) start.EnvironmentVariables["LYNC_PIPE"] = pipe;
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

        /// <summary>A line typed at the program's console: the person at the machine.</summary>
        public void Type(string line)
        {
            Process.StandardInput.WriteLine(line);
            Process.StandardInput.Flush();
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill();
        }
    }

    /// <summary>
    /// The stand-in Lync client, stubs/lync.exe, on a pipe of its own; Send types a line into it.
    /// </summary>
    class StandInClient : IDisposable
    {
        static readonly string Script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/lync.exe"));
        readonly Process process;
        readonly string pipe;

        public static string NewPipe()
        {
            return Path.Combine(Path.GetTempPath(), "lync-" + Guid.NewGuid().ToString("N") + ".pipe");
        }

        public StandInClient(string pipe)
        {
            this.pipe = pipe;
            ProcessStartInfo start = new ProcessStartInfo(Script) { UseShellExecute = false, RedirectStandardInput = true };
            start.EnvironmentVariables["LYNC_PIPE"] = pipe;
            process = Process.Start(start);
            for (int i = 0; i < 500 && !File.Exists(pipe); i++) Thread.Sleep(10);
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(3000)) process.Kill();
            File.Delete(pipe);
            // More than the watch's interval, for every LyncService to see the client stop.
            Thread.Sleep(1500);
        }
    }
}
