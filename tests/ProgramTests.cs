using System;
using System.Threading;
using Xunit;

namespace LyncConsole.Tests
{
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

        /// <summary>Runs the program on a stand-in client of its own, once it has had time to hook it.</summary>
        static void WithClient(string arguments, Action<StandInClient, ConsoleRun> job)
        {
            string pipe = StandInClient.NewPipe();
            using (StandInClient client = new StandInClient(pipe))
            using (ConsoleRun run = new ConsoleRun(arguments, pipe))
            {
                Thread.Sleep(1500);
                job(client, run);
            }
        }

        /// <summary>Waits for one wake, then for the program to sleep again.</summary>
        static void AssertWakesAndSleeps(ConsoleRun run)
        {
            foreach (string line in new[] { "Time of wake", "virtual event was at", "we can go back to sleep now", "Time of screen off", "The machine would sleep now" })
            {
                Assert.NotNull(run.WaitFor(line));
            }
        }

        [Fact]
        public void WakesOnAMessageSleepsWithNoInputAndWakesAgainOnACall()
        {
            WithClient("d:1 t:1", (client, run) =>
            {
                client.Send("im sip:ann@example.org");
                AssertWakesAndSleeps(run);
                // The message wakes the screen once more for each of its other events.
                while (run.WaitFor("Time of wake", 2.5) != null) { }

                client.Send("call sip:ann@example.org");
                AssertWakesAndSleeps(run);
            });
        }

        [Fact]
        public void ExitsWhenSomeoneTypesDuringTheWait()
        {
            WithClient("d:1 t:3", (client, run) =>
            {
                client.Send("im sip:ann@example.org");
                Assert.NotNull(run.WaitFor("virtual event was at"));
                run.Type("");
                Assert.NotNull(run.WaitFor("user interaction detected"));
                Assert.NotNull(run.WaitFor("Received exit event, exiting"));
                Assert.True(run.Process.WaitForExit(5000));
                Assert.Equal(0, run.Process.ExitCode);
            });
        }

        [Fact]
        public void WakesNothingWithoutD1()
        {
            WithClient("d:0 t:1", (client, run) =>
            {
                client.Send("im sip:ann@example.org");
                client.Send("call sip:bob@example.org");
                Assert.Null(run.WaitFor("Time of wake", 3));
                Assert.False(run.Process.HasExited);
            });
        }

        [Fact]
        public void WakesNothingWhileSignedOut()
        {
            WithClient("d:1 t:1", (client, run) =>
            {
                // A sign-in with no sign-out before it, as when the program starts while the client
                // is signed out: a call still wakes once for its conversation and once for itself.
                client.Send("signin");
                client.Send("call sip:cy@example.org");
                int wakes = 0;
                while (run.WaitFor("Time of wake", 2.5) != null) wakes++;
                Assert.Equal(2, wakes);

                client.Send("signout");
                client.Send("im sip:ann@example.org");
                Assert.Null(run.WaitFor("Time of wake", 2));
                client.Send("signin");
                client.Send("im sip:bob@example.org");
                AssertWakesAndSleeps(run);
            });
        }

        [Fact]
        public void WakesOnAClientStartedAfterIt()
        {
            string pipe = StandInClient.NewPipe();
            using (ConsoleRun run = new ConsoleRun("d:1 t:1", pipe))
            {
                Thread.Sleep(1000);
                using (StandInClient client = new StandInClient(pipe))
                {
                    // More than the watch's interval, for it to see the client start.
                    Thread.Sleep(2000);
                    client.Send("im sip:ann@example.org");
                    AssertWakesAndSleeps(run);
                }
            }
        }
    }
}
