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
    }
}
