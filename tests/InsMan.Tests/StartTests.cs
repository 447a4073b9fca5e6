/*
 * Checks how the installer reads its command line: relaunching after a self-update deletes the old
 * exe and keeps the other switches, and switches are found after an unquoted path with spaces. It
 * also checks that the updater exe embeds every resource name its source refers to. Arguments are
 * split the way Windows does before parsing, and the repository root is found from this file's
 * build-time path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using InsMan.Cmn;
using InsMan.Flow;
using Xunit;

namespace InsMan.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The switch names that ParseCommandLine looks for, one per CommandKey member.
        /// </summary>
        private static readonly string[] Keys = Enum.GetNames(typeof(CommandKey));

        // The command line as Windows splits it: spaces separate, quotes group and are dropped.
        private static string[] Split(string commandLine) =>
            Regex.Matches(commandLine, "\"[^\"]*\"|[^\\s\"]+").Cast<Match>().Select(m => m.Value.Trim('"')).ToArray();

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time. Two levels up from its
        /// folder is the repository root.
        /// </summary>
        private static string Root([CallerFilePath] string thisFile = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));

        [Fact]
        public void RelaunchAfterOwnUpdateDeletesTheOldInstallerAndKeepsAutoUpdate()
        {
            // The space in the folder name checks that the quoted TmpInstaller path stays one
            // argument. For example, "/TmpInstaller \"C:\\a b\\x.exe\"" splits into two tokens.
            string dir = Path.Combine(Path.GetTempPath(), "Fensa Tec " + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            // The old installer, under the temp name a self-update would have used.
            string tmpInstaller = OwnUpdate.MakeTempFilePath(Path.Combine(dir, Config.InstallerModuleName()));
            System.IO.File.WriteAllText(tmpInstaller, "old");

            // OwnUpdate.Update の引数と同じ形 (親プロセスは終了済み)
            string args = String.Format("/{0} {1} /{2} \"{3}\"", CommandKey.OwnUpdateProcessId, Int32.MaxValue, CommandKey.TmpInstaller, tmpInstaller)
                + String.Format(" /{0} {1}", CommandKey.AutoUpdateId, 1);
            // Int32.MaxValue is used as the parent process id so that no running process matches
            // and the wait returns at once.
            Dictionary<string, string> cmd = Config.ParseCommandLine(Keys, Split(args));

            // Waiting succeeds, the old exe is deleted, and the AutoUpdateId switch from the same
            // command line is still there.
            Assert.True(OwnUpdate.WaitOwnUpdate(cmd));
            Assert.False(System.IO.File.Exists(tmpInstaller));
            Assert.Equal("1", cmd["AutoUpdateId"]);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SwitchesAreFoundAfterAnUnquotedPathWithSpaces()
        {
            // Install.RegInstallInfoToWindows のアンインストールコマンド (パスは引用符なし)
            string uninstall = String.Format("{0} /{1} {2}", @"C:\Program Data\Fensa Tec\Installer\" + Config.InstallerModuleName(), CommandKey.UninstallProductId, (int)ProductShape.Flesty);
            // Skip(1) drops only "C:\Program". The rest of the split path stays in the argument
            // list, and the switch after it must still be found.
            Dictionary<string, string> cmd = Config.ParseCommandLine(Keys, Split(uninstall).Skip(1).ToArray());
            Assert.Equal("3", cmd["UninstallProductId"]);
            // Switches that are not given still appear as keys, with the value null.
            Assert.Null(cmd["UpdateProductId"]);

            // CheckVelvirioUpdate.StartUpdater の引数
            cmd = Config.ParseCommandLine(Keys, Split(String.Format("/{0} {1} /{2} {3}", CommandKey.UpdateProductId, 3, CommandKey.UpdateProcessId, 4120)));
            Assert.Equal("3", cmd["UpdateProductId"]);
            Assert.Equal("4120", cmd["UpdateProcessId"]);
            Assert.Null(cmd["UninstallProductId"]);
        }

        [Fact]
        public void PatchToolEmbedsEveryPayloadItWrites()
        {
            string root = Root();
            string src = System.IO.File.ReadAllText(Path.Combine(root, "src/A_sUpdater/App.xaml.cs"));
            // Collects each quoted resource name the updater's source uses. The test expects seven
            // of them.
            string[] payload = Regex.Matches(src, "\"(A_sUpdater\\.Resource\\.[^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

            // The test's output folder sits one level inside the build configuration folder, so
            // its parent's name (such as Debug) locates the matching updater build.
            string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string exe = Path.Combine(root, "src/A_sUpdater/bin", config, "net48/A_sUpdater.exe");
            // Loads the exe for reflection only, so its resources can be listed without running
            // its code.
            string[] names = Assembly.ReflectionOnlyLoadFrom(exe).GetManifestResourceNames();

            Assert.Equal(7, payload.Length);
            Assert.Empty(payload.Except(names));
        }
    }
}
