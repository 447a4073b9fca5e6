/*
 * Appends a timestamped error text to a per-day report file in the LOG folder under the shared
 * application data directory, creating the folder when absent, and returns false instead of
 * throwing on any failure.
 */
using System;
using System.IO;

namespace InsMan
{
    class ErrorLog
    {
        public static bool Write(string error)
        {
            try
            {
                var tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Soft", "Installer");
                var errDir = Path.Combine(tempPath, "LOG");
                errDir = Path.Combine(errDir, DateTime.Now.ToString("yyyyMMdd") + "_error_report.txt");

                if (!Directory.Exists(Path.GetDirectoryName(errDir)))
                    Directory.CreateDirectory(Path.GetDirectoryName(errDir));
                // Nothing is added after the text, so any line break between entries must come
                // from the caller.
                File.AppendAllText(errDir, DateTime.Now.ToString("yyyyMMddHHmmss") + "," + error);

                return true;
            }
            catch (Exception) // 例外処理
            {
                return false;
            }
        }

    }
}
