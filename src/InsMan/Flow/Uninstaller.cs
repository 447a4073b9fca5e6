/*
 * Removes installed products and their registration. Uninstall sends the VelvirioInfo shape to a
 * separate full-uninstall routine; otherwise it removes one product. For As, it also removes
 * MyHomePalette and Reform when they were installed as As options. Once no products remain, the
 * shared installer directory is unregistered.
 */
using System;
using InsMan.Cmn;

namespace InsMan.Flow
{
	public static class Uninstaller
	{
		public static bool Uninstall(ProductShape uninsatllProductShape)
		{
			// This shape stands for the whole set, so the per-product steps below never run for
			// it.
			if (uninsatllProductShape == ProductShape.VelvirioInfo)
			{
				//	全部アンインストール
				return VELVIRIOInfo.UninstallAll();
			}

			//個別アンインストール
			if (!DeleteProductInfo(uninsatllProductShape)) return false;

			//	Asのアンインストールならオプションでインストールしたプロダクトもアンインストール
			if (uninsatllProductShape == ProductShape.As)
			{
				// The saved option type is read before deletion, since only products installed as
				// As options go with As; independently installed ones are kept.
				if (Config.LoadOptionType(ProductShape.MyHomePalette) == OptionInstall.AsOption)
				{
					DeleteProductInfo(ProductShape.MyHomePalette);
				}

				if (Config.LoadOptionType(ProductShape.Reform) == OptionInstall.AsOption)
				{
					DeleteProductInfo(ProductShape.Reform);
				}

			}

			//全CPU製品のアンインストール完了確認
			if (!Install.InstalledVELVIRIOProductExists())
			{
				//全部アンインストールされた
				Log.InstallStep(String.Format("全CPU製品のアンインストールを確認"), false);
				// Runs only once the last product is gone, so the shared installer directory stays
				// registered while any product remains.
				Config.UnregInstallerDir();
			}

			Log.InstallStep(String.Format("{0}のアンインストールの完了", Config.ProductName(uninsatllProductShape)), false);
			return true;
		}

		public static bool DeleteProductInfo(ProductShape uninsatllProductShape)
		{
			// Non, VelvirioInfo, AD1 and AD2 are refused with false, which lets AllUninstall pass
			// every enum value without filtering.
			if (uninsatllProductShape == ProductShape.Non) return false;
			if (uninsatllProductShape == ProductShape.VelvirioInfo) return false;
			if (uninsatllProductShape == ProductShape.AD1) return false;
			if (uninsatllProductShape == ProductShape.AD2) return false;

			//プロダクト情報記録前(ログ送信対応)
			Log.InitUserInfo(LogType.Uninstall);

			string installerVer = Config.GetInstallerVer();
			Log.InstallStep(String.Format("{0}のアンインストールの開始：インストーラー本体のバージョン：{1}", Config.ProductName(uninsatllProductShape), installerVer), false);

			string installTargetDir;
			// The target directory is read before UnregInstallTargetDir removes its registration,
			// because the later deletions need it.
			Config.ReadInstallTargetDir(out installTargetDir, uninsatllProductShape);

			WinCtrl.UnRegUninstallInfo(uninsatllProductShape);

			Config.UnregInstallTargetDir(uninsatllProductShape);

			//プロダクトにインストールされているプログラムのデータのアンインストール
			InstallProduct installProduct = new InstallProduct();

			// Only the product shape is set on this new record; DeleteInstalledProductInfo and
			// DoUninstall work from that and the directory.
			installProduct.ProductIdShape = uninsatllProductShape;

			Config.DeleteInstalledProductInfo(installTargetDir, installProduct);

			Config.DeleteInstallerData(installTargetDir, uninsatllProductShape);

			Install.DoUninstall(installProduct);

			return true;
		}

		public static void AllUninstall()
		{
			// Visits every enum value, so As option products are removed by their own iteration
			// rather than through the As check in Uninstall.
			foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
			{
				DeleteProductInfo(shape);
			}

			//全CPU製品がインストールされていない状態なので共通部分を削除
			if (!Install.InstalledVELVIRIOProductExists())
			{
				Config.UnregInstallerDir();
			}
		}
	}
}
