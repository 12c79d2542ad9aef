using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DalviLio.Tests
{
    /// <summary>
    /// Starts the built DalviLio.exe under mono, one run a process, because its state lives in
    /// static fields.
    /// </summary>
    public static class DalviLioRun
    {
        public static (int Code, string Output) Start(params string[] arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalviLio.exe") }.Concat(arguments).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // In the C locale mono's system code page is ASCII, as a Windows one is ANSI, so text
            // that must be UTF-8 is not UTF-8 by chance.
            info.EnvironmentVariables["LANG"] = "C";
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        /// <summary>A new empty folder under the temp folder.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dalvilio-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
