/*
 * Tests uninstalling product registrations. DeleteProductInfo must remove one product's
 * registration, uninstall entry, loaded items and installer ini, and leave other products alone.
 * It must refuse shapes that have no key of their own. AllUninstall must clear every product and
 * the installer folder registration.
 */
using System.IO;
using InsMan.Cmn;
using InsMan.Flow;
using Xunit;

namespace InsMan.Tests
{
    public class UninstallTests
    {
        [Fact]
        public void DeleteProductInfo_RemovesThatProductOnly()
        {
            using (var sb = new Sandbox())
            {
                // As is registered with two data items and Flesty with one, both in the same
                // folder, so the test shows that deleting As does not touch Flesty's items there.
                Sandbox.Register(sb.Dir, ProductShape.As, Sandbox.Item(DataShape.As_Program, "1.0.0@2019-01-01"), Sandbox.Item(DataShape.As_Data, "1.0.0@2019-01-01"));
                Sandbox.Register(sb.Dir, ProductShape.Flesty, Sandbox.Item(DataShape.Flesty_Program, "6.0.0@2019-01-01"));
                // SaveInstallerData の書く ini（その書込みは kernel32 の ini API で、Mono には無い）
                var ini = Sandbox.Touch("[InstallType]\r\nNetwork=Online\r\n", sb.Dir, "EXES", "c_installer.ini");

                // The uninstall entry exists before deletion, so its absence afterwards comes from
                // DeleteProductInfo.
                Assert.True(Sandbox.HasUninstallEntry(ProductShape.As));

                Assert.True(Uninstaller.DeleteProductInfo(ProductShape.As));
                Assert.False(Install.IsInstalled(ProductShape.As) || Sandbox.HasUninstallEntry(ProductShape.As));
                Assert.Empty(Sandbox.Loaded(sb.Dir, ProductShape.As));
                // The installer ini written above is deleted together with the product info.
                Assert.False(System.IO.File.Exists(ini));
                Assert.True(Install.IsInstalled(ProductShape.Flesty) && Sandbox.HasUninstallEntry(ProductShape.Flesty));
                // Flesty's loaded item list is left exactly as it was registered.
                Assert.Equal(new[] { "Flesty_Program:6.0.0:7" }, Sandbox.Loaded(sb.Dir, ProductShape.Flesty));
            }
        }

        [Fact]
        public void DeleteProductInfo_RefusesShapesWithoutAKeyOfTheirOwn()
        {
            using (var sb = new Sandbox())
            {
                Sandbox.Register(sb.Dir, ProductShape.As, Sandbox.Item(DataShape.As_Program, "1.0.0@2019-01-01"));

                // AD1/AD2 の登録先は共有のルートキーなので、それを消しに行かない
                foreach (var shape in new[] { ProductShape.Non, ProductShape.VelvirioInfo, ProductShape.AD1, ProductShape.AD2 })
                    Assert.False(Uninstaller.DeleteProductInfo(shape));
                // After each refusal, As must still be installed and the installer folder must
                // still be readable.
                Assert.True(Install.IsInstalled(ProductShape.As) && Config.ReadInstallerDir(out _));
                Assert.Equal(new[] { "As_Program:1.0.0:7" }, Sandbox.Loaded(sb.Dir, ProductShape.As));
            }
        }

        [Fact]
        public void AllUninstall_RemovesEveryProductAndTheInstaller()
        {
            using (var sb = new Sandbox())
            {
                Sandbox.Register(sb.Dir, ProductShape.As, Sandbox.Item(DataShape.As_Program, "1.0.0@2019-01-01"));
                // Flesty is registered in a separate F subfolder, so AllUninstall has to clear two
                // folders.
                Sandbox.Register(Path.Combine(sb.Dir, "F"), ProductShape.Flesty, Sandbox.Item(DataShape.Flesty_Program, "6.0.0@2019-01-01"));
                Assert.True(Config.ReadInstallerDir(out _));

                Uninstaller.AllUninstall();
                Assert.False(Install.InstalledVELVIRIOProductExists() || Sandbox.HasUninstallEntry(ProductShape.As) || Sandbox.HasUninstallEntry(ProductShape.Flesty));
                // Besides the products, the installer folder registration is gone too.
                Assert.False(Config.ReadInstallerDir(out _));
                Assert.Empty(Sandbox.Loaded(sb.Dir, ProductShape.As));
                Assert.Empty(Sandbox.Loaded(Path.Combine(sb.Dir, "F"), ProductShape.Flesty));
            }
        }
    }
}
