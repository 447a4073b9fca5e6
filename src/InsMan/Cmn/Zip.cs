using Ionic.Zip;
using System;
using System.IO;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    /// <summary>
    /// ZIPファイルの解凍（DotNetZip）
    /// </summary>
    public static class Zip
    {
        public delegate void ExtractProgressChangedHandler(object sender, ExtractProgressEventArgs e, int nowCount, int maxCount);

        /// <summary>
        /// 解凍進捗（解凍済みのエントリ数／全エントリ数）
        /// </summary>
        public static event ExtractProgressChangedHandler OnExtractProgressChanged;

        /// <summary>
        /// 解凍が中断されたときにDotNetZipが残す一時ファイル
        /// （展開中のファイル：DotNetZip-xxxxxxxx.tmp、上書き前のファイル：元の名前xxxxxxxx.xxx.PendingOverwrite）
        /// </summary>
        static readonly string[] tmpFilePatterns = { "DotNetZip-*.tmp", "*.PendingOverwrite" };

        /// <summary>
        /// パスワード付きZIPをフォルダ構成のまま展開先へ解凍する（上書き）
        /// </summary>
        public static Task<bool> DecompressRootTaskAsync(string zipPath, string extractDir, string password)
        {
            return Task.Run(() => Extract(zipPath, extractDir, password));
        }

        /// <summary>
        /// ZIPをフォルダ構成のまま展開先へ解凍する（上書き）
        /// </summary>
        public static bool Decompress(string zipPath, string extractDir)
        {
            return Extract(zipPath, extractDir, null);
        }

        /// <summary>
        /// フォルダ内（サブフォルダを含む）に残った解凍の一時ファイルを削除する
        /// </summary>
        public static Task CleanUpTmpFileTaskAsync(string dir)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(dir))
                {
                    return;
                }
                foreach (var pattern in tmpFilePatterns)
                {
                    foreach (var path in Directory.GetFiles(dir, pattern, SearchOption.AllDirectories))
                    {
                        File.DeleteFile(path);
                    }
                }
            });
        }

        static bool Extract(string zipPath, string extractDir, string password)
        {
            try
            {
                // UTF-8フラグのないエントリ名はShift_JISとして読む
                using (var zip = ZipFile.Read(zipPath, new ReadOptions { Encoding = Config.enc_shift_jis }))
                {
                    zip.Password = password;
                    zip.ExtractProgress += (s, e) =>
                    {
                        if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
                        {
                            OnExtractProgressChanged?.Invoke(s, e, e.EntriesExtracted, e.EntriesTotal);
                        }
                    };
                    zip.ExtractAll(extractDir, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.InstallStep(zipPath + "の解凍失敗：" + ex.Message, true);
                return false;
            }
        }
    }
}
