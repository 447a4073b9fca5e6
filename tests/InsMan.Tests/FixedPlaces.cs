/*
 * Names the installer log that the tests write, and provides Restore, which empties given files
 * for one test and puts back the original bytes afterwards. It also deletes folders that did not
 * exist before the test, including temp folders it handed out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InsMan.Tests
{
    /// <summary>
    /// テストが書く固定の場所（テストは並列に走らせない：InstallJobsTests.cs の CollectionBehavior）
    /// </summary>
    public static class FixedPlaces
    {
        /// <summary>
        /// Log.InstallStep が書き足すインストーラーのログ
        /// </summary>
        public static readonly string InstallerLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Soft", "Installer", "LOG", "installer.txt");
    }

    /// <summary>
    /// テストが書くファイルを退避して消し、終わりに元の中身に戻して、テストで増えたフォルダを消す
    /// </summary>
    sealed class Restore : IDisposable
    {
        /// <summary>
        /// Original bytes for each path, or null when the file did not exist before the test.
        /// </summary>
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Folders to delete on dispose: missing parent folders of the given paths, plus every
        /// TempDir folder.
        /// </summary>
        readonly List<string> dirs = new List<string>();

        public Restore(params string[] paths)
        {
            foreach (var path in paths)
            {
                // Reads the file before deleting it, so Dispose can write the same bytes back.
                files[path] = System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
                if (files[path] != null) System.IO.File.Delete(path);
                // Walks up from the file's folder and records each missing ancestor until it
                // reaches one that exists. The deepest folder is recorded first, so it is deleted
                // before its parents.
                for (var dir = Path.GetDirectoryName(path); !Directory.Exists(dir); dir = Path.GetDirectoryName(dir))
                    dirs.Add(dir);
            }
        }

        /// <summary>
        /// 終わりに消える一時フォルダ
        /// </summary>
        public string TempDir()
        {
            // A GUID name keeps separate calls and separate runs from reusing a folder.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            dirs.Add(dir);
            return dir;
        }

        public void Dispose()
        {
            // Files first: a file that existed before the test is written back, and a file the
            // test created is deleted.
            foreach (var file in files)
            {
                if (file.Value != null) System.IO.File.WriteAllBytes(file.Key, file.Value);
                else if (System.IO.File.Exists(file.Key)) System.IO.File.Delete(file.Key);
            }
            // Where is evaluated lazily, so a folder already removed with an earlier recursive
            // delete fails the Exists check and is skipped.
            foreach (var dir in dirs.Where(Directory.Exists))
                Directory.Delete(dir, true);
        }
    }
}
