/*
 * Runs uploads against a live SFTP server whose host, port, user and password are read from
 * environment variables when the class is first used. Options builds the shared arguments for
 * copying the top-level *.txt files to a remote folder. It takes the password as a parameter so
 * one test can send a wrong one. The upload test opens its own SSH.NET connection to make a fresh
 * remote folder and read back what the program wrote; the other test only checks the refusal.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Renci.SshNet;
using UglyToad.PdfPig;
using Xunit;

namespace DalviLio.Tests
{
    /// <summary>
    /// Against the SFTP server that the test command starts; its host, port, user and password
    /// come from the environment.
    /// </summary>
    public class SftpTests : IDisposable
    {
        private static readonly string Host = Environment.GetEnvironmentVariable("DALVILIO_SFTP_HOST");
        /// <summary>
        /// If DALVILIO_SFTP_PORT is unset or not a number, int.Parse throws during type
        /// initialization and every test in the class fails.
        /// </summary>
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("DALVILIO_SFTP_PORT"));
        private static readonly string User = Environment.GetEnvironmentVariable("DALVILIO_SFTP_USER");
        private static readonly string Password = Environment.GetEnvironmentVariable("DALVILIO_SFTP_PASSWORD");
        private readonly string folder = DalviLioRun.NewFolder();

        public SftpTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "src", "sub"));
            File.WriteAllText(Path.Combine(folder, "src", "a.txt"), "first file");
            File.WriteAllText(Path.Combine(folder, "src", "b.txt"), "second file");
            File.WriteAllText(Path.Combine(folder, "src", "sub", "c.txt"), "in a subdirectory");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string[] Options(string remote, string password)
        {
            return new[] { "--source=" + Path.Combine(folder, "src", "*.txt"), "--dest=" + remote, "--destinationSFTPAddress=sftp://" + Host, "--destinationSFTPPort=" + Port, "--destinationSFTPUserName=" + User, "--destinationSFTPUserPW=" + password };
        }

        [Fact]
        public void UploadWithSubdirsPutsFilesAndSubdirectoryOnTheServer()
        {
            // A new folder for each run, 32 hex digits with no hyphens, so repeated runs on the
            // same server do not collide.
            string remote = "/upload/" + Guid.NewGuid().ToString("N");
            string report = Path.Combine(folder, "report.pdf");
            using (SftpClient client = new SftpClient(Host, Port, User, Password))
            {
                client.Connect();
                // The folder is made beforehand, so the program uploads into an existing remote
                // directory.
                client.CreateDirectory(remote);

                // -s adds sub/c.txt, so the report must count three files and one subdirectory.
                var run = DalviLioRun.Start(Options(remote, Password).Concat(new[] { "-s", "--report=" + report }).ToArray());

                Assert.Equal(0, run.Code);
                Assert.Equal("first file", client.ReadAllText(remote + "/a.txt"));
                Assert.Equal("second file", client.ReadAllText(remote + "/b.txt"));
                Assert.Equal("in a subdirectory", client.ReadAllText(remote + "/sub/c.txt"));
            }
            // The remote path must not have been created on the local disk instead.
            Assert.False(Directory.Exists(remote));
            using (PdfDocument pdf = PdfDocument.Open(report))
            {
                string text = Regex.Replace(string.Concat(pdf.GetPages().Select(page => page.Text)), @"\s", "");
                Assert.Contains("Totalnumberoffilescopied:3", text);
                Assert.Contains("Totalnumberofsubdirectoriescopied:1", text);
                Assert.Contains("ResultverifiedusingSHA512checksumalgorithm:OK", text);
            }
        }

        [Fact]
        public void WrongPasswordEndsWithTheServersRefusal()
        {
            var run = DalviLioRun.Start(Options("/upload", "wrong"));

            Assert.NotEqual(0, run.Code);
            // The server's refusal text must reach the program's output.
            Assert.Contains("Permission denied", run.Output);
        }
    }
}
