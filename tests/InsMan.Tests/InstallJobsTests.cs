/*
 * Runs the install, update and repair steps against the real registry and ProgramData, inside a
 * Sandbox that deletes what each test wrote. Sandbox notes at construction whether the product
 * registry root and the ProgramData folder existed. Dispose removes them only if they were new,
 * and always removes the uninstall entries for both products. Helpers build product trees from
 * "version@release" strings and record them as installed in the same order the installer does. The
 * tests call Config and Install methods in the order the installer's pages use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InsMan.Cmn;
using Microsoft.Win32;
using Xunit;

// レジストリ・ProgramData は固定の場所なので、テストを並列に走らせない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InsMan.Tests
{
    /// <summary>
    /// 一時フォルダを作り、終わったらそれとテストが書いた固定の場所
    /// （Mono のレジストリ HKLM\SOFTWARE\VELVIRIO Inc、CommonApplicationData\VELVIRIO Inc）を片付ける
    /// </summary>
    sealed class Sandbox : IDisposable
    {
        /// <summary>
        /// The product's registry root under HKLM. It is deleted on dispose only when it did not
        /// exist before.
        /// </summary>
        const string RegRoot = @"SOFTWARE\VELVIRIO Inc";
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        static readonly string AppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VELVIRIO Inc");
        /// <summary>
        /// Field initialisers run at construction, before the test writes anything, so these flags
        /// show the state before the test.
        /// </summary>
        readonly bool hadReg = RegExists(), hadAppData = Directory.Exists(AppData);
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        static bool RegExists()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegRoot)) return key != null;
        }

        public void Dispose()
        {
            // Removes the sandbox folder first. DeleteSubKeyTree with false does not throw when
            // the key is missing.
            Directory.Delete(Dir, true);
            if (!hadReg) Registry.LocalMachine.DeleteSubKeyTree(RegRoot, false);
            foreach (var shape in new[] { ProductShape.As, ProductShape.Flesty })
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + Config.ProductName(shape), false);
            if (!hadAppData && Directory.Exists(AppData)) Directory.Delete(AppData, true);
        }

        /// <summary>
        /// Joins the parts into one file path, creates its folder, writes the text, and returns the
        /// path.
        /// </summary>
        public static string Touch(string text, params string[] path)
        {
            var file = Path.Combine(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, text);
            return file;
        }

        /// <summary>保守期限 2020/12/31 の A's ライセンス</summary>
        public static LiInfo Li => new LiInfo { LicenseId = 7, ProductId = WebLiProductShape.MADRICAs, MaintenanceLimit = new DateTime(2020, 12, 31) };

        /// <summary>"版@公開日" の並び</summary>
        public static List<Data> Vers(params string[] vers) =>
            vers.Select(v => v.Split('@')).Select(v => new Data { installVer = v[0], release = v[1] }).ToList();

        /// <summary>
        /// Builds one product with the given data shape and versions, for example Item(As_Program,
        /// "1.0.0@2019-01-01").
        /// </summary>
        public static InstallProduct Item(DataShape shape, params string[] vers) =>
            new InstallProduct { DataIdShape = shape, dataList = Vers(vers) };

        public static InstallProduct Tree(params InstallProduct[] children) =>
            new InstallProduct { children = children.ToList() };

        /// <summary>インストール済みとして記録する（InstallPage.DownloadDataTaskAsync の後半）</summary>
        public static void Register(string dir, ProductShape shape, params InstallProduct[] items)
        {
            // Stamps every item with the product, folder and license id 7, which matches Li, so
            // later loads and license lookups agree.
            foreach (var i in items) { i.ProductIdShape = shape; i.installTargetDir = dir; i.licenseId = 7; }
            Config.RegInstallTargetDir(dir, shape);
            // The uninstall entry is written from the first item only, so at least one item is
            // required.
            Install.RegInstallInfoToWindows(dir, items[0], InstallMode.New);
            Config.SaveInstalledProductInfo(items.ToList());
        }

        public static bool HasUninstallEntry(ProductShape shape)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + Config.ProductName(shape))) return key != null;
        }

        public static string[] Loaded(string dir, ProductShape shape)
        {
            // Each loaded product must hold exactly one version, because Single throws otherwise.
            // Each product is formatted as shape:version:licenseId.
            Config.LoadInstalledProductInfo(out var list, dir, shape);
            return list.Select(p => $"{p.DataIdShape}:{p.dataList.Single().installVer}:{p.licenseId}").ToArray();
        }

        public static string Vers(InstallProduct p) => string.Join(",", p.dataList.Select(d => d.installVer));
    }

    public class InstallJobsTests
    {
        [Fact]
        public async Task Install_ListsLicensedDataThenInstallsAndRecordsIt()
        {
            using (var sb = new Sandbox())
            {
                var dir = Path.Combine(sb.Dir, "A's");
                // With Li's limit of 2020-12-31: the program keeps 1.0.0 and 1.1.0 and drops 2.0.0
                // (a new major after the limit). The data keeps 1.0.0 and drops 1.1.0 (released
                // after the limit).
                var tree = Json.ToInstallProduct(@"{children:[
                    {dataId:1,dataList:[{installVer:'1.0.0',release:'2019-01-01'},{installVer:'1.1.0',release:'2020-06-01'},{installVer:'2.0.0',release:'2021-06-01'}]},
                    {dataId:2,dataList:[{installVer:'1.0.0',release:'2019-01-01'},{installVer:'1.1.0',release:'2021-01-01'}]}]}");
                var list = new List<InstallProduct>();
                Install.GetInstallProductDataList(ref list, tree, Sandbox.Li, dir, OptionInstall.Non);
                Assert.Equal(new[] { "1.0.0,1.1.0", "1.0.0" }, list.Select(Sandbox.Vers));
                // GetInstallProductDataList fills in the product, the license id and the target
                // folder on each entry it returns.
                Assert.All(list, p => Assert.Equal((ProductShape.As, 7, dir), (p.ProductIdShape, p.licenseId, p.installTargetDir)));

                // データファイル一つ：file:// からダウンロード → 展開 → 一時フォルダ削除（DownloadAndCopyTaskAsync の段）
                var zip = Path.Combine(sb.Dir, "data.zip");
                // The zip holds one entry below EXES, so extraction has to create that subfolder
                // inside the target folder.
                using (var z = new Ionic.Zip.ZipFile()) { z.AddEntry("EXES/A's.exe", "exe"); z.Save(zip); }
                var tmp = Path.Combine(dir, "installtemp", "data.zip");
                Directory.CreateDirectory(Path.GetDirectoryName(tmp));
                await new WebClientProxy().DownloadFileTaskAsync(new Uri(zip).AbsoluteUri, tmp);
                Assert.True(await Zip.DecompressRootTaskAsync(tmp, dir, null));
                Install.DeleteTempData(dir);
                Assert.True(System.IO.File.Exists(Path.Combine(dir, "EXES", "A's.exe")));
                // Only the installtemp folder is gone. The extracted files stay.
                Assert.False(Directory.Exists(Path.GetDirectoryName(tmp)));

                Config.RegInstallTargetDir(dir, ProductShape.As);
                Config.SaveInstalledProductInfo(list);
                Assert.True(Install.IsInstalled(ProductShape.As));
                // Although the program list held 1.0.0 and 1.1.0, the saved record shows only
                // 1.1.0 for it, one version per product.
                Assert.Equal(new[] { "As_Program:1.1.0:7", "As_Data:1.0.0:7" }, Sandbox.Loaded(dir, ProductShape.As));
                // 暗号化した ObjLoad.dat は書いた文字列のとおりに戻る（パディング分の NUL を付けない）
                var objLoad = System.IO.File.ReadAllText(Path.Combine(dir, Config.InstallAppCodeFilePath(ProductShape.As)), Config.enc_shift_jis);
                Assert.DoesNotContain('\0', Crypt.DeCrypt(objLoad));
            }
        }

        [Fact]
        public void RemoveNonLicenseData_KeepsWhatTheMaintenanceLimitAllows()
        {
            // プログラム：期限内の最新版と同じメジャーの改訂は期限後の公開でも残り、次のメジャーは消える
            var prog = Sandbox.Vers("1.0.0@2019-01-01", "1.2.0@2021-01-01", "2.0.0@2021-06-01");
            // Limit 2020-12-31: 1.0.0 is within it; 1.2.0 is released after it but stays because
            // its major version matches; 2.0.0 goes.
            Config.RemoveNonLicenseData(ref prog, Sandbox.Li, DataShape.As_Program);
            Assert.Equal("1.0.0,1.2.0", string.Join(",", prog.Select(d => d.installVer)));
            // 期限内の版が一つも無ければ何も残らない
            var late = Sandbox.Vers("1.0.0@2021-01-01");
            Config.RemoveNonLicenseData(ref late, Sandbox.Li, DataShape.As_Program);
            Assert.Empty(late);
            // データ：期限当日の公開までが残り、公開日の読めないものは消える
            var data = Sandbox.Vers("1.0.0@2020-12-31", "1.1.0@2021-01-01", "1.2.0@");
            // 2020-12-31 equals the limit and stays, 2021-01-01 goes, and the empty date after '@'
            // cannot be parsed and goes.
            Config.RemoveNonLicenseData(ref data, Sandbox.Li, DataShape.As_Data);
            Assert.Equal("1.0.0", string.Join(",", data.Select(d => d.installVer)));
        }

        [Fact]
        public void GetInstallProductDataList_StartsAtLastFullInstallAndSkipsPartsForAsOption()
        {
            // The versions are not in order. Index 2 is 1.1.0, the only one given a full-install
            // path.
            var prog = Sandbox.Item(DataShape.As_Program, "1.2.0@2019-03-01", "1.0.0@2019-01-01", "1.1.0@2019-02-01");
            prog.dataList[2].dataPath = new List<DataPath> { new DataPath { remotePath = "diff", fullRemotePath = "full", fullLocalPath = "full", fullFileSize = 9 } };
            var list = new List<InstallProduct>();
            // With AsOption, the As_Pt_Origin item is left out of the list.
            Install.GetInstallProductDataList(ref list, Sandbox.Tree(prog, Sandbox.Item(DataShape.As_Pt_Origin, "1.0.0@2019-01-01")), Sandbox.Li, "", OptionInstall.AsOption);
            // The same instance comes back. Its versions are sorted and cut to start at 1.1.0, the
            // latest version with a full package, and 1.0.0 is dropped.
            Assert.Equal(prog, list.Single());
            Assert.Equal("1.1.0,1.2.0", Sandbox.Vers(prog));
            // The first kept version has its remote path swapped from the difference package to
            // the full one.
            Assert.Equal("full", prog.dataList[0].dataPath[0].remotePath);
        }

        [Fact]
        public void Update_OffersNewerVersionsAndRecordsThem()
        {
            using (var sb = new Sandbox())
            {
                // Recorded as installed: program 1.9.0.
                Sandbox.Register(sb.Dir, ProductShape.As, Sandbox.Item(DataShape.As_Program, "1.9.0@2019-01-01"));
                // SelectProduct（Update）の流れ
                Assert.True(Config.ReadInstallTargetDir(out var dir, ProductShape.As));
                Assert.True(Config.LoadInstalledProductInfo(out var installed, dir, ProductShape.As));
                // Offered: 1.10.0, 1.2.0 and 1.9.0. Only 1.10.0 is newer than 1.9.0, because parts
                // are compared as numbers and not as text. The data 1.0.0 is not installed, so it
                // is offered too.
                var tree = Sandbox.Tree(Sandbox.Item(DataShape.As_Program, "1.10.0@2020-01-01", "1.2.0@2019-01-01", "1.9.0@2019-06-01"),
                    Sandbox.Item(DataShape.As_Data, "1.0.0@2019-01-01"));
                Install.GetProductList(out var root, tree, Sandbox.Li, installed, OptionInstall.Non);
                Assert.Equal(new[] { "1.10.0", "1.0.0" }, root.children.Select(Sandbox.Vers));

                root.children.ForEach(c => c.installTargetDir = dir);
                // Saving the offered versions replaces the record, so the program reads back as
                // 1.10.0.
                Config.SaveInstalledProductInfo(root.children);
                Assert.Equal(new[] { "As_Program:1.10.0:7", "As_Data:1.0.0:7" }, Sandbox.Loaded(dir, ProductShape.As));
            }
        }

        [Theory]
        [InlineData("1.10.0", "1.9.0", true)]
        [InlineData("1.9.0", "1.10.0", false)]
        [InlineData("1.2.10", "1.2.9", true)]
        [InlineData("2", "1.9.9", true)]
        [InlineData("1.2.3", "1.2.3", false)]
        [InlineData("", "1.0.0", false)]
        [InlineData("1.0.0", "", true)]
        public void IsNewVer_ComparesNumbersPartByPart(string check, string baseVer, bool newer)
        {
            // Examples: 1.10.0 against 1.9.0 is newer because 10 > 9; "2" against 1.9.9 is newer
            // because the first part decides; an empty check version is never newer; any version
            // is newer than an empty base.
            Assert.Equal(newer, Config.IsNewVer(check, baseVer));
        }

        [Fact]
        public void LoadInstalledProductInfo_RefusesObjLoadOfAnotherUserKey()
        {
            using (var sb = new Sandbox())
            {
                Sandbox.Register(sb.Dir, ProductShape.As, Sandbox.Item(DataShape.As_Program, "1.0.0@2019-01-01"));
                // After the user key is removed, the saved record is refused. The out list is
                // empty, not null.
                Config.UnRegUserUniqueKey();
                Assert.False(Config.LoadInstalledProductInfo(out var list, sb.Dir, ProductShape.As));
                Assert.Empty(list);
            }
        }

        [Fact]
        public void Repair_RebuildsInstalledVersionsAndProgramModeKeepsProgramOnly()
        {
            using (var sb = new Sandbox())
            {
                // Installed: program 1.1.0 and data 1.0.0.
                Sandbox.Register(sb.Dir, ProductShape.As,
                    Sandbox.Item(DataShape.As_Program, "1.1.0@2019-02-01"), Sandbox.Item(DataShape.As_Data, "1.0.0@2019-01-01"));
                // InstallPage.MakeRepairProductDataList の流れ（ツリーのダウンロードを除く）
                Assert.True(Config.LoadInstalledLicenseId(out var id, ProductShape.As));
                // Picks the license by the recorded id 7, which yields Sandbox.Li rather than the
                // entry with id 3.
                var li = new List<LiInfo> { new LiInfo { LicenseId = 3 }, Sandbox.Li }.Find(l => l.LicenseId == id);
                Assert.True(Config.ReadInstallTargetDir(out var dir, ProductShape.As));
                Config.LoadInstalledProductInfo(out var installed, dir, ProductShape.As);
                // The tree also offers program 1.2.0 and an As_Tx_Origin item, neither of which is
                // installed.
                var tree = Sandbox.Tree(Sandbox.Item(DataShape.As_Program, "1.0.0@2019-01-01", "1.1.0@2019-02-01", "1.2.0@2019-03-01"),
                    Sandbox.Item(DataShape.As_Data, "1.0.0@2019-01-01"), Sandbox.Item(DataShape.As_Tx_Origin, "1.0.0@2019-01-01"));
                var list = new List<InstallProduct>();
                // The repair list gives the program versions up to the installed 1.1.0 and the
                // installed data. It leaves out 1.2.0 and As_Tx_Origin.
                Install.GetRepairProductDataList(ref list, tree, li, installed);
                Assert.Equal(new[] { "As_Program:1.0.0,1.1.0", "As_Data:1.0.0" }, list.Select(p => p.DataIdShape + ":" + Sandbox.Vers(p)));
                // RepairMode.Program はプログラムのデータだけ残す
                Assert.Equal("As_Program", string.Join(",", list.Where(p => Config.IsProgramData(p.DataIdShape)).Select(p => p.DataIdShape)));
            }
        }
    }
}
