/*
 * Keeps two logs in the LOG folder under the shared application data directory. report.txt holds
 * one comma-separated line per install step, tagged with a per-run key and a status; installer.txt
 * or installerDebug.txt takes raw caller text. MakeUniqKey creates the run key, Write records
 * steps under it, and ReadInstallationMsg later returns only that run's steps, in file order.
 * Every method catches its exceptions and signals failure through its return value.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace InsMan
{
    class InstallLog
    {
        /// <summary>
        /// These strings are written as the status column and compared on read; any status other
        /// than ErrorKey reads back as success.
        /// </summary>
        public static readonly string ErrorKey = "ERROR";
        public static readonly string SuccessKey = "SUCCESS";

        static string LogDir()
        {
            string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Soft", "Installer");
            return Path.Combine(tempPath, "LOG");
        }

        static string InstallerLogFilePath(bool debug = false)
        {
            if (debug)
            {
                return Path.Combine(LogDir(), "installerDebug.txt");

            }
            else
            {
                return Path.Combine(LogDir(), "installer.txt");
            }
        }

        static string LogFilePath()
        {
            return Path.Combine(LogDir(), "report.txt");
        }

        /// <summary>
        /// The line layout is timestamp,key,status,msg. ReadInstallationMsg takes only the fourth
        /// field, so text after a comma in msg does not come back on read. Lines after a line break
        /// in msg lack the key, so they are skipped.
        /// </summary>
        public static bool Write(string key, string msg, bool error = false)
        {
            try
            {
                var path = InstallLog.LogFilePath();
                var strDir = Path.GetDirectoryName(path);

                if (!Directory.Exists(strDir))
                    Directory.CreateDirectory(strDir);

                // [表示日付][キー][ステータス][ステップのメッセージ]
                // [ステップのメッセージ]に改行(CRLF)が含む場合はログにも改行する
                var content = string.Format("{0},{1},{2},{3}{4}",
                    DateTime.Now.ToString("yyyyMMddHHmmss"), key, (error ? InstallLog.ErrorKey : InstallLog.SuccessKey), msg, System.Environment.NewLine);
                File.AppendAllText(path, content);

                return true;
            }
            catch (Exception) // 例外処理
            {
                return false;
            }
        }

        public static bool WriteInstallStep(string logMsg, bool debug = false)
        {
            try
            {
                var strFilePath = InstallLog.InstallerLogFilePath(debug);
                var strDir = Path.GetDirectoryName(strFilePath);

                if (!Directory.Exists(strDir))
                    Directory.CreateDirectory(strDir);
                // No separator is added, so the caller supplies any line ending.
                File.AppendAllText(strFilePath, logMsg);

                return true;
            }
            catch (Exception) // 例外処理
            {
                return false;
            }

        }

        public static string MakeUniqKey()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A missing file gives an empty list; an exception partway through returns the steps
        /// collected so far.
        /// </summary>
        public static List<StepData> ReadInstallationMsg(string key)
        {
            var result = new List<StepData>();
            try
            {
                var path = InstallLog.LogFilePath();
                if (!File.Exists(path))
                {
                    return result;
                }
                foreach (var i in File.ReadAllLines(path))
                {
                    var values = i.Split(',');
                    if (values.Length < 4)
                    {
                        continue;
                    }
                    if (values[1] != key)
                    {
                        continue;
                    }
                    var s = new StepData
                    {
                        Msg = values[3],
                        Error = (values[2] == InstallLog.ErrorKey)
                    };
                    result.Add(s);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
