/*
 * Copies, moves and deletes files and directory trees for the installer, logging failures through
 * Log.InstallStep and mostly returning false instead of throwing. CopyDirectoryTaskAsyncProgress
 * first sets the static copyCount and fileMaxcount fields, then starts the recursive
 * CopyDirectoryTaskAsync, which raises OnCopyProgressChanged after each created directory or
 * copied file. Each file copy first tries robocopy.exe and falls back to a stream copy. Because
 * the progress counters and the robocopy lookup cache are static, every caller in the process
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
namespace InsMan.Cmn
{
    public static class File
    {
        /// <summary>
        /// Receives the running count of completed steps and the expected total that
        /// CopyDirectoryTaskAsyncProgress computed beforehand.
        /// </summary>
        public delegate void ProgressCopyHandler(int now, int max);

        public static event ProgressCopyHandler OnCopyProgressChanged;

        /// <summary>
        /// Returns false for a missing file and for any failure, which is logged. It returns true
        /// only after the delete succeeds.
        /// </summary>
        public static bool DeleteFile(string path)
        {
            try
            {
                var file = new FileInfo(path);
                if (!file.Exists)
                {
                    return false;
                }
                // Readonly禁止
                if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Setting Normal replaces every attribute, not only ReadOnly, so that Delete
                    // does not fail on a read-only file.
                    file.Attributes = FileAttributes.Normal;
                }
                file.Delete();

                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(path + "削除失敗：" + e.Message);
                return false;
            }
        }

        public static bool DeleteDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return false;
            }

            // If clearing the read-only flags fails, the failure is only logged and the recursive
            // delete is still attempted. Exceptions other than UnauthorizedAccessException and
            // IOException propagate to the caller.
            var dInfo = new DirectoryInfo(dir);
            try
            {
                RemoveReadonlyAttribute(dInfo);
            }
            catch (Exception e)
            {
                Log.InstallStep(dir + "の削除失敗：" + e.Message);
            }

            try
            {
                dInfo.Delete(true);
                return true;
            }
            catch (UnauthorizedAccessException e)
            {
                Log.InstallStep(dir + "の削除失敗：" + e.Message);
                return false;
            }
            catch (IOException e)
            {
                Log.InstallStep(dir + "の削除失敗：" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Walks the tree depth-first and sets Normal on this directory and on every file and
        /// subdirectory that has ReadOnly. Entries without ReadOnly keep their attributes.
        /// Exceptions from GetFiles or GetDirectories are not caught here.
        /// </summary>
        public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {
            // ファイルの属性を削除
            if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                dirInfo.Attributes = FileAttributes.Normal;
            }

            // フォルダ内のすべてのファイル､フォルダの属性を削除
            foreach (FileInfo fi in dirInfo.GetFiles())
            {
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fi.Attributes = FileAttributes.Normal;
                }
            }

            foreach (DirectoryInfo di in dirInfo.GetDirectories())
            {
                RemoveReadonlyAttribute(di);
            }
        }

        /// <summary>
        /// Runs the recursive enumeration on the thread pool. A missing directory or any
        /// enumeration error gives 0, so callers cannot tell an empty tree from a failure.
        /// </summary>
        public static async Task<int> GetFileCount(string path, string searchPattern)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return !Directory.Exists(path) ? 0 : Directory.EnumerateFiles(path, searchPattern, SearchOption.AllDirectories).Count();
                }
                catch (Exception e)
                {
                    Log.InstallStep(path + "のファイル数検索失敗：" + e.Message);
                    return 0;
                }
            });
        }

        /// <summary>
        /// Only trims trailing separators and compares case-insensitively, without resolving
        /// relative paths. For example, "C:\App\" and "c:\app" are equal, but "C:\App\..\App" is
        /// not.
        /// </summary>
        public static bool IsSameDir(string dirA, string dirB)
        {
            var separator = Path.DirectorySeparatorChar;
            var cmpA = dirA.TrimEnd(separator);
            var cmpB = dirB.TrimEnd(separator);
            return string.Compare(cmpA, cmpB, true) == 0;
        }

        /// <summary>
        /// Resolves both paths to absolute form before the case-insensitive comparison, so
        /// ".\a.dll" run from C:\x equals "C:\X\A.DLL".
        /// </summary>
        public static bool IsSameModlue(string fileA, string fileB)
        {
            var absoluteA = Path.GetFullPath(fileA);
            var absoluteB = Path.GetFullPath(fileB);
            return string.Compare(absoluteA, absoluteB, true) == 0;
        }


        /// <summary>
        /// ディレクトリ先の非同期コピー api。
        /// ファイルが存在し上書きしない場合は、何もしない。
        /// </summary>
        /// <param name="fromPath">ソースパス</param>
        /// <param name="toPath">目的パス</param>
        /// <param name="ignoreExts">上書きしないファイル拡張子</param>
        /// <param name="ignoreRootDirs">コピーしないディレクトリ。親しかみない</param>
        public static async Task<bool> CopyDirectoryTaskAsyncProgress(string fromPath, string toPath,
            string[] ignoreExts = null, string[] ignoreRootDirs = null)
        {
            if (!Directory.Exists(fromPath))
            {
                return false;
            }

            // prepare progress
            copyCount = 0;
            // The expected total is the number of files in the whole tree, minus the files
            // matching each ignored extension anywhere in the tree, minus every file under each
            // ignored top-level directory. For example, 10 files with 2 matching ".LOG" and 3
            // under an ignored "tmp" give 5.
            fileMaxcount = await GetFileCount(fromPath, "*");

            // 除外
            if (ignoreExts != null)
            {
                foreach (var ext in ignoreExts)
                {
                    fileMaxcount -= await GetFileCount(fromPath, "*" + ext);
                }
            }
            if (ignoreRootDirs != null)
            {
                foreach (var dir in ignoreRootDirs)
                {
                    var path = Path.Combine(fromPath, dir);
                    fileMaxcount -= await GetFileCount(path, "*");
                }
            }

            // copy
            return await CopyDirectoryTaskAsync(fromPath, toPath, ignoreExts, ignoreRootDirs, true);
        }

        /// <summary>
        /// Shared with CopyDirectoryTaskAsync, which increments it and passes it to
        /// OnCopyProgressChanged. It is reset only by CopyDirectoryTaskAsyncProgress.
        /// </summary>
        private static int copyCount;
        private static int fileMaxcount;

        /// <summary>
        /// Copies and then deletes the source. File.Copy does not overwrite, so an existing
        /// destination makes this return false and leaves the source in place.
        /// </summary>
        public static bool Move(string fromPath, string toPath)
        {
            try
            {
                System.IO.File.Copy(fromPath, toPath);
                System.IO.File.Delete(fromPath);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message);
                return false;
            }
        }

        private static bool CheckExts(string filePath, string[] exts)
        {
            if (exts == null)
            {
                return false;
            }

            // The extension is upper-cased before the exact comparison, so entries in exts must be
            // upper-case and include the dot, such as ".LOG", to match.
            var checkExt = Path.GetExtension(filePath).ToUpper();
            return Array.Exists(exts, ext => ext == checkExt);
        }

        /// <summary>
        /// Because the array is empty, Array.Exists always finds nothing, so CopyTargetFileAttr
        /// returns true unless reading the attributes throws.
        /// </summary>
        private static FileAttributes[] ignoreAttrs = new FileAttributes[0];

        private static bool CopyTargetFileAttr(string filename)
        {
            try
            {
                var fas = System.IO.File.GetAttributes(filename);
                return !Array.Exists(ignoreAttrs, attr => (fas & attr) == attr);
            }
            catch (Exception e)
            {
                Log.InstallStep(filename + "環境コピー時のファイル属性の取得失敗：" + e.Message);
                return false;
            }
        }


        private static FileInfo RobocopyFileInfo { get; set; }
        private static bool CheckFindRobocopyFileExists { get; set; }
        /// <summary>
        /// The flag is set before searching, so after the first call the result is cached,
        /// including a null result. The search order is the system directory, then its parent, then
        /// the current working directory.
        /// </summary>
        private static FileInfo FindRobocopyLocation()
        {
            if (CheckFindRobocopyFileExists)
            {
                return RobocopyFileInfo;
            }

            CheckFindRobocopyFileExists = true;
            var sys = new DirectoryInfo(Environment.SystemDirectory);
            var fileName = "robocopy.exe";
            var fileInfo = new FileInfo(Path.Combine(sys.FullName, fileName));
            if (fileInfo.Exists)
            {
                RobocopyFileInfo = fileInfo;
                return RobocopyFileInfo;
            }

            var parent = sys.Parent;
            if (parent != null)
            {
                fileInfo = new FileInfo(Path.Combine(parent.FullName, fileName));
                if (fileInfo.Exists)
                {
                    RobocopyFileInfo = fileInfo;
                    return RobocopyFileInfo;
                }
            }

            fileInfo = new FileInfo(Path.Combine(Environment.CurrentDirectory, fileName));
            if (fileInfo.Exists)
            {
                RobocopyFileInfo = fileInfo;
                return RobocopyFileInfo;
            }

            return null;
        }

        /// <summary>
        /// For example, a root such as C:\ becomes "C:\.", which still names the same directory.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // 末尾の\が閉じ引用符をエスケープしないようにする
            if (value.EndsWith("\\"))
            {
                value += ".";
            }
            return "\"" + value + "\"";
        }

        /// <summary>
        /// win付属のrobocopy.exeでコピー
        /// </summary>
        public static async Task<bool> RobocopyFile(string fromFilePath, string toFilePath)
        {
            try
            {
                var robocopy = FindRobocopyLocation();
                if (robocopy == null)
                {
                    return false;
                }

                var fileName = Path.GetFileName(fromFilePath);
                var toFileName = Path.GetFileName(toFilePath);
                // Robocopy copies by file name between two directories, so it cannot rename. A
                // differing target name returns false, and CopyFile then falls back to the stream
                // copy.
                if (string.Compare(fileName, toFileName, true) != 0)
                {
                    return false;
                }
                var fromDir = Path.GetDirectoryName(fromFilePath);
                var toDir = Path.GetDirectoryName(toFilePath);

                using (var p = new Process())
                {
                    // Arguments are source directory, destination directory and file name. /NP
                    // turns off percentage output and /COPYALL copies all file information.
                    p.StartInfo.Arguments = string.Format("{0} {1} {2} /NP /COPYALL", QuoteArgument(fromDir), QuoteArgument(toDir), QuoteArgument(fileName));
                    p.StartInfo.FileName = robocopy.FullName;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    p.Start();
                    await Install.WaitForExitAsync(p);
                    // Robocopy exit codes below 8 report success, with or without files copied.
                    // Codes of 8 and above report failures.
                    var ret = p.ExitCode < 8 ? true : false;
                    return ret;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ファイルの非同期コピー api。
        /// ファイルが存在し上書きしない場合は、何もしない。
        /// </summary>
        public static async Task<bool> CopyFile(string fromFilePath, string toFilePath)
        {
            // Returns false, without copying, when the source is missing or both paths resolve to
            // the same file.
            if (!System.IO.File.Exists(fromFilePath))
            {
                return false;
            }
            if (IsSameModlue(fromFilePath, toFilePath))
            {
                return false;
            }

            // 高速化のため処理方式を変更
            if (await RobocopyFile(fromFilePath, toFilePath))
            {
                return true;
            }

            // Reached only when robocopy is unavailable or fails. File.Create truncates an
            // existing target. Exceptions thrown while opening or creating the streams occur
            // outside the try block and propagate to the caller.
            using (var SourceStream = System.IO.File.Open(fromFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var DestinationStream = System.IO.File.Create(toFilePath))
                {
                    try
                    {
                        await SourceStream.CopyToAsync(DestinationStream);
                    }
                    catch (ArgumentNullException e)
                    {
                        Log.InstallStep(toFilePath + "のコピー失敗：" + e.Message);
                        return false; // null コピー指定の場合、異常と判断。
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        Log.InstallStep(toFilePath + "のコピー失敗：" + e.Message);
                        return false; // 使わないけど一応ｗ
                    }
                    catch (ObjectDisposedException e)
                    {
                        Log.InstallStep(toFilePath + "のコピー失敗：" + e.Message);
                        return false; // ストリームがクローズしていたら失敗。
                    }
                    catch (NotSupportedException e)
                    {
                        Log.InstallStep(toFilePath + "のコピー失敗：" + e.Message);
                        return false; // ストリームの書き込みがサポートされてないという使い方が普通に無いだろ。
                    }
                    catch (Exception e)
                    {
                        Log.InstallStep(toFilePath + "のコピー失敗：" + e.Message);
                        return false;// 失敗は失敗。
                    }


                }
            }

            return true; // コピー成功
        }

        /// <summary>
        /// ディレクトリ先の非同期コピー api。
        /// ファイルが存在し上書きしない場合は、何もしない。
        /// </summary>
        /// <param name="fromPath">ソースパス</param>
        /// <param name="toPath">目的パス</param>
        /// <param name="ignoreExts">上書きしないファイル拡張子</param>
        /// <param name="ignoreRootDirs">コピーしないディレクトリ。親しかみない</param>
        public static async Task<bool> CopyDirectoryTaskAsync(string fromPath, string toPath,
            string[] ignoreExts = null, string[] ignoreRootDirs = null, bool rootFlg = false)
        {
            if (!Directory.Exists(fromPath))
            {
                return false; // コピー元が存在しない
            }

            // ディレクトリが無い場合は、生成して属性を合わせる
            if (!Directory.Exists(toPath))
            {
                // The result of CreateDir is not checked. A failure here shows up later as failed
                // file copies.
                CreateDir(toPath);
                ++copyCount;
                OnCopyProgressChanged(copyCount, fileMaxcount);
                try
                {
                    System.IO.File.SetAttributes(toPath, System.IO.File.GetAttributes(fromPath));
                }
                catch (Exception e)
                {
                    Log.InstallStep(toPath + "コピー時のファイル属性引継ぎ失敗：" + e.Message);
                }
            }

            // ファイルのコピー（一つでも失敗すればfalseを返す）
            var result = true;
            IEnumerable<string> files = null;
            try
            {
                files = Directory.EnumerateFiles(fromPath);
            }
            catch (Exception e)
            {
                Log.InstallStep(fromPath + "：ファイル一覧取得失敗（ファイルコピーのため）：" + e.Message);
                // A failed file listing marks the result false but still goes on to copy
                // subdirectories.
                result = false;
            }
            if (files != null)
            {
                foreach (var file in files)
                {
                    // 除外探索
                    if (CheckExts(file, ignoreExts) || !CopyTargetFileAttr(file))
                    {
                        continue;
                    }
                    // ファイルのコピー
                    var flg = await CopyFile(file, toPath + file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar)));
                    if (flg)
                    {
                        ++copyCount;
                        OnCopyProgressChanged(copyCount, fileMaxcount);
                    }
                    else
                    {
                        // A skipped file does not change the result. Only a copy that returns
                        // false does.
                        result = false;
                    }
                }
            }

            // 次の深さへ進む
            string[] dirs = null;
            try
            {
                dirs = Directory.GetDirectories(fromPath);
            }
            catch (Exception e)
            {
                Log.InstallStep(fromPath + "：フォルダ一覧取得失敗（フォルダコピーのため）：" + e.Message);
                // Unlike the file listing above, a failed directory listing ends this level
                // immediately and returns false.
                return false;
            }
            if (dirs != null)
            {
                foreach (var dir in dirs)
                {
                    var dirName = Path.GetFileName(dir);
                    // 除外ディレクトリに該当した場合、スキップ
                    if (rootFlg && ignoreRootDirs != null && Array.Exists(ignoreRootDirs, (d) => d == dirName))
                    {
                        continue;
                    }

                    var newDir = Path.Combine(toPath, dirName);
                    if (!await CopyDirectoryTaskAsync(dir, newDir, ignoreExts, ignoreRootDirs, false))
                    {
                        result = false;
                    }
                }
            }

            return result; // コピー完了
        }

        /// <summary>
        /// フォルダを生成する
        /// </summary>
        public static bool CreateDir(string path)
        {
            // 対象フォルダが存在しない場合は新規作成する
            if (Directory.Exists(path))
            {
                return true;

            }
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Log.InstallStep(path + "フォルダ生成失敗：" + e.Message);
                return false;
            }



            // A newly created directory reports success only if WinCtrl.SetAccessRule also returns
            // true.
            return WinCtrl.SetAccessRule(path);
        }
    }
}
