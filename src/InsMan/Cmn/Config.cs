using MahApps.Metro;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Xml;
using Newtonsoft.Json;

namespace InsMan.Cmn
{
    /// <summary>
    /// All members are static and DebugMode is the only settable state; everything else is
    /// recomputed from the registry and files on each call, so results reflect disk state at call
    /// time rather than a cache.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Declared without a CharSet, so the marshaller uses the ANSI form of the call and strings
        /// travel in the system code page; LoadIniString reads through it with a 1024-character
        /// buffer.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileString")]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        /// Same ANSI marshalling; a zero return means failure, which SaveIniString turns into
        /// false. If the target file does not exist Windows creates it, but not its folder.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileString")]
        public static extern uint WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        #region 定義

        /// <summary>
        /// Set only by CheckDebugMode in this class and never cleared here; once true, later
        /// CheckDebugMode calls do nothing.
        /// </summary>
        public static bool DebugMode { get; set; } = false;
        /// <summary>
        /// Shape of the edit that ModifyInstalledProductInfo applies to a loaded version list; the
        /// list is passed by ref so an edit can replace a null list, and a false result makes the
        /// caller skip saving.
        /// </summary>
        private delegate bool ModifyProductAction(ref List<InstallProduct> installList, InstallProduct data);

        #endregion

        #region パブリック

        #region プロパティ

        /// <summary>
        /// Single encoding for the text files this class reads and writes through System.IO.File,
        /// so the code file, the JSON side files and the account file must all be read back with
        /// it.
        /// </summary>
        public static readonly Encoding enc_shift_jis = Encoding.GetEncoding("shift_jis");
        /// <summary>
        /// Label of the two-field line "label|date" that carries the maintenance limit in the code
        /// file; StringToObjLoadData matches it exactly.
        /// </summary>
        static readonly String MaintenanceLimitKey = "保守期限";
        /// <summary>
        /// Value name used under both the installer key and each product key to hold an install
        /// directory.
        /// </summary>
        static readonly String InstallTargetRegKey = "Install";
        /// <summary>
        /// Registry key under HKEY_LOCAL_MACHINE that records where the installer itself sits,
        /// separate from the per-product keys of InstallRegPath.
        /// </summary>
        static readonly String InstallerRegKey = @"SOFTWARE\VELVIRIO Inc\INSTALLER";
        /// <summary>
        /// Value name read under the App Paths keys below.
        /// </summary>
        static readonly String pathVal = "Path";
        /// <summary>
        /// These four App Paths keys are only read, by the ReadXxxInstallPath methods, to locate
        /// earlier installs; nothing in this class writes them.
        /// </summary>
        static readonly String ad1InstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\CG2000.EXE";
        static readonly String pmagicInstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\PMAGIC_P.EXE";
        static readonly String oldFlestyInstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\FLESTY.EXE";
        static readonly String oldMyhomepaletteInstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MARCH.EXE";
        /// <summary>
        /// Value name under the base key from InstallRegPath(ProductShape.Non) that stores the
        /// generated per-machine GUID string.
        /// </summary>
        static readonly String userUniqueKeyName = "info";
        /// <summary>
        /// JSON file kept in the application base directory by LoadLocalPaths and SaveLocalPaths.
        /// </summary>
        public static readonly String localPathsFileName = "c_localPaths.config";
        /// <summary>
        /// INI section and its two keys inside each install's c_installer.ini, written by
        /// SaveInstallerData and read by LoadInstallerData.
        /// </summary>
        static readonly String InstallSec = "InstallType";
        static readonly String NetworkKey = "Network";
        static readonly String OptionTypeKey = "Option";

        #endregion

        #region ダイアログンド

        /// <summary>
        /// c_installファイルのシフトシフキーが押されているかチェックしてデバッグモードにする
        /// </summary>
        public static void CheckDebugMode()
        {
            // Once support mode is on it stays on for the process, so this guard stops a second
            // log line and a second theme change.
            if (!DebugMode)
            {
                // Both modifier keys must be held at the instant of the call, so the caller
                // decides when the chance to enter support mode is offered.
                if (WinCtrl.IsShiftKeyPressed() && WinCtrl.IsCtrlKeyPressed())
                {
                    Log.InstallStep("サポートモードの開始", false);
                    DebugMode = true;
                    // mahappsのテーマ色をblueにする
                    var theme = ThemeManager.DetectAppStyle(Application.Current);
                    // DetectAppStyle returns the current theme and accent; passing Item1 back
                    // keeps the theme and swaps only the accent, giving a visible cue that support
                    // mode is active.
                    ThemeManager.ChangeAppStyle(Application.Current, ThemeManager.GetAccent("Blue"), theme.Item1);
                }
            }
        }

        /// <summary>
        /// 各アプリのインストール先ディレクトリ取得
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static String InstallAppDirName(ProductShape shape)
        {
            // Maps a shape to the subfolder of its install root that holds the code file, the
            // installer INI and marker files. An empty result means those files live in the root
            // itself, because Path.Combine with an empty first part returns the second part:
            // Path.Combine("", "ObjLoad.dat") gives "ObjLoad.dat". Shapes that map to the same
            // subfolder also share the code file and INI inside it.
            switch (shape)
            {
                case ProductShape.Designer: return "Program";
                case ProductShape.As:
                case ProductShape.Nenpinavi: return "EXES";
                case ProductShape.Flesty: return "";
                case ProductShape.Reform:
                case ProductShape.MyHomePalette: return "March";
                case ProductShape.Non:
                case ProductShape.VelvirioInfo:
                default: return "";
            }
        }

        /// <summary>
        /// インストール済みアプリのコードファイルパス
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static String InstallAppCodeFilePath(ProductShape shape)
        {
            // The result is relative to the install root; callers combine it with the root read
            // from the registry or passed in.
            return Path.Combine(InstallAppDirName(shape), "ObjLoad.dat");
        }

        /// <summary>
        /// オフラインインストール設定ファイル名
        /// </summary>
        /// <returns></returns>
        public static String OfflineInstallConfigName()
        {
            // File name only; SaveLocalInstallData and LoadLocalInstallData join it to a
            // directory.
            return "c_installer_offline.dat";
        }

        /// <summary>
        /// 指定した製品インストール先ディレクトリのアプリコードファイルを削除する
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static Boolean DeleteInstallAppCodeFile(ProductShape shape)
        {
            // The root comes from the product's registry key, so false is returned when the
            // product was never registered or its folder is gone.
            String installRoot;
            if (!ReadInstallTargetDir(out installRoot, shape))
                return false;

            if (!Directory.Exists(installRoot))
                return false;

            var path = InstallAppCodeFilePath(shape);
            if (String.IsNullOrEmpty(path))
                return false;

            path = Path.Combine(installRoot, path);
            if (String.IsNullOrEmpty(path))
                return false;

            // File here is a project helper, not System.IO.File, which has no DeleteFile. Its
            // result is not passed on, so true reports that a path was built rather than that a
            // file was removed.
            File.DeleteFile(path);

            return true;
        }

        /// <summary>
        /// インストールモジュールファイルを削除する
        /// </summary>
        public static void DeleteInstallertionModuleFile(ProductShape shape)
        {
            // Removes the per-product folder under the shared installer data directory built by
            // InstalledAppDataPath, through the project's File helper.
            File.DeleteDirectory(InstalledAppDataPath(shape));
        }
        /// <summary>
        /// セットアップ自体を削除
        /// </summary>
        public static void DeleteInstallerModeluFile()
        {
            // The folder is built from the installer data root and InstallerModuleName, so which
            // folder is removed depends on the offline and trial flags at call time.
            File.DeleteDirectory(Path.Combine(InstalledAppDataPath(), InstallerModuleName()));
        }

        /// <summary>
        /// バージョン情報文字列をリストへ変換
        /// </summary>
        /// <param name="verInfoList"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static Boolean StringToProductVerInfo(ref List<InstallProduct> verInfoList, String text)
        {
            // Each line is "dataId|installVer|release|licenseId|text". Lines are split on
            // Environment.NewLine, so the input must use CRLF line ends; a line with fewer than
            // five fields or a non-numeric first field is skipped. Records are appended to the
            // caller's list without replacing anything already there, and true is returned
            // whenever the method completes.
            var sec = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (var line in sec)
            {
                var list = line.Split('|');

                if (list.Count() >= 5)
                {
                    Int32 dataId;
                    if (Int32.TryParse(list[0], out dataId))
                    {
                        // Fields past the fifth are ignored here; each record starts with a single
                        // Data entry holding the parsed version and release.
                        var info = new InstallProduct
                        {
                            dataId = dataId,
                            dataList = new List<Data>() { new Data() { installVer = list[1], release = list[2] } },
                            licenseId = Int32.Parse(list[3]),
                            text = list[4],
                        };
                        verInfoList.Add(info);
                    }
                    else
                        continue;
                }
                else
                    continue;
            }

            return true;
        }

        /// <summary>
        /// バージョン情報を指定された製品形態から除去する
        /// </summary>
        /// <param name="verInfoList"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        static Boolean RemoveProductVerInfo(ref List<InstallProduct> verInfoList, InstallProduct product)
        {
            if (verInfoList == null)
                return false;
            // Matching is by the product shape of each stored record, not by dataId, so one call
            // drops every record of the product, its program and all its data packs together.
            var productShape = product.ProductIdShape;
            var removeCnt = verInfoList.RemoveAll(info => GetProductShape(info.DataIdShape) == productShape);

            // False when nothing matched, which makes ModifyInstalledProductInfo skip the save and
            // DeleteInstalledProductInfo log a failure.
            return 0 < removeCnt;
        }

        /// <summary>
        /// バージョン情報を同じデータIDが存在するなら上書き、なければ追加
        /// </summary>
        /// <param name="verInfoList"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        static Boolean AppendOrUpdateProductVerInfo(ref List<InstallProduct> verInfoList, InstallProduct product)
        {
            // A code file created from scratch has no list yet; the ref parameter lets the new
            // list reach the caller's ObjLoadData field.
            if (verInfoList == null)
                verInfoList = new List<InstallProduct>();
            // Records are keyed by dataId; an unseen id adds the incoming object itself to the
            // list rather than a copy.
            var info = verInfoList.Find(load => load.dataId == product.dataId);
            if (info == null)
                verInfoList.Add(product);
            else
            {
                // An existing record keeps only the last entry of the incoming history, so the
                // file holds one version per dataId; incoming entries 7.0.0 then 7.1.0 leave just
                // 7.1.0.
                info.dataList.Clear();
                //更新時は最新データだけ保存、履歴はいらない
                var lastData = product.dataList.LastOrDefault();
                info.dataList.Add(lastData);
                info.text = product.text;
                // A licenseId of zero or below leaves the stored one untouched, so an update
                // without license information does not erase it.
                if (0 < product.licenseId)
                    info.licenseId = product.licenseId;
            }

            return true;
        }

        /// <summary>
        /// Applies the single-record merge to each product in order; a later product with the same
        /// dataId overwrites an earlier one.
        /// </summary>
        static Boolean AppendOrUpdateProductVerInfo(ref List<InstallProduct> verInfoList, List<InstallProduct> productList)
        {
            if (productList == null)
                return false;
            foreach (var product in productList)
            {
                AppendOrUpdateProductVerInfo(ref verInfoList, product);
            }

            return true;
        }

