/*
 * Copies two text files with --report and reads the resulting PDF: its extracted text, its
 * embedded XML attachment and its digital signature. Sha512 hashes the source files locally in the
 * same 0x-prefixed uppercase hex form the report is checked against, so each test can match the
 * listed values. AttachedXml pulls the one attachment named "DalviLio report.xml" out of the
 * report and parses it. The signing tests load test.pfx from the test output folder with the
 * password "test". A wrong password must stop the run before any report is written.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Xunit;

namespace DalviLio.Tests
{
    public class ReportTests : IDisposable
    {
        private readonly string folder = DalviLioRun.NewFolder();
        private readonly string pattern;
        private readonly string destination;
        private readonly string report;

        /// <summary>src holds a.txt and b.txt; dst is empty; the report goes beside them.</summary>
        public ReportTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "src"));
            File.WriteAllText(Path.Combine(folder, "src", "a.txt"), "first file");
            File.WriteAllText(Path.Combine(folder, "src", "b.txt"), "second file");
            pattern = Path.Combine(folder, "src", "*.txt");
            destination = Path.Combine(folder, "dst");
            Directory.CreateDirectory(destination);
            report = Path.Combine(folder, "report.pdf");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static string Sha512(string file)
        {
            using (SHA512 sha = SHA512.Create())
                return "0x" + string.Concat(sha.ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("X2")));
        }

        [Fact]
        public void ReportHoldsSummaryFilesHeaderAndFooter()
        {
            var run = DalviLioRun.Start("--source=" + pattern, "--dest=" + destination, "--report=" + report);

            Assert.Equal(0, run.Code);
            string text;
            using (PdfDocument pdf = PdfDocument.Open(report))
                text = Regex.Replace(string.Concat(pdf.GetPages().Select(page => page.Text)), @"\s", "");
            foreach (string line in new[] { "Summary:", "User:", "Commandline:DalviLio", "DalviLiolicense:Demoversion", "Totalnumberoffilescopied:2", "ResultverifiedusingSHA512checksumalgorithm:OK", "Files:", "Tag:", "Template:DalviLio_template_1.2", "Page1of1" })
                Assert.Contains(line, text);
            foreach (string name in new[] { "a.txt", "b.txt" })
            {
                string file = Path.Combine(folder, "src", name);
                // Each source path must be followed directly by its hash, which also shows the
                // report lists source paths, not destination paths.
                Assert.Contains(file + Sha512(file), text);
            }
        }

        [Fact]
        public void XmlAttachmentHoldsTagAndFiles()
        {
            // A non-ASCII tag; together with the runner's C locale, it shows the attachment text
            // is written as UTF-8 rather than in the system code page.
            var run = DalviLioRun.Start("--source=" + pattern, "--dest=" + destination, "--report=" + report, "--XML", "--tag=Tür");

            Assert.Equal(0, run.Code);
            XmlDocument xml = AttachedXml();
            Assert.Equal("Tür", xml.SelectSingleNode("/body/Header/Tag").InnerText);
            Assert.Equal("OK", xml.SelectSingleNode("/body/Summary/Result_verified_using_SHA512_checksum_algorithm").InnerText);
            // Keyed by the name, which is the full source path; ToDictionary throws on a repeated
            // name, so a count of two means two distinct files.
            var listed = xml.SelectNodes("/body/Files/File").Cast<XmlNode>().ToDictionary(f => f["Name"].InnerText, f => f["SHA512"].InnerText);
            Assert.Equal(2, listed.Count);
            foreach (string name in new[] { "a.txt", "b.txt" })
            {
                string file = Path.Combine(folder, "src", name);
                Assert.Equal(Sha512(file), listed[file]);
            }
        }

        [Fact]
        public void XmlAttachmentOfARenamePairsTheSourceWithItsHash()
        {
            string file = Path.Combine(folder, "src", "a.txt");

            var run = DalviLioRun.Start("--source=" + file, "--dest=" + Path.Combine(destination, "renamed.txt"), "--report=" + report, "--XML");

            Assert.Equal(0, run.Code);
            // For a rename, the entry is still listed under the source path, not the new name.
            Assert.Equal(Sha512(file), AttachedXml().SelectSingleNode("/body/Files/File[Name='" + file + "']/SHA512").InnerText);
        }

        private XmlDocument AttachedXml()
        {
            XmlDocument xml = new XmlDocument();
            using (PdfDocument pdf = PdfDocument.Open(report))
            {
                Assert.True(pdf.Advanced.TryGetEmbeddedFiles(out var files));
                // Single fails the test if the attachment is missing or appears more than once.
                EmbeddedFile attachment = files.Single(f => f.Name == "DalviLio report.xml");
                xml.LoadXml(Encoding.UTF8.GetString(attachment.Bytes.ToArray()));
            }
            return xml;
        }

        [Fact]
        public void SignatureVerifiesOverItsByteRange()
        {
            string certificate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx");

            var run = DalviLioRun.Start("--source=" + pattern, "--dest=" + destination, "--report=" + report, "--sign=" + certificate, "--signPW=test");

            Assert.Equal(0, run.Code);
            byte[] bytes = File.ReadAllBytes(report);
            // ISO-8859-1 maps every byte to one character, so string offsets equal the byte
            // offsets that /ByteRange gives.
            string raw = Encoding.GetEncoding("ISO-8859-1").GetString(bytes);
            // The four numbers are the start and length of the part before the signature, then the
            // start and length of the part after it; Skip(1) drops the whole-match group.
            int[] range = Regex.Match(raw, @"/ByteRange\s*\[\s*(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s*\]").Groups.Cast<Group>().Skip(1).Select(g => int.Parse(g.Value)).ToArray();
            // The hex signature begins right where the first range ends. For [0 900 20000 1500] it
            // starts at offset 900, and the signed bytes are 0 to 899 plus 20000 to 21499.
            string contents = Regex.Match(raw.Substring(range[0] + range[1]), @"^<([0-9A-Fa-f]+)>").Groups[1].Value;
            byte[] signed = bytes.Skip(range[0]).Take(range[1]).Concat(bytes.Skip(range[2]).Take(range[3])).ToArray();
            byte[] signature = Enumerable.Range(0, contents.Length / 2).Select(i => Convert.ToByte(contents.Substring(i * 2, 2), 16)).ToArray();
            // Detached: the signed bytes are supplied here rather than carried in the signature.
            // CheckSignature(true) checks the signature only, not the certificate chain.
            SignedCms cms = new SignedCms(new ContentInfo(signed), true);
            cms.Decode(signature);
            cms.CheckSignature(true);
            // The signer must be the certificate from test.pfx.
            Assert.Equal(new X509Certificate2(certificate, "test").Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);

            // Flipping one bit of the signed bytes must make the same signature fail.
            signed[10] ^= 1;
            cms = new SignedCms(new ContentInfo(signed), true);
            cms.Decode(signature);
            Assert.ThrowsAny<CryptographicException>(() => cms.CheckSignature(true));
        }

        [Fact]
        public void WrongSignPasswordEndsWithAnErrorAndNoReport()
        {
            var run = DalviLioRun.Start("--source=" + pattern, "--dest=" + destination, "--report=" + report, "--sign=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx"), "--signPW=wrong");

            // The run must fail, print why, and leave no report file behind.
            Assert.NotEqual(0, run.Code);
            Assert.NotEqual("", run.Output);
            Assert.False(File.Exists(report));
        }
    }
}
