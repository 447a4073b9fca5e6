/*
 * Runs as a windowless WPF app that asks for confirmation, then overwrites program, settings and
 * icon files from embedded resources and stamps each with a fixed time. App_Startup drives
 * everything: it finds the install folder through GetInstallPath's registry lookups, skips files
 * whose existing product version is higher via CheckNewVerInstaler (GetAppVer plus IsNewVer), and
 * writes each file through ResourceExtractor and then SetTimestamp. Two independent try blocks
 * cover the product folder and the shared installer, and each appends error text to one string
 * that decides the final message. Every step goes to the install log under a per-run GUID.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;
using InsMan;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace A_sUpdater
{
    public partial class App : Application
    {
        private static string productName { get; set; } = "A's（エース）";
        /// <summary>
        /// Created once per process run, so every record written by WriteStepLog in this run
        /// carries the same identifier and the run's records can be grouped.
        /// </summary>
        private static string processGuid { get; set; } = Guid.NewGuid().ToString();
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Keeps the application alive while no window is open, since only message boxes are
            // shown; the process ends only at the Shutdown call below, whether or not the user
            // confirms.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            if (MessageBox.Show("プログラム更新の改善を適用します。", productName, MessageBoxButton.OKCancel,
                MessageBoxImage.Information) == MessageBoxResult.OK)
            {
                //終了処理予約
                ShutdownMode = ShutdownMode.OnExplicitShutdown;

                //アップデート処理
                WriteStepLog($"特別差分[1.00.007]インストーラーの開始");
                // Collects one line per problem from both update blocks; it stays empty only if
                // every step succeeded, and that selects the information message instead of the
                // warning at the end.
                string abend = string.Empty;
                // Any exception here, from registry reads, resource extraction or timestamping,
                // ends this block only: the shared installer update below still runs, and files
                // already written stay as written.
                try
                {
                    WriteStepLog($"c_updater.exeとToolStart.exeの更新");
                    if (GetInstallPath(out var insPath, out var insProdShape))
                    {
                        //c_updater.exeのバージョン確認
                        var updaterPath = Path.Combine(insPath, "EXES", "c_updater.exe");
                        // All product folder files are written or skipped together based solely on
                        // the version of c_updater.exe; a missing file, or one whose version is
                        // 1.00.007 or lower, leads to overwriting all of them.
                        if (CheckNewVerInstaler(updaterPath))
                        {
                            abend += $"c_updater.exeの上位バージョンが既にインストールされていました。{Environment.NewLine}";
                        }
                        else
                        {
                            WriteStepLog($"c_installer.exeの展開開始");
                            //updaterの更新
                            ResourceExtractor.ExtractResourceToFile("A_sUpdater.Resource.c_updater.exe", updaterPath);
                            //updaterのタイムスタンプ設定
                            SetTimestamp(updaterPath, new DateTime(2018, 07, 23, 15, 22, 0));
                            WriteStepLog($"c_installer.exeの展開完了");
                            //ToolStartの更新
                            WriteStepLog($"ToolStart.exeの展開開始");
                            string toolStartPath = Path.Combine(insPath, "EXES", "ToolStart.exe");
                            ResourceExtractor.ExtractResourceToFile("A_sUpdater.Resource.ToolStart.exe", toolStartPath);
                            // Each timestamp is set after extraction because writing the file
                            // replaces its times.
                            SetTimestamp(toolStartPath, new DateTime(2018, 07, 19, 9, 7, 0));
                            WriteStepLog($"ToolStart.exeの展開完了");
                            //ToolStart.iniの更新(特別差分[1.00.006]2018/07/18)
                            WriteStepLog($"ToolStart.iniの展開開始");
                            string toolStartIniPath = Path.Combine(insPath, "EXES", "ToolStart.ini");
                            // Only ProductShape.As gets the ToolStart.ini resource; the other
                            // product found by GetInstallPath gets ToolStart_n.ini written under
                            // the same file name, with its own stamp.
                            if (insProdShape == InsMan.ProductShape.As)
                            {
                                ResourceExtractor.ExtractResourceToFile("A_sUpdater.Resource.ToolStart.ini", toolStartIniPath);
                                SetTimestamp(toolStartIniPath, new DateTime(2018, 07, 18, 21, 1, 0));
                            }
                            else
                            {
                                ResourceExtractor.ExtractResourceToFile("A_sUpdater.Resource.ToolStart_n.ini", toolStartIniPath);
                                SetTimestamp(toolStartIniPath, new DateTime(2018, 07, 24, 13, 56, 0));
                            }
                            WriteStepLog($"ToolStart.iniの展開完了");
                            //ファイルサーバースパコンの資料ソフトのアイコンファイル(phsample.ico)を更新+(2018/07/24)
                            WriteStepLog($"phsample.icoの展開開始");
                            string phsampleIcoPath = Path.Combine(insPath, "EXES", "FigureImage", "ICONS", "phsample.ico");
                            ResourceExtractor.ExtractResourceToFile("A_sUpdater.Resource.phsample.ico", phsampleIcoPath);
                            SetTimestamp(phsampleIcoPath, new DateTime(2018, 07, 24, 11, 04, 0));
                            WriteStepLog($"phsample.icoの展開完了");
                            //c_installerのアイコンファイル(updater.ico)を更新(2018/07/24)
                            WriteStepLog($"updater.icoの展開開始");
                            string updaterIcoPath = Path.Combine(insPath, "EXES", "FigureImage", "ICONS", "updater.ico");
                            ResourceExtractor.ExtractResourceToFile("A_sUpdater.Resource.updater.ico", updaterIcoPath);
                            SetTimestamp(updaterIcoPath, new DateTime(2018, 07, 24, 11, 03, 0));
                            WriteStepLog($"updater.icoの展開完了");
                        }
                    }
                    else
                    {
                        abend += $"A'sのインストール情報が見つからないため、処理を中止しました。{Environment.NewLine}";
                    }
                }
                catch (Exception ex)
                {
                    abend += $"{ex.Message}{Environment.NewLine}";
                }

                //c_installerの更新処理
                try
                {
                    // Runs even when the product folder update failed or found no install, because
                    // this path comes from the common application data folder rather than from the
                    // registry.
                    WriteStepLog($"c_installer.exeの更新");
                    //c_installer.exeのバージョン確認
                    var insPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "VELVIRIO Inc", "Installer", "c_installer.exe");
                    // Uses the same rule as for c_updater.exe: the file is skipped only when its
                    // product version is strictly higher than 1.00.007.
                    if (CheckNewVerInstaler(insPath))
                    {
                        abend += $"c_installer.exeの上位バージョンが既にインストールされていました。{Environment.NewLine}";
                    }
                    else
                    {
                        WriteStepLog($"c_installer.exeの展開開始");
                        //c_installerの更新
                        ResourceExtractor.ExtractResourceToFile("A_sUpdater.Resource.c_installer.exe", insPath);
                        //c_installerのタイムスタンプ設定
                        SetTimestamp(insPath, new DateTime(2018, 07, 23, 15, 23, 0));
                        WriteStepLog($"c_installer.exeの展開完了");
                    }
                }
                catch (Exception ex)
                {
                    abend += $"{ex.Message}{Environment.NewLine}";
                }
                // Logged whether or not either block failed; the outcome itself is reported only
                // in the message box.
                WriteStepLog($"更新処理終了");
                //結果メッセージ
                if (string.IsNullOrEmpty(abend))
                    MessageBox.Show("正常に終了しました。", productName, MessageBoxButton.OK,
                        MessageBoxImage.Information);
                else
                    MessageBox.Show(@"処理終了しました。" + Environment.NewLine + abend, productName, MessageBoxButton.OK,
                        MessageBoxImage.Warning);
            }
            // Reached both after a cancelled confirmation and after the result is shown; this is
            // the only place the process ends.
            Shutdown();
        }

        /// <summary>
        /// Returns true only when the file exists and its product version is strictly higher than
        /// 1.00.007, so an equal version is rewritten. The existence check comes first because
        /// FileVersionInfo.GetVersionInfo throws for a missing file.
        /// </summary>
        private static bool CheckNewVerInstaler(string filePath)
        {
            if (!File.Exists(filePath)) return false;
            GetAppVer(out var updaterVer, filePath);
            WriteStepLog($"{filePath}のバージョン取得:{updaterVer}");
            return IsNewVer(updaterVer, "1.00.007");
        }

        /// <summary>
        /// A's又は燃費ナビのインストールパス取得
        /// </summary>
        /// <returns>true:取得成功、false:インストール情報なし</returns>
        private static bool GetInstallPath(out string installPath, out InsMan.ProductShape productShape)
        {
            // The first registry key with a non-empty Install value wins, and the second key is
            // read only when the first is absent or empty. On failure the path stays empty and the
            // shape stays ProductShape.Non.
            WriteStepLog($"A's又は燃費ナビのインストール情報の取得");
            installPath = string.Empty;
            productShape = InsMan.ProductShape.Non;
            //A's
            if (ReadLocalMachineRegistry(out installPath, @"SOFTWARE\VELVIRIO Inc\madric A's", "Install"))
            {
                productShape = InsMan.ProductShape.As;
                return true;
            }

            //燃費ナビ
            if (ReadLocalMachineRegistry(out installPath, @"SOFTWARE\VELVIRIO Inc\建もの燃費ナビ", "Install"))
            {
                productShape = InsMan.ProductShape.Nenpinavi;
                return true;
            }
            return false;
        }

        /// <summary>
        /// バージョンコードを数値型に分けて戻す
        /// </summary>
        /// <param name="major">(out)アプリケーションバージョンのメジャーバージョン</param>
        /// <param name="revision">(out)アプリケーションバージョンのレビジョン</param>
        /// <param name="build">(out)アプリケーションバージョンのビルド番号</param>
        /// <param name="ver">アプリケーションバージョン</param>
        public static void GetVer(out int major, out int revision, out int build, string ver)
        {
            major = 0;
            revision = 0;
            build = 0;
            // Contains here is the LINQ char overload on the string. Example: "1.00.007" splits
            // into "1", "00" and "007", giving major 1, revision 0 and build 7. Parts beyond the
            // third are ignored, and a non-numeric part leaves 0 because TryParse writes 0 on
            // failure. A string without a dot is parsed whole as the major, so "2" gives 2.0.0. A
            // null ver throws, which is why IsNewVer checks for null first.
            if (ver.Contains('.'))
            {
                var strAry = ver.Split('.');
                for (var i = 0; i < strAry.Count(); i++)
                {
                    var str = strAry[i];
                    switch (i)
                    {
                        case 0:
                            int.TryParse(str, out major);
                            break;
                        case 1:
                            int.TryParse(str, out revision);
                            break;
                        case 2:
                            int.TryParse(str, out build);
                            break;
                    }
                }
            }
            else
            {
                int.TryParse(ver, out major);
            }

        }

        /// <summary>
        /// 指定バージョンが上位バージョンか判定
        /// </summary>
        /// <param name="checkVer">チェック対象のバージョン</param>
        /// <param name="baseVer">比較対象のベースとなるバージョン</param>
        /// <returns>true:上位バージョン、false:下位バージョン</returns>
        public static bool IsNewVer(string checkVer, string baseVer)
        {
            // A missing version is never treated as newer, while an empty base makes any non-empty
            // version newer. Otherwise major, then revision, then build are compared, and the
            // first part that differs decides.
            if (string.IsNullOrEmpty(checkVer)) return false;
            if (string.IsNullOrEmpty(baseVer)) return true;
            //チェックバージョンを分割
            GetVer(out var checkMajor, out var checkRev, out var checkBuild, checkVer);
            //Baseバージョンを分割
            GetVer(out var baseMajor, out var baseRev, out var baseBuild, baseVer);
            //メジャーバージョンチェック
            if (checkMajor < baseMajor)
                return false;
            if (checkMajor > baseMajor)
                return true;
            //リビジョンチェック
            if (checkRev < baseRev)
                return false;
            if (checkRev > baseRev)
                return true;
            //ビルドチェック
            if (checkBuild < baseBuild)
                return false;
            if (checkBuild > baseBuild)
                return true;
            // Reached only when all three parts match, so equal versions count as not newer.
            // Example: "1.00.008" against "1.00.007" has equal major 1 and revision 0, then build
            // 8 > 7 returns true; "1.1" against it is decided at revision 1 > 0.
            return false;
        }

        private static string GetInstallerPath()
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "VELVIRIO Inc", "Installer", "c_installer.exe");

        /// <summary>
        /// 指定ファイルのアプリケーションバージョン取得
        /// </summary>
        /// <param name="ver">アプリケーションバージョン(Out)</param>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>true:成功、false:失敗</returns>
        private static bool GetAppVer(out string ver, string filePath)
        {
            ver = string.Empty;
            // ProductVersion is null for a file without version resources; IsNewVer then returns
            // false, so such a file is overwritten.
            var fileVer = FileVersionInfo.GetVersionInfo(filePath);
            if (fileVer == null)
                return false;
            ver = fileVer.ProductVersion;
            return true;
        }

        /// <summary>
        /// ローカルマシンのレジストリ参照 (本体 ReadHKLMRegistry)
        /// </summary>
        /// <param name="val">読み込んだ値(string型)(Out)</param>
        /// <param name="regPath">レジストリパス(ソフトウェアを特定する階層情報など)</param>
        /// <param name="regKey">読み込むレジストリキー名</param>
        /// <returns>レジストリが存在か？</returns>
        public static bool ReadLocalMachineRegistry(out string val, string regPath, string regKey)
        {
            val = string.Empty;
            // Opens the key read-only. Only the three caught exception types become false; any
            // other exception, such as an InvalidCastException when the value is not a string,
            // reaches the caller's catch in App_Startup and becomes a line of the final message.
            try
            {
                //レジストリキー Opne open
                var regOpen = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, false);
                //レジストリが開けない場合は何らかの原因で失敗
                if (regOpen == null)
                    return false;
                //レジストリキー取得
                var regVal = (string)regOpen.GetValue(regKey);
                regOpen.Close();
                //レジストリキーが見つからない場合
                if (string.IsNullOrEmpty(regVal))
                    return false;
                //キーの値をセット
                val = regVal;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
            //正常
            return true;
        }

        private static void WriteStepLog(string step)
        {
            // Writes one comma-separated record holding a local yyyyMMddHHmmss timestamp, a fixed
            // tag for this update, the per-run GUID and the step text, with empty fields between
            // them and a trailing newline.
            InsMan.InstallLog.WriteInstallStep($"{DateTime.Now.ToString("yyyyMMddHHmmss")},,,,,,S1.00.007Update,STEP,,,,{processGuid},,{step},,{Environment.NewLine}", false);       
        }

        private static void SetTimestamp(string filePath, DateTime time)
        {
            // All three times get the same value, so the file shows the fixed stamp for
            // modification, creation and access alike.
            File.SetLastWriteTime(filePath, time);
            File.SetCreationTime(filePath, time);
            File.SetLastAccessTime(filePath, time);
        }
    }
}
