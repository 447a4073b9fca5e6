/*
 * Runs the new-install wizard as a chain of modal pages, giving up as soon as the server reports
 * maintenance or any page returns false. The license list filled in by the license-check page
 * drives everything after it. It decides whether the install-type page is shown to pick the mode,
 * and it is passed to the product pages. Debug mode is re-read after each page. In trial mode, one
 * shared time-check page instance is re-wired by InitTrialInstallTimeCheckPage each time an update
 * or repair page moves forward.
 */
using System;
using System.Collections.Generic;
using InsMan.InsPage;
using InsMan.Cmn;

namespace InsMan.Flow
{
	public static class Installer
	{
		/// <summary>
		/// Evaluated once at type initialization, so the instance exists only if trial mode was
		/// already set by then; otherwise it stays null and InitTrialInstallTimeCheckPage does
		/// nothing.
		/// </summary>
		private static InstallTimeCheck TrialInstallTimeCheckPage = Trial.TrialMode ? new InsPage.InstallTimeCheck() : null;

		/// <summary>
		/// Returns true at the first shape, in enum declaration order, that both has a matching
		/// license in the list and is installed locally; the Non and VelvirioInfo shapes are never
		/// checked.
		/// </summary>
		private static bool IsInstalledVELVIRIOProduct(List<LiInfo> licenseList)
		{
			Log.InstallStep("インストール済みプロジェクトの確認", false);
			foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
			{
				if (shape == ProductShape.Non) continue;
				if (shape == ProductShape.VelvirioInfo) continue;

				// Licenses are matched by mapping the shape to the server's product id through
				// Config.WebLiProductShape, not by comparing shapes directly.
				if (licenseList.Exists(info => info.ProductId == Config.WebLiProductShape(shape)))
				{
					//HasProduct
					if (Cmn.Install.IsInstalled(shape))
					{
						Log.InstallStep("インストール済みプロジェクト有り：インストールタイプ選択へ", false);
						return true;
					}
				}
			}
			Log.InstallStep("インストール済みプロジェクト無し：新規インストールへ", false);
			return false;
		}

		/// <summary>
		/// Returns true only when the server reports installStop and debug mode is still off after
		/// the message is closed. A failed download (null) counts as no maintenance.
		/// </summary>
		public static bool ServerMaintenanceCheck()
		{
			//メンテナンス中チェック
			if (Config.DebugMode) return false;

			MaintenanceInfo maintenanceInfo = Cmn.Install.DonwloadMaintenanceInfo();
			if (maintenanceInfo == null) return false;

			if (!maintenanceInfo.installStop) return false;

			MessageBox.Show(maintenanceInfo.stopMsg);

			// Re-read after the message is dismissed, so debug mode enabled by that point still
			// lets the install go on.
			Config.CheckDebugMode();
			if (Config.DebugMode) return false;

			Log.InstallStep("サーバーメンテナンス中の情報を取得したため中断", false);
			return true;
		}


		/// <summary>
		/// Returns false on maintenance or a cancelled page, and true once the final product page
		/// has been shown, whatever that page returns.
		/// </summary>
		public static bool Install(EmbeddedData embeddedData)
		{
			Log.InstallStep("新規インストールの開始", false);

			Config.CheckDebugMode();
			if (ServerMaintenanceCheck())
				return false;


			if (!Cmn.Install.ShowPage(new InsPage.StartNotes(), 480, 600))
				return false;

			//デバッグモード確認
			Config.CheckDebugMode();


			InsPage.LicenceCheck licenceCheckPage = new InsPage.LicenceCheck();
			licenceCheckPage.EmbeddedAccountInfo = embeddedData;
			if (!Cmn.Install.ShowPage(licenceCheckPage, 480, 600))
				return false;


			//デバッグモード確認
			Config.CheckDebugMode();

			if (!Cmn.Install.ShowPage(new InsPage.Agreement(), 480, 600))
				return false;

			//デバッグモード確認
			Config.CheckDebugMode();

			InstallMode mode = InstallMode.New;
			// Uses the license list the license-check page collected before it closed; mode stays
			// New unless an installed product is found.
			if (IsInstalledVELVIRIOProduct(licenceCheckPage.InstallLicenseInfo))
			{
				InstallType page = new InstallType();
				page.InstallLicenseInfo = licenceCheckPage.InstallLicenseInfo;
				if (!Cmn.Install.ShowPage(page, 480, 600))
					return false;
				mode = page.Mode;
				//デバッグモード確認
				Config.CheckDebugMode();
			}


			if (Trial.TrialMode)
			{
				TrialInstall(mode, licenceCheckPage.InstallLicenseInfo);
			}
			else
			{
				Cmn.Install.ShowPage(new InsPage.VelvirioProductList() { Mode = mode, InstallLicenseInfo = licenceCheckPage.InstallLicenseInfo }, 480, 600);
			}

			//ログ送信対応
			Log.WaitPostEnd();
			return true;
		}

