/*
 * Runs program updates for an installed product through the Update page. Update opens that page
 * with a caller process id. AutoUpdate first works out what to install. It finds the install
 * directory, loads the stored login, and fetches that account's licenses. It downloads the update
 * config for the installed files, strips data the license does not cover or that is already
 * installed, and asks the user to confirm a version summary. Only then does it open the page with
 * that list. Each failed step shows a message and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using InsMan.InsPage;
using InsMan.Cmn;

namespace InsMan.Flow
{
	public static class Updater
	{
		public static bool Update(ProductShape productShape, int update_ProcessId)
		{
			Log.InitUserInfo(LogType.Update);

			string installerVer = Config.GetInstallerVer();
			Log.InstallStep(String.Format("{0}起動時の差分更新の開始(管理者権限付実行)：インストーラー本体のバージョン：{1}", Config.ProductName(productShape), installerVer), false);

			// The process id is handed to the page and not used here; the result is simply whether
			// the page returned true.
			if (!Install.ShowPage(new InsPage.Update() { UpdateProductShape = productShape, UpdateModlueProcessId = update_ProcessId }, 480, 600)) return false;
			return true;
		}

		/// <summary>
		/// Falls back from As to Nenpinavi when As has no recorded directory. In that case
		/// productShape is changed through ref, so the caller looks up licenses and data for
		/// Nenpinavi from then on.
		/// </summary>
		private static bool GetInstallPath(out string installPath, ref ProductShape productShape)
		{
			if (Config.ReadInstallTargetDir(out installPath, productShape))
			{
				return true;
			}
			else if (productShape == ProductShape.As)
			{
				if (Config.ReadInstallTargetDir(out installPath, ProductShape.Nenpinavi))
				{
					//	プロダクト情報を引き継ぐ
					productShape = ProductShape.Nenpinavi;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns null both when the license fetch fails and when no license maps to the shape.
		/// </summary>
		private static LiInfo GetLicenseInfo(ProductShape productShape, string id, string pass)
		{
			List<LiInfo> liInfoList = WebLi.GetAllInfo(id, pass);
			if (liInfoList == null) return null;

			return liInfoList.Find(li => li.ProductId == Config.WebLiProductShape(productShape));
		}

		/// <summary>
		/// Builds the version text for the confirmation prompt from the main program data. With
		/// installed 2.1 and update entries sorted to end at 2.3, it gives "Ver2.1 → 2.3（基本）". With
		/// no main-program update, it gives "Ver2.1 → 2.1（データ）". It returns empty when the
		/// installed or update data is missing.
		/// </summary>
		private static string MakeUpdateVerInfo(List<InstallProduct> installedProductList, List<InstallProduct> updateProductList, ProductShape productShape)
		{
			DataShape mainProductData = Config.GetMainProgramDataShape(productShape);

			//現在インストール済みのファイルを取得
			InstallProduct currentAsProgram = installedProductList.Find(p => p.DataIdShape == mainProductData);
			if (currentAsProgram == null) return string.Empty;

			Data currentAsData = currentAsProgram.dataList.FirstOrDefault();
			if (currentAsData == null) return string.Empty;

			InstallProduct updateAsProgramProduct = updateProductList.Find(p => p.DataIdShape == mainProductData);
			if (updateAsProgramProduct == null) return string.Format("Ver{0} → {0}（データ）", currentAsData.installVer);
			if (updateAsProgramProduct.dataList == null) return string.Empty;

			// Sorts the update list's data in place, so the order is also what the Update page
			// later receives; the last entry is taken as the target version.
			updateAsProgramProduct.dataList.Sort(Config.SortData());
			Data lastUpdateAsData = updateAsProgramProduct.dataList.LastOrDefault();

			if (lastUpdateAsData == null) return string.Empty;

			return string.Format("Ver{0} → {1}（基本）", currentAsData.installVer, lastUpdateAsData.installVer);
		}

		/// <summary>
		/// installLicenseInfo must not be null, since its LicenseId is read for every product;
		/// AutoUpdate checks this before calling. It returns true only if at least one product
		/// still has data after filtering, and only then is updateVerInfo filled.
		/// </summary>
		private static bool GetUpdateProductList(out List<InstallProduct> updateProductList, out string updateVerInfo, string updateRootDir, ProductShape productShape, LiInfo installLicenseInfo)
		{
			updateVerInfo = string.Empty;

			List<InstallProduct> currentInstalledProductList;
			updateProductList = null;

			//現在インストール済みのファイルを取得
			Config.LoadInstalledProductInfo(out currentInstalledProductList, updateRootDir, productShape, true);

			InstallProductConfig installProductConfig = new InstallProductConfig();

			//サーバーからコンフィグファイルをダウンロード
			string jsonData = installProductConfig.DonwloadUpdateConfig(currentInstalledProductList);
			if (String.IsNullOrEmpty(jsonData)) return false;

			List<InstallProduct> productList = Json.ToInstallProductList(jsonData);
			if (productList == null) return false;

			for (int i = 0; i < productList.Count(); i++)
			{
				InstallProduct product = productList[i];

				// Each product is stamped with the local install directory and the possibly
				// substituted shape, so the Update page installs into the existing location.
				product.installTargetDir = updateRootDir;
				product.ProductIdShape = productShape;

				List<Data> dataList = product.dataList;

				//今のライセンスに不要な情報を消去
				Config.RemoveNonLicenseData(ref dataList, installLicenseInfo, product.DataIdShape);
				//インストール済みデータを消去
				Config.RemoveInstalledData(ref dataList, product.DataIdShape, currentInstalledProductList);

				product.dataList = dataList;

				//ライセンスサーバーに送る
				product.licenseId = installLicenseInfo.LicenseId;
			}

			updateProductList = productList;

			//アップデートデータが無いものを除外
			updateProductList.RemoveAll(product => product.dataList == null || product.dataList.Count <= 0);
			if (0 < updateProductList.Count())
			{
				updateVerInfo = MakeUpdateVerInfo(currentInstalledProductList, updateProductList, productShape);
				return true;
			}

			return false;
		}

		//自動更新ツールとして呼び出される場合
		public static bool AutoUpdate(ProductShape productShape)
		{
			Log.InitUserInfo(LogType.AutoUpdate);

			string installerVer = Config.GetInstallerVer();
			Log.InstallStep(String.Format("自動更新ツールの開始：インストーラー本体のバージョン：{0}", installerVer), false);

			string installPath;

			//	インストール先を取得
			//	インストールされて無かったら失敗終了
			if (!GetInstallPath(out installPath, ref productShape))
			{
				Cmn.MessageBox.Show("A'sがインストールされていないため、プログラム更新は実行できません。通常通りのA'sの新規インストールを行ってください。");
				return false;
			}

			//	アカウント情報を取得
			string id;
			string pass;
			string installer_ver;
			if (!WebLi.LoadLoginUserInfo(out id, out pass, out installer_ver))
			{
				Cmn.MessageBox.Show(Config.ProductName(productShape) + "はインストールされていますが、ログイン情報が記録されていません。サポート部門にお問い合わせください");
				return false;
			}

			//	現在インストールされているライセンス情報を取得
			List<LiInfo> liInfoList = WebLi.GetAllInfo(id, pass);

			if (liInfoList == null)
			{
				Cmn.MessageBox.Show("ネットが切断されている等の理由により、サーバーに接続できません。環境を確認してから、再度起動してください。");
				return false;
			}

			//インストールされているライセンスのライセンス情報が
			//取得できなかったら失敗終了
			LiInfo installedLicenseInfo = liInfoList.Find(li => li.ProductId == Config.WebLiProductShape(productShape));


			if (installedLicenseInfo == null)
			{
				Cmn.MessageBox.Show(Config.ProductName(productShape) + "はインストールされていますが、ログイン情報が記録されていません。サポート部門にお問い合わせください。");
				return false;
			}

			//*********************
			//アップデートプロダクトリスト取得
			//*********************

			List<InstallProduct> updateProductList;
			string updateVerInfo;
			// A false result covers both a failed config download and nothing left to update, and
			// both show the up-to-date message.
			bool actUpdate = GetUpdateProductList(out updateProductList, out updateVerInfo, installPath, productShape, installedLicenseInfo);

			//アップデートデータが一つも無いなら失敗終了＝＞更新が必要なデータが無い
			if (!actUpdate)
			{
				System.Windows.MessageBox.Show(String.Format("現在利用できる最新プログラム・データがインストールされています。プログラム更新の必要はありません。", Config.ProductName(productShape)),
					Config.ProductName(productShape), MessageBoxButton.OK, MessageBoxImage.Information);
				return false;
			}

			MessageBoxResult msgRet = System.Windows.MessageBox.Show(String.Format("{0} {1}にプログラムを更新します", Config.ProductName(productShape), updateVerInfo),
				Config.ProductName(productShape), MessageBoxButton.OKCancel, MessageBoxImage.Information);

			// Only Cancel stops; any other result from the OK/Cancel box goes on to the update.
			switch (msgRet)
			{
				case MessageBoxResult.Cancel:
					return false;

				default:
					break;
			}

			//GO：アップデート
			if (!Install.ShowPage(new InsPage.Update() { UpdateProductShape = productShape, AutoUpdateInfoList = updateProductList }, 480, 600)) return false;
			return true;
		}
	}
}
