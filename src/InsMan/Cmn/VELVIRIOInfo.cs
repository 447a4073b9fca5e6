/*
 * Installs, registers and removes the Informations program, and keeps the user's registration
 * data. User data is a UserInformation object serialized as XML under the common application data
 * folder; Load and Save read it and merge changes into it. StandaloneInstall compares the version
 * in the DATA folder beside the running assembly with the installed one, stops running
 * Informations processes, unpacks and copies the files, writes registry, uninstall and start menu
 * entries, and launches the program. Install instead asks the server for updater information,
 * downloads the updater, and runs it only when its signer matches the running assembly. It also
 * records the updater version in a JSON file for the next comparison.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.ComponentModel;

namespace InsMan.Cmn
{
    public static class VELVIRIOInfo
    {
        // メニューのルート名
        static string MenuRootName { get; set; } = $"Example Corp";

        // メニュー表示名
        static string MenuName { get; set; } = $"CPUインフォメーション V4";

        // CPU単体インストーラー名
        static string VELVIRIOInfoStandaloneInstallerName { get; set; } = $"cpuinfo_installer.exe";

        // アップデータファイル名
        static readonly string UpdaterModuleName = "Informations.Updater.exe";

        /// <summary>
        /// ユーザー登録データ
        /// </summary>
        public class UserInformation
        {
            // モジュール登録の有無
            public bool IsRegistered { get; set; }
            // PC毎に固有なGUID
            public Guid Guid { get; set; }
            // ユーザー名
            public string UserName { get; set; }
            // ユーザー名カナ
            public string UserKanaName { get; set; }
            // メールアドレス
            public string EMail { get; set; }
            // 電話番号
            public string PhoneNo { get; set; }
            // FAX番号
            public string FaxNo { get; set; }
            // 郵便番号
            public string PostCode { get; set; }
            // 都道府県コード
            public string PrefectureCode { get; set; }
            // 市区町村、町域
            public string Address { get; set; }
            // 番地、建物名等
            public string SubAddress { get; set; }
            // 会社名
            public string CompanyName { get; set; }
            // 会社名カナ
            public string CompanyKanaName { get; set; }
            // 所属（課）
            public string Belonging { get; set; }
            // 部署（支店・営業所）
            public string ShopName { get; set; }
        }

        /// <summary>
        /// Reads the version element of Informations.xml in dir. Returns false when the file is
        /// missing, deserialization throws or the version is empty; ver stays empty in the first
        /// two cases.
        /// </summary>
        static bool LoadInformationsVer(out string ver, string dir)
        {
            ver = string.Empty;
            var path = System.IO.Path.Combine(dir, "Informations.xml");
            if (!System.IO.File.Exists(path))
            {
                return false;
            }

            // A null result from the as cast makes result.version throw, and the catch turns that
            // into a logged false.
            var serializer = new XmlSerializer(typeof(response));
            using (var s = new StreamReader(path, encoding: Encoding.UTF8))
            using (var r = XmlReader.Create(s))
            {
                try
                {
                    var result = serializer.Deserialize(r) as response;
                    ver = result.version;
                    return !string.IsNullOrEmpty(ver);
                }
                catch (Exception e)
                {
                    Log.InstallStep(e.Message, true);
                }
            }
            return false;
        }

        /// <summary>
        /// XmlSerializer maps this type by name to a root element response with a version child, so
        /// these lowercase names have to match the elements in Informations.xml.
        /// </summary>
        public class response
        {
            public string version { get; set; }
        }

        /// <summary>
        /// Calls File.CreateDir on the MenuRootName folder under common application data before
        /// returning the file path, so SaveUserData can write without preparing the folder itself.
        /// </summary>
        static string UserDataFilePath()
        {
            var directory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MenuRootName);
            File.CreateDir(directory);
            return System.IO.Path.Combine(directory, "VELVIRIOUserData.dat");
        }

        /// <summary>
        /// Returns true only when the file exists and deserializes into a non-null UserInformation.
        /// A deserialization exception is logged and leaves data null.
        /// </summary>
        static bool LoadUserData(out UserInformation data)
        {
            data = null;
            var path = UserDataFilePath();
            if (!System.IO.File.Exists(path))
            {
                return false;
            }

            var serializer = new XmlSerializer(typeof(UserInformation));
            using (var s = new StreamReader(path, encoding: Encoding.UTF8))
            using (var r = XmlReader.Create(s))
            {
                try
                {
                    data = serializer.Deserialize(r) as UserInformation;
                }
                catch (Exception e)
                {
                    Log.InstallStep(e.Message, true);
                }
            }
            return null != data;
        }

        /// <summary>
        /// Writes UTF-8 XML and overwrites any earlier file, because append is false. A
        /// serialization exception is logged and gives false.
        /// </summary>
        static bool SaveUserData(UserInformation data)
        {
            var path = UserDataFilePath();
            var serializer = new XmlSerializer(typeof(UserInformation));
            using (var s = new StreamWriter(path, false, encoding: Encoding.UTF8))
            {
                try
                {
                    serializer.Serialize(s, data);
                    s.Flush();
                }
                catch (Exception e)
                {
                    Log.InstallStep(e.Message, true);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// All outputs start as empty strings, so callers get defined values when false is
        /// returned. On success they take the stored values, which are null for elements missing
        /// from the file.
        /// </summary>
        public static bool Load(out string prefectureCode, out string address, out string phoneNo, out string companyName, out string defaultUserName)
        {
            prefectureCode = string.Empty;
            address = string.Empty;
            phoneNo = string.Empty;
            companyName = string.Empty;
            defaultUserName = string.Empty;
            if (!LoadUserData(out UserInformation data))
            {
                return false;
            }
            prefectureCode = data.PrefectureCode;
            address = data.Address;
            phoneNo = data.PhoneNo;
            companyName = data.CompanyName;
            defaultUserName = data.UserName;
            return true;
        }

        /// <summary>
        /// A new record gets a fresh Guid and IsRegistered false. UserName and the other contact
        /// fields stay null unless set later.
        /// </summary>
        static UserInformation CreateNewUserData(string prefectureCode, string address, string phoneNo, string companyName)
        {
            return new UserInformation
            {
                IsRegistered = false,
                Guid = Guid.NewGuid(),
                PrefectureCode = prefectureCode,
                Address = address,
                PhoneNo = phoneNo,
                CompanyName = companyName,
            };
        }

        /// <summary>
        /// An existing record keeps its Guid, user name and other fields; only the four passed
        /// values are replaced. IsRegistered ends up false in both branches.
        /// </summary>
        public static bool Save(string prefectureCode, string address, string phoneNo, string companyName, string defaultUserName)
        {
            UserInformation data;
            if (LoadUserData(out data))
            {
                data.PrefectureCode = prefectureCode;
                data.Address = address;
                data.PhoneNo = phoneNo;
                data.CompanyName = companyName;
                data.IsRegistered = false;
            }
            else
            {
                data = CreateNewUserData(prefectureCode, address, phoneNo, companyName);
            }

            // defaultUserName is used only when no name is stored, so a saved name is kept. For
            // example, stored "A" with default "B" stays "A".
            if (string.IsNullOrEmpty(data.UserName))
            {
                data.UserName = defaultUserName;
            }
            return SaveUserData(data);
        }

        /// <summary>
        /// Install and StandaloneInstall write the executable path under this value name in the Run
        /// key.
        /// </summary>
        static readonly string velvirioInfoStartupRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        static readonly string velvirioInfoStartupRegKey = @"VELVIRIOInformationV3";
        static readonly string velvirioInfoInstallRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Informations.exe";
        /// <summary>
        /// A null value name is passed when writing and reading the full executable path, while
        /// velvirioInfoInstallDirRegKey names the value that holds its folder.
        /// </summary>
        static readonly string velvirioInfoInstallRegKey = null;
        static readonly string velvirioInfoInstallDirRegKey = @"Path";

        // ローカルデータ保存先
        static string LocalInstallData { get; set; } = $"DATA";

        /// <summary>
        /// Asks File.CreateDir for both folder levels on every call. Every path helper built on
        /// this one, including DeleteInstalledDir just before deleting, therefore requests the
        /// folder first.
        /// </summary>
        static string GetDefaultInstallDir()
        {
            var rootDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Corp");
            File.CreateDir(rootDir);
            var dir = System.IO.Path.Combine(rootDir, @"Informations");
            File.CreateDir(dir);
            return dir;
        }

        static string GetDefaultInstallPath()
        {
            return System.IO.Path.Combine(GetDefaultInstallDir(), "Informations.exe");
        }

        static string GetUpdaterFilePath()
        {
            return System.IO.Path.Combine(GetDefaultInstallDir(), UpdaterModuleName);
        }

        /// <summary>
        /// True only when the registry holds an install path and a file exists there. installedPath
        /// keeps the registry value even when a missing file makes the result false.
        /// </summary>
        static bool IsInstalled(out string installedPath)
        {
            if (!ReadVelvirioInformationInstallPath(out installedPath))
            {
                return false;
            }
            if (!System.IO.File.Exists(installedPath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether the packaged version should replace the installed one. Returns false
        /// when the package has no readable version, and true when no installed version can be
        /// read.
        /// </summary>
        static bool CheckVer()
        {
            var currDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var newPath = System.IO.Path.Combine(currDir, LocalInstallData);
            if (!LoadInformationsVer(out string newVer, newPath))
            {
                return false;
            }

            var oldPath = GetDefaultInstallDir();
            if (!LoadInformationsVer(out string oldVer, oldPath))
            {
                return true;
            }

            if (string.Compare(newVer, oldVer) == 0)
            {
                return false;
            }

            // Dot-separated parts are compared as integers from left to right. For example,
            // "1.2.10" against installed "1.2.9" reaches the third part, finds 9 < 10 and returns
            // true; "1.10" also beats "1.9", unlike in plain string order.
            var newVerSplit = newVer.Split('.');
            var oldVerSplit = oldVer.Split('.');
            if (newVerSplit.Length != oldVerSplit.Length)
            {
                // バージョン体系が異なる場合は新しいバージョンでインストールする。
                return true;
            }
            for (int i = 0; i < newVerSplit.Length; ++i)
            {
                // A part that is not an integer on either side falls back to installing.
                if (!int.TryParse(newVerSplit[i], out int newVal))
                {
                    return true;
                }
                if (!int.TryParse(oldVerSplit[i], out int oldVal))
                {
                    return true;
                }
                if (oldVal < newVal)
                {
                    return true;
                }
                if (oldVal > newVal)
                {
                    return false;
                }
            }
            // Reached when all parts are numerically equal but the strings differ, e.g. "1.02"
            // against "1.2", which counts as not newer.
            return false;
        }

        /// <summary>
        /// Unpacks Informations.zip from DATA into the install folder. It then copies the updater,
        /// its config, the version file and the zip library beside it, overwriting existing files.
        /// A missing source makes File.Copy throw rather than return false, so the exception
        /// reaches the catch in StandaloneInstall.
        /// </summary>
        static bool ExtractAndCopyData()
        {
            var currDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var src = System.IO.Path.Combine(currDir, LocalInstallData);
            var dst = GetDefaultInstallDir();

            var zipPath = Path.Combine(src, "Informations.zip");
            Zip.Decompress(zipPath, dst);

            var fileNames = new string[] { "Informations.Updater.exe", "Informations.Updater.exe.config", "Informations.xml", "Ionic.Zip.dll" };

            foreach (var name in fileNames)
            {
                var srcPath = System.IO.Path.Combine(src, name);
                var dstPath = System.IO.Path.Combine(dst, name);
                System.IO.File.Copy(srcPath, dstPath, true);
            }
            return true;
        }

        /// <summary>
        /// The version check runs first so an up-to-date install is left alone. Running
        /// Informations processes are stopped before their files are overwritten, and the program
        /// is launched only after registration. Any exception is logged and becomes false.
        /// </summary>
        public static bool StandaloneInstall()
        {
            try
            {
                if (!CheckVer())
                {
                    return false;
                }

                KillProcess();
                if (!ExtractAndCopyData())
                {
                    return false;
                }

                // Registration uses the default install path rather than a registry value, since
                // the files were just copied there.
                var installedPath = GetDefaultInstallPath();

                RegVELVIRIOInformationInstallPath(installedPath);
                RegVELVIRIOInformationStartUp(installedPath);
                RegUninstallStandaloneVelvirioInfo();
                RegStartMenu();
                System.Diagnostics.Process.Start(installedPath);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"実行失敗：{e.Message}", true);
                return false;
            }
        }

        /// <summary>
        /// Returns false without changes when DownloadUpdaterInfo yields null. Otherwise the
        /// uninstall entry is written before any version comparison.
        /// </summary>
        public static bool Install()
        {
            var installerUpdate = DownloadUpdaterInfo();
            if (null == installerUpdate)
            {
                return false;
            }

            RegUninstallVelvirioInfo();
            string installedPath = GetDefaultInstallPath();
            // The update is skipped when File.IsSameModlue holds for the default and registered
            // paths, a saved updater version exists, and Config.IsNewVer does not report the
            // server version as newer.
            if (IsInstalled(out string path))
            {
                if (File.IsSameModlue(installedPath, path)
                    && LoadInstalledUpdaterVer(out string updaterVer)
                    && !Config.IsNewVer(installerUpdate.ver, updaterVer))
                {
                    return false;
                }
            }

            // These registry entries are written before the download, so they remain when a later
            // step returns false.
            RegVELVIRIOInformationInstallPath(installedPath);
            RegVELVIRIOInformationStartUp(installedPath);

            var updaterModule = GetUpdaterFilePath();
            var succeeded = false;
            // 自身と同じ発行元の有効な署名があるものだけを実行する
            if (DownloadUpdaterModlue(installerUpdate, updaterModule)
                && WinCtrl.IsSameSigner(updaterModule, System.Reflection.Assembly.GetExecutingAssembly().Location))
            {
                // Ionic.Zip.dll is extracted beside the updater before it runs. The server version
                // is saved so that the next Install can compare against it.
                if (!SaveLiblary(updaterModule))
                {
                    return false;
                }
                SaveInstalledUpdaterVer(installerUpdate.ver);
                var proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = updaterModule;
                // The updater starts with /s and is not waited for, so succeeded only tells
                // whether Start threw.
                proc.StartInfo.Arguments = "/s";
                proc.EnableRaisingEvents = false;
                try
                {
                    proc.Start();
                    succeeded = true;
                }
                catch (Exception e)
                {
                    Log.InstallStep($"{updaterModule}実行失敗：{e.Message}", true);
                    succeeded = false;
                }
            }
            else
            {
                return false;
            }
            return succeeded;
        }

        /// <summary>
        /// Writes the embedded resource InsMan.Resource.Ionic.Zip.dll into the folder of the given
        /// file. An extraction exception is logged as false; otherwise success means the file
        /// exists afterwards.
        /// </summary>
        public static bool SaveLiblary(string installedFilePath)
        {
            var savePath = Path.Combine(Path.GetDirectoryName(installedFilePath), "Ionic.Zip.dll");
            try
            {
                ResourceExtractor.ExtractResourceToFile("InsMan.Resource.Ionic.Zip.dll", savePath);
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            return System.IO.File.Exists(savePath);
        }

        /// <summary>
        /// Downloads the .config next to the server path first, then the module itself. A failure
        /// on either is logged and gives false, and the client is disposed in every case. The
        /// result checks only that the module file exists.
        /// </summary>
        public static bool DownloadUpdaterModlue(InstallerUpdate installerUpdate, string savePath)
        {
            var client = new WebClientProxy();
            try
            {
                client.DownloadFile($"{installerUpdate.path}.config", $"{savePath}.config");
                client.DownloadFile(installerUpdate.path, savePath);
            }
            catch (Exception e)
            {
                Log.InstallStep($"{installerUpdate.path}のアクセス失敗：{e.Message}", true);
                return false;
            }
            finally
            {
                client.Dispose();
            }
            return System.IO.File.Exists(savePath);
        }

        /// <summary>
        /// POSTs the JSON from Json.MakeOwnUpdatePostData(2) to the App endpoint and parses the
        /// reply with Json.ToInstallerUpdate. Any network or parse exception is logged and yields
        /// null, which makes Install stop.
        /// </summary>
        static InstallerUpdate DownloadUpdaterInfo()
        {
            var uri = new Uri(Config.ServerApi(WebAPI.App));
            var client = new WebClientProxy();
            client.Encoding = Encoding.UTF8;
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            try
            {
                var postData = Json.MakeOwnUpdatePostData(2);
                return Json.ToInstallerUpdate(client.UploadString(uri, "POST", postData));
            }
            catch (Exception e)
            {
                Log.InstallStep($"{uri}のアクセス失敗：{e.Message}", true);
                return null;
            }
            finally
            {
                client.Dispose();
            }
        }

        // HKEY_LOCAL_MACHINEにスタートアップを登録
        static bool RegVELVIRIOInformationStartUp(string path)
        {
            return Config.RegLocalMachineRegistry(path, velvirioInfoStartupRegPath, velvirioInfoStartupRegKey);
        }

        static bool ReadVelvirioInformationStartUp(out string path)
        {
            return Config.ReadLocalMachineRegistry(out path, velvirioInfoStartupRegPath, velvirioInfoStartupRegKey);
        }

        public static bool UnRegVELVIRIOInformationStartUp()
        {
            return Config.UnregLocalMachineRegistry(velvirioInfoStartupRegPath, velvirioInfoStartupRegKey);
        }

        /// <summary>
        /// Writes the folder first and the full path second, stopping at the first failure. A false
        /// result can therefore leave only the folder entry written.
        /// </summary>
        static bool RegVELVIRIOInformationInstallPath(string path)
        {
            if (!Config.RegLocalMachineRegistry(System.IO.Path.GetDirectoryName(path), velvirioInfoInstallRegPath, velvirioInfoInstallDirRegKey))
            {
                return false;
            }
            if (!Config.RegLocalMachineRegistry(path, velvirioInfoInstallRegPath, velvirioInfoInstallRegKey))
            {
                return false;
            }
            return true;
        }

        static bool ReadVelvirioInformationInstallPath(out string path)
        {
            return Config.ReadLocalMachineRegistry(out path, velvirioInfoInstallRegPath, velvirioInfoInstallRegKey);
        }

        public static bool UnRegVelvirioInformationInstallpath()
        {
            return Config.UnregLocalMachineRegistry(velvirioInfoInstallRegPath, null);
        }

        /// <summary>
        /// Swaps the updater's extension for json, so Informations.Updater.exe maps to
        /// Informations.Updater.json in the install folder.
        /// </summary>
        static string UpdaterConfigPath()
        {
            return System.IO.Path.ChangeExtension(GetUpdaterFilePath(), "json");
        }

        /// <summary>
        /// Reads with Config.enc_shift_jis, the same encoding SaveInstalledUpdaterVer writes with.
        /// Returns false for a missing file, an empty version or any exception.
        /// </summary>
        public static bool LoadInstalledUpdaterVer(out string ver)
        {
            ver = string.Empty;
            try
            {
                var path = UpdaterConfigPath();
                if (!System.IO.File.Exists(path))
                {
                    return false;
                }
                var info = Json.ToUpdateInfo(System.IO.File.ReadAllText(path, Config.enc_shift_jis));
                ver = info.ver;
                return !string.IsNullOrEmpty(ver);
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        public static bool SaveInstalledUpdaterVer(string ver)
        {
            try
            {
                var info = new UpdateInfo
                {
                    ver = ver,
                };
                var json = Json.UpdateInfoToString(info);
                System.IO.File.WriteAllText(UpdaterConfigPath(), json, Config.enc_shift_jis);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        public static bool DeleteInstalledUpdaterVer()
        {
            try
            {
                File.DeleteFile(UpdaterConfigPath());
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Points the start menu entry at the default install path under MenuRootName and MenuName.
        /// UnRegStartMenu removes it by the same two names, so they must match between install and
        /// uninstall.
        /// </summary>
        public static bool RegStartMenu()
        {
            try
            {
                return WinCtrl.RegStartMenu(MenuRootName, MenuName, GetDefaultInstallPath());
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        public static bool UnRegStartMenu()
        {
            try
            {
                return WinCtrl.UnRegStartMenu(MenuRootName, MenuName);
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Copies the running executable into the install folder as
        /// VELVIRIOInfoStandaloneInstallerName, which the standalone uninstall command points at.
        /// It returns that path whether the copy was skipped, done, or failed with an IOException;
        /// other exceptions propagate.
        /// </summary>
        public static string CopyVelvirioInfoInstaller()
        {
            Log.InstallStep("CPUINFOInstaller本体の登録開始", false);
            var installerPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var copyPath = System.IO.Path.Combine(GetDefaultInstallDir(), VELVIRIOInfoStandaloneInstallerName);

            if (File.IsSameModlue(installerPath, copyPath))
            {
                return copyPath;
            }

            try
            {
                System.IO.File.Copy(installerPath, copyPath, true);
                Log.InstallStep($"{installerPath}を{copyPath}へコピー完了", false);
                return copyPath;
            }
            catch (IOException e)
            {
                Log.InstallStep($"{copyPath}へのコピー失敗：{e.Message}", true);
                return copyPath;
            }
        }

        /// <summary>
        /// Builds a command such as "&lt;install folder&gt;\cpuinfo_installer.exe
        /// /UninstallProductId N". N is the integer value of ProductShape.VelvirioInfo, and the
        /// switch text comes from Enum.GetName.
        /// </summary>
        public static bool RegUninstallStandaloneVelvirioInfo()
        {
            var displayIcon = GetDefaultInstallPath();
            var cmd = CopyVelvirioInfoInstaller();
            var strCmd = string.Format("{0} /{1} {2}", cmd, Enum.GetName(typeof(CommandKey), CommandKey.UninstallProductId), (int)ProductShape.VelvirioInfo);
            return WinCtrl.RegUninstallInfo(displayIcon, strCmd, ProductShape.VelvirioInfo);
        }

        /// <summary>
        /// Same command shape as the standalone variant, but the executable is
        /// Config.InstallerModuleName() inside Config.InstalledAppDataPath(ProductShape.Non).
        /// </summary>
        public static bool RegUninstallVelvirioInfo()
        {
            var displayIcon = GetDefaultInstallPath();
            var main = Config.InstalledAppDataPath(ProductShape.Non);
            var cmd = System.IO.Path.Combine(main, Config.InstallerModuleName());
            var strCmd = string.Format("{0} /{1} {2}", cmd, Enum.GetName(typeof(CommandKey), CommandKey.UninstallProductId), (int)ProductShape.VelvirioInfo);
            return WinCtrl.RegUninstallInfo(displayIcon, strCmd, ProductShape.VelvirioInfo);
        }

        public static bool UnRegUninstallVelvirioInfo()
        {
            return WinCtrl.UnRegUninstallInfo(ProductShape.VelvirioInfo);
        }

        /// <summary>
        /// Each step's result is ignored and true is returned. The folder is deleted last, after
        /// the registry entries are removed.
        /// </summary>
        public static bool UninstallAll()
        {
            UnRegVelvirioInformationInstallpath();
            UnRegVELVIRIOInformationStartUp();
            UnRegUninstallVelvirioInfo();
            DeleteInstalledDir();
            return true;
        }

        /// <summary>
        /// Also removes the start menu entry, which StandaloneInstall creates and Install does not.
        /// </summary>
        public static bool StandaloneUninstallAll()
        {
            UninstallAll();
            UnRegStartMenu();
            return true;
        }

        /// <summary>
        /// Looks up processes by the name Informations, without the .exe extension. Returns true
        /// when none run or all Kill calls finish. Returns false when the lookup throws, or when a
        /// kill throws anything other than InvalidOperationException.
        /// </summary>
        public static bool KillProcess()
        {
            Process[] processes = null;
            try
            {
                processes = Process.GetProcessesByName("Informations");
            }
            catch (InvalidOperationException e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }

            if (null == processes)
            {
                return false;
            }

            if (processes.Length == 0)
            {
                return true;
            }

            try
            {
                foreach (var proc in processes)
                {
                    try
                    {
                        proc.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // プロセスが終了することは正常動作に含める。残りのプロセスも終了させる。
                    }
                }
            }
            catch (Win32Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            catch (NotSupportedException e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            Log.InstallStep("Informations.exeのプロセス終了", false);
            return true;
        }

        /// <summary>
        /// Stops the program first, because Windows does not delete files of a running executable.
        /// GetDefaultInstallDir requests the folder before File.DeleteDirectory removes it, and
        /// true is returned regardless.
        /// </summary>
        public static bool DeleteInstalledDir()
        {
            KillProcess();
            File.DeleteDirectory(GetDefaultInstallDir());
            return true;
        }
    }
}
