/*
 * Runs DalviLio as a process through DalviLioRun and checks its exit codes and printed output.
 * "-h" must end with 0 and print the usage line with every long option, while no arguments end
 * with 210 and still print the usage. A second test builds a throwaway folder of source,
 * destination and report files, then runs refused combinations of pattern, single file,
 * destination and switches, expecting codes from 211 to 240.
 */
using System.IO;
using Xunit;

namespace DalviLio.Tests
{
    public class ArgumentTests
    {
        [Fact]
        public void HelpPrintsUsageAndEveryOptionAndNoArgumentsGives210()
        {
            var run = DalviLioRun.Start("-h");

            Assert.Equal(0, run.Code);
            Assert.Contains("Usage: DalviLio", run.Output);
            foreach (string option in new[] { "--help", "--subdirs", "--sfalse", "--source", "--dest", "--report", "--SHA512", "--XML", "--sign", "--signPW", "--tag" })
                Assert.Contains(option, run.Output);

            run = DalviLioRun.Start();
            Assert.Equal(210, run.Code);
            Assert.Contains("Usage: DalviLio", run.Output);
        }

        [Fact]
        public void RefusalsEndWithTheirCodes()
        {
            string folder = DalviLioRun.NewFolder();
            string source = Path.Combine(folder, "src");
            string destination = Path.Combine(folder, "dst");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            // The destination already holds a sub folder and an a.txt containing "old", which both
            // 220 cases run into.
            Directory.CreateDirectory(Path.Combine(destination, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "b.txt"), "b");
            File.WriteAllText(Path.Combine(destination, "a.txt"), "old");
            string report = Path.Combine(folder, "report.pdf");
            File.WriteAllText(report, "");
            string pattern = Path.Combine(source, "*.txt");
            string b = Path.Combine(source, "b.txt");

            Assert.Equal(211, DalviLioRun.Start("--source=" + pattern, "--dest=" + folder, "-s", "--sfalse").Code);
            Assert.Equal(212, DalviLioRun.Start(b).Code);
            Assert.Equal(213, DalviLioRun.Start(b, destination, "-x").Code);
            Assert.Equal(214, DalviLioRun.Start("--source=" + b, "--dest=" + Path.Combine(folder, "c.txt"), "-s").Code);
            Assert.Equal(220, DalviLioRun.Start("--source=" + pattern, "--dest=" + destination).Code);
            // The refused run must leave the destination's existing a.txt as it was.
            Assert.Equal("old", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal(220, DalviLioRun.Start(Path.Combine(source, "a.txt"), destination).Code);
            Assert.Equal(221, DalviLioRun.Start("--source=" + Path.Combine(source, "b.*"), "--dest=" + destination, "-s").Code);
            Assert.Equal(222, DalviLioRun.Start(b, Path.Combine(folder, "missing")).Code);
            Assert.Equal(240, DalviLioRun.Start("--source=" + pattern, "--dest=" + folder, "--report=" + report).Code);
            // Deletes the whole throwaway tree, source, destination and report included.
            Directory.Delete(folder, true);
        }
    }
}
