/*
 * Runs the program as a separate process against a fresh source tree and checks what lands in the
 * destination. The tests cover pattern copies, copying subdirectories with -s, copying one file
 * under a new name, the positional argument form and the --SHA512 hash printout. xUnit builds a
 * new instance for each test, so every test gets its own temporary folder from the constructor.
 * Dispose deletes that folder with everything in it.
 */
using System;
using System.IO;
using Xunit;

namespace DalviLio.Tests
{
    public class CopyTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so tests running side by side never share files.
        /// </summary>
        private readonly string folder = DalviLioRun.NewFolder();
        private readonly string source;
        private readonly string destination;

        /// <summary>src holds a.txt (written in 2020), b.txt, c.log and sub/d.txt; dst is empty.</summary>
        public CopyTests()
        {
            source = Path.Combine(folder, "src");
            destination = Path.Combine(folder, "dst");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            Directory.CreateDirectory(destination);
            File.WriteAllText(Path.Combine(source, "a.txt"), "first file");
            // A fixed past time that the copy cannot produce by chance, so a matching time on the
            // copy shows it was carried over.
            File.SetLastWriteTimeUtc(Path.Combine(source, "a.txt"), new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            File.WriteAllText(Path.Combine(source, "b.txt"), "second file");
            File.WriteAllText(Path.Combine(source, "c.log"), "not matched");
            File.WriteAllText(Path.Combine(source, "sub", "d.txt"), "in a subdirectory");
            // Set after d.txt is written, because creating a file inside sub updates the
            // directory's own write time and would replace this value.
            Directory.SetLastWriteTimeUtc(Path.Combine(source, "sub"), new DateTime(2021, 5, 6, 7, 8, 9, DateTimeKind.Utc));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PatternCopyCarriesContentAndLastWriteTime()
        {
            // Without -s the pattern matches only top-level files: a.txt and b.txt, but not c.log
            // and not sub/d.txt.
            var run = DalviLioRun.Start("--source=" + Path.Combine(source, "*.txt"), "--dest=" + destination);

            Assert.Equal(0, run.Code);
            Assert.Equal("first file", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), File.GetLastWriteTimeUtc(Path.Combine(destination, "a.txt")));
            Assert.Equal("second file", File.ReadAllText(Path.Combine(destination, "b.txt")));
            Assert.False(File.Exists(Path.Combine(destination, "c.log")));
            Assert.False(Directory.Exists(Path.Combine(destination, "sub")));
        }

        [Fact]
        public void SubdirsRecreatesTheTreeWithDirectoryTimes()
        {
            var run = DalviLioRun.Start("--source=" + Path.Combine(source, "*.txt"), "--dest=" + destination, "-s");

            Assert.Equal(0, run.Code);
            Assert.Equal("in a subdirectory", File.ReadAllText(Path.Combine(destination, "sub", "d.txt")));
            // The subdirectory's own write time is carried over along with its files.
            Assert.Equal(new DateTime(2021, 5, 6, 7, 8, 9, DateTimeKind.Utc), Directory.GetLastWriteTimeUtc(Path.Combine(destination, "sub")));
        }

        [Fact]
        public void RenameCopiesOneFileUnderAnotherName()
        {
            // The destination names a file that does not exist yet, so a.txt is written under that
            // name rather than into a folder.
            var run = DalviLioRun.Start("--source=" + Path.Combine(source, "a.txt"), "--dest=" + Path.Combine(destination, "renamed.txt"));

            Assert.Equal(0, run.Code);
            // Exactly one file in dst shows that nothing else was copied.
            Assert.Equal(new[] { Path.Combine(destination, "renamed.txt") }, Directory.GetFiles(destination));
            Assert.Equal("first file", File.ReadAllText(Path.Combine(destination, "renamed.txt")));
        }

        [Fact]
        public void PositionalFormWithSTrueCopiesTheTree()
        {
            // Source and destination are given without option names, and the subdirectory switch
            // is given in its -sTrue form.
            var run = DalviLioRun.Start(Path.Combine(source, "*.txt"), destination, "-sTrue");

            Assert.Equal(0, run.Code);
            Assert.Equal("second file", File.ReadAllText(Path.Combine(destination, "b.txt")));
            Assert.Equal("in a subdirectory", File.ReadAllText(Path.Combine(destination, "sub", "d.txt")));
        }

        [Fact]
        public void Sha512PrintsTheHashOfOneFile()
        {
            File.WriteAllText(Path.Combine(source, "abc.txt"), "abc");

            // With no --dest the program only hashes the source.
            var run = DalviLioRun.Start("--SHA512", "--source=" + Path.Combine(source, "abc.txt"));

            Assert.Equal(0, run.Code);
            // Output holds stdout and stderr together, so equality after trimming also shows that
            // nothing else was printed.
            Assert.Equal("0xDDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD454D4423643CE80E2A9AC94FA54CA49F", run.Output.Trim());
        }
    }
}
