/*
 * Tests reading and writing the update info JSON that sits beside the running assembly. Restore
 * puts that file and the installer log back after each test, so saves here do not leak into other
 * runs.
 */
using System;
using System.IO;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    public class UpdateCheckTests
    {
        // 更新情報は実行中の exe と同じ名前の .json
        static readonly string UpdateInfoFile = Path.ChangeExtension(typeof(Config).Assembly.Location, "json");

        /// <summary>
        /// 起動時の更新確認：「7日間確認しない」で保存した日まで確認を飛ばし（now &lt; nextCheckDay）、
        /// 更新を受けて消せば次の起動で確認する（c_updater の SkipUpdate が読む値）
        /// </summary>
        [Fact]
        public void 次回確認日を保存して読み戻す()
        {
            using (var restore = new Restore(UpdateInfoFile, FixedPlaces.InstallerLog))
            {
                var installDir = restore.TempDir();
                UpdateInfo info;
                // With nothing saved, loading succeeds with no next-check day and the Online
                // connection type.
                Assert.True(Config.LoadUpdateInfo(out info, installDir, ProductShape.As));
                Assert.Null(info.nextCheckDay);
                Assert.Equal(NetConnectionType.Online, info.netType);

                var day = DateTime.Now.AddDays(7);
                // A saved day is read back unchanged by the next load.
                Assert.True(Config.SaveNextCheckDay(day));
                Assert.True(Config.LoadUpdateInfo(out info, installDir, ProductShape.As));
                Assert.Equal(day, info.nextCheckDay);

                // Removing the next-check day makes the following load return null, so the check
                // runs again.
                Config.RemoveNextCheckDayInfo();
                Assert.True(Config.LoadUpdateInfo(out info, installDir, ProductShape.As));
                Assert.Null(info.nextCheckDay);
            }
        }

        /// <summary>
        /// 保存済みのオフライン設定は上書きされず（確認を飛ばす）、
        /// インストール先が無いか製品が Non・情報アプリなら読み込み失敗（確認する）
        /// </summary>
        [Fact]
        public void 更新情報の読み込みの規則()
        {
            using (var restore = new Restore(UpdateInfoFile, FixedPlaces.InstallerLog))
            {
                var installDir = restore.TempDir();
                UpdateInfo info;
                // A saved Offline type survives LoadUpdateInfo instead of being replaced by the
                // Online value seen on a fresh load.
                Config.SaveUpdateInfo(new UpdateInfo { netType = NetConnectionType.Offline });
                Assert.True(Config.LoadUpdateInfo(out info, installDir, ProductShape.As));
                Assert.Equal(NetConnectionType.Offline, info.netType);

                // An empty install folder makes the load fail, and so does a product of Non or
                // VelvirioInfo.
                Assert.False(Config.LoadUpdateInfo(out info, "", ProductShape.As));
                Assert.False(Config.LoadUpdateInfo(out info, installDir, ProductShape.Non));
                Assert.False(Config.LoadUpdateInfo(out info, installDir, ProductShape.VelvirioInfo));
            }
        }
    }
}
