using Xunit;

namespace DalviLio.Tests
{
    public class ArgumentTests
    {
        [Fact]
        public void HelpPrintsUsageAndEveryOption()
        {
            var run = DalviLioRun.Start("-h");

            Assert.Equal(0, run.Code);
            Assert.Contains("Usage: DalviLio", run.Output);
            foreach (string option in new[] { "--help", "--subdirs", "--sfalse", "--source", "--dest", "--report", "--SHA512", "--XML", "--sign", "--signPW", "--tag" })
                Assert.Contains(option, run.Output);
        }
    }
}