        /// <summary>
        /// ObjLoadデータ読み込み（各アプリのインストール先ディレクトリ）
        /// </summary>
        /// <param name="data"></param>
        /// <param name="path"></param>
        /// <param name="encrypt"></param>
        /// <returns></returns>
        public static Boolean LoadInstalledProductInfo(out List<InstallProduct> data, String path, ProductShape productShape, Boolean encrypt = true)
        {
            // data is never null on return, so callers can search it even after false.
            data = new List<InstallProduct>();
            String userUniquekey;
            // The registry key is read, or created, before the file check, so a first call on a
            // clean machine leaves a new key behind even when no code file exists.
            RegOrReadUserUniquekey(out userUniquekey);

            var configPath = Path.Combine(path, InstallAppCodeFilePath(productShape));
            if (!System.IO.File.Exists(configPath))
                return false;
            ObjLoadData objloadData;
            if (!LoadInstalledData(out objloadData, configPath, true))
                return false;
            // A code file whose first line differs from the machine key, ignoring case, is treated
            // as absent, so a file written under another key yields no records.
            if (String.Compare(userUniquekey, objloadData.uniqueKey, true) != 0)
                return false;
            data = objloadData.verInfoList;
            return true;
        }

        public static DataShape GetMainDataShape(InstallProduct data)
        {
            // Records whose dataId maps to DataShape.Non fall back to the main program shape of
            // their product.
            var shape = data.DataIdShape;
            if (shape == DataShape.Non)
                return GetMainProgramDataShape(data.ProductIdShape);
            return shape;
        }
        #endregion
        #region セーブ・ロード

