/*
 * Checks the installer's self-update. A newer version in the reply leads to moving the running exe
 * to a temp name and downloading the new one under the original name. A reply with the same, an
 * older or no version does not qualify. A failed download returns false. A server override file in
 * ProgramData is ignored when its owner cannot be checked.
 */
using System;
using System.IO;
using InsMan.Cmn;
using InsMan.Flow;
using Xunit;

namespace InsMan.Tests
{
    public class OwnUpdateTests
    {
        /// <summary>
        /// 自己更新：サーバーが新しい版を返せば、今の exe を一時名に退け、新しい exe を元の名前にダウンロードする
        /// （OwnUpdate.Update の手順。再起動はしない）
        /// </summary>
        [Fact]
        public void 新しい版の応答でインストーラーを入れ替える()
        {
            using (var restore = new Restore(FixedPlaces.InstallerLog))
            {
                // The folder is deleted when the Restore block ends.
                var dir = restore.TempDir();
                var release = Path.Combine(dir, "release.exe");
                var current = Path.Combine(dir, "c_installer.exe");
                System.IO.File.WriteAllText(release, "new");
                System.IO.File.WriteAllText(current, "old");

                var update = Json.ToInstallerUpdate($"{{ \"path\": \"{new Uri(release).AbsoluteUri}\", \"ver\": \"99.0.0\", \"installerId\": \"1\" }}");
                Assert.True(Config.IsNewVer(update.ver, Config.GetInstallerVer()));

                var tmp = OwnUpdate.MakeTempFilePath(current);
                // The running exe has to be moved aside before the new one can take its name.
                System.IO.File.Move(current, tmp);
                Assert.True(OwnUpdate.DownloadNewModlue(update, current));

                Assert.Equal("new", System.IO.File.ReadAllText(current));
                Assert.Equal("old", System.IO.File.ReadAllText(tmp));
                // The temp name keeps the .exe extension, and a second call gives a different name
                // than the one already in use.
                Assert.Equal(".exe", Path.GetExtension(tmp));
                Assert.NotEqual(tmp, OwnUpdate.MakeTempFilePath(current));
            }
        }

        /// <summary>
        /// 同じ版・古い版・版の無い応答では更新しない
        /// </summary>
        [Fact]
        public void 新しくない版では更新しない()
        {
            var own = Config.GetInstallerVer();
            // Same version, older version, and a reply without "ver" all compare as not newer.
            Assert.False(Config.IsNewVer(Json.ToInstallerUpdate($"{{ \"ver\": \"{own}\" }}").ver, own));
            Assert.False(Config.IsNewVer(Json.ToInstallerUpdate("{ \"ver\": \"0.9.9\" }").ver, own));
            Assert.False(Config.IsNewVer(Json.ToInstallerUpdate("{ \"path\": \"x\" }").ver, own));
        }

        /// <summary>
        /// 一般ユーザーも書ける ProgramData に置かれた接続先設定は、管理者かシステムのファイルと確かめられなければ使わない
        /// （Mono では所有者を読めないので使わない）
        /// </summary>
        [Fact]
        public void 確かめられない接続先設定は使わない()
        {
            using (new Sandbox())
            {
                // A config file pointing the App API at a local port, written in the shared
                // ProgramData folder. Sandbox deletes that folder if the test created it.
                var config = Sandbox.Touch("<Installer><App>http://localhost:1/app</App></Installer>",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VELVIRIO Inc", "Installer.config");
                // The built-in address is still returned, so the file is ignored.
                Assert.Equal("https://installer-api.example/Installer/app", Config.ServerApi(WebAPI.App));
                System.IO.File.Delete(config);
            }
        }

        /// <summary>
        /// 新しい exe をダウンロードできなければ失敗を返す（Update はそれを見て退けた exe を元に戻す）
        /// </summary>
        [Fact]
        public void ダウンロードできなければ失敗()
        {
            using (var restore = new Restore(FixedPlaces.InstallerLog))
            {
                var dir = restore.TempDir();
                // The URI points to a file that does not exist, so the download fails.
                var update = new InstallerUpdate { path = new Uri(Path.Combine(dir, "missing.exe")).AbsoluteUri };
                Assert.False(OwnUpdate.DownloadNewModlue(update, Path.Combine(dir, "c_installer.exe")));
            }
        }
    }
}