		/// <summary>
		/// New goes straight to the product list. Update and Repair show a page whose forward
		/// navigation wires up and opens the shared time-check page. If no installed license
		/// matches the trial product, Update shows nothing.
		/// </summary>
		private static void TrialInstall(InstallMode mode,List<LiInfo> liInfoList)
		{
			switch (mode)
			{
				case InstallMode.New:
					//新規2へ
					Cmn.Install.ShowPage(new InsPage.VelvirioProductList() { Mode = mode, InstallLicenseInfo = liInfoList }, 480, 600);
					break;

				case InstallMode.Update:
					//プログラム/データ更新2へ
					LiInfo installLicenseInfo = Config.GetInstalledLicense(Trial.TrialProduct, liInfoList);
					if (installLicenseInfo != null)
					{
						var selectPage = new InsPage.SelectProduct();

						selectPage.Mode = InstallMode.Update;
						selectPage.InstallProductShape = Trial.TrialProduct;
						selectPage.InstallLicenseInfo = installLicenseInfo;
						selectPage.OptionType = Config.LoadOptionType(Trial.TrialProduct);

						selectPage.OnNextPageNavigated += () =>
						{
							InitTrialInstallTimeCheckPage(selectPage, selectPage.InstallProductList, mode);
							selectPage.NavigationService.Navigate(TrialInstallTimeCheckPage);
						};

						Cmn.Install.ShowPage(selectPage, 480, 600);
					}
					break;

				case InstallMode.Repair:
					//リペア2へ
					var repairPage = new RepairType();
					// Input is disabled while the repair list is built asynchronously. Navigation
					// happens only when the list is non-null, and input is re-enabled in both
					// cases.
					repairPage.OnNextPageNavigated += async () =>
					{
						repairPage.EnableInputCtrl(false);
						List<InstallProduct> installProductList = await InstallPage.MakeRepairProductDataList(Trial.TrialProduct, liInfoList, repairPage.Mode);
						if (installProductList != null)
						{
							InitTrialInstallTimeCheckPage(repairPage, installProductList, mode);
							repairPage.NavigationService.Navigate(TrialInstallTimeCheckPage);
						}

						repairPage.EnableInputCtrl(true);
					};

					Cmn.Install.ShowPage(repairPage, 480, 600);
					break;
			}
		}

		/// <summary>
		/// The page instance is shared across calls, so InitEvent runs before new handlers are
		/// attached. Moving forward downloads data for the trial product alone, with no options.
		/// Closing calls the parent page's OnOk.
		/// </summary>
		public static void InitTrialInstallTimeCheckPage(InstallPage parentPage, List<InstallProduct> installProductList, InstallMode mode)
		{
			if (TrialInstallTimeCheckPage == null) return;

			List<ProductShape> productShapeList = new List<ProductShape>() { Trial.TrialProduct };

			TrialInstallTimeCheckPage.InitEvent();
			TrialInstallTimeCheckPage.installProductShapeList = productShapeList;
			TrialInstallTimeCheckPage.installProductList = installProductList;
			TrialInstallTimeCheckPage.OnNextPageNavigated += async () =>
			{
				await TrialInstallTimeCheckPage.DownloadDataTaskAsync(productShapeList, installProductList, null, mode, null, OptionInstall.Non);
			};

			TrialInstallTimeCheckPage.OnClosePageNavigated += () =>
			{
				parentPage.OnOk();
			};
		}
	}
}