        /// <summary>
        /// ObjLoadデータ読み込み（コードファイル単位）
        /// </summary>
        /// <param name="objloadData"></param>
        /// <param name="configPath"></param>
        /// <param name="encrypt"></param>
        /// <returns></returns>
        static Boolean LoadInstalledData(out ObjLoadData objloadData, String configPath, Boolean encrypt = true)
        {
            // objloadData is null on every exit before parsing; after parsing it can be non-null
            // while false is returned (empty key), and callers that fall back then replace it.
            objloadData = null;

            if (!System.IO.File.Exists(configPath))
                return false;

            try
            {
                // Read, decryption and parse exceptions all land in the catch below, are logged,
                // and become false.
                var filetxt = System.IO.File.ReadAllText(configPath, enc_shift_jis);
                if (String.IsNullOrEmpty(filetxt))
                    return false;

                if (encrypt)
                    filetxt = Crypt.DeCrypt(filetxt);

                objloadData = StringToObjLoadData(filetxt);
                if (objloadData == null)
                    return false;
                // A file without a key line is refused, matching SaveInstalledData, which never
                // writes one without a key.
                if (String.IsNullOrEmpty(objloadData.uniqueKey))
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Log.InstallStep(configPath + "読込失敗：" + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// コードファイルセーブ（コードファイル単位）
        /// </summary>
        /// <param name="objloadData"></param>
        /// <param name="configPath"></param>
        /// <param name="encrypt"></param>
        /// <returns></returns>
        static Boolean SaveInstalledData(ObjLoadData objloadData, String configPath, Boolean encrypt = true)
        {
            // Refusing an empty key keeps every written file loadable by LoadInstalledData, which
            // rejects keyless files.
            if (objloadData == null)
                return false;
            if (String.IsNullOrEmpty(objloadData.uniqueKey))
                return false;

            try
            {
                var text = ObjLoadDataToString(objloadData);
                if (String.IsNullOrEmpty(text))
                    return false;

                // Encryption covers the whole text, so reads must pass the same flag; every caller
                // in this class passes true.
                if (encrypt)
                    text = Crypt.EnCrypt(text);

                // Creates the parent folder first so a first install into a fresh subfolder can
                // write the file.
                File.CreateDir(Path.GetDirectoryName(configPath));
                System.IO.File.WriteAllText(configPath, text, enc_shift_jis);

                return true;
            }
            catch (Exception ex)
            {
                Log.InstallStep(configPath + "書込失敗：" + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Writes the layout StringToObjLoadData reads back: key line, optional maintenance line,
        /// then one five-field line per record, each ended with Environment.NewLine to match the
        /// reader's split.
        /// </summary>
        static String ObjLoadDataToString(ObjLoadData objloadData)
        {
            if (objloadData == null)
                return String.Empty;

            var verInfoTxt = new StringBuilder();
            verInfoTxt.AppendLine(objloadData.uniqueKey);

            //保守期限の保存
            if (objloadData.maintenanceLimit != null)
            {
                // Stored as year/month/day text; the reader only needs DateTime.TryParse to accept
                // it back.
                var limit = objloadData.maintenanceLimit.Value;
                verInfoTxt.AppendFormat("{0}|{1}{2}",
                        MaintenanceLimitKey, limit.ToString("yyyy/MM/dd"), Environment.NewLine);
            }

            //バージョン情報の保存
            if (objloadData.verInfoList != null)
            {
                foreach (var v in objloadData.verInfoList)
                {
                    //更新を行っている場合は、最新データだけインストールに保存する
                    var lastData = v.dataList.LastOrDefault();
                    // Only the last Data entry of each record is written, so any history held in
                    // memory is dropped on save. The record text must not contain "|", since the
                    // reader accepts a record line only when it has exactly five fields.
                    verInfoTxt.AppendFormat("{0}|{1}|{2}|{3}|{4}{5}",
                                                    v.dataId,
                                                    lastData.installVer,
                                                    lastData.release,
                                                    v.licenseId,
                                                    v.text,
                                                    Environment.NewLine);
                }
            }

            return verInfoTxt.ToString();
        }

        private static ObjLoadData StringToObjLoadData(string text)
        {
            var resultText = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            if (resultText.Length == 0)
                return null;
            var uniqueKey = resultText[0];
            var verInfoList = new List<InstallProduct>();
            DateTime? maintenanceLimit = null;
            foreach (var line in resultText)
            {
                var resultSec = line.Split('|');

                // Exactly five fields make a record: "12|7.1.0|R|3|Name" gives dataId 12, version
                // 7.1.0, release R, licenseId 3, text Name. Unlike StringToProductVerInfo, a sixth
                // field makes the whole line be skipped.
                if (resultSec.Count() == 5)
                {
                    {
                        int dataId;
                        if (Int32.TryParse(resultSec[0], out dataId))
                        {
                            var info = new InstallProduct
                            {
                                dataId = dataId,
                                dataList = new List<Data>() { new Data() { installVer = resultSec[1], release = resultSec[2] } },
                                licenseId = Int32.Parse(resultSec[3]),
                                text = resultSec[4],
                            };
                            verInfoList.Add(info);
                        }
                    }
                }
                else if (resultSec.Count() == 2)
                {
                    {
                        DateTime lds;
                        // Two fields count only when the label matches MaintenanceLimitKey and the
                        // date parses; a later valid line overrides an earlier one, and an
                        // unparsable date leaves the limit as it was.
                        if (string.Compare(resultSec[0], MaintenanceLimitKey) == 0 && DateTime.TryParse(resultSec[1], out lds))
                        {
                            maintenanceLimit = lds;
                        }
                    }
                }
                else
                    continue;
            }

            return new ObjLoadData
            {
                uniqueKey = uniqueKey,
                verInfoList = verInfoList,
                maintenanceLimit = maintenanceLimit,
            };
        }

        /// <summary>
        /// あとインストーラで参照する保守期限をobjloadに記録する
        /// </summary>
        /// <param name="limit"></param>
        /// <param name="path"></param>
        /// <param name="productShape"></param>
        /// <returns></returns>
        public static Boolean SaveMaintenanceLimit(DateTime limit, String path, ProductShape productShape)
        {
            // Load-modify-save: an existing file keeps its records and key and only the limit
            // changes; when the file is missing or unreadable a new one is started under the
            // machine key, and whatever the unreadable file held is lost.
            var configName = InstallAppCodeFilePath(productShape);
            var configPath = Path.Combine(path, configName);

            ObjLoadData objloadData;
            if (!LoadInstalledData(out objloadData, configPath, true))
            {
                String uniquekey;
                RegOrReadUserUniquekey(out uniquekey);
                objloadData = new ObjLoadData() { uniqueKey = uniquekey };
            }

            objloadData.maintenanceLimit = limit;

            return Config.SaveInstalledData(objloadData, configPath, true);
        }

        /// <summary>
        /// あとインストーラで参照する保守期限をobjloadから取得する
        /// </summary>
        /// <param name="limit"></param>
        /// <param name="path"></param>
        /// <param name="productShape"></param>
        /// <returns></returns>
        public static Boolean LoadMaintenanceLimit(out DateTime limit, String path, ProductShape productShape)
        {
            // limit is DateTime.MinValue whenever false is returned, whether the file is missing,
            // unreadable, lacks a key line or has no limit line.
            limit = DateTime.MinValue;
            var configName = InstallAppCodeFilePath(productShape);
            var configPath = Path.Combine(path, configName);

            ObjLoadData objloadData;
            if (!LoadInstalledData(out objloadData, configPath, true))
                return false;

            if (objloadData.maintenanceLimit == null)
                return false;

            limit = objloadData.maintenanceLimit.Value;
            return true;
        }
        #endregion
        /// <summary>
        /// ObjLoad.dat修正（コードファイル単位×製品単位）
        /// </summary>
        /// <param name="modify"></param>
        /// <param name="data"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        static Boolean ModifyInstalledProductInfo(ModifyProductAction modify, InstallProduct data, String path)
        {
            // The file location follows the product shape of data, so records of shapes that share
            // an app folder edit the same file.
            var configName = InstallAppCodeFilePath(data.ProductIdShape);
            var configPath = Path.Combine(path, configName);

            ObjLoadData objloadData;
            // Same fallback as SaveMaintenanceLimit: a missing file becomes a new empty one under
            // the machine key, so a removal on it finds nothing and nothing is written.
            if (!LoadInstalledData(out objloadData, configPath, true))
            {
                String uniquekey;
                RegOrReadUserUniquekey(out uniquekey);
                objloadData = new ObjLoadData() { uniqueKey = uniquekey };
            }

            // The delegate's false means no change was made, so the file is rewritten only when
            // the edit reports one.
            if (!modify(ref objloadData.verInfoList, data))
                return false;

            return SaveInstalledData(objloadData, configPath, true);
        }

        /// <summary>
        /// ObjLoad.datからインストール情報削除
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Boolean DeleteInstalledProductInfo(String path, InstallProduct data)
        {
            Log.InstallStep(String.Format("{0}から{1}のインストール情報の削除(ObjLoad.dat)開始", path, data.text), false);

            // Passes RemoveProductVerInfo, so success means at least one record of the product was
            // removed and the file was rewritten.
            if (ModifyInstalledProductInfo(RemoveProductVerInfo, data, path))
            {
                Log.InstallStep(String.Format("{0}から{1}のインストール情報の削除(ObjLoad.dat)成功", path, data.text), false);
                return true;
            }
            else
            {
                Log.InstallStep(String.Format("{0}から{1}のインストール情報の削除(ObjLoad.dat)失敗", path, data.text), false);
                return false;
            }
        }

        /// <summary>
        /// ObjLoad.datへインストール情報を保存
        /// </summary>
        /// <param name="dataList"></param>
        public static void SaveInstalledProductInfo(List<InstallProduct> dataList)
        {
            Log.InstallStep(String.Format("ObjLoad.datへインストール情報を保存開始"), false);

            // Groups the incoming records by product shape, one code file per shape, and skips
            // shapes with no records. FindAll never returns null, so the emptiness test that
            // matters is the FirstOrDefault check.
            foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
            {
                var list = dataList.FindAll(d => d.ProductIdShape == shape);
                if (list == null)
                    continue;
                var firstData = list.FirstOrDefault();
                if (firstData == null)
                    continue;

                var configName = InstallAppCodeFilePath(shape);
                // The file goes under the install directory of the first record of the group, so
                // all records of one shape are expected to share it.
                var configPath = Path.Combine(firstData.installTargetDir, configName);

                ObjLoadData objloadData;
                if (!LoadInstalledData(out objloadData, configPath, true))
                {
                    // A missing or unreadable file is started fresh; its earlier records are not
                    // recovered.
                    objloadData = new ObjLoadData();
                }

                // The key is always rewritten from the registry, so a reused file is rebound to
                // this machine's key before saving.
                RegOrReadUserUniquekey(out objloadData.uniqueKey);

                //バージョン情報追加
                AppendOrUpdateProductVerInfo(ref objloadData.verInfoList, list);

                //ファイルセーブ
                SaveInstalledData(objloadData, configPath, true);

                Log.InstallStep(String.Format("{0}へのインストール情報を保存完了", configPath), false);
            }
        }

        /// <summary>
        /// インストールしているライセンスから製品ライセンスを製品形態で判定
        /// </summary>
        /// <param name="webLiShape"></param>
        /// <returns></returns>
        public static Boolean IsTrialShape(WebLiProductShape webLiShape)
        {
            // True only for the two trial license shapes listed; every other value, including the
            // non-trial forms of the same products, is false.
            switch (webLiShape)
            {
                case InsMan.WebLiProductShape.建もの燃費ナビ体験版:
                case InsMan.WebLiProductShape.MADRICAs体験版:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Web公開している製品ライセンス形態から本体の製品形態変換
        /// </summary>
        /// <param name="webLiShape"></param>
        /// <returns></returns>
        public static ProductShape GetProductShape(WebLiProductShape webLiShape)
        {
            // The trial license shapes are not among these cases, so they map to ProductShape.Non,
            // like any unknown value.
            switch (webLiShape)
            {
                case InsMan.WebLiProductShape.MADRICAs:
                    return ProductShape.As;
                case InsMan.WebLiProductShape.建もの燃費ナビ:
                    return ProductShape.Nenpinavi;
                case InsMan.WebLiProductShape.みつもりフレスティ:
                    return ProductShape.Flesty;
                case InsMan.WebLiProductShape.Asデザイナー:
                    return ProductShape.Designer;
                case InsMan.WebLiProductShape.ReformSimulation:
                    return ProductShape.Reform;
                case InsMan.WebLiProductShape.マイホームパレット:
                    return ProductShape.MyHomePalette;
            }
            return ProductShape.Non;
        }

        /// <summary>
        /// 製品形態を公開している製品形態名に変換
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static WebLiProductShape WebLiProductShape(ProductShape shape)
        {
            // Inverse of GetProductShape(WebLiProductShape) for the six product shapes; Non and
            // VelvirioInfo have no license shape.
            switch (shape)
            {
                case ProductShape.As: return InsMan.WebLiProductShape.MADRICAs;
                case ProductShape.Nenpinavi: return InsMan.WebLiProductShape.建もの燃費ナビ;
                case ProductShape.Flesty: return InsMan.WebLiProductShape.みつもりフレスティ;
                case ProductShape.Designer: return InsMan.WebLiProductShape.Asデザイナー;
                case ProductShape.Reform: return InsMan.WebLiProductShape.ReformSimulation;
                case ProductShape.MyHomePalette: return InsMan.WebLiProductShape.マイホームパレット;
                case ProductShape.Non:
                case ProductShape.VelvirioInfo:
                default: return InsMan.WebLiProductShape.Non;
            }
        }

        /// <summary>
        /// Launch path of each product's program. For some shapes the program sits in the root
        /// while their code file lives in a subfolder, so this path is built separately from
        /// InstallAppDirName; Non and VelvirioInfo give an empty string.
        /// </summary>
        public static String StartupAppFilePath(String rootDir, ProductShape shape)
        {
            switch (shape)
            {
                case ProductShape.As: return Path.Combine(rootDir, "A's.exe");
                case ProductShape.Nenpinavi: return Path.Combine(rootDir, "A's.exe");
                case ProductShape.Flesty: return Path.Combine(rootDir, "Flesty.exe");
                case ProductShape.Designer: return Path.Combine(rootDir, "Program", "PMAGIC_P.exe");
                case ProductShape.Reform: return Path.Combine(rootDir, "March", "CmnMenu.exe");
                case ProductShape.MyHomePalette: return Path.Combine(rootDir, "March", "CmnMenu.exe");
                case ProductShape.Non:
                case ProductShape.VelvirioInfo:
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Display name per shape; Non and unknown values give an empty string.
        /// </summary>
        public static String ProductName(ProductShape shape)
        {
            switch (shape)
            {
                case ProductShape.As: return "A's (エース)";
                case ProductShape.Nenpinavi: return @"建もの燃費ナビ powered by A’s";
                case ProductShape.Flesty: return "みつもりフレスティ";
                case ProductShape.Designer: return "デザイナー";
                case ProductShape.Reform: return "リフォームシミュレーション";
                case ProductShape.MyHomePalette: return "マイホームパレット";
                case ProductShape.VelvirioInfo: return "CPUインフォメーション";
                case ProductShape.Non:
                default: return "";
            }
        }

        /// <summary>
        /// Goes through GetProductShape(DataShape), so any data shape that switch does not list
        /// yields an empty name.
        /// </summary>
        public static String ProductName(DataShape shape)
        {
            return ProductName(GetProductShape(shape));
        }

        #region インストーラ情報

        /// <summary>
        /// インストール先場所のレジストリ・キー
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        static string InstallRegPath(ProductShape shape)
        {
            // Per-product key under HKEY_LOCAL_MACHINE; Non and unknown values give the base key,
            // which is also the parent of the product keys and holds the machine key. The default
            // label sits among the cases, but C# takes it only when no case matches, so
            // VelvirioInfo still gets the empty string.
            switch (shape)
            {
                case ProductShape.As:
                    return @"SOFTWARE\VELVIRIO Inc\madric A's";
                case ProductShape.Nenpinavi:
                    return @"SOFTWARE\VELVIRIO Inc\建もの燃費ナビ";
                case ProductShape.Flesty:
                    return @"SOFTWARE\VELVIRIO Inc\みつもりフレスティ";
                case ProductShape.Designer:
                    return @"SOFTWARE\VELVIRIO Inc\DESIGNER";
                case ProductShape.Reform:
                    return @"SOFTWARE\VELVIRIO Inc\リフォームシミュレーション";
                case ProductShape.MyHomePalette:
                    return @"SOFTWARE\VELVIRIO Inc\マイホームパレット";
                case ProductShape.Non:
                default:
                    return @"SOFTWARE\VELVIRIO Inc";
                case ProductShape.VelvirioInfo:
                    return string.Empty;
            }
        }

        /// <summary>
        /// ローカルマシンレジストリにキーを記録
        /// </summary>
        /// <param name="val"></param>
        /// <param name="regPath"></param>
        /// <param name="regKey"></param>
        /// <returns></returns>
        public static Boolean RegLocalMachineRegistry(string val, string regPath, string regKey)
        {
            {
                // Returns early without logging when the stored value already equals val, so
                // repeated registrations cost one read and write nothing.
                string regBeforeWriteValueString;
                if (ReadLocalMachineRegistry(out regBeforeWriteValueString, regPath, regKey)
                        && regBeforeWriteValueString == val)
                    return true;
            }

            Log.InstallStep(string.Format(@"レジストリ：{0}に{1} {2}を登録開始", regPath, regKey, val), false);
            try
            {
                // CreateSubKey opens the key or creates it with any missing parents, which
                // normally needs administrator rights under HKEY_LOCAL_MACHINE; the four exception
                // types below are logged and give false, others reach the caller.
                var key = Registry.LocalMachine.CreateSubKey(regPath);
                if (key == null)
                    return false;

                key.SetValue(regKey, val);
                key.Close();
            }
            catch (ArgumentNullException ex)
            {
                Log.InstallStep(string.Format(@"レジストリ：{0}に{1} {2}を登録失敗：{3}", regPath, regKey, val, ex.Message), true);
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                Log.InstallStep(string.Format(@"レジストリ：{0}に{1} {2}を登録失敗：{3}", regPath, regKey, val, ex.Message), true);
                return false;
            }
            catch (System.Security.SecurityException ex)
            {
                Log.InstallStep(string.Format(@"レジストリ：{0}に{1} {2}を登録失敗：{3}", regPath, regKey, val, ex.Message), true);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.InstallStep(string.Format(@"レジストリ：{0}に{1} {2}を登録失敗：{3}", regPath, regKey, val, ex.Message), true);
                return false;
            }
            Log.InstallStep(string.Format(@"レジストリ：{0}に{1} {2}を登録成功", regPath, regKey, val), false);

            return true;
        }

        /// <summary>
        /// ローカルマシンレジストリから値を取得
        /// </summary>
        /// <param name="val"></param>
        /// <param name="regPath"></param>
        /// <param name="regKey"></param>
        /// <returns></returns>
        public static Boolean ReadLocalMachineRegistry(out string val, string regPath, string regKey)
        {
            // val is empty on every false return; a missing key, a missing value and an empty
            // value all give false, so callers cannot tell them apart.
            val = string.Empty;
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(regPath, false);
                if (key == null)
                    return false;

                // The key is closed before the emptiness check, so it is released on both the
                // success and the empty-value path.
                var retVal = (string)key.GetValue(regKey);
                key.Close();
                if (String.IsNullOrEmpty(retVal))
                    return false;
                val = retVal;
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
            return true;
        }

        /// <summary>
        /// ローカルマシンレジストリのキーを削除
        /// </summary>
        /// <param name="regPath"></param>
        /// <param name="regKey"></param>
        /// <returns></returns>
        public static Boolean UnregLocalMachineRegistry(string regPath, string regKey = null)
        {
            // Without a value name the whole key is deleted; RegistryKey.DeleteSubKey throws when
            // the key is missing or still has subkeys, and both cases end here as false.
            if (String.IsNullOrEmpty(regKey))
            {
                Log.InstallStep(string.Format(@"レジストリ：{0}の登録解除開始", regPath), false);

                try
                {
                    Registry.LocalMachine.DeleteSubKey(regPath);
                    Log.InstallStep(string.Format(@"レジストリ：{0}の登録解除成功", regPath), false);
                    return true;
                }
                catch (ArgumentException ex)
                {
                    Log.InstallStep(string.Format(@"レジストリ：{0}の登録解除失敗：{1}", regPath, ex.Message), true);
                    return false;
                }
                catch (InvalidOperationException ex)
                {
                    Log.InstallStep(string.Format(@"レジストリ：{0}の登録解除失敗：{1}", regPath, ex.Message), true);
                    return false;
                }
            }
            else
            {
                Log.InstallStep(string.Format(@"レジストリ：{0}の{1}の登録解除開始", regPath, regKey), false);
                try
                {
                    // With a value name only that value is removed. A missing key returns false
                    // without a failure log line, while a missing value counts as success because
                    // DeleteValue is called with throwOnMissingValue false.
                    var key = Registry.LocalMachine.OpenSubKey(regPath, true);
                    if (key == null)
                        return false;
                    key.DeleteValue(regKey, false);
                    key.Close();
                    Log.InstallStep(string.Format(@"レジストリ：{0}の{1}の登録解除成功", regPath, regKey), false);
                    return true;
                }
                catch (ArgumentNullException ex)
                {
                    Log.InstallStep(string.Format(@"レジストリ：{0}の{1}の登録解除失敗：{2}", regPath, regKey, ex.Message), true);
                    return false;
                }
                catch (ObjectDisposedException ex)
                {
                    Log.InstallStep(string.Format(@"レジストリ：{0}の{1}の登録解除失敗：{2}", regPath, regKey, ex.Message), true);
                    return false;
                }
                catch (System.Security.SecurityException ex)
                {
                    Log.InstallStep(string.Format(@"レジストリ：{0}の{1}の登録解除失敗：{2}", regPath, regKey, ex.Message), true);
                    return false;
                }
                catch (ArgumentException ex)
                {
                    Log.InstallStep(string.Format(@"レジストリ：{0}の{1}の登録解除失敗：{2}", regPath, regKey, ex.Message), true);
                    return false;
                }
            }
        }

        /// <summary>
        /// インストール先を記録しているレジストリをインストールする
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Boolean RegInstallerDir(string path)
        {
            // Records the installer's own location in the value named by InstallTargetRegKey under
            // InstallerRegKey.
            return RegLocalMachineRegistry(path, InstallerRegKey, InstallTargetRegKey);
        }

        /// <summary>
        /// インストール先を記録しているレジストリからインストール先を読み込む
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Boolean ReadInstallerDir(out string path)
        {
            return ReadLocalMachineRegistry(out path, InstallerRegKey, InstallTargetRegKey);
        }

        /// <summary>
        /// インストール先を記録しているレジストリを削除する
        /// </summary>
        /// <returns></returns>
        public static Boolean UnregInstallerDir()
        {
            // Deletes the whole installer key rather than the value, so this gives false when the
            // key is already gone or has subkeys.
            return UnregLocalMachineRegistry(InstallerRegKey);
        }

        /// <summary>
        /// 「製品のインストール先」を記録しているレジストリを削除する
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static Boolean UnregInstallTargetDir(ProductShape shape)
        {
            // Removes the whole product key. For ProductShape.Non this targets the base key, which
            // is the parent of the product keys, so DeleteSubKey refuses while any of them remain.
            return UnregLocalMachineRegistry(InstallRegPath(shape));
        }

        public static Boolean RegInstallTargetDir(string path, ProductShape shape)
        {
            // Writes the value that ReadInstallTargetDir and most shape-based lookups in this
            // class read back.
            var regPath = InstallRegPath(shape);
            return RegLocalMachineRegistry(path, regPath, InstallTargetRegKey);
        }

        /// <summary>
        /// 「製品のインストール先」取得
        /// </summary>
        /// <param name="path"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static Boolean ReadInstallTargetDir(out string path, ProductShape shape)
        {
            var regPath = InstallRegPath(shape);
            return ReadLocalMachineRegistry(out path, regPath, InstallTargetRegKey);
        }

        #endregion
        #region 過去製品感知

        /// <summary>
        /// AD1(在来木造マジック)のインストールディレクトリを取得する
        /// </summary>
        /// <returns></returns>
        public static string ReadAD1InstallPath()
        {
            string path;
            // The App Paths entry of the earlier program supplies its folder through the value
            // named by pathVal; any read failure becomes an empty string, which the IsInstalledXxx
            // checks treat as not installed.
            if (!ReadLocalMachineRegistry(out path, ad1InstallKey, pathVal))
                return string.Empty;
            return path;
        }

        /// <summary>
        /// PMAGIC(3Dマジック)のインストールディレクトリを取得する
        /// </summary>
        /// <returns></returns>
        public static string ReadPMAGICInstallPath()
        {
            string path;
            if (!ReadLocalMachineRegistry(out path, pmagicInstallKey, pathVal))
                return string.Empty;
            return path;
        }

        /// <summary>
        /// 旧フレスティのインストールディレクトリを取得する
        /// </summary>
        /// <returns></returns>
        public static string ReadOldFlestyInstallPath()
        {
            string path;
            if (!ReadLocalMachineRegistry(out path, oldFlestyInstallKey, pathVal))
                return string.Empty;
            return path;
        }
        /// <summary>
        /// 旧マイホームパレットのインストールディレクトリを取得する
        /// </summary>
        /// <returns></returns>
        public static string ReadOldMyhomepalettePath()
        {
            string path;
            if (!ReadLocalMachineRegistry(out path, oldMyhomepaletteInstallKey, pathVal))
                return string.Empty;
            return path;
        }

        /// <summary>
        /// 既に3DマジックProがインストールされている場合はtrue
        /// ただし既にデザイナー（ver7以降）がインストールされていたら、それが 3DマジックProで
        /// レジストリに登録されていたとしてもfalse
        /// </summary>
        /// <returns></returns>
        public static Boolean IsInstalledPMAGIC()
        {
            // Even when the App Paths entry exists, an install of ProductShape.Designer through
            // this installer makes the earlier product count as absent.
            var pmagicInstallPath = ReadPMAGICInstallPath();
            if (Install.IsInstalled(ProductShape.Designer))
                return false;
            if (String.IsNullOrEmpty(pmagicInstallPath))
                return false;
            return IsPMAGICInstallDir(pmagicInstallPath);
        }

        /// <summary>
        /// 既に在来木造マジックAD1がインストールされている場合はtrue
        /// </summary>
        /// <returns></returns>
        public static Boolean IsInstalledAD1()
        {
            var ad1InstallPath = ReadAD1InstallPath();
            if (String.IsNullOrEmpty(ad1InstallPath))
                return false;
            // Needs both the App Paths entry and the marker executable in that folder, so an entry
            // left behind after the folder was emptied gives false.
            return IsAd1InstallDir(ad1InstallPath);
        }

        /// <summary>
        /// 既に旧フレスティ（ver5以前）がインストールされている場合はtrue
        /// ただし、既にフレスティver6以降がインストールされている場合はfalse
        /// </summary>
        /// <returns></returns>
        public static Boolean IsInstalledOldFlesty()
        {
            var oldFlestyInstallPath = ReadOldFlestyInstallPath();
            if (String.IsNullOrEmpty(oldFlestyInstallPath))
                return false;
            if (Install.IsInstalled(ProductShape.Flesty))
                return false;
            return IsOldFlestyInstallDir(oldFlestyInstallPath);
        }

        /// <summary>
        /// True when an earlier install is recorded under App Paths, neither of the two shapes that
        /// use its folder is installed through this installer, and the folder passes
        /// IsOldMyhomePaletteInstallDir.
        /// </summary>
        public static Boolean IsInstalledOldMyhomePalett()
        {
            var oldMyhomepaletteInstallPath = ReadOldMyhomepalettePath();
            if (String.IsNullOrEmpty(oldMyhomepaletteInstallPath))
                return false;
            if (Install.IsInstalled(ProductShape.Reform) ||
                Install.IsInstalled(ProductShape.MyHomePalette))
                return false;
            return IsOldMyhomePaletteInstallDir(oldMyhomepaletteInstallPath);
        }

        /// <summary>
        /// Reads one INI value with an empty default, so a missing file, section or key and an
        /// empty value all come back as false. Values longer than the 1024-character buffer are cut
        /// short. Exceptions from the native call are logged and reported as false.
        /// </summary>
        private static bool LoadIniString(out string val, string sec, string key, string filePath)
        {
            val = String.Empty;
            if (!System.IO.File.Exists(filePath))
                return false;
            try
            {
                var resultValue = new StringBuilder(1024);
                GetPrivateProfileString(sec, key, String.Empty, resultValue,
                    Convert.ToUInt32(resultValue.Capacity), filePath);

                val = resultValue.ToString();
                if (String.IsNullOrEmpty(val))
                    return false;
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one INI value; a zero return from the native call or an exception gives false.
        /// Windows creates a missing file but not its folder, which is why SaveInstallerData
        /// creates the folder first.
        /// </summary>
        private static bool SaveIniString(string val, string sec, string key, string filePath)
        {
            try
            {
                uint ret = WritePrivateProfileString(sec, key, val, filePath);
                if (ret == 0)
                    return false;
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message, false);
                return false;
            }


            return true;
        }

        /// <summary>
        /// AD1(在来木造マジック)の物件一覧データPATHをインストールディレクトリから取得する
        /// </summary>
        /// <returns></returns>
        public static string LoadBukkenKanriDataPath()
        {
            // Returns an empty string when the earlier product is not recorded or its INI has no
            // DataPath in the UserDataPath section; the stored value is returned without checking
            // that the folder exists.
            var installDir = ReadAD1InstallPath();
            if (String.IsNullOrEmpty(installDir))
                return String.Empty;

            // INIからデータパス取得
            var cgbkPathlist = System.IO.Path.Combine(installDir, "CGBK", "Sys", "CGBKPathList.ini");

            // iniテキストを読み込む
            string dataFile;
            if (!LoadIniString(out dataFile, "UserDataPath", "DataPath", cgbkPathlist))
                return String.Empty;

            return dataFile;
        }

        /// <summary>
        /// The program is looked for under InstallAppDirName's folder, which for this shape is
        /// empty, so the executable is checked directly in installDir.
        /// </summary>
        public static bool IsFlestyInstallDir(string installDir)
        {
            var reDirName = InstallAppDirName(ProductShape.Flesty);
            return System.IO.File.Exists(Path.Combine(installDir, reDirName, "Flesty.exe"));
        }

        /// <summary>
        /// 旧フレスティがインストールされているディレクトリかどうか(ver5以前)
        /// </summary>
        /// <param name="installDir"></param>
        /// <returns></returns>
        public static bool IsOldFlestyInstallDir(string installDir)
        {
            // Same location as IsFlestyInstallDir; old and new are then told apart only by an
            // exact match of the executable's LegalCopyright text, and any other text, or none,
            // counts as not old.
            var reDirName = InstallAppDirName(ProductShape.Flesty);
            var path = Path.Combine(installDir, reDirName, "Flesty.exe");
            if (!System.IO.File.Exists(path))
                return false;
            var fileVersionInfo =  System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
            return fileVersionInfo.LegalCopyright == "Copyright c 1996";
        }

        /// <summary>
        /// 旧マイホームパレット(ver7.2.0まで) がインストールされているディレクトリかどうか
        /// </summary>
        /// <param name="installDir"></param>
        /// <returns></returns>
        public static bool IsOldMyhomePaletteInstallDir(string installDir)
        {
            // An earlier install is recognised by March.exe in the app folder together with the
            // absence of CmnInfo.ini there; once CmnInfo.ini exists the folder counts as a current
            // install.
            var reDirName = InstallAppDirName(ProductShape.MyHomePalette);
            if (!System.IO.File.Exists(Path.Combine(installDir, reDirName, "March.exe")))
                return false;
            return !System.IO.File.Exists(Path.Combine(installDir, reDirName, "CmnInfo.ini"));
        }

        /// <summary>
        /// PMAGIC_P.exeがインストールされているディレクトリかどうか
        /// </summary>
        /// <param name="installDir"></param>
        /// <returns></returns>
        public static bool IsPMAGICInstallDir(string installDir)
        {
            // Marker file test only; the executable is looked for directly in installDir, with no
            // subfolder.
            return System.IO.File.Exists(Path.Combine(installDir, "PMAGIC_P.exe"));
        }

        /// <summary>
        /// AD1(在来木造マジック)がインストールされているディレクトリかどうか
        /// </summary>
        /// <param name="installDer"></param>
        /// <returns></returns>
        public static bool IsAd1InstallDir(string installDer)
        {
            return System.IO.File.Exists(Path.Combine(installDer, "CG2000.EXE"));
        }

        /// <summary>
        /// AD1のスキップ物件データへのパスを取得する
        /// </summary>
        /// <returns></returns>
        public static string LoadBukkenSkipDataPath()
        {
            // Returns the folder path without checking it exists; GetADPlanDataCount copes with a
            // missing folder.
            var installDir = ReadAD1InstallPath();
            if (string.IsNullOrEmpty(installDir))
                return String.Empty;
            return System.IO.Path.Combine(installDir, "DATA");
        }

        /// <summary>
        /// 指定したパスのDataフォルダの物件数を取得する
        /// </summary>
        /// <param name="path">AD1でスキップ・移動するのに使用するルート</param>
        /// <returns></returns>
        public static Int32 GetADPlanDataCount(string path)
        {
            try
            {
                // Counts top-level folders whose names match *.CG; a missing path or access
                // failure is logged as a warning and counted as zero, so zero does not tell an
                // empty folder from an unreadable one.
                return Directory.EnumerateDirectories(path, "*.CG", SearchOption.TopDirectoryOnly).Count();
            }
            catch (Exception ex)
            {
                Log.InstallStep(path + "物件数検索警告：" + ex.Message);
                return 0;
            }
        }
        #endregion

        #region レジストリ
        #region ユーザーユニークキー

        /// <summary>
        /// ユーザーユニークキーをレジストリから取得（新規の場合は作成して保存）
        /// </summary>
        /// <param name="uniqueKey"></param>
        /// <returns></returns>
        public static Boolean RegOrReadUserUniquekey(out String uniqueKey)
        {
            // The key lives under the base key from InstallRegPath(ProductShape.Non) and is shared
            // by every product's code file on the machine.
            uniqueKey = string.Empty;
            var regPath = InstallRegPath(ProductShape.Non);

            ReadLocalMachineRegistry(out uniqueKey, regPath, userUniqueKeyName);
            // A missing or empty value is replaced by a new GUID and stored, and true is returned
            // whether or not the write took effect. If it did not, each call yields a different
            // GUID, and files saved under one no longer pass the key check in
            // LoadInstalledProductInfo.
            if (string.IsNullOrEmpty(uniqueKey))
            {
                uniqueKey = Guid.NewGuid().ToString();
                RegLocalMachineRegistry(uniqueKey, regPath, userUniqueKeyName);
                Log.InstallStep(
                    string.Format(@"レジストリ：{0}に{1}が無いので{2}を新規登録して取得",
                        InstallRegPath(ProductShape.Non), userUniqueKeyName, uniqueKey),
                    false);
            }
            else
                Log.InstallStep(
                    string.Format(@"レジストリ：{0}の{1}の{2}を取得",
                        InstallRegPath(ProductShape.Non), userUniqueKeyName, uniqueKey),
                    false);

            return true;
        }

        /// <summary>
        /// ユーザーユニークキーのレジストリ削除
        /// </summary>
        /// <returns></returns>
        public static Boolean UnRegUserUniqueKey()
        {
            // Removes only the key value; the base key and product keys stay. The next
            // RegOrReadUserUniquekey then makes a new key, and existing code files no longer pass
            // the key check.
            return UnregLocalMachineRegistry(InstallRegPath(ProductShape.Non), userUniqueKeyName);
        }
        #endregion
        #endregion

        /// <summary>
        /// バージョンを数値のメジャー・マイナー部分に
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public static void GetVer(out Int32 major, out Int32 revision, out Int32 build, String ver)
        {
            // Splits "major.revision.build" into numbers. Parts beyond the third are ignored and
            // any part that fails to parse becomes 0, because TryParse sets its out value to 0 on
            // failure: "7.2.1" gives 7, 2, 1; "7.2" gives 7, 2, 0; "7.x.1" gives 7, 0, 1; "7"
            // takes the else branch and gives 7, 0, 0. A null ver throws on Contains.
            major = 0;
            revision = 0;
            build = 0;

            // --- 形式チェック
            if (ver.Contains('.'))
            {
                var list = ver.Split('.');
                for (int i = 0, cnt = list.Count(); i < cnt; i++)
                {
                    var text = list[i];
                    switch (i)
                    {
                        case 0:
                            Int32.TryParse(text, out major);
                            break;
                        case 1:
                            Int32.TryParse(text, out revision);
                            break;
                        case 2:
                            Int32.TryParse(text, out build);
                            break;
                        default:
                            continue;
                    }
                }
            }
            else
                Int32.TryParse(ver, out major);
        }

        /// <summary>
        /// バージョンの比較
        /// </summary>
        /// <param name="baseVer"></param>
        /// <param name="checkVer"></param>
        /// <returns></returns>
        public static Boolean IsSameVer(String checkVer, String baseVer)
        {
            if (String.Compare(checkVer, baseVer) == 0)
                return true;

            {
                Int32 checkVer_major, checkVer_revision, checkVer_build;
                GetVer(out checkVer_major, out checkVer_revision, out checkVer_build, checkVer);
                Int32 baseVer_major, baseVer_revision, baseVer_build;
                GetVer(out baseVer_major, out baseVer_revision, out baseVer_build, baseVer);
                if (checkVer_major != baseVer_major)
                    return false;
                if (checkVer_revision != baseVer_revision)
                    return false;
                if (checkVer_build != baseVer_build)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// バージョンのエラー判定
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public static Boolean IsErrorVer(String ver)
        {
            // A version is an error when empty or when all three numbers are 0 or less, which
            // covers text that parses to nothing: "abc" and "0.0.0" are errors, "0.0.1" is not.
            if (String.IsNullOrEmpty(ver))
                return true;
            Int32 major, revision, build;
            GetVer(out major, out revision, out build, ver);
            if (major <= 0 && revision <= 0 && build <= 0)
                return true;

            return false;
        }
        /// <summary>
        /// バージョンの比較
        /// </summary>
        /// <param name="baseVer"></param>
        /// <param name="checkVer"></param>
        /// <returns></returns>
        public static Boolean IsNewVer(String checkVer, String baseVer)
        {
            // Strictly-newer test. An empty checkVer is never newer, and an empty baseVer makes
            // any non-empty checkVer newer. Comparison is numeric part by part, so "7.10.0" is
            // newer than "7.9.5", and equal numbers give false.
            if (String.IsNullOrEmpty(checkVer))
                return false;
            if (String.IsNullOrEmpty(baseVer))
                return true;
            {
                Int32 checkVer_major, checkVer_revision, checkVer_build;
                GetVer(out checkVer_major, out checkVer_revision, out checkVer_build, checkVer);
                Int32 baseVer_major, baseVer_revision, baseVer_build;
                GetVer(out baseVer_major, out baseVer_revision, out baseVer_build, baseVer);
                if (checkVer_major < baseVer_major)
                    return false;
                if (checkVer_major > baseVer_major)
                    return true;
                if (checkVer_revision < baseVer_revision)
                    return false;
                if (checkVer_revision > baseVer_revision)
                    return true;
                if (checkVer_build < baseVer_build)
                    return false;
                if (checkVer_build > baseVer_build)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// インストーラ・モジュール名を返す
        /// </summary>
        /// <returns></returns>
        public static string InstallerModuleName()
        {
            // Offline mode takes precedence over trial mode; the returned name also names the
            // folder DeleteInstallerModeluFile removes.
            if (Offline.OfflineMode)
                return "c_installer_offline.exe";

            if (Trial.TrialMode)
                return Trial.TrialModuleName;
            else
                return "c_installer.exe";
        }

        #region 自動サイレントアップデート

        private static string UpdateConfigPath()
        {
            // Sits next to the running assembly with its extension changed, so app.exe gives
            // app.json and the file follows whichever installer copy is running.
            return Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, "json");
        }

        #region 次回チェック日保存

        /// <summary>
        /// 次回チェック日情報を削除する
        /// </summary>
        /// <returns></returns>
        public static void RemoveNextCheckDayInfo()
        {
            // Deletes the whole update file, including the network type, not just the next check
            // day.
            File.DeleteFile(UpdateConfigPath());
        }

        public static bool CreateDefaultUpdateInfo(ref UpdateInfo info, string installRootDir, ProductShape shape)
        {
            // Returns false without touching info when the install root is empty or the shape is
            // Non or VelvirioInfo; LoadUpdateInfo passes exactly those defaults when called
            // without arguments, so info can then come back null.
            if (String.IsNullOrEmpty(installRootDir))
                return false;
            if (shape == ProductShape.Non)
                return false;
            if (shape == ProductShape.VelvirioInfo)
                return false;
            var isUpdated = false;

            // Fills only what is missing: a null info becomes a new one, and a null netType is
            // taken from the install's INI through IsOfflineInstalled. The file is rewritten only
            // when one of these was filled, so a complete file is left as it is.
            if (info == null)
            {
                info = new UpdateInfo();
                isUpdated = true;
            }

            if (info.netType == null)
            {
                info.netType = Config.IsOfflineInstalled(installRootDir, shape) ? NetConnectionType.Offline : NetConnectionType.Online;
                isUpdated = true;
            }

            if (isUpdated)
            {
                SaveUpdateInfo(info);
            }

            return true;
        }

        /// <summary>
        /// 製品更新情報を読み込み
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static Boolean LoadUpdateInfo(out UpdateInfo info, string installRootDir = "", ProductShape productShape = ProductShape.Non)
        {
            try
            {
                // info stays null when the file does not exist, unless CreateDefaultUpdateInfo
                // creates it below.
                info = null;

                var path = UpdateConfigPath();
                if (System.IO.File.Exists(path))
                {
                    var text = System.IO.File.ReadAllText(path, enc_shift_jis);
                    info = Json.ToUpdateInfo(text);
                }

                // The result is CreateDefaultUpdateInfo's, so a file that loaded fine still
                // reports false when no install root and shape are given.
                return CreateDefaultUpdateInfo(ref info, installRootDir, productShape);
            }
            catch (Exception ex)
            {
                info = null;
                Log.InstallStep(UpdateConfigPath() + "の読込失敗：" + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// 製品更新情報をファイル保存
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static Boolean SaveUpdateInfo(UpdateInfo info)
        {
            try
            {
                // Overwrites the whole file with the serialised info; write errors are logged and
                // give false.
                var text = Json.UpdateInfoToString(info);
                System.IO.File.WriteAllText(UpdateConfigPath(), text, enc_shift_jis);
                return true;
            }
            catch (Exception ex)
            {
                Log.InstallStep(UpdateConfigPath() + "の書込失敗：" + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// 次回チェック日保存
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public static bool SaveNextCheckDay(DateTime day)
        {
            UpdateInfo info;
            // The load result is not used because a call without arguments reports false even
            // after a good read; what matters is whether info came back, and a missing or
            // unreadable file leads to a fresh object carrying only the day.
            LoadUpdateInfo(out info);
            if (info == null)
            {
                info = new UpdateInfo { nextCheckDay = day };
            }
            else
            {
                info.nextCheckDay = day;
            }

            return SaveUpdateInfo(info);
        }

        #endregion

        #endregion

        #region インストール・ディレクトリ

        /// <summary>
        /// インストーラしている製品のルートディレクトリ取得
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static String InstalledAppDataPath(ProductShape shape = ProductShape.Non)
        {
            // Creates the shared data folder and its Installer subfolder under the machine-wide
            // application data folder on every call; the per-product subfolder returned is not
            // created here.
            var velvirioPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VELVIRIO Inc");
            File.CreateDir(velvirioPath);

            var installPath = Path.Combine(velvirioPath, "Installer");
            File.CreateDir(installPath);

            switch (shape)
            {
                case ProductShape.As: return Path.Combine(installPath, "A's");
                case ProductShape.Nenpinavi: return Path.Combine(installPath, "NenpiNavi");
                case ProductShape.Flesty: return Path.Combine(installPath, "Flesty");
                case ProductShape.Designer: return Path.Combine(installPath, "Designer");
                case ProductShape.Reform: return Path.Combine(installPath, "Reform");
                case ProductShape.MyHomePalette: return Path.Combine(installPath, "MyHomePalette");
                default:
                case ProductShape.Non: return installPath;
                case ProductShape.VelvirioInfo: return String.Empty;
            }
        }

        /// <summary>
        /// インストールパスの初期値
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="rootDir"></param>
        /// <param name="createDir"></param>
        /// <returns></returns>
        public static string GetDefaultInstallPath(ProductShape shape, string rootDir = "", Boolean createDir = false)
        {
            // With no root given, the root of the Program Files drive is used; a fixed top folder
            // and then the shape's subfolder from GetSubDirPath are added, and folders are created
            // only when createDir is true.
            if (String.IsNullOrEmpty(rootDir))
                rootDir = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            var velvirioDir = Path.Combine(rootDir, "VELVIRIO");
            if (createDir)
                File.CreateDir(velvirioDir);
            var subDir = GetSubDirPath(velvirioDir, shape);
            if (createDir)
                File.CreateDir(subDir);
            return subDir;
        }
        /// <summary>
        /// 製品の画像ファイル名
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static string ProductImageFileName(
            ProductShape shape)
        {
            // Image file name per shape; unknown values fall into the Non case because default
            // shares its label, while VelvirioInfo gets an empty name.
            switch (shape)
            {
                case ProductShape.As: return "asLogo.png";
                case ProductShape.Nenpinavi: return "nenpiLogo.png";
                case ProductShape.Flesty: return "FLogo.png";
                case ProductShape.Designer: return "adLogo.png";
                case ProductShape.Reform: return "rLogo.png";
                case ProductShape.MyHomePalette: return "mLogo.png";
                default:
                case ProductShape.Non: return "velvirio_logo.png";
                case ProductShape.VelvirioInfo: return String.Empty;
            }
        }

        /// <summary>
        /// Four shapes share one subfolder, so by default they install into the same root; inside
        /// it InstallAppDirName splits them into two app folders, each shared by a pair that then
        /// also shares a code file and INI.
        /// </summary>
        public static string GetSubDirPath(string rootDir, ProductShape shape)
        {
            switch (shape)
            {
                case ProductShape.As: return Path.Combine(rootDir, "A's");
                case ProductShape.Nenpinavi: return Path.Combine(rootDir, "A's");
                case ProductShape.Flesty: return Path.Combine(rootDir, "Flesty");
                case ProductShape.Designer: return Path.Combine(rootDir, "Designer");
                case ProductShape.Reform:
                case ProductShape.MyHomePalette: return Path.Combine(rootDir, "A's");
                default:
                case ProductShape.Non: return rootDir;
                case ProductShape.VelvirioInfo: return String.Empty;
            }
        }

        #endregion

        #region 設定ファイル
        /// <summary>
        /// データ種別のプログラムデータの種別取得型
        /// </summary>
        /// <param name="dataShape"></param>
        /// <returns></returns>
        public static Boolean IsProgramData(DataShape dataShape)
        {
            // True when the data shape is its product's main program shape: a program shape maps
            // to its product and back to itself, while a data pack maps back to the program shape
            // and fails. DataShape.Non maps to ProductShape.Non and back to DataShape.Non, so it
            // also gives true.
            return GetMainProgramDataShape(GetProductShape(dataShape)) == dataShape;
        }
        /// <summary>
        /// プログラム本体のデータIDを返す
        /// </summary>
        /// <param name="productShape"></param>
        /// <returns></returns>
        public static DataShape GetMainProgramDataShape(
            ProductShape productShape)
        {
            // Non, VelvirioInfo and unknown values have no program shape and give DataShape.Non,
            // which GetMainDataShape then passes on unchanged.
            switch (productShape)
            {
                case ProductShape.As: return DataShape.As_Program;
                case ProductShape.Nenpinavi: return DataShape.Nenpinavi_Program;
                case ProductShape.Flesty: return DataShape.Flesty_Program;
                case ProductShape.Designer: return DataShape.Designer_Program;
                case ProductShape.Reform: return DataShape.Reform_Program;
                case ProductShape.MyHomePalette: return DataShape.MyHomePalette_Program;
                default:
                case ProductShape.Non:
                case ProductShape.VelvirioInfo: return DataShape.Non;
            }
        }
        /// <summary>
        /// データIDから製品形態を返す
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static ProductShape GetProductShape(DataShape shape)
        {
            // Groups each listed data shape under its product; any value not listed here gives
            // ProductShape.Non, and RemoveProductVerInfo then treats such records as their own
            // group.
            switch (shape)
            {
                case DataShape.As_Program:
                case DataShape.As_Data:
                case DataShape.As_SupportContent:
                case DataShape.As_Tx_Origin:
                case DataShape.As_Tx_Tategu_All:
                case DataShape.As_Tx_Tategu_Asahitostem_unused:
                case DataShape.As_Tx_Tategu_Noda_unused:
                case DataShape.As_Tx_Tategu_Sankyo_unused:
                case DataShape.As_Tx_Nichiha:
                case DataShape.As_Tx_Ykkap_unused:
                case DataShape.As_Tx_Karimoku_unused:
                case DataShape.As_Tx_Matusita_unused:
                case DataShape.As_Tx_Shikoku_unused:
                case DataShape.As_Tx_Sankyo_unused:
                case DataShape.As_Tx_Lixil:
                case DataShape.As_Tx_Noda:
                case DataShape.As_Tx_Asahitostem:
                case DataShape.As_Tx_Asahikasei:
                case DataShape.As_Tx_Kmew:
                case DataShape.As_Tx_Toray:
                case DataShape.As_Tx_Ig:
                case DataShape.As_Tx_Konoshima:
                case DataShape.As_Tx_Sincol:
                case DataShape.As_Tx_Owens:
                case DataShape.As_Tx_Nisshin:
                case DataShape.As_Tx_Tsuruya:
                case DataShape.As_Tx_Sangetsu:
                case DataShape.As_Pt_Origin:
                case DataShape.As_Pt_Speed:
                case DataShape.As_Pt_Web:
                case DataShape.As_Pt_Lixil:
                case DataShape.As_Pt_Panasonic:
                case DataShape.As_Pt_Toto:
                case DataShape.As_Pt_Ykkap_unused:
                    return ProductShape.As;
                case DataShape.Nenpinavi_Program: return ProductShape.Nenpinavi;
                case DataShape.Flesty_Program: return ProductShape.Flesty;
                case DataShape.Designer_Program: return ProductShape.Designer;
                case DataShape.Reform_Program:
                case DataShape.Rf_Tx_Tategu_All:
                case DataShape.Rf_Tx_Nichiha:
                case DataShape.Rf_Tx_Lixil:
                case DataShape.Rf_Tx_Noda:
                case DataShape.Rf_Tx_Asahitostem:
                case DataShape.Rf_Tx_Asahikasei:
                case DataShape.Rf_Tx_Kmew:
                case DataShape.Rf_Tx_Toray:
                case DataShape.Rf_Tx_Ig:
                case DataShape.Rf_Tx_Konoshima:
                case DataShape.Rf_Tx_Sincol:
                case DataShape.Rf_Tx_Nisshin:
                case DataShape.Rf_Tx_Tsuruya:
                case DataShape.Rf_Tx_Sangetsu:
                    return ProductShape.Reform;
                case DataShape.MyHomePalette_Program:
                case DataShape.Mhp_Tx_Tategu_All:
                case DataShape.Mhp_Tx_Nichiha:
                case DataShape.Mhp_Tx_Lixil:
                case DataShape.Mhp_Tx_Noda:
                case DataShape.Mhp_Tx_Asahitostem:
                case DataShape.Mhp_Tx_Asahikasei:
                case DataShape.Mhp_Tx_Kmew:
                case DataShape.Mhp_Tx_Toray:
                case DataShape.Mhp_Tx_Ig:
                case DataShape.Mhp_Tx_Konoshima:
                case DataShape.Mhp_Tx_Sincol:
                case DataShape.Mhp_Tx_Nisshin:
                case DataShape.Mhp_Tx_Tsuruya:
                case DataShape.Mhp_Tx_Sangetsu:
                    return ProductShape.MyHomePalette;
                default:
                case DataShape.Non:
                    return ProductShape.Non;
            }
        }

        #region インストーラコアデータの扱い

        /// <summary>
        /// あとインストーラコアデータを読み込み
        /// </summary>
        /// <param name="installedProductList"></param>
        /// <returns></returns>
        public static Boolean LoadInstalledProductInfo(out List<InstallProduct> installedProductList)
        {
            installedProductList = new List<InstallProduct>();

            // Walks every ProductShape value, reading its registered root and then its code file;
            // shapes with no registry entry, a missing folder or a rejected file add nothing.
            foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
            {
                String installTargetDir;
                if (ReadInstallTargetDir(out installTargetDir, shape)
                    && Directory.Exists(installTargetDir))
                {
                    List<InstallProduct> list;
                    if (LoadInstalledProductInfo(out list, installTargetDir, shape, true))
                    {
                        installedProductList.AddRange(list);
                    }
                }
            }

            // False means nothing was found for any shape, not that a particular read failed.
            return 0 < installedProductList.Count();
        }

        /// <summary>
        /// 製品形態から、あとインストーラに、インストール済みのライセンス情報を返す
        /// </summary>
        /// <param name="productShape"></param>
        /// <param name="installLicenseInfo"></param>
        /// <returns></returns>
        public static LiInfo GetInstalledLicense(ProductShape productShape, List<LiInfo> installLicenseInfo)
        {
            // Returns null both when no license id is stored for the product and when the stored
            // id is not in installLicenseInfo.
            Int32 licenseId;
            if (!LoadInstalledLicenseId(out licenseId, productShape))
                return null;
            return installLicenseInfo.Find(info => info.LicenseId == licenseId);
        }

        public static bool LoadInstalledLicenseId(out Int32 licenseId, ProductShape productShape)
        {
            licenseId = 0;

            // A failed registry read leaves an empty root and a failed file load leaves an empty
            // list, so both normally end at the mainProgram check below.
            var installTargetDir = "";
            ReadInstallTargetDir(out installTargetDir, productShape);

            List<InstallProduct> installedDataList;
            LoadInstalledProductInfo(out installedDataList, installTargetDir, productShape, true);

            var programDataShape = GetMainProgramDataShape(productShape);
            // The license is taken from the product's main program record; without that record the
            // product counts as having no license.
            var mainProgram = installedDataList.Find(load => load.DataIdShape == programDataShape);
            if (mainProgram == null)
                return false;

            licenseId = mainProgram.licenseId;
            // A program record without a positive id falls back to the first record with a
            // non-zero id: program 0 and a data pack with 5 give 5.
            if (licenseId <= 0)
            {
                var installedProduct = installedDataList.Find(pro => pro.licenseId != 0);
                if (installedProduct == null)
                    return false;
                licenseId = installedProduct.licenseId;
            }

            return true;
        }
        #endregion
        #endregion

        #region コマンドライン
        /// <summary>
        /// コマンドライン文字列分解
        /// </summary>
        /// <param name="options"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static Dictionary<String, String> ParseCommandLine(String[] options, String[] args)
        {
            // An empty string is appended so an option given last still has something after it:
            // args {"/mode"} maps mode to "" rather than null.
            var tmpArgs =
                args
                .Concat(new String[] { "" })
                .ToArray();

            var optionsWithSlash = options.Select(option => "/" + option).ToArray();

            // Each option maps to the argument right after its first "/option", matched exactly
            // and case-sensitively; an option never given maps to null. Options {path, mode} with
            // args {"/path", "dir"} give path=dir and mode=null. Duplicate names in options make
            // ToDictionary throw ArgumentException.
            var mapCmdToVal = optionsWithSlash.ToDictionary(option => option.Substring(1),
                option => tmpArgs
                    .SkipWhile(arg => arg != option)
                    .Skip(1)
                    .FirstOrDefault());

            return mapCmdToVal;
        }
        #endregion

        #region 物件データインストール対象判定
        /// <summary>
        /// Only the AsOption install type skips anything, and then only the pattern pack shapes
        /// listed; every other combination is installed.
        /// </summary>
        public static bool IsSkipInstallData(DataShape dataShape, OptionInstall optionType)
        {
            if (optionType == OptionInstall.AsOption)
            {
                switch (dataShape)
                {
                    case DataShape.As_Pt_Origin:
                    case DataShape.As_Pt_Speed:
                    case DataShape.As_Pt_Web:
                    case DataShape.As_Pt_Lixil:
                    case DataShape.As_Pt_Panasonic:
                    case DataShape.As_Pt_Toto:
                    case DataShape.As_Pt_Ykkap_unused:
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// インストール済み検出
        /// </summary>
        /// <param name="product"></param>
        /// <param name="installLicenseInfo"></param>
        /// <returns></returns>
        public static Boolean DefaultInstalledData(
            InstallProduct product, LiInfo installLicenseInfo, OptionInstall optionType)
        {
            // Decides whether a data record starts out selected. Records skipped by the option
            // type are never selected; when IsEcoNavi is true for the license, the listed data,
            // texture and pattern pack shapes are not either, while the program and every other
            // shape stay selected.
            if (IsSkipInstallData(product.DataIdShape, optionType))
            {
                return false;
            }

            if (installLicenseInfo.IsEcoNavi())
            {
                switch (product.DataIdShape)
                {
                    case DataShape.As_Data:
                    case DataShape.As_SupportContent:
                    case DataShape.As_Tx_Origin:
                    case DataShape.As_Tx_Tategu_All:
                    case DataShape.As_Tx_Tategu_Asahitostem_unused:
                    case DataShape.As_Tx_Tategu_Noda_unused:
                    case DataShape.As_Tx_Tategu_Sankyo_unused:
                    case DataShape.As_Tx_Nichiha:
                    case DataShape.As_Tx_Ykkap_unused:
                    case DataShape.As_Tx_Karimoku_unused:
                    case DataShape.As_Tx_Matusita_unused:
                    case DataShape.As_Tx_Shikoku_unused:
                    case DataShape.As_Tx_Sankyo_unused:
                    case DataShape.As_Tx_Lixil:
                    case DataShape.As_Tx_Noda:
                    case DataShape.As_Tx_Asahitostem:
                    case DataShape.As_Tx_Asahikasei:
                    case DataShape.As_Tx_Kmew:
                    case DataShape.As_Tx_Toray:
                    case DataShape.As_Tx_Ig:
                    case DataShape.As_Tx_Konoshima:
                    case DataShape.As_Tx_Sincol:
                    case DataShape.As_Tx_Owens:
                    case DataShape.As_Tx_Nisshin:
                    case DataShape.As_Tx_Tsuruya:
                    case DataShape.As_Tx_Sangetsu:
                    case DataShape.As_Pt_Origin:
                    case DataShape.As_Pt_Speed:
                    case DataShape.As_Pt_Web:
                    case DataShape.As_Pt_Lixil:
                    case DataShape.As_Pt_Panasonic:
                    case DataShape.As_Pt_Toto:
                    case DataShape.As_Pt_Ykkap_unused:
                        return false;
                    default:
                        break;
                }
            }
            return true;
        }

        public static string GetInstallerVer()
        {
            // Reads the file version text from the running assembly's AssemblyFileVersion
            // attribute, as written there.
            var fileVersionAttribute
                = (System.Reflection.AssemblyFileVersionAttribute)
                System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyFileVersionAttribute));
            return fileVersionAttribute.Version;
        }

        /// <summary>
        /// Picks the data shapes that RemoveNonLicenseData trims by major version: the listed
        /// program shapes and pattern pack shapes. Every other value falls to false and is trimmed
        /// entry by entry by release date.
        /// </summary>
        static bool IsRevisionUpAll(DataShape shape)
        {
            switch (shape)
            {
                case DataShape.As_Program:
                case DataShape.Nenpinavi_Program:
                case DataShape.Flesty_Program:
                case DataShape.Designer_Program:
                case DataShape.Reform_Program:

                case DataShape.As_Pt_Origin:
                case DataShape.As_Pt_Speed:
                case DataShape.As_Pt_Web:
                case DataShape.As_Pt_Lixil:
                case DataShape.As_Pt_Panasonic:
                case DataShape.As_Pt_Toto:
                case DataShape.As_Pt_Ykkap_unused:
                case DataShape.As_Pt_Nichiha_unused:
                case DataShape.As_Pt_Shikoku_unused:
                case DataShape.As_Pt_Mutenka_unused:
                    return true;
                default:
                case DataShape.Non:
                case DataShape.As_Data:
                case DataShape.As_SupportContent:
                case DataShape.As_Tx_Origin:
                case DataShape.As_Tx_Tategu_Asahitostem_unused:
                case DataShape.As_Tx_Tategu_Noda_unused:
                case DataShape.As_Tx_Tategu_Sankyo_unused:
                case DataShape.As_Tx_Nichiha:
                case DataShape.As_Tx_Ykkap_unused:
                case DataShape.As_Tx_Karimoku_unused:
                case DataShape.As_Tx_Matusita_unused:
                case DataShape.As_Tx_Shikoku_unused:
                case DataShape.As_Tx_Sankyo_unused:
                case DataShape.As_Tx_Lixil:
                case DataShape.As_Tx_Noda:
                case DataShape.As_Tx_Asahitostem:
                case DataShape.As_Tx_Asahikasei:
                case DataShape.As_Tx_Kmew:
                case DataShape.As_Tx_Toray:
                case DataShape.As_Tx_Ig:
                case DataShape.As_Tx_Konoshima:
                case DataShape.As_Tx_Sincol:
                case DataShape.As_Tx_Owens:
                case DataShape.As_Tx_Nisshin:
                case DataShape.As_Tx_Tsuruya:
                case DataShape.As_Tx_Sangetsu:
                    return false;
            }
        }

        /// <summary>
        /// ライセンスのない寸法を除去
        /// </summary>
        /// <param name="dataList"></param>
        public static void RemoveNonLicenseData(ref List<Data> dataList, LiInfo installLicense, DataShape shape)
        {
            // For major-version shapes, the newest entry the license allows fixes a ceiling major;
            // entries with a higher major are removed, while entries within that major stay even
            // if released after the limit. Allowed up to 7.3.0 with candidates 7.3.0, 7.5.0 and
            // 8.0.0 leaves 7.3.0 and 7.5.0. If the license allows nothing, the list is emptied.
            if (IsRevisionUpAll(shape))
            {
                // Works on a copy so the license filter does not remove within-major entries from
                // the caller's list.
                var versionList = new List<Data>(dataList);

                versionList.RemoveAll(LicenseCheck(installLicense));
                versionList.Sort(SortData());
                var lastData = versionList.LastOrDefault();
                if (lastData == null)
                {
                    dataList.Clear();
                    return;
                }

                Int32 major, revision, build;
                GetVer(out major, out revision, out build, lastData.installVer);
                dataList.RemoveAll(
                    data =>
                    {
                        Int32 major2, revision2, build2;
                        GetVer(out major2, out revision2, out build2, data.installVer);
                        return major < major2;
                    });
            }
            else
            {
                // Other shapes drop each entry the license does not cover, one by one.
                dataList.RemoveAll(LicenseCheck(installLicense));
            }
        }

        private static Predicate<Data> LicenseCheck(
            LiInfo installLicense)
        {
            // Predicate true means remove: a release that does not parse as a date, or one later
            // than the license's maintenance limit. A release equal to the limit is kept.
            return data =>
            {
                DateTime dt;
                return DateTime.TryParse(data.release, out dt)
                    ? installLicense.MaintenanceLimit < dt
                    : true;
            };
        }
        /// <summary>
        /// インストール済みである寸法ライセンスを除去
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="installedProductList"></param>
        /// <param name="dataShape"></param>
        public static void RemoveNonInstalledData(ref List<Data> dataList, List<InstallProduct> installedProductList, DataShape dataShape)
        {
            // Keeps only candidates not newer than what is installed, the reverse of
            // RemoveInstalledData. No installed list leaves dataList as it is; no installed record
            // for the shape empties it.
            if (installedProductList == null)
                return;
            var installed = installedProductList.Find(item => item.DataIdShape == dataShape);
            if (installed == null)
            {
                dataList.Clear();
                return;
            }

            if (installed.dataList == null)
                return;
            // Sorts the installed record's own list in place, so this call reorders the caller's
            // installed data oldest to newest.
            installed.dataList.Sort(SortData());
            var installedData = installed.dataList.LastOrDefault();
            // Installed 7.2.0 with candidates 7.1.0, 7.2.0 and 7.3.0 leaves 7.1.0 and 7.2.0.
            dataList.RemoveAll(d => IsNewVer(d.installVer, installedData.installVer));
        }

        /// <summary>
        /// 既存のバージョン以下のデータ（更新である必要のないデータ）は除去対象
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static Boolean RemoveInstalledData(ref List<Data> dataList, DataShape shape, List<InstallProduct> installedProductList)
        {
            // Leaves only candidates strictly newer than the newest installed version, and returns
            // false with dataList untouched when nothing is installed for the shape. Installed
            // 7.2.0 with candidates 7.1.0, 7.2.0 and 7.3.0 leaves 7.3.0.
            if (installedProductList == null)
                return false;
            var installed = installedProductList.Find(item => item.DataIdShape == shape);
            if (installed == null)
                return false;
            if (installed.dataList == null)
                return false;
            // Same in-place sort of the installed list as in RemoveNonInstalledData.
            installed.dataList.Sort(SortData());
            var installedData = installed.dataList.LastOrDefault();
            if (installedData == null)
                return false;

            dataList.RemoveAll(data => !IsNewVer(data.installVer, installedData.installVer));

            return true;
        }

        public static Comparison<Data> SortData()
        {
            // Orders ascending by version, so LastOrDefault after sorting is the newest. Versions
            // equal in their three numbers compare as 0, and through IsNewVer an empty version
            // sorts before any non-empty one.
            return (dataA, dataB) =>
            {
                if (IsNewVer(dataA.installVer, dataB.installVer))
                    return 1;
                if (IsNewVer(dataB.installVer, dataA.installVer))
                    return -1;
                return 0;
            };
        }

        /// <summary>
        /// A null list is ignored; List.Sort is not stable, so entries with equal versions may
        /// change order.
        /// </summary>
        public static void SortDataList(ref List<Data> dataList)
        {
            if (dataList == null)
                return;
            dataList.Sort(SortData());
        }
        #endregion

        #region リモコン送信接続先対応
        /// <summary>
        /// デバッグ用の接続先を返す
        /// </summary>
        /// <param name="loadurl"></param>
        /// <param name="api"></param>
        /// <returns></returns>
        public static Boolean LoadDevServerInfo(out String loadurl, WebAPI api)
        {
            // The element name is the enum member name, so WebAPI.Update reads the Update child of
            // the document root.
            var apistr = Enum.GetName(typeof(WebAPI), api);

            loadurl = string.Empty;

            //開発用接続先設定ファイル
            try
            {
                // The override file lives in the machine-wide application data folder; when it is
                // absent the built-in endpoints are used.
                var configPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VELVIRIO Inc"), "Installer.config");
                if (!System.IO.File.Exists(configPath))
                    return false;
                // 一般ユーザーも書き込めるフォルダのため、管理者かシステムが置いたファイルだけを使う
                var owner = System.IO.File.GetAccessControl(configPath).GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
                // A file owned by any other account is ignored exactly as if it were absent.
                if (!owner.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid) && !owner.IsWellKnown(WellKnownSidType.LocalSystemSid))
                    return false;
                var doc = new System.Xml.XmlDocument();
                // With no resolver the loader does not fetch external entities or DTDs referenced
                // by the file.
                doc.XmlResolver = null;
                doc.Load(configPath);
                if (doc == null)
                    return false;
                System.Xml.XmlElement root = doc.DocumentElement;
                System.Xml.XmlElement elm = root[apistr];
                // A missing element or empty text gives false, so only the endpoints named in the
                // file are overridden.
                if (elm == null)
                    return false;
                loadurl = elm.InnerText;
                if (String.IsNullOrEmpty(loadurl))
                    return false;
            }
            catch
            {
                // Any failure, such as unreadable owner data or malformed XML, falls back to the
                // built-in endpoint.
                return false;
            }

            return true;
        }
        /// <summary>
        /// 製品に応じたWebAPIの接続先を返す
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        public static String ServerApi(WebAPI api)
        {
            // The override from LoadDevServerInfo is checked on every call; otherwise each API has
            // a fixed endpoint, and an unlisted value gives an empty string.
            String str;
            if (LoadDevServerInfo(out str, api))
                return str;
            switch (api)
            {
                case WebAPI.App: return "https://installer-api.example/Installer/app";
                case WebAPI.Installation: return "https://installer-api.example/Installer/installation";
                case WebAPI.Module: return "https://installer-api.example/Installer/module";
                case WebAPI.TreeInfo: return "https://installer-api.example/Installer/treeinfo";
                case WebAPI.Update: return "https://installer-api.example/Installer/update";
                case WebAPI.Log: return "https://installer-api.example/Installer/log";
                case WebAPI.License: return "https://license.example/WebLicense/WebLicense/LoginLicense";
                case WebAPI.Maintenance: return "https://installer-api.example/Installer/maintenance";
            }

            return string.Empty;
        }
        #endregion

        #region ローカルアカウント認証設定

        public static string EmbeddedAccountConfigPath()
        {
            // Sits in the application base directory, next to the running program.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "c_installdata.dat");
        }

        /// <summary>
        /// アカウント認証情報を暗号化して書き込み
        /// </summary>
        public static void CreateEmbeddedAccountFile()
        {
            // Writes an entry with empty Id and Pass, encrypted like the code file; a write error
            // is shown in a message box rather than logged, and the caller gets no result.
            EmbeddedData data = new EmbeddedData();
            data.Id = "";
            data.Pass = "";

            var path = EmbeddedAccountConfigPath();
            var text = Json.EmbeddedToString(data);
            text = Crypt.EnCrypt(text);
            try
            {
                System.IO.File.WriteAllText(path, text, enc_shift_jis);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// アカウント認証情報を暗号化解除して読み込み
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool LoadEmbeddedAccountFile(out EmbeddedData data)
        {
            data = null;
            var path = EmbeddedAccountConfigPath();
            if (!System.IO.File.Exists(path))
                return false;
            try
            {
                var text = System.IO.File.ReadAllText(path, enc_shift_jis);
                if (String.IsNullOrEmpty(text))
                    return false;

                // The decrypted text must be non-empty and deserialise to an object; true means
                // data is non-null.
                text = Crypt.DeCrypt(text);
                if (String.IsNullOrEmpty(text))
                    return false;

                data = Json.ToEmbedded(text);
                return data != null;
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message);
                return false;
            }
        }
        #endregion

        #region スタンドアローンCPU体験判定

        /// <summary>
        /// CPU製品体験モードのインストール済みか
        /// </summary>
        /// <returns></returns>
        public static Boolean InstalledVELVIRIOTrialExists()
        {
            // True when either trial check passes; each needs the product installed, its root in
            // the registry and a CmnInfo.ini with a SystemType entry.
            if (IsInstalledAsTrial())
                return true;
            if (IsInstalledNenpiNaviTrial())
                return true;
            return false;
        }

        /// <summary>
        /// インストールされているAs体験版情報を取得
        /// </summary>
        /// <param name="systemType"></param>
        /// <returns></returns>
        public static Boolean LoadCmnInfoSystemType(out string systemType, string installedDir)
        {
            systemType = string.Empty;

            // Always looks in the app folder of ProductShape.As; IsInstalledNenpiNaviTrial calls
            // this too, which works because both shapes map to the same app folder.
            var dirName = InstallAppDirName(ProductShape.As);
            var cmnInfoPath = Path.Combine(installedDir, dirName, "CmnInfo.ini");
            if (!System.IO.File.Exists(cmnInfoPath))
                return false;

            // An INI without a SystemType entry in the SystemInfo section gives false.
            return LoadIniString(out systemType, "SystemInfo", "SystemType", cmnInfoPath);
        }

        /// <summary>
        /// インストール済みAs体験であることを確認
        /// </summary>
        /// <returns></returns>
        public static bool IsInstalledAsTrial()
        {
            if (!Install.IsInstalled(ProductShape.As))
                return false;

            string installedDir;
            if (!Config.ReadInstallTargetDir(out installedDir, ProductShape.As))
                return false;

            string systemType;
            if (!LoadCmnInfoSystemType(out systemType, installedDir))
                return false;

            // Counts as the trial only when SystemType is exactly "3"; any other text, including
            // padded text, does not match.
            return String.Compare(systemType, "3") == 0;
        }
        /// <summary>
        /// インストール済み建燃費体験であることを確認
        /// </summary>
        /// <returns></returns>
        public static bool IsInstalledNenpiNaviTrial()
        {
            if (!Install.IsInstalled(ProductShape.Nenpinavi))
                return false;
            string installedDir;
            if (!Config.ReadInstallTargetDir(out installedDir, ProductShape.Nenpinavi))
                return false;
            string systemType;
            if (!LoadCmnInfoSystemType(out systemType, installedDir))
                return false;
            // Same test as IsInstalledAsTrial with the code "6", read from the same shared app
            // folder under this product's own root.
            return String.Compare(systemType, "6") == 0;
        }
        #endregion

        #region スタンドアローン版情報

        /// <summary>
        /// Serialises the list, encrypts it and writes it into saveDir under
        /// OfflineInstallConfigName; saveDir must already exist, and errors are shown in a message
        /// box and give false.
        /// </summary>
        public static bool SaveLocalInstallData(List<LocalInstallData> dataList, String saveDir)
        {
            try
            {
                var text = Json.LocalInstallDataToString(dataList);
                var filePath = Path.Combine(saveDir, OfflineInstallConfigName());
                text = Crypt.EnCrypt(text);
                System.IO.File.WriteAllText(filePath, text, enc_shift_jis);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
        
        public static bool LoadLocalInstallData(out List<LocalInstallData> dataList, String loadDir)
        {
            dataList = null;
            try
            {
                var filePath = Path.Combine(loadDir, OfflineInstallConfigName());
                // loadDir may name the file itself: if it is an existing file it is read directly,
                // otherwise the fixed file name is looked for inside it.
                if (System.IO.File.Exists(loadDir))
                    filePath = loadDir;
                if (!System.IO.File.Exists(filePath))
                    return false;
                var text = System.IO.File.ReadAllText(filePath, enc_shift_jis);
                if (String.IsNullOrEmpty(text))
                    return false;
                text = Crypt.DeCrypt(text);
                if (String.IsNullOrEmpty(text))
                    return false;

                // True is returned once deserialisation finishes, even if it yields null, so
                // callers should check dataList.
                dataList = Json.ToLocalInstallData(text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }
        #endregion
        #region 初回インストール記憶

        public static bool LoadLocalPaths(out LocalPaths paths)
        {
            // paths starts as a fresh object and is replaced only by a successful parse, so
            // callers can read it after false.
            paths = new LocalPaths();
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localPathsFileName);
            if (!System.IO.File.Exists(path))
                return false;
            try
            {
                var text = System.IO.File.ReadAllText(path, enc_shift_jis);
                if (String.IsNullOrEmpty(text))
                    return false;
                paths = Json.ToLocalPaths(text);
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message, true);
                return false;
            }

            return true;
        }

        public static bool SaveLocalPaths(LocalPaths paths)
        {
            // Uses the same base-directory file as LoadLocalPaths; empty serialised text is not
            // written.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localPathsFileName);
            try
            {
                var text = Json.LocalPathsToString(paths);
                if (String.IsNullOrEmpty(text))
                    return false;
                File.CreateDir(Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, text, enc_shift_jis);
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message, true);
                return false;
            }
            return true;
        }
        #endregion

        #region インストーラ製品単位保存情報

        static string InstallerDataPath(string installRootDir, ProductShape shape)
        {
            // The INI sits in the shape's app folder, so shapes that share that folder share one
            // INI.
            var path = InstallAppDirName(shape);
            return Path.Combine(installRootDir, path, "c_installer.ini");
        }

        /// <summary>
        /// インストール先ごとのインストーラデータを削除する
        /// </summary>
        /// <param name="installRootDir"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static bool DeleteInstallerData(string installRootDir, ProductShape shape)
        {
            var path = InstallerDataPath(installRootDir, shape);
            Log.InstallStep(
                                        String.Format(@"{0}の削除開始", path), false);

            // Completion is logged only on success; a failed delete is returned without a log
            // line.
            if (File.DeleteFile(path))
            {
                Log.InstallStep(
                                            String.Format(@"{0}の削除完了", path), false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// インストール先ごとのインストーラデータを保存
        /// </summary>
        /// <param name="installRootDir"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool SaveInstallerData(string installRootDir, ProductShape shape, InstallerData data)
        {
            if (data == null)
                return false;
            var path = InstallerDataPath(installRootDir, shape);
            Log.InstallStep(
                                        String.Format(@"{0}の保存開始", path), false);

            // Creates the folder first because the native INI write does not create folders.
            File.CreateDir(Path.GetDirectoryName(path));
            // Network is always written. Option is written only when set, so saving Non leaves any
            // Option already in the file, and LoadInstallerData keeps returning it.
            if (!SaveIniString(data.NetType.ToString(), InstallSec, NetworkKey, path))
                return false;
            if (data.Option != OptionInstall.Non)
                if (!SaveIniString(data.Option.ToString(), InstallSec, OptionTypeKey, path))
                    return false;

            Log.InstallStep(
                                        String.Format(@"{0}の保存完了", path), false);

            return true;
        }

        public static bool LoadInstallerData(string installRootDir, ProductShape shape, out InstallerData data)
        {
            data = null;
            var path = InstallerDataPath(installRootDir, shape);
            Log.InstallStep(
                                        String.Format(@"{0}の読込開始", path), false);

            // Defaults when the INI or key is missing are Online and Non. Enum.TryParse resets the
            // out value to the enum's zero value on text it cannot parse, so a bad entry does not
            // keep these defaults.
            var net = NetConnectionType.Online;
            {
                string readVal;
                if (LoadIniString(out readVal, InstallSec, NetworkKey, path))
                {
                    NetConnectionType.TryParse(readVal, out net);
                }
                else
                {
                    Log.InstallStep(
                                                String.Format(@"{0}の[InstallType]Networkが見つかりません", path), false);
                }
            }
            var option = OptionInstall.Non;
            {
                string readVal;
                if (LoadIniString(out readVal, InstallSec, OptionTypeKey, path))
                {
                    OptionInstall.TryParse(readVal, out option);
                }
                else
                {
                    Log.InstallStep(
                                                String.Format(@"{0}の[InstallType]Optionが見つかりません", path), false);
                }
            }
            // Returns true with non-null data even when the file does not exist, so callers cannot
            // detect a missing INI from the result.
            data = new InstallerData { NetType = net, Option = option };

            Log.InstallStep(
                                        String.Format(@"{0}の読込終了", path), false);
            return true;
        }
        #endregion

        #region アプリ別インストール情報

        /// <summary>
        /// インストール先を指定してオフラインか
        /// </summary>
        /// <param name="installRootDir"></param>
        /// <returns></returns>
        public static bool IsOfflineInstalled(string installRootDir, ProductShape shape)
        {
            InstallerData data;
            if (!LoadInstallerData(installRootDir, shape, out data))
                return false;

            // Because LoadInstallerData succeeds even without a file, a missing INI reads as
            // Online and gives false here.
            return data.NetType == NetConnectionType.Offline;
        }

        /// <summary>
        /// 製品単位の初期インストール時のオプションのロード
        /// </summary>
        /// <param name="productShape"></param>
        /// <returns></returns>
        public static OptionInstall LoadOptionType(ProductShape productShape)
        {
            string installedDir;
            // A failed registry read or a missing INI both end with LoadInstallerData's defaults,
            // so this returns OptionInstall.Non in those cases.
            ReadInstallTargetDir(out installedDir, productShape);

            InstallerData installerData;
            LoadInstallerData(installedDir, productShape, out installerData);
            if (installerData == null)
                return OptionInstall.Non;
            return installerData.Option;
        }

        #endregion

        #endregion
    }
}
