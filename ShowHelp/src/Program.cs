using System;

namespace ShowHelp {
    internal class Program {
        private static void Main(string[] args) {
            // With no argument, or exactly "HELP", the help path runs. The match is
            // case-sensitive, and an unrecognised argument does nothing.
            if (args.Length == 0 || args[0] == "HELP") {
                string[] Pos = new string[6];
                string Correct = "";
                try {
                    Pos[0] =
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                        @"\Microsoft Shared\Help 9\dexplore.exe";
                    // If the CommonProgramFiles(x86) variable is not set, the concatenation yields
                    // a relative path starting with "\Microsoft Shared", which File.Exists checks
                    // against the current drive.
                    Pos[1] =
                        Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") +
                        @"\Microsoft Shared\Help 9\dexplore.exe";

                    Pos[2] =
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                        @"\Microsoft Shared\Help 8\dexplore.exe";
                    Pos[3] =
                        Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") +
                        @"\Microsoft Shared\Help 8\dexplore.exe";

                    Pos[4] =
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                        @"\Microsoft Shared\Help\dexplore.exe";
                    Pos[5] =
                        Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") +
                        @"\Microsoft Shared\Help\dexplore.exe";

                    // The first existing path wins, so Help 9 is preferred over Help 8 over the
                    // plain Help folder, and the native folder is checked before the x86 one.
                    for (int q = 0; q < Pos.Length; q++) {
                        if (System.IO.File.Exists(Pos[q])) {
                            Correct = Pos[q];
                            break;
                        }
                    }

                    // Correct stays empty only when no candidate exists.
                    if (Correct == "") {
                        System.Windows.Forms.MessageBox.Show("dexplore.exe could not be found.", "Error locating dexplore.exe",
                            System.Windows.Forms.MessageBoxButtons.OK);
                    } else {
                        System.Diagnostics.Process MyProcess = new System.Diagnostics.Process();
                        MyProcess.StartInfo.FileName = Correct;
                        // The help collection is opened at its DefaultPage named topic.
                        MyProcess.StartInfo.Arguments = "/helpcol ms-help://ZENVATRA.NML50 /LaunchNamedUrlTopic DefaultPage";
                        MyProcess.Start();
                    }
                }
                catch (Exception S) {
                    System.Windows.Forms.MessageBox.Show(S.Message);
                }
            }
            // Only one branch can run, since args[0] holds a single value.
            if (args.Length > 0 && args[0] == "SITE") {
                try {
                    // The URL goes to the shell, which opens it in the default browser.
                    System.Diagnostics.Process.Start("http://www.vendor.example/");
                }
                catch (Exception e1) {
                    System.Windows.Forms.MessageBox.Show(e1.Message);
                }
            }
            if (args.Length > 0 && args[0] == "BUYIT") {
                try {
                    System.Diagnostics.Process.Start("http://www.vendor.example/NET/buyit.htm");
                }
                catch (Exception e2) {
                    System.Windows.Forms.MessageBox.Show(e2.Message);
                }
            }
        }
    }
}
