/*
 * Tests WinCtrl and Install helpers: install-time estimates from data file sizes and benchmark
 * rates, the free-space shortfall message, and writing and removing an uninstall entry under HKLM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using InsMan.Cmn;
using Microsoft.Win32;
using Xunit;

namespace InsMan.Tests
{
    public class WinCtrlTests
    {
        /// <summary>
        /// The first Data holds the given file sizes and the second has no data paths, so size sums
        /// must handle a Data without paths.
        /// </summary>
        static InstallProduct Product(string dir, params double[] fileSizes)
        {
            var paths = new List<DataPath>();
            foreach (double size in fileSizes) paths.Add(new DataPath { fileSize = size });
            return new InstallProduct
            {
                installTargetDir = dir,
                dataList = new List<Data> { new Data { dataPath = paths }, new Data() }
            };
        }

        [Fact]
        public void EstimatesInstallTimeFromDataFileSizes()
        {
            // InstallTimeCheckの計算：データファイルの合計(byte)→MB→1MBあたりの時間(ms)
            var product = Product(null, 1024 * 1024, 2 * 1024 * 1024);
            // 1 MB + 2 MB of data gives mb = 3.
            double mb = Install.CheckNeedFileSize(product) / Math.Pow(1024, 2);
            // A product with no data list needs 0 bytes.
            Assert.Equal(0, Install.CheckNeedFileSize(new InstallProduct()));   // 根本の製品

            // baseInfo is static, and each estimate multiplies the MB count by the matching rate.
            WinCtrl.baseInfo = new BenchmarkInfo { download = 100, extract = 200, copy = 400 };
            // Download: 3 × 0.7 MB × 100 = 210. Extract: 3 × 200 = 600. Copy: 3 × 400 = 1200. The
            // download result is compared to 6 decimal places because of floating-point error.
            Assert.Equal(3 * 0.7 * 100, WinCtrl.CalcDownloadTime(mb * 0.7), 6);
            Assert.Equal(600, WinCtrl.CalcExtrTime(mb));
            Assert.Equal(1200, WinCtrl.CalcCopyTime(mb));
        }

        [Fact]
        public async Task FreeSpaceCheckReportsTheShortfall()
        {
            string dir = Path.GetTempPath();
            double free = new DriveInfo(Path.GetPathRoot(dir)).AvailableFreeSpace;
            double terabyte = Math.Pow(1024, 4);
            // The first product needs the drive's current free space plus 1 TB, so the shortfall
            // is exactly 1TB. The second product has no data and adds nothing.
            var list = new List<InstallProduct> { Product(dir, free, terabyte), new InstallProduct { installTargetDir = dir } };

            var message = await Install.CheckInstallFreeSpaceTaskAsync(list);

            Assert.Equal(string.Format("インストール先の{0}ドライブの空き容量が1TB不足しています", Path.GetPathRoot(dir)), message.ToString());
            // A single byte fits, so the message is empty.
            Assert.Equal(0, (await Install.CheckInstallFreeSpaceTaskAsync(new List<InstallProduct> { Product(dir, 1) })).Length);
        }

        [Fact]
        public void UninstallEntryIsWrittenAndRemoved()
        {
            // The entry key is the product name under the standard Uninstall key in HKLM.
            string regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Config.ProductName(ProductShape.VelvirioInfo);

            Assert.True(WinCtrl.RegUninstallInfo(@"C:\app\app.exe", @"C:\ins\c_installer.exe /UninstallProductId 100", ProductShape.VelvirioInfo));
            using (var key = Registry.LocalMachine.OpenSubKey(regPath))
            {
                Assert.Equal(Config.ProductName(ProductShape.VelvirioInfo), key.GetValue("DisplayName"));
                Assert.Equal(@"C:\app\app.exe", key.GetValue("DisplayIcon"));
                Assert.Equal(@"C:\ins\c_installer.exe /UninstallProductId 100", key.GetValue("UninstallString"));
            }

            Assert.True(WinCtrl.UnRegUninstallInfo(ProductShape.VelvirioInfo));
            // After UnRegUninstallInfo, the key no longer exists.
            Assert.Null(Registry.LocalMachine.OpenSubKey(regPath));
        }
    }
}
