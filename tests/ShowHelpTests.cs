using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Zenvatra.MatrixLibrary.Tests
{
    public class ShowHelpTests
    {
        [Fact]
        public void HelpStartsTheHelpViewerAtTheDefaultPage()
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string root = here;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(here, "ShowHelp.exe") + "\" HELP")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["CommonProgramFiles(x86)"] = Path.Combine(root, "stubs", "dexplore", "bin", "CommonProgramFiles");
            using (Process process = Process.Start(start))
            {
                bool exited = process.WaitForExit(60000);
                if (!exited)
                    process.Kill();
                Assert.True(exited);
                string output = process.StandardOutput.ReadToEnd();
                Assert.Equal(new[] { "/helpcol", "ms-help://ZENVATRA.NML50", "/LaunchNamedUrlTopic", "DefaultPage" },
                    output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }
    }
}
