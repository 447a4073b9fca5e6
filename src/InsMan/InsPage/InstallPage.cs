/*
 * Serves as the base WPF page for installer wizard steps and runs a whole install while reporting
 * its progress. DownloadDataTaskAsync drives the run: it checks disk space, hooks the progress
 * handlers, creates the target folders and clears leftover temp files. Online, it then checks each
 * Installation.exe, carries over data from an older install, and downloads or copies every
 * product. Finally it registers the products, runs a final module and navigates to a Finish page.
 * The shared Install.Step counter and the instance's InstallDataCountMax turn per-item percentages
 * into one overall percentage. Derived pages supply the input enabling and start/end hooks, and
 * the host listens to the navigation events.
 */
using Ionic.Zip;
using InsMan.Cmn;
using static InsMan.Cmn.Offline;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace InsMan.InsPage
{
    public class InstallPage : Page
    {
        public InstallPage NextPage { get; set; }

        public InstallPage PrevPage { get; set; }

        #region 進捗表示

        /// <summary>
        /// ErrorMessage is null-checked before each write, but ProgressText and PercentageText are
        /// written directly, so a page that starts an install must set both.
        /// </summary>
        protected LabelData ProgressText { get; set; }
        protected LabelData PercentageText { get; set; }
        protected LabelData InstallInfoText { get; set; }
        protected LabelData NextButtonLabel { get; set; }
        protected LabelData ErrorMessage { get; set; }

        /// <summary>
        /// Denominator of overall progress; the static Install.Step is the numerator. It is rebuilt
        /// in DownloadDataTaskAsync and may grow in CopyInstalledAD1Data.
        /// </summary>
        protected int InstallDataCountMax { get; set; }

        #endregion 進捗表示

        #region ページ共通デリゲート呼出

        public void OnOk()
        {
            if (null != OnClosePageNavigated)
            {
                OnClosePageNavigated();
            }
        }

        public void OnShutdown()
        {
            if (null != OnShutdownNavigated)
            {
                OnShutdownNavigated();
            }
        }

        /// <summary>
        /// The null check matters here because InitEvent sets this event to null, while the other
        /// events keep their empty default handler.
        /// </summary>
        public void OnNext()
        {
            if (null != OnNextPageNavigated)
            {
                OnNextPageNavigated();
            }
        }

        /// <summary>
        /// Uses the frame's own back history rather than an event, so it does nothing on the first
        /// page of a navigation.
        /// </summary>
        public void OnBack()
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        public void OnHome()
        {
            if (null != OnHomeNavigated)
            {
                OnHomeNavigated();
            }
        }

        public void OnChanged(int pageNo)
        {
            if (null != OnPageChanged)
            {
                OnPageChanged(pageNo);
            }
        }

        public void OnHidden()
        {
            if (null != OnHiddenPageNavigated)
            {
                OnHiddenPageNavigated();
            }
        }

        #endregion ページ共通デリゲート呼出

        /// <summary>
        /// 入力コントロールのぼかし効果を設定する。
        /// </summary>
        /// <param name="enable">trueなら有効</param>
        /// <returns>ぼかし効果情報</returns>
        protected BlurEffect CtrlEffect(bool enable)
        {
            BlurEffect blur = new BlurEffect();
            // Radius 0 leaves an enabled control sharp; a disabled one gets a 5-pixel Gaussian
            // blur.
            blur.Radius = enable ? 0 : 5;
            blur.KernelType = KernelType.Gaussian;
            return blur;
        }

        /// <summary>
        /// 入力コントロールの有効無効を設定する。
        /// </summary>
        /// <param name="enable">trueなら有効</param>
        public virtual void EnableInputCtrl(bool enable)
        {
        }

        public virtual bool IsInstallNow()
        {
            return false;
        }

        public virtual void StartInstall()
        {
        }

        public virtual void EndInstall()
        {
        }

        protected void DispErrorPage(InstallProduct errorProduct)
        {
            // The order matters: progress handlers are detached and the page's end hook runs
            // before sleep is allowed again and input is re-enabled. The page is left usable even
            // though the Finish page replaces it.
            RemoveProgressEvents();
            EndInstall();
            WinCtrl.DeterWindowsSleepOFF();
            EnableInputCtrl(true);

            // Only the failed product is listed, with every error Log collected during this run,
            // since DownloadDataTaskAsync cleared the cache at its start.
            var page = new Finish()
            {
                ErrorProductLsit = new List<InstallProduct>() { errorProduct },
                ExceptionList = Log.GetAllError()
            };

            // Closing the Finish page raises this page's own close event, so the host sees the
            // same close signal on success and on error.
            page.OnClosePageNavigated += () =>
            {
                OnOk();
            };
            NavigationService.Navigate(page);
        }

        /// <summary>
        /// Unlike DispErrorPage it does not call EndInstall or restore sleep and input, because
        /// DownloadDataTaskAsync has already done so before calling it.
        /// </summary>
        protected void DispFinishPage(List<ProductShape> selectInstallProductShapeList, List<InstallProduct> installedProductList)
        {
            RemoveProgressEvents();
            ProgressText.Text = "完了";
            PercentageText.Text = "100%";

            var page = new Finish()
            {
                InstalledProductList = installedProductList,
                SelectInstallProductShapeList = selectInstallProductShapeList
            };

            page.OnClosePageNavigated += () =>
            {
                OnOk();
            };

            // デバッグモード時にインストール時間情報を追加
            if (Config.DebugMode)
            {
                page.DebugMsg += " DL時間:" + Install.DownloadTimeToString();
            }

            if (Config.DebugMode)
            {
                page.DebugMsg += " 展開時間:" + Install.ExtractTimeToString();
            }

            // Timings are written to the install log in every mode; the debug message above only
            // appears on the page in debug mode.
            Log.InstallStep(string.Format("インストール実測：ダウンロード {0}", Install.DownloadTimeToString()), false);
            Log.InstallStep(string.Format("インストール実測：解凍 {0}", Install.ExtractTimeToString()), false);
            Log.InstallStep(string.Format("インストール実測：環境引継ぎ {0}", Install.CopyTimeToString()), false);
            Log.InstallStep(string.Format("インストール実測：全体 {0}", Install.InstallTimeToString()), false);

            NavigationService.Navigate(page);
        }

        /// <summary>
        /// インストールで足した進捗の通知を外す（ページが残り続け、通知が重ならないように）
        /// </summary>
        private void RemoveProgressEvents()
        {
            // Pairs with the subscriptions made in DownloadDataTaskAsync; both DispErrorPage and
            // DispFinishPage call this, so every end of a run that subscribed also unsubscribes.
            Install.OnDownloadProgressChanged -= DonwloadProgressChanged;
            Install.OnExtractProgressChanged -= ExtractProgressChanged;
            InsMan.Cmn.File.OnCopyProgressChanged -= CopyProgressChanged;
        }

        /// <summary>
        /// Succeeds only when overwritePaths is present, has a pmagic source folder, and a Designer
        /// product is in the list. Otherwise dirNames stays null and outputDirPath stays empty.
        /// </summary>
        private bool GetTakeOverPremagiInfo(out string[] dirNames, out string outputDirPath,
            List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            dirNames = null;
            outputDirPath = string.Empty;

            if (null == overwritePaths)
            {
                return false;
            }

            if (string.IsNullOrEmpty(overwritePaths.pmagic))
            {
                return false;
            }

            var designerProduct = installProductList.Find(p => ProductShape.Designer == p.ProductIdShape);

            if (null == designerProduct)
            {
                return false;
            }

            // 引継ぎ元のアプリと引継ぎ先のアプリを設定
            outputDirPath = designerProduct.installTargetDir;
            // The caller uses this array both as the folders to copy and, by its length (4), as
            // extra progress steps.
            dirNames = new string[] { "MyTemplate", "Template", "Template（2階）", "Template（3階）" };

            return true;
        }

        /// <summary>
        /// Copies the whole old flesty folder into the Flesty product's target folder, then places
        /// the separate system file at that folder's root.
        /// </summary>
        private async Task<bool> CopyInstalledOldFlestyData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            if (null == overwritePaths)
            {
                return false;
            }

            var flestyProduct = installProductList.Find(p => ProductShape.Flesty == p.ProductIdShape);

            if (null == flestyProduct)
            {
                return false;
            }

            if (string.IsNullOrEmpty(flestyProduct.installTargetDir))
            {
                return false;
            }

            Log.InstallStep(string.Format("みつもりフレスティの環境引継ぎ開始:{0}", overwritePaths.flesty), false);

            await InsMan.Cmn.File.CopyDirectoryTaskAsyncProgress(overwritePaths.flesty, flestyProduct.installTargetDir, null, null);

            // ソフト本体設定ファイルを引継ぐ
            if (!string.IsNullOrEmpty(overwritePaths.flestySystemFile) && System.IO.File.Exists(overwritePaths.flestySystemFile))
            {
                var distPath = System.IO.Path.Combine(flestyProduct.installTargetDir, Path.GetFileName(overwritePaths.flestySystemFile));
                // A failure copying the system file is only logged, and the method still returns
                // true after the directory copy.
                try
                {
                    InsMan.Cmn.File.CreateDir(Path.GetDirectoryName(distPath));
                    await InsMan.Cmn.File.CopyFile(overwritePaths.flestySystemFile, distPath);
                }
                catch (System.Exception ex)
                {
                    Log.InstallStep(ex.Message, true);
                }
            }

            Log.InstallStep(string.Format("みつもりフレスティの環境引継ぎ完了:{0}", overwritePaths.flesty), false);

            return true;
        }

        /// <summary>
        /// Carries over UserData and UserData.mdb, both under the product's app subfolder. For
        /// Reform it also carries over Data0 and Data0.mdb. Any exception is logged and gives
        /// false; the caller does not check the result.
        /// </summary>
        private async Task<bool> CopyReformOrMyhomePaletteUserData(string installTargetDir, string overwriteDir, ProductShape productShape)
        {
            if (string.IsNullOrEmpty(overwriteDir))
            {
                return false;
            }

            try
            {
                var programDirName = Config.InstallAppDirName(productShape);
                var copyFrom = Path.Combine(overwriteDir, programDirName, "UserData");
                var copyTo = Path.Combine(installTargetDir, programDirName, "UserData");

                await InsMan.Cmn.File.CopyDirectoryTaskAsyncProgress(copyFrom, copyTo, null, null);

                // UserData.mdb引継ぎ情報作成
                var copyFromDataPath = Path.Combine(overwriteDir, programDirName, "UserData.mdb");
                var copyToDataPath = Path.Combine(installTargetDir, programDirName, "UserData.mdb");

                // The folder for the .mdb copy is created first so the single-file copy has a
                // destination directory.
                InsMan.Cmn.File.CreateDir(Path.GetDirectoryName(copyToDataPath));

                await InsMan.Cmn.File.CopyFile(copyFromDataPath, copyToDataPath);

                if (ProductShape.Reform == productShape)
                {
                    var copyFromData = Path.Combine(overwriteDir, programDirName, "Data0");
                    var copyToData = Path.Combine(installTargetDir, programDirName, "Data0");

                    await InsMan.Cmn.File.CopyDirectoryTaskAsyncProgress(copyFromData, copyToData, null, null);

                    // Data0.mdb引継ぎ情報作成
                    var copyFromDataPath2 = Path.Combine(overwriteDir, programDirName, "Data0.mdb");
                    var copyToDataPath2 = Path.Combine(installTargetDir, programDirName, "Data0.mdb");

                    InsMan.Cmn.File.CreateDir(Path.GetDirectoryName(copyToDataPath2));

                    await InsMan.Cmn.File.CopyFile(copyFromDataPath2, copyToDataPath2);
                }
            }
            catch (System.Exception ex)
            {
                Log.InstallStep(ex.Message, true); //（既存ファイル読込エラー）
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reform takes priority: when a Reform product is listed, only its data is carried over
        /// and a MyHomePalette product in the same list is not. The result is true once a copy was
        /// attempted, even if the inner copy returned false.
        /// </summary>
        private async Task<bool> CopyInstalledOldMyhomePaletteData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, OptionInstall optionType)
        {
            if (null == overwritePaths)
            {
                return false;
            }

            var reformProduct = installProductList.Find(p => ProductShape.Reform == p.ProductIdShape);

            if ( null != reformProduct)
            {
                if (string.IsNullOrEmpty(reformProduct.installTargetDir))
                {
                    return false;
                }

                Log.InstallStep(string.Format("リフォームシミュレーションの環境引継ぎ開始:{0}", overwritePaths.reform), false);

                await CopyReformOrMyhomePaletteUserData(reformProduct.installTargetDir, overwritePaths.reform, ProductShape.Reform);

                Log.InstallStep(string.Format("リフォームシミュレーションの環境引継ぎ完了:{0}", overwritePaths.reform), false);
                return true;
            }

            var homePaletteProduct = installProductList.Find(p => ProductShape.MyHomePalette == p.ProductIdShape);

            if (null != homePaletteProduct)
            {
                if (string.IsNullOrEmpty(homePaletteProduct.installTargetDir))
                {
                    return false;
                }

                Log.InstallStep(string.Format("マイホームパレットの環境引継ぎ開始:{0}", overwritePaths.myhomepalette), false);

                await CopyReformOrMyhomePaletteUserData(homePaletteProduct.installTargetDir, overwritePaths.myhomepalette, ProductShape.MyHomePalette);

                Log.InstallStep(string.Format("マイホームパレットの環境引継ぎ完了:{0}", overwritePaths.myhomepalette), false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies each template folder from the pmagic source into the Designer app subfolder. With
        /// a source S and target T it copies S\MyTemplate to T\&lt;app dir&gt;\MyTemplate and does
        /// the same for the other three.
        /// </summary>
        private async Task<bool> CopyInstalledPremagiData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            string[] copyDirNames = null;
            string installTargetDir = string.Empty;

            if (null == overwritePaths)
            {
                return false;
            }

            if (!GetTakeOverPremagiInfo(out copyDirNames, out installTargetDir, installProductList, overwritePaths))
            {
                return false;
            }

            Log.InstallStep(string.Format("プレマジの環境引継ぎ開始:{0}", overwritePaths.pmagic), false);

            var programDirName = Config.InstallAppDirName(ProductShape.Designer);
            foreach (var dirName in copyDirNames)
            {
                // The step is advanced before each copy, so copy progress events for this folder
                // are scaled into its own slot of the overall bar.
                Install.Step++;

                var copyFrom = System.IO.Path.Combine(overwritePaths.pmagic, dirName);
                var copyTo = System.IO.Path.Combine(installTargetDir, programDirName, dirName);

                await InsMan.Cmn.File.CopyDirectoryTaskAsyncProgress(copyFrom, copyTo, null, null);
            }

            Log.InstallStep(string.Format("プレマジの環境引継ぎ完了:{0}", overwritePaths.pmagic), false);

            return true;
        }

        /// <summary>
        /// Backs up the existing D00_BUKKEN.mdb next to itself before anything else in the
        /// carry-over phase. This runs ahead of CopyInstalledAD1Data, which copies into the same
        /// CGBK\DATA folder.
        /// </summary>
        private async Task<bool> CopyInstalledData(List<InstallProduct> installProductList)
        {
            // 「D00_BUKKEN.mdb」をバックアップ
            var installProduct = installProductList.Find(pro =>
                ProductShape.As == pro.ProductIdShape || ProductShape.Nenpinavi == pro.ProductIdShape);

            if (installProduct == null)
            {
                return false;
            }

            var path = System.IO.Path.Combine(installProduct.installTargetDir, "CGBK", "DATA", "D00_BUKKEN.mdb");

            if (!System.IO.File.Exists(path))
            {
                return false;
            }

            // The backup name carries a 14-digit local timestamp from year to second, so repeated
            // installs produce separate backups.
            var bkupFileName = string.Format("D00_BUKKEN_BK{0}.mdb", DateTime.Now.ToString("yyyyMMddHHmmss"));
            var bkupPath = System.IO.Path.Combine(installProduct.installTargetDir, "CGBK", "DATA", bkupFileName);

            // Gives false when there is no As/Nenpinavi product, no existing file, or the copy
            // fails; the caller ignores the result either way.
            if (!await InsMan.Cmn.File.CopyFile(path, bkupPath))
            {
                return false;
            }

            Log.InstallStep(string.Format("インストール先の「D00_BUKKEN.mdb」をバックアップ「{0}」", bkupFileName), false);

            return true;
        }

        private async Task<bool> CopyInstalledAD1Data(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            if (null == overwritePaths)
            {
                return false;
            }

            if (null == overwritePaths.ad)
            {
                return false;
            }

            // インストール対象のAS製品情報を取得
            var asProduct = installProductList.Find(p =>
                (ProductShape.As == p.ProductIdShape || ProductShape.Nenpinavi == p.ProductIdShape));

            if (null == asProduct)
            {
                return false;
            }

            // Each of the three parts is copied only when its source path is non-empty. The step
            // total grows first so the progress bar counts them.
            var copySetting = !string.IsNullOrEmpty(overwritePaths.ad.setting);
            var copyBukken = !string.IsNullOrEmpty(overwritePaths.ad.bukken);
            var copyBukkenSkip = !string.IsNullOrEmpty(overwritePaths.ad.bukkenSkip);

            if (copySetting)
            {
                // Settings count one step per name in AD1SettingDir; the property info and skip
                // info add one step each.
                InstallDataCountMax += Enum.GetNames(typeof(AD1SettingDir)).Count();
            }

            if (copyBukken)
            {
                InstallDataCountMax++;
            }

            if (copyBukkenSkip)
            {
                InstallDataCountMax++;
            }

            // AD1設定引継ぎ
            if (copySetting)
            {
                Log.AD1SettingCopyStart();
                await Install.CopyAD1Setting(asProduct.installTargetDir, overwritePaths.ad.setting);
                await Install.CopyAD1BukkenSysSetting(asProduct.installTargetDir, overwritePaths.ad.setting);
                await Install.CopyAD1Reflest(asProduct.installTargetDir, overwritePaths.ad.setting);
                Log.AD1SettingCopyEnd();
            }

            // ADⅠ物件情報
            if (copyBukken)
            {
                Install.Step++;
                Log.AD1BukkenCopyStart();

                // Property data goes under CGBK\DATA, while skip data goes under DATA at the
                // target root.
                var distPath = System.IO.Path.Combine(asProduct.installTargetDir, "CGBK", "DATA");
                await InsMan.Cmn.File.CopyDirectoryTaskAsyncProgress(overwritePaths.ad.bukken, distPath, null, null);
                Log.AD1BukkenCopyEnd();
            }

            // ADⅠ物件スキップ情報
            if (copyBukkenSkip)
            {
                Install.Step++;
                Log.AD1BukkenSkipCopyStart();

                var distPath = System.IO.Path.Combine(asProduct.installTargetDir, "DATA");
                await InsMan.Cmn.File.CopyDirectoryTaskAsyncProgress(overwritePaths.ad.bukkenSkip, distPath, null, null);
                Log.AD1BukkenSkipCopyEnd();
            }

            return true;
        }

        /// <summary>
        /// An offline install always runs as a new install with no option class, and passes the
        /// local data list on for the copy and the maintenance limit.
        /// </summary>
        public async Task<bool> OfflineInstallStart(List<LocalInstallData> dataList,
            List<ProductShape> installProductShapeList,
            List<InstallProduct> installProductList,
            OverwriteSettingPaths overwritePaths)
        {
            return await DownloadDataTaskAsync(installProductShapeList, installProductList, overwritePaths, InstallMode.New, dataList, OptionInstall.Non);
        }

        public async Task<bool> EasyInstallStart(List<ProductShape> installProductShapeList, List<LiInfo> installLicenseList,
            string rootDir, OverwriteSettingPaths overwritePaths, OptionInstall optionType)
        {
            // Input is disabled before the product list is downloaded, because that call is
            // awaited before the main routine disables input again.
            EnableInputCtrl(false);

            var installProductList = await Install.DownlaodAllInstallProductList(installProductShapeList, installLicenseList, rootDir, optionType);

            return await DownloadDataTaskAsync(installProductShapeList, installProductList, overwritePaths, InstallMode.New, null, optionType);
        }

        public void CreateInstallDirs(List<InstallProduct> installProductList)
        {
            foreach (var installProduct in installProductList)
            {
                Cmn.File.CreateDir(installProduct.installTargetDir);
            }
        }

        /// <summary>
        /// Only the first As or Nenpinavi product is used; MergeBuhinIni.exe is run from that
        /// product's app subfolder under its target folder.
        /// </summary>
        private async Task CallFinalDisposal(List<InstallProduct> installedProductList)
        {
            // AS製品のみ
            var pmgProduct = installedProductList.Find(p =>
                ProductShape.As == p.ProductIdShape || ProductShape.Nenpinavi == p.ProductIdShape);

            if (null != pmgProduct)
            {
                await Install.CallModule(System.IO.Path.Combine(pmgProduct.installTargetDir, Config.InstallAppDirName(pmgProduct.ProductIdShape), "MergeBuhinIni.exe"));
            }
        }

        /// <summary>
        /// For each selected shape, only the first product with that shape has its temp files
        /// cleared. Shapes with no product, and a null list, are skipped.
        /// </summary>
        private async Task CleanUpInstallDir(List<ProductShape> installProductShapeList, List<InstallProduct> installProductList)
        {
            if (null == installProductShapeList)
            {
                return;
            }

            if (null == installProductList)
            {
                return;
            }

            foreach (var shape in installProductShapeList)
            {
                var installProduct = installProductList.Find(p => p.ProductIdShape == shape);
                if (null != installProduct)
                {
                    // ダウンロードするフォルダのptmpファイルのファイルがあれば削除。
                    await Cmn.Zip.CleanUpTmpFileTaskAsync(installProduct.installTargetDir);
                }
            }
        }

        /// <summary>
        /// Only the local data list carries a maintenance limit, so an online install (list null)
        /// or a product with no local entry gives false and saves nothing.
        /// </summary>
        private static bool SaveInstalledMaintenanceLimit(string installTargetDir, ProductShape productShape, List<LocalInstallData> localDataList)
        {
            if (null == localDataList)
            {
                return false;
            }

            var data = localDataList.Find(item => (item.shape == productShape));
            if (null == data)
            {
                return false;
            }

            return Config.SaveMaintenanceLimit(data.MaintenanceLimit, installTargetDir, productShape);
        }

        /// <summary>
        /// インストール先フォルダが対象となる製品一覧をダウンロード（取得）する
        /// </summary>
        /// <param name="installProductShapeList"></param>
        /// <param name="installProductList"></param>
        /// <param name="overwritePaths"></param>
        /// <param name="installMode"></param>
        /// <param name="localDataList"></param>
        /// <param name="optionType">オプション区分、マイホームパレット、リフォームのみ</param>
        /// <returns></returns>
        public async Task<bool> DownloadDataTaskAsync(
            List<ProductShape> installProductShapeList, List<InstallProduct> installProductList,
            OverwriteSettingPaths overwritePaths, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            // A null list returns before any UI, sleep or event state is changed, so no cleanup is
            // needed.
            if (null == installProductList)
            {
                return false;
            }

            Log.ClearCashError();

            // デバッグモードの判定
            Config.CheckDebugMode();

            // 選択肢を無効時
            EnableInputCtrl(false);

            // Every exit after this point turns sleep prevention off again: the disk-space return
            // below, both error-page returns through DispErrorPage, and the normal end.
            WinCtrl.DeterWindowsSleepON();

            // The disk-space check runs only for new installs outside debug mode. Any non-empty
            // result text is shown and stops the install.
            if (!Config.DebugMode)
            {
                if (installMode == InstallMode.New)
                {
                    // インストール前にディスク容量チェック（製品全体でチェックする）
                    var errStr = await Install.CheckInstallFreeSpaceTaskAsync(installProductList, overwritePaths);

                    if (null != this.ErrorMessage)
                    {
                        this.ErrorMessage.Text = errStr.ToString();
                    }

                    if (0 < errStr.Length)
                    {
                        EnableInputCtrl(true);
                        WinCtrl.DeterWindowsSleepOFF();
                        return false;
                    }
                }
            }

            // プログレスバー初期化
            PercentageText.Text = "0%";

            // 2はダウンロードフォルダの削除＋展開
            InstallDataCountMax = installProductList.Where(pro => null != pro.dataList).Select(pro => pro.dataList.Select(data => data.dataPath.Count()).Sum()).Sum() * 2;

            string[] copyDirNames = null;
            string installTargetDir = string.Empty;

            // Template carry-over adds one step per copied folder, but only for new installs when
            // GetTakeOverPremagiInfo succeeds, which matches when CopyInstalledPremagiData will
            // copy.
            if (installMode == InstallMode.New && GetTakeOverPremagiInfo(out copyDirNames, out installTargetDir, installProductList, overwritePaths))
            {
                InstallDataCountMax += copyDirNames.Length;
            }

            // Step is reset before the handlers are attached, so the first progress event of this
            // run counts from zero rather than from an earlier run.
            Install.Step = 0;
            Install.OnDownloadProgressChanged += DonwloadProgressChanged;
            Install.OnExtractProgressChanged += ExtractProgressChanged;
            InsMan.Cmn.File.OnCopyProgressChanged += CopyProgressChanged;

            // インストール開始
            StartInstall();

            // ログ初期化＋インストール開始を記録
            Log.InstallStart();

            Install.InstallTimeCheck.Start();

            // ターゲットディレクトリを作成
            CreateInstallDirs(installProductList);

            // DLする解凍先フォルダのゴミ掃除
            await CleanUpInstallDir(installProductShapeList, installProductList);

            // Online, every product's Installation.exe is fetched and checked before any product
            // is installed. The first failure shows the error page and nothing is copied.
            if (!OfflineMode)
            {
                Log.InstallStep("全てのInstallation.exeのダウンロードと実行チェックを開始", false);

                foreach (var installProduct in installProductList)
                {
                    if (null == installProduct.dataList)
                    {
                        continue;
                    }

                    if (!await InsMan.Cmn.Install.DownloadAndCheckSecurityInstallation(installProduct))
                    {
                        DispErrorPage(installProduct);
                        return false;
                    }
                }

                Log.InstallStep("全てのInstallation.exeのダウンロードと実行チェックを完了", false);
            }

            // Old-environment data is carried into the target folders before the new product files
            // are installed. The results of these copies are not checked, so a failed carry-over
            // does not stop the install.
            if (installMode == InstallMode.New)
            {
                // 環境コピー開始
                Install.CopyTimeCheck.Start();

                // AS
                await CopyInstalledData(installProductList);

                // AD1
                await CopyInstalledAD1Data(installProductList, overwritePaths);

                // プレマジ
                await CopyInstalledPremagiData(installProductList, overwritePaths);

                // みつもりフレスティ
                await CopyInstalledOldFlestyData(installProductList, overwritePaths);

                // リフォームシミュレーション、マイホームパレット
                await CopyInstalledOldMyhomePaletteData(installProductList, overwritePaths, optionType);

                // 環境コピー完了
                Install.CopyTimeCheck.Stop();
            }

            // インストール成功の商品が格納される
            var installedProductList = new List<InstallProduct>();

            // Products with no dataList are skipped and never recorded as installed. The first
            // failure ends the run, and products installed before it are not saved by
            // SaveInstalledProductInfo.
            foreach (var installProduct in installProductList)
            {
                if (null == installProduct.dataList)
                {
                    continue;
                }

                bool res;
                if (OfflineMode)
                {
                    res = await InsMan.Cmn.Install.CopyTaskAsync(installProduct, installProduct.installTargetDir, localDataList);
                }
                else
                {
                    res = await InsMan.Cmn.Install.DownloadAndCopyTaskAsync(installProduct, installProduct.installTargetDir);
                }
                if (!res)
                {
                    DispErrorPage(installProduct);
                    return false;
                }
                installedProductList.Add(installProduct);
            }

            // Only entries that are program data are registered. Update mode skips folder and
            // Windows registration, but still saves the maintenance limit and installer data.
            foreach (var product in installedProductList)
            {
                var productShape = Config.GetProductShape(product.DataIdShape);

                if (Config.IsProgramData(product.DataIdShape))
                {
                    // インストールターゲットの情報を記録        
                    if (installMode != InstallMode.Update)
                    {
                        Config.RegInstallTargetDir(product.installTargetDir, productShape);
                        Install.RegInstallInfoToWindows(product.installTargetDir, product, installMode);
                    }

                    SaveInstalledMaintenanceLimit(product.installTargetDir, productShape, localDataList);

                    var installerData = MakeInstallerData(OfflineMode, productShape, optionType);
                    Config.SaveInstallerData(product.installTargetDir, productShape, installerData);

                    // Offline installs also get the silent-install files for the product copied
                    // into its target folder.
                    if (OfflineMode)
                    {
                        await CopySilentInstallModlue(product.installTargetDir, productShape);
                    }
                }
            }

            // インストールされた情報をセーブ
            Config.SaveInstalledProductInfo(installedProductList);

            // AS製品をインストールしている時にインストールされたフォルダを引数に、
            // 実行モジュール呼出
            // モジュール側では、物件内蔵品と見積内蔵品部品のコピーができないので
            // 物件データをオープンし、部品テーブルを再割付する処理を自動化した。
            await CallFinalDisposal(installedProductList);

            // インストール開始終了
            EndInstall();

            WinCtrl.DeterWindowsSleepOFF();

            // 選択肢を有効に戻す
            EnableInputCtrl(true);

            Install.InstallTimeCheck.Stop();
            Log.InstallEnd(Install.InstallTimeToString());

            // Runs only after a new online install; updates and offline installs skip it.
            if (installMode == InstallMode.New && !OfflineMode)
            {
                VELVIRIOInfo.Install();
            }

            DispFinishPage(installProductShapeList, installedProductList);

            return true;
        }

        /// <summary>
        /// Copies from DATA\File\&lt;enum name&gt; under the installer's base folder;
        /// ProductShape.Reform, for example, reads from DATA\File\Reform. It returns true whatever
        /// the copy did.
        /// </summary>
        public async Task<bool> CopySilentInstallModlue(string installTargetDir, ProductShape productShape)
        {
            string basePath = System.AppDomain.CurrentDomain.BaseDirectory;
            string targetFileName = Enum.GetName(typeof(ProductShape), productShape);
            await InsMan.Cmn.File.CopyDirectoryTaskAsync(
                System.IO.Path.Combine(basePath, "DATA", "File", targetFileName),
                installTargetDir, null, null, false);

            return true;
        }

        /// <summary>
        /// Records whether the install ran online or offline. The given option class is kept only
        /// for MyHomePalette and Reform; every other product gets Non.
        /// </summary>
        private InstallerData MakeInstallerData(bool offlineMode, ProductShape productShape, OptionInstall optionType)
        {
            // マイホームパレットとリフォームのみ、オプション区分を記録する
            OptionInstall option = OptionInstall.Non;
            if (productShape == ProductShape.MyHomePalette || productShape == ProductShape.Reform)
            {
                option = optionType;
            }
            var installerData = new InstallerData()
            {
                NetType = offlineMode ? NetConnectionType.Offline : NetConnectionType.Online,
                Option = option,
            };
            return installerData;
        }

        /// <summary>
        /// Maps a 0–100 figure for the current step into the whole run. With maxStep 4, nowStep 2
        /// and 50: unit 25, offset 25, plus 50/4 = 12.5, giving 37. A step of 0 gives a negative
        /// offset, which is clamped to 0.
        /// </summary>
        private void ConvTotalPercentage(ref int percentage, int nowStep, int maxStep)
        {
            var unit = 100.0 / maxStep;
            double dlPercentage = (percentage == 0) ? 0 : (percentage / (double)maxStep);
            var step = unit * (nowStep - 1);
            percentage = (int)(step + dlPercentage);

            if (percentage < 0)
            {
                percentage = 0;
            }
        }

        private void CopyProgressChanged(int now, int max)
        {
            // Clamping stops a copy that reports more than its total from going past 100% of its
            // step.
            if (max <= now)
            {
                now = max;
            }

            // With now 30 and max 120 this gives 25; a non-positive max gives 0. The label keeps
            // this per-step figure, while the percentage text shows the overall one.
            int dlPercentage = (max <= 0) ? 0 : (int)(((double)now / max) * 100);
            var dlPercentageLabel = dlPercentage;

            // 全体の進捗率を算出
            ConvTotalPercentage(ref dlPercentage, Install.Step, InstallDataCountMax);

            // パーセンテージ表示
            PercentageText.Text = string.Format("{0}%", dlPercentage);

            var labelText = new StringBuilder();
            labelText.Append("旧環境をバックアップ中...");
            labelText.AppendFormat(" {0}% ({1}/{2})", dlPercentageLabel, Install.Step, InstallDataCountMax);
            ProgressText.Text = labelText.ToString();
        }

        /// <summary>
        /// As and Nenpinavi items show only their own text; other products get the product name in
        /// front. The trailing space separates it from the status word that follows.
        /// </summary>
        private string MakeInstallingMessage(InstallProduct info)
        {
            var messgae = new StringBuilder();
            var productShape = Config.GetProductShape(info.DataIdShape);

            if ((productShape != ProductShape.As) && productShape != ProductShape.Nenpinavi)
            {
                messgae.Append(Config.ProductName(info.DataIdShape));
                messgae.Append(" ");
            }

            messgae.Append(info.text);
            messgae.Append(" ");
            return messgae.ToString();
        }

        // 解凍・展開進捗表示
        protected void ExtractProgressChanged(object sender, ExtractProgressEventArgs e, int nowCount, int maxCount, InstallProduct info)
        {
            // The percentage is the share of items extracted so far, and 0 when the total is not
            // positive. It is then scaled into the current step the same way as a copy.
            int dlPercentage = (maxCount <= 0) ? 0 : (int)(((double)nowCount / maxCount) * 100);
            var dlPercentageLabel = dlPercentage;

            // 全体の進捗率を算出
            ConvTotalPercentage(ref dlPercentage, Install.Step, InstallDataCountMax);

            // パーセンテージ表示
            PercentageText.Text = string.Format("{0}%", dlPercentage);

            var labelText = new StringBuilder();
            labelText.Append(MakeInstallingMessage(info));
            labelText.Append("インストール中...");
            labelText.AppendFormat(" {0}% ({1}/{2})", dlPercentageLabel, Install.Step, InstallDataCountMax);
            ProgressText.Text = labelText.ToString();
        }

        // ダウンロード進捗表示
        protected void DonwloadProgressChanged(object sender, DownloadProgressChangedEventArgs e, InstallProduct info)
        {
            // Uses the percentage reported by the web download directly as the per-step figure,
            // then scales it into the current step.
            int dlPercentage = e.ProgressPercentage;
            var dlPercentageLabel = dlPercentage;

            // 全体の進捗率を算出
            ConvTotalPercentage(ref dlPercentage, Install.Step, InstallDataCountMax);

            // パーセンテージ表示
            PercentageText.Text = string.Format("{0}%", dlPercentage);

            var labelText = new StringBuilder();
            labelText.Append(MakeInstallingMessage(info));
            labelText.Append("ダウンロード中...");
            labelText.AppendFormat(" {0}% ({1}/{2})", dlPercentageLabel, Install.Step, InstallDataCountMax);
            ProgressText.Text = labelText.ToString();
        }

        public void InitEvent()
        {
            // After this, OnNext does nothing until a new handler is added; adding one with +=
            // still works on the null event.
            OnNextPageNavigated = null;
        }

        /// <summary>
        /// 修復処理用のインストール製品リストを作成する。
        /// </summary>
        /// <param name="productShape">製品</param>
        /// <param name="liInfoList">ライセンス一覧</param>
        /// <param name="mode">修復モード</param>
        /// <returns>インストール製品データリスト</returns>
        public static async Task<List<InstallProduct>> MakeRepairProductDataList(
            ProductShape productShape, List<LiInfo> liInfoList, RepairMode mode)
        {
            // Each lookup failure (stored license id, matching license, stored install folder)
            // returns null rather than an empty list.
            int licenseId;
            if (!Config.LoadInstalledLicenseId(out licenseId, productShape))
            {
                return null;
            }

            var liInfo = liInfoList.Find(info => (info.LicenseId == licenseId));
            if (null == liInfo)
            {
                return null;
            }

            string installDir;
            if (!Config.ReadInstallTargetDir(out installDir, productShape))
            {
                return null;
            }

            List<InstallProduct> installedList;
            Config.LoadInstalledProductInfo(out installedList, installDir, productShape, true);

            var presetConfig = new InstallProductConfig();
            // インストール設定を元に修復ファイルリストを作る
            var installConfig = await presetConfig.DownloadInstallConfigTaskAsync((int)productShape);

            var repairEschList = new List<InstallProduct>();

            // 製品の修復対象一覧取得(修復なのでxmlなし)
            Install.GetRepairProductDataList(ref repairEschList, installConfig, liInfo, installedList);

            // A program-only repair drops every entry that is not program data and keeps the rest.
            if (mode == RepairMode.Program)
            {
                // プログラムのみの修復はプログラムのデータのみ実施
                repairEschList.RemoveAll(p => false == Config.IsProgramData(p.DataIdShape) );
            }

            // Every repair entry is pointed at the folder already in use, so a repair reinstalls
            // in place.
            foreach (var repairEsch in repairEschList)
            {
                repairEsch.installTargetDir = installDir;
            }

            Log.InstallStep(
                string.Format("{0}へを{1}をライセンスID「{2}」の設定で修復インストールを選択", installDir, Config.ProductName(productShape), liInfo.LicenseId),
                false
                );

            return repairEschList;
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising it is safe without subscribers; only
        /// InitEvent sets OnNextPageNavigated to null.
        /// </summary>
        public event ClosePageDelegate OnClosePageNavigated = () => { };

        public event PageChangeDelegate OnPageChanged = (int pageNo) => { };

        public event HomeDelegate OnHomeNavigated = () => { };

        public event NextPageDelegate OnNextPageNavigated = () => { };

        public event ShutdownDelegate OnShutdownNavigated = () => { };

        public event HiddenPageDelegate OnHiddenPageNavigated = () => { };
    }
}
