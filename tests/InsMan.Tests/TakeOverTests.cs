/*
 * Tests for taking over older products. They cover recognizing old product folders by the programs
 * found in them, the size of an AD1 overwrite, and copying AD1 settings. Each test builds its
 * files inside a Sandbox that is disposed when its using block ends.
 */
using System.IO;
using System.Threading.Tasks;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    public class TakeOverTests
    {
        [Fact]
        public void OldProductDirs_AreKnownByTheirPrograms()
        {
            using (var sb = new Sandbox())
            {
                var d = sb.Dir;
                // An empty sandbox folder holds none of the marker programs, so all three checks
                // must fail before any file is touched.
                Assert.False(Config.IsFlestyInstallDir(d) || Config.IsPMAGICInstallDir(d) || Config.IsOldMyhomePaletteInstallDir(d));
                Sandbox.Touch("", d, "Flesty.exe");
                Sandbox.Touch("", d, "PMAGIC_P.exe");
                // The old Myhome Palette is recognized by March.exe inside a March subfolder, not
                // by a file at the top level.
                Sandbox.Touch("", d, "March", "March.exe");
                Assert.True(Config.IsFlestyInstallDir(d) && Config.IsPMAGICInstallDir(d) && Config.IsOldMyhomePaletteInstallDir(d));
                // CmnInfo.ini があるのは新しいマイホームパレット
                Sandbox.Touch("", d, "March", "CmnInfo.ini");
                Assert.False(Config.IsOldMyhomePaletteInstallDir(d));
            }
        }

        [Fact]
        public async Task OverwriteAD_SizeCountsAD1SettingFoldersAndBukken()
        {
            using (var sb = new Sandbox())
            {
                var ad = Path.Combine(sb.Dir, "AD1");
                Sandbox.Touch("0123456789", ad, "SETTING", "a.ini");
                Sandbox.Touch("01234", ad, "EXES", "b.ini");
                Sandbox.Touch("not counted", ad, "OTHER", "c.ini");
                var paths = new OverwriteADPaths { setting = ad, bukken = Path.GetDirectoryName(Sandbox.Touch("0123456", sb.Dir, "BK", "d.mdb")) };
                // Only SETTING and EXES under AD1 count, plus the bukken folder. That is a.ini 10
                // bytes + b.ini 5 bytes + d.mdb 7 bytes = 22, and OTHER/c.ini is left out.
                Assert.Equal(22, await Install.CheckOverwriteAD1SizeAsync(paths));
                paths.setting = "";
                // With an empty setting path, only the bukken folder is measured, giving the 7
                // bytes of d.mdb.
                Assert.Equal(7, await Install.CheckOverwriteAD1SizeAsync(paths));
            }
        }

        [Fact]
        public async Task CopyAD1Setting_CopiesSettingsButNotProgramsOrMakerParts()
        {
            using (var sb = new Sandbox())
            {
                var ad = Path.Combine(sb.Dir, "AD1");
                var to = Path.Combine(sb.Dir, "A's");
                // Each file's content is its own relative path, so the copy can be checked by
                // reading the content back.
                foreach (var f in new[] { "SETTING/user.ini", "SETTING/sub/x.dat", "PARTS/my.bmp", "PARTS/LIXIL/l.bmp", "EXES/cg.ini", "EXES/CG2000.EXE" })
                    Sandbox.Touch(f, ad, f);
                var copied = 0;
                Cmn.File.ProgressCopyHandler progress = (now, max) => copied = now;
                // The progress event is static, so the handler is removed in finally, even when
                // the copy fails.
                Cmn.File.OnCopyProgressChanged += progress;
                try { Assert.True(await Install.CopyAD1Setting(to, ad)); }
                finally { Cmn.File.OnCopyProgressChanged -= progress; }
                foreach (var f in new[] { "SETTING/user.ini", "SETTING/sub/x.dat", "PARTS/my.bmp", "EXES/cg.ini" })
                    Assert.Equal(f, System.IO.File.ReadAllText(Path.Combine(to, f)));
                // Files under PARTS are copied, but the LIXIL maker subfolder is skipped entirely.
                Assert.False(Directory.Exists(Path.Combine(to, "PARTS", "LIXIL")));
                // Settings in EXES such as cg.ini are copied, but the CG2000.EXE program is not.
                Assert.False(System.IO.File.Exists(Path.Combine(to, "EXES", "CG2000.EXE")));
                // A positive count shows the copy reported progress at least once.
                Assert.True(0 < copied);
            }
        }
    }
}
