/*
 * Decides from its command-line switches whether to act as the start-up update check or as the
 * updater itself. In check mode it exits early when the saved update info says offline or a
 * postpone time has not passed. Otherwise it checks the proxy, loads the user's license and asks
 * the server for updates. It keeps only licensed data that is not yet installed and shows the
 * version change in a dialog. If the user accepts, it relaunches this executable or the installer
 * module, elevated when any file needs admin rights, and passes the product and its own process
 * id. It then sends the update list through a pipe, and its exit code tells the caller whether to
 * restart.
 */
using InsMan;
using InsMan.InsPage;
using Cmn = InsMan.Cmn;
using MahApps.Metro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace CheckVelvirioUpdate
{
    public partial class App : Application
    {
        /// <summary>
        /// Returns true only when the product's configured install directory can be read and is the
        /// same directory as path. A failed read counts as not installed.
        /// </summary>
        private Boolean IsInstalled(String path, ProductShape productShape)
        {
            Boolean r = false;
            String installTargetPath = "";

            // installTargetPath is only meaningful when the read succeeds, which is why the result
            // is checked before comparing.
            r = Cmn.Config.ReadInstallTargetDir(out installTargetPath, productShape);
            if (r == false)
            {
                return false;
            }

            return Cmn.File.IsSameDir(path, installTargetPath);
        }

        /// <summary>
        /// Loads the saved login and returns every license for it, or null when no login is stored.
        /// </summary>
        private static List<LiInfo> GetLicenseInfo()
        {
            String userInfoPath = "";
            String userId = "";
            String userPwd = "";

            if (!Cmn.WebLi.LoadLoginUserInfo(out userId, out userPwd, out userInfoPath))
            {
                return null;
            }

            return Cmn.WebLi.GetAllInfo(userId, userPwd);
        }
        
        /// <summary>
        /// Shows the modal update dialog and returns true only when it closes with a true result.
        /// The postpone box is read after the dialog closes, so ticking it saves a skip time seven
        /// days ahead whether or not the user accepted. Accepting then removes the stored
        /// next-check day, so when both happen in one dialog the accept wins and no postpone
        /// remains.
        /// </summary>
        private static Boolean DispUpdateDlg(Boolean adiminiUpdate, ProductShape productShape,  String updateVerInfo)
        {
            UpdateWindow win = new UpdateWindow();
            win.AdiminiUpdateMode = adiminiUpdate;
            win.ShowTitleBar = false;
            win.TitleCharacterCasing = System.Windows.Controls.CharacterCasing.Normal;
            win.BorderThickness = new Thickness(1);
            win.BorderBrush = System.Windows.Media.Brushes.LightSlateGray;
            win.ShowMinButton = false;
            win.ShowMaxRestoreButton = false;
            win.WindowTransitionsEnabled = false;
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            win.productShape = productShape;
            win.VerInfo = updateVerInfo;

            // ShowDialog returns a nullable bool. Anything other than true, including closing the
            // window, counts as declined below.
            var dialogResult = win.ShowDialog();
            var skipFlg = win.CheckNextSkipFlg();

            if (skipFlg != null && skipFlg == true)
            {
                SetNextSkipUpdateFlg();
            }

            var result = dialogResult == true;
            if (result == true)
            {
                Cmn.Config.RemoveNextCheckDayInfo();
            }
            
            return result;
        }
        
        /// <summary>
        /// Uses the same login lookup as the list overload, but returns only the license whose
        /// ProductId equals the web license id mapped from productShape. It returns null when there
        /// is no login, the server returns nothing, or no license matches.
        /// </summary>
        private static LiInfo GetLicenseInfo(ProductShape productShape)
        {
            String userInfoPath = "";
            String userId = "";
            String userPwd = "";

            if (!Cmn.WebLi.LoadLoginUserInfo(out userId, out userPwd, out userInfoPath))
            {
                return null;
            }

            List<LiInfo> all = Cmn.WebLi.GetAllInfo(userId, userPwd);
            if (all == null)
            {
                return null;
            }

            return all.Find(li => li.ProductId == Cmn.Config.WebLiProductShape(productShape));
        }

        private static String MakeUpdateVerInfo(List<InstallProduct> installedProductList, List<InstallProduct> updateProductList, ProductShape productShape)
        {
            DataShape mainProductData;
            String retStr;

            //データ更新の時は　現在インストールされているデータVer → データVer（データ）
            //データを更新する情報が無い場合は　プログラム最新Ver → データVer（プログラム）

            retStr = String.Empty;
            mainProductData = Cmn.Config.GetMainProgramDataShape(productShape);

            InstallProduct mainInstalledProduct = installedProductList.Find(p => p.DataIdShape == mainProductData);
            if (mainInstalledProduct == null)
            {
                return String.Empty;
            }

            // Only the first installed data entry is taken as the current version.
            Data mainInstalledData = mainInstalledProduct.dataList.FirstOrDefault();
            if (mainInstalledData == null)
            {
                return String.Empty;
            }

            //アップデート一覧にデータが無いなら　データのバージョンを返す
            InstallProduct mainUpdateProduct = updateProductList.Find(p => p.DataIdShape == mainProductData);

            if (mainUpdateProduct == null)
            {
                retStr = String.Format("Ver{0} → {0}（データ）", mainInstalledData.installVer);
            }
            else
            {
                if (mainUpdateProduct.dataList == null)
                {
                    return String.Empty;
                }

                // Sort reorders the update product's own list in place. That product object is
                // also in the list later posted to the updater, so the updater sees this order
                // too.
                mainUpdateProduct.dataList.Sort(Cmn.Config.SortData());
                Data maxVerData = mainUpdateProduct.dataList.LastOrDefault();
                if (maxVerData == null)
                {
                    return String.Empty;
                }

                retStr = String.Format("Ver{0} → {1}（基本）", mainInstalledData.installVer, maxVerData.installVer);
            }

            return retStr;
        }

        /// <summary>
        /// Returns true and fills both outputs only when a license is found, the server answers
        /// with parsable data, and at least one product still has data after filtering. Every other
        /// path returns false with a null list and empty text.
        /// </summary>
        private static Boolean GetUpdateProductList(out List<InstallProduct> updateProductList, out String updateVerInfo, String updateRootDir, ProductShape productShape)
        {
            updateVerInfo = String.Empty;
            updateProductList = null;

            LiInfo liInfo = GetLicenseInfo(productShape);
            if (liInfo == null)
            {
                return false;
            }

            List<InstallProduct> installedProductList;

            Cmn.Config.LoadInstalledProductInfo(out installedProductList, updateRootDir, productShape, true);

            //サーバーから "更新するプログラムの情報"を取得
            Cmn.InstallProductConfig productConfig = new Cmn.InstallProductConfig();
            // The installed list is sent so the server can answer with the candidate updates as
            // JSON. An empty or null reply is treated as nothing to update.
            String serverRet = productConfig.DonwloadUpdateConfig(installedProductList);
            if (String.IsNullOrEmpty(serverRet) == true)
            {
                return false;
            }

            List<InstallProduct> serverInfoList = Cmn.Json.ToInstallProductList(serverRet);
            if (serverInfoList == null)
            {
                return false;
            }

            // Each server entry is stamped with the local root directory, product and license id.
            // Its data list is then cut to what the license covers and what is not yet installed.
            // The filters work on a ref local, so the trimmed list is assigned back to dlInfo.
            for (Int32 dlIndex = 0; dlIndex < serverInfoList.Count(); dlIndex++)
            {
                InstallProduct dlInfo = serverInfoList[dlIndex];
                dlInfo.installTargetDir = updateRootDir;
                dlInfo.ProductIdShape = productShape;

                List<Data> serverDataList = dlInfo.dataList;
                
                Cmn.Config.RemoveNonLicenseData(ref serverDataList, liInfo, dlInfo.DataIdShape);
                Cmn.Config.RemoveInstalledData(ref serverDataList, dlInfo.DataIdShape, installedProductList);
                dlInfo.dataList = serverDataList;
                dlInfo.licenseId = liInfo.LicenseId;
            }
            updateProductList = serverInfoList;
            // Drops products whose data list is null or empty after filtering, so every remaining
            // product has at least one data entry. AdminiUpdateExists relies on this.
            updateProductList.RemoveAll(product => product.dataList == null || product.dataList.Count > 0 == false);

            //更新するデータがあるなら　表示用の "Ver1.0.0.0→1.0.2.0" を忘れずに保持して置く
            if (updateProductList.Count() > 0)
            {
                updateVerInfo = MakeUpdateVerInfo(installedProductList, updateProductList, productShape);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True when any path of any data entry is marked IsAdmini. That one flag selects both
        /// elevation and the installer module for the whole update.
        /// </summary>
        private static Boolean AdminiUpdateExists(List<InstallProduct> updateProductList)
        {
            return updateProductList.Exists(product => product.dataList.Exists(data => data.dataPath.Exists(path => path.IsAdmini == true)));
        }

        /// <summary>
        /// Returns true only when updates were found, accepted and the updater process started.
        /// When nothing is found or the lookup fails, a one-day skip is saved so later launches
        /// that day do not query the server again. Declining the dialog adds no one-day skip here.
        /// </summary>
        private static Boolean CheckUpdate(String udpateRootDir, ProductShape productShape)
        {
            List<InstallProduct> updateProductList;
            String updateVerInfo;

            if (GetUpdateProductList(out updateProductList, out updateVerInfo, udpateRootDir, productShape) == true)
            {
                Boolean adminiUpdate = AdminiUpdateExists(updateProductList);
                if (DispUpdateDlg(adminiUpdate, productShape, updateVerInfo) == true)
                {
                    return StartUpdater(updateProductList, productShape, adminiUpdate, udpateRootDir);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                Set1DaySkipUdpateFlg();

                //エラー扱いにしない
                return false;
            }
        }

        /// <summary>
        /// True means skip the check: either the saved update info says offline, or a next-check
        /// time is stored and now is earlier than it. Unreadable or missing info, or no stored
        /// time, means the check runs. For example, postponing at 10:00 skips every launch until
        /// 10:00 seven days later.
        /// </summary>
        private static Boolean SkipUpdate(String installRootDir,ProductShape productShape)
        {
            UpdateInfo updateInfo;

            if (Cmn.Config.LoadUpdateInfo(out updateInfo, installRootDir, productShape) == false)
            {
                return false;
            }

            if (updateInfo == null)
            {
                return false;
            }

            if (updateInfo.netType == NetConnectionType.Offline)
            {
                return true;
            }

            //ファイル内にチェックしない日数が記入されているならチェックの有無を調べる
            DateTime now = DateTime.Now;
            // A null next-check day means no postpone is active, so the check proceeds.
            if (updateInfo.nextCheckDay == null)
            {
                return false;
            }

            DateTime notCheckDay = (DateTime)updateInfo.nextCheckDay;
            return now < notCheckDay;
        }

        //プログラムの更新確認(アップデートのチェック)をスキップする
        private static void SetNextSkipUpdateFlg()
        {
            //今の日付 + 7日の値を次回からアップデート確認をしない日数に設定する
            Boolean ret = Cmn.Config.SaveNextCheckDay(DateTime.Now.AddDays(7));
        }

        /// <summary>
        /// Saves now plus one day as the next check time. Only a check that found no update, or
        /// whose lookup failed, uses this.
        /// </summary>
        private static void Set1DaySkipUdpateFlg()
        {
            Boolean ret = Cmn.Config.SaveNextCheckDay(DateTime.Now.AddDays(1));
        }

        /// <summary>
        /// Keeps only update entries whose dataId is installed. Within each, it keeps only versions
        /// that IsNewVer reports as newer than the last installed data entry, and drops entries
        /// with nothing left. The list is cleared and refilled, so the caller's list object holds
        /// the result.
        /// </summary>
        private static void ReduceInstalledProject(ref List<InstallProduct> updateInfoList, List<InstallProduct> installedProductList)
        {
            //プログラムによっては今使っていないデータも存在するので
            //最新バージョンの確認は現在インストールされているデータを軸に判断する

            //不要な検査はコストカットの為に刈り取る
            //インターフェースの検査
            //ソフトリスト取得
            //ライセンスに登録されたソフトリストから:updateList
            //このアップデートプログラムでアップデート可能なリスト:updateList

            //この時点でupdateListにはインストールされているもの＋今後追加されるものがあるので
            //現在インストールされているもの - installedList
            //だけを抽出して
            //ダウンロードするサーバに投げて細かいバージョンの比較を行う
            List<InstallProduct> retUpdateInfoList = new List<InstallProduct>();

            foreach (InstallProduct updateInfo in updateInfoList)
            {
                //現在インストールされているもの
                InstallProduct targetProduct = installedProductList.Find(i => i.dataId == updateInfo.dataId);
                if (targetProduct == null)
                {
                    continue;
                }

                //インストールされているソフトの中で最新のバージョンに変更
                Data targetData = targetProduct.dataList.LastOrDefault();

                if (targetData == null)
                {
                    continue;
                }

                //ダウンロードしようとしてる指定のデータ番号から上nまでのバージョン一覧
                updateInfo.dataList.RemoveAll(i => Cmn.Config.IsNewVer(i.installVer, targetData.installVer) == false);

                //ダウンロード予定のバージョン一覧からinstalledListにあるバージョンを除外する
                if (updateInfo.dataList.Count() > 0)
                {
                    retUpdateInfoList.Add(updateInfo);
                }
            }

            updateInfoList.Clear();
            updateInfoList.AddRange(retUpdateInfoList);
        }
        
        /// <summary>
        /// Keeps the detected theme but switches the accent to Crimson. It runs before the dialog
        /// is created so the dialog uses it.
        /// </summary>
        private void InitThemeColor()
        {
            Tuple<AppTheme, Accent> tuple = ThemeManager.DetectAppStyle(Application.Current);
            ThemeManager.ChangeAppStyle(Application.Current, ThemeManager.GetAccent("Crimson"), tuple.Item1);
        }
        
        /// <summary>
        /// Elevated updates run the installer module from the configured installer directory;
        /// otherwise this same executable is relaunched. It returns empty when the installer
        /// directory cannot be read, which makes StartUpdater return false.
        /// </summary>
        private static String GetUpdateModeluFilePath(Boolean adminiUpdate)
        {
            if (adminiUpdate == true)
            {
                String InstallerDir;

                if (Cmn.Config.ReadInstallerDir(out InstallerDir) == false)
                {
                    return String.Empty;
                }

                return Path.Combine(InstallerDir, Cmn.Config.InstallerModuleName());
            }
            else
            {
                return System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
        }

        /// <summary>
        /// Starts the chosen module with arguments that GetProgramUpdateInfo parses on the other
        /// side. For example, product value 3 and current process id 4120 give "/UpdateProductId 3
        /// /UpdateProcessId 4120".
        /// </summary>
        private static Boolean StartUpdater(List<InstallProduct> updateInfoList, ProductShape productShape, Boolean adminiUpdate, String udpateRootDir)
        {
            String path = GetUpdateModeluFilePath(adminiUpdate);
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            System.Diagnostics.ProcessStartInfo startInfo;

            startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.FileName = path;
            startInfo.Arguments = String.Format("/{0} {1} /{2} {3}",
                Enum.GetName(typeof(CommandKey), CommandKey.UpdateProductId), (Int32)productShape,
                Enum.GetName(typeof(CommandKey), CommandKey.UpdateProcessId), System.Diagnostics.Process.GetCurrentProcess().Id
                );

            if (adminiUpdate == true)
            {
                // With UseShellExecute, the runas verb asks for elevation through User Account
                // Control. Refusing the prompt makes Process.Start throw the Win32Exception caught
                // below.
                startInfo.Verb = "runas";
            }

            try
            {
                System.Diagnostics.Process.Start(startInfo);

                // The update list is posted over a pipe after the process starts. If posting
                // fails, the user is told. For As and Nenpinavi, after OK, ToolStart.exe under
                // EXES is started from its own directory if present, so the update can be run from
                // there. True is still returned because the updater process did start.
                if (Cmn.Pipe.PostUpdateInfoTaskAsync(updateInfoList) == false)
                {
                    if (productShape == ProductShape.As || productShape == ProductShape.Nenpinavi)
                    {
                        if (MessageBox.Show("更新が正常に実行できませんでした。このメッセージを閉じた後に表示する「各種ツール」の「プログラム更新」を実行して、プログラムの更新を行ってください。") == MessageBoxResult.OK)
                        {
                            String path_killer = Path.Combine(udpateRootDir, "EXES", "ToolStart.exe");

                            if (File.Exists(path_killer))
                            {
                                Directory.SetCurrentDirectory(Path.GetDirectoryName(path_killer));
                                System.Diagnostics.Process.Start(path_killer);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("更新が正常に実行できませんでした。");
                    }
                }
                return true;
            }
            catch (System.ComponentModel.Win32Exception exc)
            {
                // Any Win32Exception from Process.Start lands here and is logged as a cancelled
                // elevation prompt.
                Cmn.Log.InstallStep("「ユーザーアカウント制御」ダイアログでキャンセル：" + exc.Message, true);
                return false; //ユーザがキャンセルされた時
            }
        }
        
        /// <summary>
        /// Updater-mode entry. It starts the update log, records the product name and installer
        /// version, then shows the Update page for the product with the launcher's process id and
        /// size arguments 480 and 600. App_Startup exits with a normal end whatever this returns.
        /// </summary>
        public static Boolean Update(ProductShape productShape, Int32 update_ProcessId)
        {
            Cmn.Log.InitUserInfo(LogType.Update);

            String installerVer = Cmn.Config.GetInstallerVer();
            Cmn.Log.InstallStep(
                String.Format(
                    "{0}起動時の差分更新の開始(管理者権限無し実行)：アップデーター本体のバージョン：{1}",
                    Cmn.Config.ProductName(productShape), installerVer), false);

            if (Cmn.Install.ShowPage(new Update()
            {
                UpdateProductShape = productShape,
                UpdateModlueProcessId = update_ProcessId,
            }, 480, 600
            ) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the id and path switches and trims a trailing quote, then a trailing directory
        /// separator, so a value ending in \" loses both. Returns true only for a numeric id and a
        /// non-empty path.
        /// </summary>
        private Boolean GetStartUpInfo(out String installPath, out Int32 productId, Dictionary<String, String> commandLine)
        {
            productId = 0;
            installPath = String.Empty;

            if (Int32.TryParse(commandLine[Enum.GetName(typeof(CommandKey), CommandKey.id)], out productId) == false)
            {
                return false;
            }

            installPath = commandLine[Enum.GetName(typeof(CommandKey), CommandKey.path)];
            installPath = installPath.TrimEnd('"');
            installPath = installPath.TrimEnd(Path.DirectorySeparatorChar);

            return !String.IsNullOrEmpty(installPath);
        }

        /// <summary>
        /// Updater mode is chosen only when both UpdateProductId and UpdateProcessId parse as
        /// integers. Otherwise both outputs stay zero.
        /// </summary>
        private Boolean GetProgramUpdateInfo(out Int32 productId, out Int32 processId, Dictionary<String, String> commandLine)
        {
            productId = 0;
            processId = 0;

            String productIdTxt = commandLine[Enum.GetName(typeof(CommandKey), CommandKey.UpdateProductId)];
            String processIdTxt = commandLine[Enum.GetName(typeof(CommandKey), CommandKey.UpdateProcessId)];

            Int32 pId;
            Int32 prId;

            if (Int32.TryParse(productIdTxt, out pId) == true && Int32.TryParse(processIdTxt, out prId) == true)
            {
                productId = pId;
                processId = prId;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// The login check runs first, so without saved user data the process ends normally before
        /// anything else. Updater mode is tested before check mode because the relaunched copy
        /// receives only the updater switches.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            Dictionary<String, String> commandLine = Cmn.Config.ParseCommandLine(Enum.GetNames(typeof(CommandKey)), e.Args);

            //プログラム起動時のユーザーデータの有無を判定し、無い場合はアプリケーションを終了する
            Boolean exists = Cmn.WebLi.LoginUserInfoExists();
            if (exists == false)
            {
                Environment.Exit((Int32)ProcessRet.NormalEnd);
                Shutdown();
                return;
            }
            
            Int32 update_ProductId;
            Int32 update_ProcessId;

            //プログラム品での実行を呼び出し
            if (GetProgramUpdateInfo(out update_ProductId, out update_ProcessId, commandLine) == true)
            {
                Update((ProductShape)update_ProductId, update_ProcessId);
                Environment.Exit((Int32)ProcessRet.NormalEnd);
                Shutdown();
                return;
            }
            else
            {
                //プログラム起動時の最初の呼び出し時の動作

                String updatePgmRootDir;
                Int32 productId;
                ProductShape productShape;

                //アプリケーションの実行に必要なコマンドラインのパラメータが揃っているか
                if (GetStartUpInfo(out updatePgmRootDir, out productId, commandLine) == true)
                {
                    //頻繁に実行されることが予想されるインストールステータスの値での分岐
                    productShape = (ProductShape)productId;

                    //アップデート確認をスキップする日数なら　終了する（スキップする日数が有効なら）
                    if (SkipUpdate(updatePgmRootDir, productShape) == true)
                    {
                        Environment.Exit((Int32)ProcessRet.NormalEnd);
                        Shutdown();
                        return;
                    }

                    //スキップする日数が有効でないならアップデートチェックUIを立ち上げる
                    InitThemeColor();
                    // Explicit shutdown keeps the close of the update dialog, the only window,
                    // from ending the application before the updater is started and the exit code
                    // chosen.
                    ShutdownMode = ShutdownMode.OnExplicitShutdown;

                    //プロキシの判定でキャンセルされたら終了する
                    if (Cmn.Proxy.Check() == false)
                    {
                        Environment.Exit((Int32)ProcessRet.Exception);
                        Shutdown();
                        return;
                    }

                    //アップデートの有無をチェック(&アップデートを行うのか)
                    if (CheckUpdate(updatePgmRootDir, productShape) == true)
                    {
                        // Restart tells the caller an updater was launched. NormalEnd covers no
                        // update, a declined dialog, and a failed or cancelled start.
                        Environment.Exit((Int32)ProcessRet.Restart);
                        Shutdown();
                    }
                    else
                    {
                        Environment.Exit((Int32)ProcessRet.NormalEnd);
                        Shutdown();
                    }
                }
            }

            // Reached only when the start-up switches are missing or invalid, and ends the process
            // with the Exception code.
            Environment.Exit((Int32)ProcessRet.Exception);
            Shutdown();
        }
    }
}
