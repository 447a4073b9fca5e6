/*
 * Tests extraction with DotNetZip. The install extraction path is tested on a password zip with
 * folders, including one progress event per entry and failure on a wrong password. Cleanup of
 * temporary files left by an interrupted extraction is also tested. Each test uses its own
 * GUID-named temp folder and deletes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using InsMan.Cmn;
using Ionic.Zip;
using Xunit;

namespace InsMan.Tests
{
    public class ZipTests
    {
        static string NewDir()
        {
            // The GUID keeps runs and tests from sharing a folder.
            string dir = Path.Combine(Path.GetTempPath(), "ZipTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string MakeZip(string dir, string name, string password)
        {
            string path = Path.Combine(dir, name);
            // A null password makes an unencrypted zip, which the cleanup test extracts directly.
            using (var zip = new ZipFile { Password = password })
            {
                zip.AddEntry("a.txt", "A");
                zip.AddEntry("sub/b.txt", new byte[300000]);
                zip.Save(path);
            }
            return path;
        }

        // インストールが使う解凍（Install.ExtractInstallDataToRootTaskAsync：インストーラーのパスワード）
        static Task<bool> ExtractLikeInstall(string extractDir, string zipPath, InstallProduct info)
        {
            // The method is private and static, so it is reached by reflection. The name must
            // match exactly or GetMethod returns null.
            var method = typeof(Install).GetMethod("ExtractInstallDataToRootTaskAsync", BindingFlags.NonPublic | BindingFlags.Static);
            return (Task<bool>)method.Invoke(null, new object[] { extractDir, zipPath, info });
        }

        [Fact]
        public async Task InstallExtractsPasswordZipWithFoldersAndCountsEntries()
        {
            string dir = NewDir();
            string zipPath = MakeZip(dir, "data.zip", "ZIP_PASSWORD_PLACEHOLDER");
            string target = Path.Combine(dir, "root");
            Directory.CreateDirectory(target);
            // The existing a.txt containing "old" must be overwritten by the zip's "A".
            System.IO.File.WriteAllText(Path.Combine(target, "a.txt"), "old");
            var info = new InstallProduct();
            var counts = new List<string>();
            Install.ExtractProgressChangedHandler handler = (s, e, now, max, i) =>
            {
                // Filtering on the product info and archive name counts only events from this
                // call.
                if (i == info && e.ArchiveName == zipPath) counts.Add(now + "/" + max);
            };
            Install.OnExtractProgressChanged += handler;
            try
            {
                Assert.True(await ExtractLikeInstall(target, zipPath, info));
                Assert.Equal("A", System.IO.File.ReadAllText(Path.Combine(target, "a.txt")));
                Assert.Equal(300000, new FileInfo(Path.Combine(target, "sub", "b.txt")).Length);
                // Progress is reported once per entry, so two entries give 1/2 and then 2/2.
                Assert.Equal(new[] { "1/2", "2/2" }, counts);

                string otherZip = MakeZip(dir, "other.zip", "another password");
                // A zip with a different password makes the extraction return false rather than
                // throw.
                Assert.False(await ExtractLikeInstall(Path.Combine(dir, "root2"), otherZip, info));
            }
            finally
            {
                Install.OnExtractProgressChanged -= handler;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task CleanUpDeletesWhatAnInterruptedExtractionLeaves()
        {
            string dir = NewDir();
            string zipPath = MakeZip(dir, "data.zip", null);
            string target = Path.Combine(dir, "root");
            using (var zip = ZipFile.Read(zipPath))
            {
                // サブフォルダのファイルを書き込み途中で中断させる
                zip.ExtractProgress += (s, e) =>
                {
                    if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten && e.CurrentEntry.FileName == "sub/b.txt") throw new OperationCanceledException();
                };
                Assert.Throws<OperationCanceledException>(() => zip.ExtractAll(target));
            }
            // Exactly one DotNetZip-*.tmp file is left behind.
            Assert.Single(Directory.GetFiles(Path.Combine(target, "sub"), "DotNetZip-*.tmp"));

            await Zip.CleanUpTmpFileTaskAsync(target);
            // A folder that does not exist must not make the cleanup throw.
            await Zip.CleanUpTmpFileTaskAsync(Path.Combine(dir, "missing"));

            // The temporary file is gone, and a.txt, extracted before the interruption, is kept.
            Assert.Equal(new[] { Path.Combine(target, "a.txt") }, Directory.GetFiles(target, "*", SearchOption.AllDirectories));
            Directory.Delete(dir, true);
        }
    }
}
