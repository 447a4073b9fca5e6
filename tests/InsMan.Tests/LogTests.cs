/*
 * Checks that steps written by the install module under one run key are read back and copied into
 * the installer log. Commas and line breaks in a step must not break the log's CSV row. A job that
 * throws on the log worker thread must not stop later jobs.
 */
using System.IO;
using System.Linq;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    public class LogTests
    {
        /// <summary>
        /// report.txt sits in the same folder as the installer log, and both are emptied and
        /// restored around the test.
        /// </summary>
        static readonly string ReportLog = Path.Combine(Path.GetDirectoryName(FixedPlaces.InstallerLog), "report.txt");

        /// <summary>
        /// 各手順のログ：インストールモジュールが実行キーで書いた手順だけを読み戻し、
        /// インストーラーのログに手順（STEP）または警告として書き写す（Log.InstallationStep）
        /// </summary>
        [Fact]
        public void 実行キーの手順をインストーラーのログに写す()
        {
            using (new Restore(FixedPlaces.InstallerLog, ReportLog))
            {
                var key = InstallLog.MakeUniqKey();
                Assert.True(InstallLog.Write(key, "手順1 " + key));
                // This line goes under a new key but its text contains the first key, so the
                // filter on key at the reading step must not match it.
                Assert.True(InstallLog.Write(InstallLog.MakeUniqKey(), "別の実行 " + key));
                Assert.True(InstallLog.Write(key, "手順2 " + key, true));

                var steps = InstallLog.ReadInstallationMsg(key);
                // Steps come back in write order, and each carries its error flag (only the second
                // one is true).
                Assert.Equal(new[] { "手順1 " + key + " False", "手順2 " + key + " True" }, steps.Select(s => s.Msg + " " + s.Error));

                Log.InstallationStep(key);
                // 列：…,イベント(7),…,手順(13),エラー(14),…
                var lines = System.IO.File.ReadAllLines(FixedPlaces.InstallerLog).Where(l => l.Contains(key)).Select(l => l.Split(','));
                // A normal step lands in column 13 with event STEP. An error step leaves column 13
                // empty and puts the text, prefixed WARNING:, in column 14.
                Assert.Equal(new[] { "STEP|手順1 " + key + "|", "STEP||WARNING:手順2 " + key }, lines.Select(c => c[7] + "|" + c[13] + "|" + c[14]));
            }
        }

        /// <summary>
        /// 手順の文のカンマと末尾の改行は CSV の一行を崩さない
        /// </summary>
        [Fact]
        public void 手順の文のカンマと改行()
        {
            using (new Restore(FixedPlaces.InstallerLog))
            {
                var key = InstallLog.MakeUniqKey();
                // The comma and the trailing CRLF would otherwise split the row into two cells and
                // two lines.
                Log.InstallStep("a,b " + key + "\r\n");
                var columns = System.IO.File.ReadAllLines(FixedPlaces.InstallerLog).Single(l => l.Contains(key)).Split(',');
                Assert.Equal(16, columns.Length);
                // The comma is stored as '|' and the trailing line break is dropped, which keeps
                // the row at 16 columns.
                Assert.Equal("a|b " + key, columns[13]);
            }
        }

        /// <summary>
        /// ログ送信のジョブが例外を出しても、送信スレッドもプロセスも止まらず次のジョブが走る
        /// </summary>
        [Fact]
        public void 失敗したジョブの後のジョブも走る()
        {
            var worker = new WorkerThread();
            var done = new System.Threading.ManualResetEventSlim();
            // The first job throws. The second job's signal, within five seconds, proves the
            // worker survived.
            worker.Add(() => throw new System.InvalidOperationException());
            worker.Add(() => done.Set());
            Assert.True(done.Wait(5000));
            worker.Dispose();
        }
    }
}
