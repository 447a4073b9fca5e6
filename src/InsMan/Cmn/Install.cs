/*
 * Prepares and carries out product installs for the installer, using static state that all callers
 * share. Server product trees are filtered by license and installed state into flat lists of
 * InstallProduct, and each data archive is then either taken from beside the installer or
 * downloaded into a temp folder. Each archive is installed in this order: run the version's
 * Installation.exe with the Before event, extract the archive into the install dir, run it again
 * with After, keep a copy for uninstall, and delete the temp folder. Step, the stopwatches, the
 * Installation config cache and the list of downloaded modules persist for the whole process, and
 * progress events report which product they belong to. The file also holds helpers for uninstall
 * registration, free-space checks, same-path checks and copying AD-1 settings.
 */
using Ionic.Zip;
using MahApps.Metro.Controls;
using InsMan.InsPage;
using InsMan.Window;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace InsMan.Cmn
{
	public static class Install
	{
		/// <summary>
		/// Its name is passed as the /Event argument to Installation.exe: Before and After wrap
		/// each extraction, Uninstall is used by DoUninstall, and Non means no event.
		/// </summary>
		private enum InstallEvent
		{
			Non,
			Before,
			After,
			Uninstall
		}

		/// <summary>
		/// Passed as /Type: Update when the archive's remote path has an "Update" folder segment,
		/// otherwise New.
		/// </summary>
		private enum InstallType
		{
			Non,
			New,
			Update
		}

		/// <summary>
		/// Download progress from the WebClient, with the InstallProduct attached so that listeners
		/// know which product is downloading.
		/// </summary>
		public delegate void ProgressChangedHandler(object sender, DownloadProgressChangedEventArgs e, InstallProduct info);

		/// <summary>
		/// Extraction progress with the current and maximum counts from Zip, plus the product being
		/// extracted.
		/// </summary>
		public delegate void ExtractProgressChangedHandler(object sender, ExtractProgressEventArgs e, int nowCount, int maxCount, InstallProduct info);

		
		
		/// <summary>
		/// Progress counter shared by all install steps. It goes up once for each data path
		/// visited, once more for each archive extracted, and once for each AD-1 directory copy.
		/// Nothing here resets it.
		/// </summary>
		public static int Step { get; set; } = 0;

		
		/// <summary>
		/// Starts with an empty delegate, so raising the event needs no null check even when
		/// nothing is subscribed.
		/// </summary>
		public static event ProgressChangedHandler OnDownloadProgressChanged = delegate { };

		
		public static event ExtractProgressChangedHandler OnExtractProgressChanged = delegate { };
		
		
		/// <summary>
		/// Each Start and Stop pair adds to the same elapsed time, and nothing here resets it, so
		/// the logged extract time is cumulative across archives.
		/// </summary>
		public static Stopwatch ExtractTimeCheck { get; set; } = new Stopwatch();
		
		
		public static Stopwatch DownloadTimeCheck { get; set; } = new Stopwatch();
		
		
		public static Stopwatch CopyTimeCheck { get; set; } = new Stopwatch();
		
		
		public static Stopwatch InstallTimeCheck { get; set; } = new Stopwatch();

		
		/// <summary>
		/// Cache of Installation configs keyed by the exact JSON post body, so each product id and
		/// version pair is asked of the server once per process; failed requests are not stored.
		/// </summary>
		private static Dictionary<string, InstallationConfig> InstallationConfigDic { get; set; } = new Dictionary<string, InstallationConfig>();
		
		
		/// <summary>
		/// Full paths of modules already downloaded and run in this process, compared
		/// case-insensitively, so a module shared by several data entries is fetched and started
		/// only once.
		/// </summary>
		private static List<string> DownloadedInstallationList { get; set; } = new List<string>();
		
		
		private const string installationModuleName = "Installation.exe";

		
		private const string updateDataCheckModulename = "cpuupdateinstallData.txt";
		
		
		/// <summary>
		/// Folder created under the install dir to hold downloaded archives; DeleteTempData removes
		/// it after each extraction.
		/// </summary>
		private const string tmpDirName = "installtemp";
		/// <summary>
		/// The colons are escaped because the TimeSpan custom format needs literal separators; "hh"
		/// is the hours part only, so 26 hours shows as "02:00:00".
		/// </summary>
		public static string ExtractTimeToString()
		{
			return ExtractTimeCheck.Elapsed.ToString("hh\\:mm\\:ss");
		}

		
		public static string DownloadTimeToString()
		{
			return DownloadTimeCheck.Elapsed.ToString("hh\\:mm\\:ss");
		}

		
		public static string CopyTimeToString()
		{
			return CopyTimeCheck.Elapsed.ToString("hh\\:mm\\:ss");
		}

		
		public static string InstallTimeToString()
		{
			return InstallTimeCheck.Elapsed.ToString("hh\\:mm\\:ss");
		}

		
		public static string MakeTitleText()
		{
			if (Trial.TrialMode)
			{
				return string.Format("インストーラー Ver {0} 体験版", Config.GetInstallerVer());
			}
			return string.Format("インストーラー Ver {0}", Config.GetInstallerVer());
		}

		
		/// <summary>
		/// Shows the page in a modal NaviWindow and returns true only when the page raises close.
		/// Shutdown and a null result both give false. The hidden event only hides the window;
		/// ShowDialog keeps blocking until a DialogResult is set.
		/// </summary>
		public static bool ShowPage(InstallPage page, int windowHeight = 480, int windowWidth = 600)
		{
			NaviWindow window = new NaviWindow();
			page.ShowsNavigationUI = false;
			page.OnClosePageNavigated+=delegate
			{
				window.DialogResult = true;
			};
			page.OnShutdownNavigated+=delegate
			{
				window.DialogResult = false;
			};
			page.OnPageChanged+=delegate
			{
				window.Title = MakeTitleText();
			};
			page.OnHiddenPageNavigated+=delegate
			{
				window.Visibility = Visibility.Hidden;
			};
			window.Title = MakeTitleText();
			window.ShowTitleBar = false;
			window.TitleCharacterCasing = CharacterCasing.Normal;
			window.BorderThickness = new Thickness(1.0);
			window.BorderBrush = Brushes.LightSlateGray;
			window.ShowMinButton = false;
			window.ShowMaxRestoreButton = false;
			window.Height = windowHeight;
			window.Width = windowWidth;
			window.WindowTransitionsEnabled = false;
			window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			window.Navigate(page);
			return window.ShowDialog() ?? false;
		}

		
		/// <summary>
		/// Builds one flat install list for the chosen shapes, awaiting each server config in turn.
		/// Each shape's target is its default path. Reform or MyHomePalette installed as an option
		/// goes into As's recorded folder when As is installed. Shapes with no matching license add
		/// nothing.
		/// </summary>
		public static async Task<List<InstallProduct>> DownlaodAllInstallProductList(List<ProductShape> installProductShapeList, List<LiInfo> installLicenseList, string installRootDir, OptionInstall optionType)
		{
			List<InstallProduct> installProductList = new List<InstallProduct>();
			foreach (ProductShape installShape in installProductShapeList)
			{
				string targetPath = Config.GetDefaultInstallPath(installShape, installRootDir, true);
				string optionDir;
				if (installShape == ProductShape.Reform || installShape == ProductShape.MyHomePalette)
				{
					if (optionType == OptionInstall.AsOption && IsInstalled(ProductShape.As) && Config.ReadInstallTargetDir(out optionDir, ProductShape.As))
					{
						targetPath = optionDir;
					}
				}
				InstallProductConfig webProductConfig = new InstallProductConfig();
				InstallProduct downloadProduct = await webProductConfig.DownloadInstallConfigTaskAsync(((int)installShape));
				// Licenses are matched through Config.WebLiProductShape, not by the shape value
				// itself; Find returns the first match.
				LiInfo licenseInfo = installLicenseList.Find((LiInfo li) => li.ProductId == Config.WebLiProductShape(installShape));
				if (licenseInfo != null)
				{
					Log.InstallStep(string.Format("{0}へ{1}をライセンスID「{2}」の設定で簡単インストールを選択", targetPath, Config.ProductName(installShape), licenseInfo.LicenseId), false);
					GetInstallProductDataList(ref installProductList, downloadProduct, licenseInfo, targetPath, optionType);
				}
			}
			return installProductList;
		}

		
		/// <summary>
		/// Null or empty counts as missing instead of being passed to Directory.Exists.
		/// </summary>
		private static bool IsExistInstallDir(string checkInstallDirPath)
		{
			if (string.IsNullOrEmpty(checkInstallDirPath))
			{
				return false;
			}
			return Directory.Exists(checkInstallDirPath);
		}

		
		/// <summary>
		/// A data entry can serve as a full install when any of its paths has a positive
		/// fullFileSize; a null path list means it cannot.
		/// </summary>
		private static bool IsFullInstallData(Data data)
		{
			if ((data.dataPath == null))
			{
				return false;
			}
			return data.dataPath.Exists((DataPath d) => (0.0 < d.fullFileSize) ? true : false);
		}

		
		/// <summary>
		/// Sorts the list, then takes the last entry that can be installed in full and switches all
		/// of its paths to the full remote path, local path and size. It then removes every entry
		/// for which Config.IsNewVer(fullVersion, entryVersion) holds. When no entry is
		/// full-capable, the list is only sorted.
		/// </summary>
		public static void AdjustFullInstallFile(ref List<Data> dataList)
		{
			Config.SortDataList(ref dataList);
			Data fullInstallData = dataList.FindLast((Data d) => IsFullInstallData(d) ? true : false);
			if (fullInstallData == null)
			{
				return;
			}
			foreach (DataPath item in fullInstallData.dataPath)
			{
				item.fileSize = item.fullFileSize;
				item.localPath = item.fullLocalPath;
				item.remotePath = item.fullRemotePath;
			}
			dataList.RemoveAll((Data d) => Config.IsNewVer(fullInstallData.installVer, d.installVer));
		}

		
		/// <summary>
		/// Walks the tree recursively and keeps only children that are not marked as skipped for
		/// AsOption. A child whose children became an empty list after filtering is dropped, while
		/// one with null children is kept. A null product is ignored.
		/// </summary>
		public static void RemoveSkipInstallData(ref InstallProduct product)
		{
			if (product == null)
			{
				return;
			}
			if ((product.children != null))
			{
				List<InstallProduct> newChildren = new List<InstallProduct>();
				for (int i = 0; i < product.children.Count(); i++)
				{
					InstallProduct child = product.children[i];
					if (!Config.IsSkipInstallData(child.DataIdShape, OptionInstall.AsOption))
					{
						RemoveSkipInstallData(ref child);
						if ((child.children == null || child.children.Count() != 0))
						{
							newChildren.Add(child);
						}
					}
				}
				product.children = newChildren;
			}
		}

		
		/// <summary>
		/// Flattens a product tree into productList for repair, keeping data that is both licensed
		/// and already installed. A node is added only if data remains after filtering, and its
		/// children are always visited, even when the node itself adds nothing. The node is updated
		/// in place with the license and product shape.
		/// </summary>
		public static void GetRepairProductDataList(ref List<InstallProduct> productList, InstallProduct checkProduct, LiInfo installLicense, List<InstallProduct> installedProductList)
		{
			if ((checkProduct.dataList != null))
			{
				List<Data> newDataList = checkProduct.dataList;
				Config.RemoveNonLicenseData(ref newDataList, installLicense, checkProduct.DataIdShape);
				Config.RemoveNonInstalledData(ref newDataList, installedProductList, checkProduct.DataIdShape);
				AdjustFullInstallFile(ref newDataList);
				checkProduct.dataList = newDataList;
				checkProduct.licenseId = installLicense.LicenseId;
				checkProduct.ProductIdShape = Config.GetProductShape(installLicense.ProductId);
				if (0 < checkProduct.dataList.Count())
				{
					productList.Add(checkProduct);
				}
			}
			if ((checkProduct.children != null))
			{
				foreach (InstallProduct child in checkProduct.children)
				{
					GetRepairProductDataList(ref productList, child, installLicense, installedProductList);
				}
			}
		}

		
		/// <summary>
		/// Flattens the tree for a new install. A node's data is used only when
		/// Config.DefaultInstalledData accepts it for this license and option type. Its licensed
		/// data is then reduced to a full-install base plus later entries, and the node is stamped
		/// with the license, product shape and target dir. Children are visited whether or not
		/// their parent qualified.
		/// </summary>
		public static void GetInstallProductDataList(ref List<InstallProduct> productList, InstallProduct checkProduct, LiInfo installLicense, string installTargetDir, OptionInstall optionType)
		{
			if ((checkProduct == null))
			{
				return;
			}
			if (Config.DefaultInstalledData(checkProduct, installLicense, optionType) && (checkProduct.dataList != null))
			{
				List<Data> newDataList = checkProduct.dataList;
				Config.RemoveNonLicenseData(ref newDataList, installLicense, checkProduct.DataIdShape);
				AdjustFullInstallFile(ref newDataList);
				checkProduct.dataList = newDataList;
				checkProduct.licenseId = installLicense.LicenseId;
				checkProduct.ProductIdShape = Config.GetProductShape(installLicense.ProductId);
				checkProduct.installTargetDir = installTargetDir;
				if (0 < checkProduct.dataList.Count())
				{
					productList.Add(checkProduct);
				}
			}
			if ((checkProduct.children != null))
			{
				foreach (InstallProduct child in checkProduct.children)
				{
					GetInstallProductDataList(ref productList, child, installLicense, installTargetDir, optionType);
				}
			}
		}

		
		/// <summary>
		/// Splits the remote path on '/' and looks for a segment equal to "Update", ignoring case.
		/// For example, ".../update/a.zip" matches, but ".../Updates/a.zip" does not.
		/// </summary>
		private static bool IsUpdateDataFile(DataPath dataPath)
		{
			string[] pathList = dataPath.remotePath.Split('/');
			return Array.Exists(pathList, (string dirName) => string.Compare(dirName, "Update", true) == 0 ? true : false);
		}

		
		/// <summary>
		/// For the offline install, finds the local module whose version matches the data version
		/// within the entry for the product's shape; it returns an empty string when either lookup
		/// fails.
		/// </summary>
		private static string GetInstallationModluePath(InstallProduct info, Data data, List<LocalInstallData> localInstallDataList)
		{
			InstallationConfig config;
			LocalInstallData localInstallData = localInstallDataList.Find((LocalInstallData d) => d.shape == info.ProductIdShape);
			if (localInstallData == null)
			{
				return string.Empty;
			}
			config = localInstallData.installationList.Find((InstallationConfig i) => Config.IsSameVer(i.ver, data.installVer));
			if (config == null)
			{
				return string.Empty;
			}
			return config.localPath;
		}

		
		/// <summary>
		/// Offline install. Every archive must already sit under the installer's base folder at its
		/// localPath, and a missing archive ends the whole product with false. Paths with a null
		/// localPath are skipped but still counted in Step. Each archive goes through Before,
		/// extract, After, module backup and temp cleanup, and the first failure stops the rest.
		/// </summary>
		public static async Task<bool> CopyTaskAsync(InstallProduct info, string installDir, List<LocalInstallData> localInstallDataList)
		{
			if ((localInstallDataList == null))
			{
				return false;
			}
			string rootDir = AppDomain.CurrentDomain.BaseDirectory;
			foreach (Data data in info.dataList)
			{
				foreach (DataPath dataPath in data.dataPath)
				{
					Step++;
					if (dataPath.localPath != null)
					{
						string dataFilePath = Path.Combine(rootDir, dataPath.localPath);
						if ((!System.IO.File.Exists(dataFilePath)))
						{
							Log.InstallStep(dataFilePath + "が見つかりません", true);
							return false;
						}
						ExtractTimeCheck.Start();
						Step++;
						Log.ExtractStart(info.ProductIdShape, info.DataIdShape, data.installVer);
						bool isUpdateDataFile = IsUpdateDataFile(dataPath);
						string installationModluePath = GetInstallationModluePath(info, data, localInstallDataList);
						if (string.IsNullOrEmpty(installationModluePath))
						{
							Log.InstallStep(installationModluePath + "が見つかりません", true);
							return false;
						}
						if (!(await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.Before, NetConnectionType.Offline)))
						{
							return false;
						}
						if (!(await ExtractInstallDataToRootTaskAsync(installDir, dataFilePath, info)))
						{
							return false;
						}
						if (!(await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.After, NetConnectionType.Offline)))
						{
							return false;
						}
						// The backup copy is made only after the After event succeeds, so the
						// uninstall module is always one that finished a full install.
						MoveInstallationModule(installationModluePath, info.DataIdShape);
						DeleteTempData(installDir);
						ExtractTimeCheck.Stop();
						Log.ExtractEnd(info.ProductIdShape, info.DataIdShape, data.installVer, ExtractTimeToString());
					}
				}
			}
			return true;
		}

		
		/// <summary>
		/// Fetches, or finds locally, the Installation module for each data entry with paths before
		/// any extraction starts. Any module downloaded here is also started once. A product with
		/// no data list passes, and any exception is logged and returns false.
		/// </summary>
		public static async Task<bool> DownloadAndCheckSecurityInstallation(InstallProduct installProduct)
		{
			try
			{
				if ((installProduct.dataList == null))
				{
					return true;
				}
				foreach (Data data in installProduct.dataList)
				{
					if (data.dataPath != null && data.dataPath.Count > 0)
					{
						if(string.IsNullOrEmpty(await DownloadInstallationTaskAsync(installProduct, data)))
						{
							return false;
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.InstallStep(string.Format("Installationのダウンロード失敗:{0}", ex.Message), true);
				return false;
			}
		}

		
		/// <summary>
		/// Online install. An archive that exists under the base folder is used as it is; otherwise
		/// it is downloaded into the temp folder first. If the download finishes but leaves no
		/// file, the check below sees no file, and that archive is skipped without failing.
		/// </summary>
		public static async Task<bool> DownloadAndCopyTaskAsync(InstallProduct info, string installDir)
		{
			string rootDir = AppDomain.CurrentDomain.BaseDirectory;
			foreach (Data data in info.dataList)
			{
				foreach (DataPath dataPath in data.dataPath)
				{
					Step++;
					if (dataPath.localPath != null)
					{
						string dataFilePath = Path.Combine(rootDir, dataPath.localPath);
						if (!System.IO.File.Exists(dataFilePath))
						{
							string downloadDataDir = Path.Combine(installDir, tmpDirName);
							string downloadDataFileName = Path.GetFileName(dataPath.remotePath);
							string downloadDataFilePath = Path.Combine(downloadDataDir, downloadDataFileName);
							File.CreateDir(downloadDataDir);
							WebClientProxy webClient = new WebClientProxy();
							// Forwards each WebClient progress event with this product attached,
							// through the shared static event.
							webClient.DownloadProgressChanged+=delegate(object s, DownloadProgressChangedEventArgs e)
							{
								OnDownloadProgressChanged(s, e, info);
							};
							DownloadTimeCheck.Start();
							Log.DownloadStart(info.ProductIdShape, info.DataIdShape, data.installVer);
							try
							{
								await webClient.DownloadFileTaskAsync(dataPath.remotePath, downloadDataFilePath);
							}
							catch (WebException ex)
							{
								Log.InstallStep(dataPath.remotePath + "のアクセス失敗：" + ex.Message, true);
								return false;
							}
							finally
							{
								webClient.Dispose();
							}
							DownloadTimeCheck.Stop();
							Log.DownloadEnd(info.ProductIdShape, info.DataIdShape, data.installVer, DownloadTimeToString());
							if (System.IO.File.Exists(downloadDataFilePath))
							{
								dataFilePath = downloadDataFilePath;
							}
						}
						if (System.IO.File.Exists(dataFilePath))
						{
							ExtractTimeCheck.Start();
							Step++;
							Log.ExtractStart(info.ProductIdShape, info.DataIdShape, data.installVer);
							bool isUpdateDataFile = IsUpdateDataFile(dataPath);
							// An empty module path is not checked here; the next call logs it as a
							// download failure and returns false.
							string installationModluePath = await DownloadInstallationTaskAsync(info, data);
							if (!(await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.Before, NetConnectionType.Online)))
							{
								return false;
							}
							if (!(await ExtractInstallDataToRootTaskAsync(installDir, dataFilePath, info)))
							{
								return false;
							}
							if (!(await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.After, NetConnectionType.Online)))
							{
								return false;
							}
							MoveInstallationModule(installationModluePath, info.DataIdShape);
							// Removes the whole temp folder, including the archive just
							// downloaded, so each archive is downloaded into a fresh folder.
							DeleteTempData(installDir);
							ExtractTimeCheck.Stop();
							Log.ExtractEnd(info.ProductIdShape, info.DataIdShape, data.installVer, ExtractTimeToString());
						}
					}
				}
			}
			return true;
		}

		
		/// <summary>
		/// Builds the Installation.exe command line in a fixed order: /Event, /Type, /Id (the main
		/// data shape, converted for trial mode), /Name in quotes, /Ver, /Path, /LogKey and
		/// /NetType as a number. With no data, /Ver is empty, so the text runs "/Ver  /Path ...".
		/// </summary>
		private static string MakeProductArguments(string logKey, InstallProduct product, Data data = null, InstallEvent installEvent = InstallEvent.Non, InstallType installType = InstallType.Non, NetConnectionType netType = NetConnectionType.Online)
		{
			string installEventString = Enum.GetName(typeof(InstallEvent), installEvent);
			string installTypeString = Enum.GetName(typeof(InstallType), installType);
			DataShape dataShape = Config.GetMainDataShape(product);
			Trial.ConvTrialDataShape(ref dataShape);
			ProductShape productShape = product.ProductIdShape;
			string pureVersion = (data == null) ? string.Empty : data.installVer;
			string pureProductName = Config.ProductName(productShape);
			return string.Format("/Event {0} /Type {1} /Id {2} /Name \"{3}\" /Ver {4} /Path {5} /LogKey {6} /NetType {7}", installEventString, installTypeString, (int)dataShape, pureProductName, pureVersion, product.installTargetDir, logKey, (int)netType);
		}


		
		/// <summary>
		/// Sorts data lists by Config.SortData from the leaves up; nodes with null children or a
		/// null data list are left as they are.
		/// </summary>
		public static void SortInstallVer(ref InstallProduct product)
		{
			if ((product.children != null))
			{
				for (int i = 0; i < product.children.Count(); i++)
				{
					InstallProduct child = product.children[i];
					SortInstallVer(ref child);
					product.children[i] = child;
				}
			}
			if ((product.dataList == null))
			{
				return;
			}
			product.dataList.Sort(Config.SortData());
		}


		
		/// <summary>
		/// Creates a new tree that mirrors the downloaded one, with each node's data filtered by
		/// license, with already installed data removed, and reduced to a full-install base.
		/// defaultChecked comes from Config.DefaultInstalledData only when installedProductList is
		/// null; otherwise it is false.
		/// </summary>
		public static void GetProductList(out InstallProduct installPrduct, InstallProduct downloadProduct, LiInfo installLicenseInfo, List<InstallProduct> installedProductList, OptionInstall optionType)
		{
			installPrduct = new InstallProduct
			{
				licenseId = installLicenseInfo.LicenseId,
				text = downloadProduct.text,
				dataId = downloadProduct.dataId,
				comment = downloadProduct.comment,
				expanded = downloadProduct.expanded,
				need = downloadProduct.need,
				defaultChecked = (installedProductList == null) ? Config.DefaultInstalledData(downloadProduct, installLicenseInfo, optionType) : false,
				ProductIdShape = Config.GetProductShape(installLicenseInfo.ProductId)
			};
			if (downloadProduct.dataList != null)
			{
				// Filters a new list so that the downloaded product's own data list is left
				// unchanged.
				List<Data> newDataList = new List<Data>(downloadProduct.dataList);
				Config.RemoveNonLicenseData(ref newDataList, installLicenseInfo, downloadProduct.DataIdShape);
				Config.RemoveInstalledData(ref newDataList, downloadProduct.DataIdShape, installedProductList);
				AdjustFullInstallFile(ref newDataList);
				installPrduct.dataList = newDataList;
			}
			if (downloadProduct.children != null)
			{
				installPrduct.children = new List<InstallProduct>();
				for (int i = 0; i < downloadProduct.children.Count(); i++)
				{
					InstallProduct child = downloadProduct.children[i];
					GetProductList(out var newChild, child, installLicenseInfo, installedProductList, optionType);
					installPrduct.children.Add(newChild);
				}
			}
		}

		
		/// <summary>
		/// Returns a task that completes when the process raises Exited. EnableRaisingEvents must
		/// be true for that event to fire. A cancellation callback is registered only when a
		/// non-default token is passed.
		/// </summary>
		public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default(CancellationToken))
		{
			TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
			process.EnableRaisingEvents = true;
			process.Exited+=delegate
			{
				tcs.TrySetResult(null);
			};
			if (cancellationToken != default(CancellationToken))
			{
				cancellationToken.Register(tcs.SetCanceled);
			}
			return tcs.Task;
		}

		
		/// <summary>
		/// Runs the file with no arguments and waits for it to exit. It returns false for an empty
		/// or missing path or when starting fails, and it does not look at the exit code.
		/// </summary>
		public static async Task<bool> CallModule(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return false;
			}
			if ((!System.IO.File.Exists(filePath)))
			{
				return false;
			}
			try
			{
				Process process = new Process
				{
					StartInfo =
					{
						FileName = filePath
					}
				};
				process.Start();
				await process.WaitForExitAsync();
			}
			catch (Exception ex)
			{
				Log.InstallStep(filePath + "のアクセス失敗：" + ex.Message, true);
				return false;
			}
			return true;
		}

		
		/// <summary>
		/// Runs the product's backed-up uninstall module with the Uninstall event and blocks until
		/// it exits. Afterwards, the module's log is collected under the key passed to it. It
		/// returns false when the module is missing or fails to start.
		/// </summary>
		public static bool DoUninstall(InstallProduct info)
		{
			string installAppDataPath = UninstallModulePath(info.ProductIdShape);
			if (!System.IO.File.Exists(installAppDataPath))
			{
				return false;
			}
			string logKey = InstallLog.MakeUniqKey();
			try
			{
				Process process = new Process
				{
					StartInfo =
					{
						Arguments = MakeProductArguments(logKey, info, null, InstallEvent.Uninstall),
						FileName = installAppDataPath
					}
				};
				process.Start();
				process.WaitForExit();
			}
			catch (Exception ex)
			{
				Log.InstallStep(installAppDataPath + "実行失敗：" + ex.Message, true);
				return false;
			}
			Log.InstallationStep(logKey);
			return true;
		}

		
		/// <summary>
		/// Builds the download path as &lt;product app data&gt;/&lt;install
		/// version&gt;/Installation.exe and creates both folders on the way.
		/// </summary>
		private static string MakeInstallationFilePath(InstallProduct info, Data data)
		{
			string dir = Config.InstalledAppDataPath(info.ProductIdShape);
			File.CreateDir(dir);
			string dirVer = Path.Combine(dir, data.installVer);
			File.CreateDir(dirVer);
			return Path.Combine(dirVer, installationModuleName);
		}

		
		/// <summary>
		/// Posts the product id and version as JSON and parses the reply, reusing a cached result
		/// for an identical body. Only WebException is caught, and it turns into null, which is not
		/// cached, so the next call asks again.
		/// </summary>
		public static async Task<InstallationConfig> DownloadInstallationConfig(InstallProduct info, Data data)
		{
			InstallationConfig result;
			Uri uriPath = new Uri(Config.ServerApi(WebAPI.Installation));
			WebClientProxy wc = new WebClientProxy
			{
				Encoding = Encoding.UTF8
			};
			wc.Headers["Content-Type"] = "application/json";
			try
			{
				string text = Json.MakeInstallationPostData(info.productId, data.installVer);
				if (InstallationConfigDic.ContainsKey(text))
				{
					result = InstallationConfigDic[text];
				}
				else
				{
					InstallationConfig retResultData = Json.ToInstallationConfig(await wc.UploadStringTaskAsync(uriPath, "POST", text));
					InstallationConfigDic.Add(text, retResultData);
					result = retResultData;
				}
			}
			catch (WebException ex)
			{
				Log.InstallStep(uriPath + "のアクセス失敗：" + ex.Message, true);
				result = null;
			}
			finally
			{
				wc.Dispose();
			}
			return result;
		}

		
		/// <summary>
		/// Reports success only if the file actually exists once the download completes; a
		/// WebException is logged and gives false.
		/// </summary>
		private static async Task<bool> DownloadInstallationModule(string downloadPath, InstallationConfig config)
		{
			WebClientProxy wc = new WebClientProxy();
			try
			{
				await wc.DownloadFileTaskAsync(config.remotePath, downloadPath);
			}
			catch (WebException ex)
			{
				Log.InstallStep(config.remotePath + "のアクセス失敗：" + ex.Message, true);
				return false;
			}
			finally
			{
				wc.Dispose();
			}
			return System.IO.File.Exists(downloadPath);
		}

		
		/// <summary>
		/// Finds the module in this order: the config's localPath under the installer folder, then
		/// a module already downloaded this run, and otherwise a new download into the version
		/// folder. A newly downloaded module is run once with no arguments and awaited before its
		/// path is returned. Any failure yields an empty string.
		/// </summary>
		private static async Task<string> DownloadInstallationTaskAsync(InstallProduct info, Data data)
		{
			string filePath;
			InstallationConfig config = await DownloadInstallationConfig(info, data);
			if ((config == null))
			{
				filePath = string.Empty;
			}
			else
			{
				string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config.localPath);
				if (System.IO.File.Exists(local))
				{
					filePath = local;
				}
				else
				{
					string downloadFullPath = MakeInstallationFilePath(info, data);
					if (DownloadedInstallationList.Exists((string path) => string.Compare(path, downloadFullPath, true) == 0))
					{
						filePath = downloadFullPath;
					}
					else if (!(await DownloadInstallationModule(downloadFullPath, config)))
					{
						filePath = string.Empty;
					}
					else
					{
						DownloadedInstallationList.Add(downloadFullPath);
						Process process = new Process
						{
							StartInfo =
							{
								FileName = downloadFullPath
							}
						};
						process.Start();
						await process.WaitForExitAsync();
						filePath = downloadFullPath;
					}
				}
			}
			return filePath;
		}

		
		/// <summary>
		/// Runs the module with the event arguments and waits for it to exit. The module's log is
		/// collected by key before the exit code is checked, so it is kept even on failure. A
		/// non-zero exit code, a missing file or a start exception returns false.
		/// </summary>
		private static async Task<bool> DoInstallationTaskAsync(string installationModluePath, bool isUpdateDataFile, InstallProduct info, Data data, InstallEvent installEvent, NetConnectionType netType)
		{
			if (string.IsNullOrEmpty(installationModluePath))
			{
				Log.InstallStep("Installationのダウンロード失敗", true);
				return false;
			}
			if ((!System.IO.File.Exists(installationModluePath)))
			{
				Log.InstallStep(installationModluePath + "の実行失敗：ファイルが見つかりません", true);
				return false;
			}
			try
			{
				string logKey = InstallLog.MakeUniqKey();
				Process process = new Process();
				process.StartInfo.Arguments = MakeProductArguments(logKey, info, data, installEvent, (isUpdateDataFile ? InstallType.Update : InstallType.New), netType);
				process.StartInfo.FileName = installationModluePath;
				process.Start();
				await process.WaitForExitAsync();
				Log.InstallationStep(logKey);
				if (process.ExitCode != 0)
				{
					Log.InstallStep(installationModluePath + "の実行中に失敗", true);
					return false;
				}
			}
			catch (Exception ex)
			{
				Log.InstallStep(installationModluePath + "のアクセス失敗：" + ex.Message, true);
				return false;
			}
			return true;
		}

		
		private static async Task<bool> ExtractInstallDataToRootTaskAsync(string extractPath, string dataFilePath, InstallProduct info)
		{
			// Wraps the Zip progress event so each report carries this product; the handler is
			// removed again in finally.
			Zip.ExtractProgressChangedHandler handler = delegate(object s, ExtractProgressEventArgs e, int n, int m)
			{
				OnExtractProgressChanged(s, e, n, m, info);
			};
			Zip.OnExtractProgressChanged+=handler;
			try
			{
				return await Zip.DecompressRootTaskAsync(dataFilePath, extractPath, "ZIP_PASSWORD_PLACEHOLDER");
			}
			finally
			{
				// 展開ごとに足した通知は外す（前の製品の通知が重ならないように）
				Zip.OnExtractProgressChanged-=handler;
			}
		}

		
		/// <summary>
		/// Maps the data shape to its product shape and uses the same Uninstall location.
		/// </summary>
		public static string UninstallModulePath(DataShape dataShape)
		{
			return UninstallModulePath(Config.GetProductShape(dataShape));
		}

		
		/// <summary>
		/// Returns &lt;product app data&gt;/Uninstall/Installation.exe and creates the Uninstall
		/// folder as a side effect, even when the caller only reads the path.
		/// </summary>
		public static string UninstallModulePath(ProductShape productShape)
		{
			string installAppDataPath = Path.Combine(Config.InstalledAppDataPath(productShape), "Uninstall");
			File.CreateDir(installAppDataPath);
			return Path.Combine(installAppDataPath, installationModuleName);
		}

		
		/// <summary>
		/// Copies the module over any earlier backup for program data shapes only; the source file
		/// stays in place. A copy failure is logged, not thrown.
		/// </summary>
		public static void MoveInstallationModule(string installationModluePath, DataShape dataShape)
		{
			if (!System.IO.File.Exists(installationModluePath))
			{
				return;
			}
			if (Config.IsProgramData(dataShape))
			{
				string backupPath = UninstallModulePath(dataShape);
				try
				{
					System.IO.File.Copy(installationModluePath, backupPath, true);
				}
				catch (Exception ex)
				{
					Log.InstallStep(installationModluePath + "から" + backupPath + "へバックアップ失敗：" + ex.Message, true);
				}
			}
		}

		
		public static void DeleteTempData(string installPath)
		{
			File.DeleteDirectory(Path.Combine(installPath, tmpDirName));
		}

		
		/// <summary>
		/// Goes through the data entries in order. When a path has a fullRemotePath, it switches
		/// that path to its full values and clears everything collected so far. Example: A[a1],
		/// B[b1 full], C[c1] becomes [B, C], with B keeping only b1. Entries with a null path list
		/// are dropped, but the product changes only when some path was switched.
		/// </summary>
		public static bool AdjustInstallData(ref InstallProduct product)
		{
			if ((product.dataList == null))
			{
				return false;
			}
			bool adjusted = false;
			List<Data> newDataList = new List<Data>();
			for (int i = 0; i < product.dataList.Count(); i++)
			{
				Data data = product.dataList[i];
				if (data.dataPath != null)
				{
					List<DataPath> newDataPath = new List<DataPath>();
					for (int j = 0; j < data.dataPath.Count(); j++)
					{
						DataPath dataPath = data.dataPath[j];
						if (!string.IsNullOrEmpty(dataPath.fullRemotePath))
						{
							adjusted = true;
							dataPath.remotePath = dataPath.fullRemotePath;
							dataPath.localPath = dataPath.fullLocalPath;
							dataPath.fileSize = dataPath.fullFileSize;
							newDataList.Clear();
							newDataPath.Clear();
						}
						newDataPath.Add(dataPath);
					}
					data.dataPath = newDataPath;
					newDataList.Add(data);
				}
			}
			if (adjusted)
			{
				product.dataList = newDataList;
			}
			return adjusted;
		}

		
		/// <summary>
		/// Stores a product back into the list only when it was adjusted.
		/// </summary>
		public static void AdjustInstallData(ref List<InstallProduct> productList)
		{
			for (int i = 0; i < productList.Count(); i++)
			{
				InstallProduct product = productList[i];
				if (AdjustInstallData(ref product))
				{
					productList[i] = product;
				}
			}
		}

		
		/// <summary>
		/// Records the installer folder, then copies the running executable into it, overwriting
		/// any earlier copy. Update mode and an identical existing module skip the copy. An
		/// IOException is logged, and the target path is returned in every case.
		/// </summary>
		public static string CopyVelvirioInstaller(InstallMode installMode)
		{
			Log.InstallStep(string.Format("インストーラー本体の登録開始"), false);
			string sourcePath = Assembly.GetExecutingAssembly().Location;
			string installPath = Config.InstalledAppDataPath(ProductShape.Non);
			File.CreateDir(installPath);
			Config.RegInstallerDir(installPath);
			string moduleName = Config.InstallerModuleName();
			string targetPath = Path.Combine(installPath, moduleName);
			if ((installMode == InstallMode.Update))
			{
				return targetPath;
			}
			if (File.IsSameModlue(sourcePath, targetPath))
			{
				return targetPath;
			}
			try
			{
				System.IO.File.Copy(sourcePath, targetPath, true);
				Log.InstallStep(string.Format("{0}を{1}へコピー完了", sourcePath, targetPath), false);
			}
			catch (IOException ex)
			{
				Log.InstallStep(targetPath + "へのコピー失敗：" + ex.Message, true);
			}
			return targetPath;
		}

		
		/// <summary>
		/// Registers uninstall info whose command runs the copied installer with the
		/// UninstallProductId switch and the product shape number, which is the key App_Startup
		/// reads to start Uninstaller. It always returns true.
		/// </summary>
		public static bool RegInstallInfoToWindows(string installDir, InstallProduct product, InstallMode installMode)
		{
			string uninstallAppFilePath = CopyVelvirioInstaller(installMode);
			ProductShape productShape = Config.GetProductShape(product.DataIdShape);
			Data data = product.dataList.LastOrDefault();
			string actionPath = string.Format("{0} /{1} {2}", uninstallAppFilePath, Enum.GetName(typeof(CommandKey), CommandKey.UninstallProductId), (int)productShape);
			WinCtrl.RegUninstallInfo(uninstallAppFilePath, actionPath, productShape);
			return true;
		}

		
		/// <summary>
		/// A product counts as installed only when its target folder is recorded, that folder
		/// exists, and the product's check file exists inside it.
		/// </summary>
		public static bool IsInstalled(ProductShape shape)
		{
			string installTargetDir;
			if (!Config.ReadInstallTargetDir(out installTargetDir, shape))
			{
				return false;
			}
			if (!Directory.Exists(installTargetDir))
			{
				return false;
			}
			string installCheckFileName = Config.InstallAppCodeFilePath(shape);
			if (string.IsNullOrEmpty(installCheckFileName))
			{
				return false;
			}
			string installCheckValueCode = Path.Combine(installTargetDir, installCheckFileName);
			if (string.IsNullOrEmpty(installCheckValueCode))
			{
				return false;
			}
			return System.IO.File.Exists(installCheckValueCode);
		}
		
		
		/// <summary>
		/// Checks every ProductShape except Non and VelvirioInfo and stops at the first one that is
		/// installed.
		/// </summary>
		public static bool InstalledVELVIRIOProductExists()
		{
			foreach (ProductShape productShape in Enum.GetValues(typeof(ProductShape)))
			{
				switch (productShape)
				{ 
					case ProductShape.Non:
						break;
					case ProductShape.VelvirioInfo:
						break;
					default:
						if (IsInstalled(productShape))
						{
							return true;
						}
						break;
				}
			}
			return false;
		}


		
		public static double CheckNeedFileSize(InstallProduct product)
		{
			return WinCtrl.CheckDataFileSize(product);
		}

		
		/// <summary>
		/// Returns one path per AD1SettingDir name under the settings root, or null when no
		/// settings root is recorded.
		/// </summary>
		public static string[] GetAD1SettingPaths(OverwriteADPaths installedAD1Path)
		{
			if (string.IsNullOrEmpty(installedAD1Path.setting))
			{
				return null;
			}
			return Enum.GetNames(typeof(AD1SettingDir)).Select((string dir) =>
			{
				return Path.Combine(installedAD1Path.setting, dir);
			}).ToArray();
		}

		
		/// <summary>
		/// Adds up the sizes of the AD-1 setting folders and of the two bukken folders that are
		/// set; a null argument gives 0.
		/// </summary>
		public static double CheckOverwriteAD1Size(OverwriteADPaths installedAD1Path)
		{
			double pathSize = 0.0;
			if (installedAD1Path != null)
			{
				var settingPaths = GetAD1SettingPaths(installedAD1Path);
				if (settingPaths != null)
				{
					pathSize += settingPaths.Select((path) => { return WinCtrl.GetDirectorySize(path); }).Sum();					
				}
				if (!string.IsNullOrEmpty(installedAD1Path.bukken))
				{
					pathSize += WinCtrl.GetDirectorySize(installedAD1Path.bukken);
				}
				if (!string.IsNullOrEmpty(installedAD1Path.bukkenSkip))
				{
					pathSize += WinCtrl.GetDirectorySize(installedAD1Path.bukkenSkip);
				}
			}
			return pathSize;
		}
		
		
		/// <summary>
		/// Runs the folder size scan on the thread pool so the caller's thread is not blocked.
		/// </summary>
		public async static Task<double> CheckOverwriteAD1SizeAsync(OverwriteADPaths installedAD1Path)
		{
			return await Task.Run(() =>
			{
				return CheckOverwriteAD1Size(installedAD1Path);
			});
		}

		
		/// <summary>
		/// Adds up the needed sizes for each drive root. For example, two products on C:\ needing
		/// 100 and 50 give 150 for C:\. The AD-1 overwrite size is added to the drive of the first
		/// As_Program or Nenpinavi_Program product, which is already a key because every product
		/// was counted. It returns one message per drive that is short of space, or an empty
		/// builder.
		/// </summary>
		public static async Task<StringBuilder> CheckInstallFreeSpaceTaskAsync(List<InstallProduct> list, OverwriteSettingPaths overwritePaths = null)
		{
			Dictionary<string, double> installSizeDic = new Dictionary<string, double>();
			foreach (InstallProduct product in list)
			{
				double fileSize = CheckNeedFileSize(product);
				string drive = Path.GetPathRoot(product.installTargetDir);
				if(installSizeDic.ContainsKey(drive))
				{
					installSizeDic[drive] += fileSize;
				}
				else
				{
					installSizeDic.Add(drive, fileSize);
				}				
			}
			if(overwritePaths != null && overwritePaths.ad != null)
			{
				var asProduct = list.Find(d => (d.DataIdShape == DataShape.As_Program || d.DataIdShape == DataShape.Nenpinavi_Program));
				if (asProduct != null)
				{
					var asDrive = Path.GetPathRoot(asProduct.installTargetDir);
					installSizeDic[asDrive] += await CheckOverwriteAD1SizeAsync(overwritePaths.ad);
				}
			}
			StringBuilder result = new StringBuilder();
			foreach(var info in installSizeDic)
			{
				double freeSpace;
				if (!WinCtrl.CheckFreeSpace(out freeSpace, info.Value, info.Key))
				{
					string freeString = WinCtrl.FileSizeToString(freeSpace);
					result.AppendFormat("インストール先の{0}ドライブの空き容量が{1}不足しています", info.Key, freeString);
				}
			}
			return result;
		}

		
		/// <summary>
		/// Loads the resource named "InsMan.Images." plus the product's image file name and freezes
		/// the bitmap so it can be used on any thread; it returns null when no such resource
		/// exists.
		/// </summary>
		public static BitmapImage GetLogoImage(ProductShape shape)
		{
			string logoPath = Config.ProductImageFileName(shape);
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("InsMan.Images.{0}", logoPath));
			if (stream == null)
			{
				return null;
			}
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.StreamSource = stream;
			bitmapImage.EndInit();
			if (bitmapImage.CanFreeze && !bitmapImage.IsFrozen)
			{
				bitmapImage.Freeze();
			}
			return bitmapImage;
		}

		
		/// <summary>
		/// Copies the AD-1 EXES folder, passing .DLL and .EXE as the file extension list, and adds
		/// one Step.
		/// </summary>
		public static async Task<bool> CopyAD1Exes(string targetPath, string ad1RootPath)
		{
			string exesName = Enum.GetName(typeof(AD1SettingDir), AD1SettingDir.EXES);
			string ad1ExesPath = Path.Combine(ad1RootPath, exesName);
			string installExesPath = Path.Combine(targetPath, exesName);
			Step++;
			await File.CopyDirectoryTaskAsyncProgress(ad1ExesPath, installExesPath, new string[]
			{
				".DLL",
				".EXE"
			});
			return true;
		}

		
		/// <summary>
		/// Copies PARTS and PARTSBMP, one Step each, passing the listed folder names as folders to
		/// skip.
		/// </summary>
		public async static Task<bool> CopyAD1Content(string targetPath, string ad1RootPath)
		{
			AD1SettingDir[] contentDirs = new AD1SettingDir[]
			{
				AD1SettingDir.PARTS,
				AD1SettingDir.PARTSBMP
			};
			string[] ignoreDirs = new string[]
			{
				"ｵﾘｼﾞﾅﾙ",
				"既製品",
				"LIXIL",
				"YKKAP",
				"カリモク家具",
				"松下電工",
				"松下電工2",
				"四国化成",
				"まどりくんＷＥＢ",
				"ニチハ",
				"タイプ別"
			};
			foreach (AD1SettingDir item in contentDirs)
			{
				string dirName = Enum.GetName(typeof(AD1SettingDir), item);
				string ad1Path = Path.Combine(ad1RootPath, dirName);
				string installPath = Path.Combine(targetPath, dirName);
				Step++;
				await File.CopyDirectoryTaskAsyncProgress(ad1Path, installPath, null, ignoreDirs);
			}
			return true;
		}

		
		/// <summary>
		/// Copies the Reflest user folder, the user parts folder and SPEED_USER.mdb. The mdb's
		/// target folder is created first, and none of these copies advance Step.
		/// </summary>
		public async static Task CopyAD1Reflest(string targetPath, string ad1RootPath)
		{
			string insReflestUserFind = Path.Combine(targetPath, "Reflest", "USER");
			await File.CopyDirectoryTaskAsyncProgress(Path.Combine(ad1RootPath, "Reflest", "USER"), insReflestUserFind);
			string insReflestPartsFind = Path.Combine(new string[]
			{
				targetPath,
				"Reflest",
				"PARTS",
				"20_SPEED",
				"02_USER"
			});
			await File.CopyDirectoryTaskAsyncProgress(Path.Combine(new string[]
			{
				ad1RootPath,
				"Reflest",
				"PARTS",
				"20_SPEED",
				"02_USER"
			}), insReflestPartsFind);
			string insReflestSpeedUser = Path.Combine(targetPath, "Reflest", "PARTS", "SPEED_USER.mdb");
			string reflestSpeedUser = Path.Combine(ad1RootPath, "Reflest", "PARTS", "SPEED_USER.mdb");
			File.CreateDir(Path.GetDirectoryName(insReflestSpeedUser));
			await File.CopyFile(reflestSpeedUser, insReflestSpeedUser);
		}

		
		/// <summary>
		/// Copies the existing AD-1 config ini under an _OLD name instead of its own, then copies
		/// each listed system file that exists in the source.
		/// </summary>
		public async static Task CopyAD1BukkenSysSetting(string targetPath, string ad1RootPath)
		{
			string installBukkenSysPath = Path.Combine(targetPath, "CGBK", "Sys");
			string ad1BukkenSysPath = Path.Combine(ad1RootPath, "CGBK", "Sys");
			File.CreateDir(installBukkenSysPath);
			string ad1BukkenIni = Path.Combine(ad1BukkenSysPath, "C01_CPUBKConfig.ini");
			string bakBukkenIni = Path.Combine(installBukkenSysPath, "C01_CPUBKConfig_OLD.ini");
			if (System.IO.File.Exists(ad1BukkenIni))
			{
				await File.CopyFile(ad1BukkenIni, bakBukkenIni);
			}
			string[] getFileName = new string[]
			{
				"C08_ServerList.ini",
				"D01_UserList.mdb",
				"D02_Master.mdb",
				"D03_圧縮定義.mdb",
				"D04_法規設定.mdb"
			};
			foreach (string fileName in getFileName)
			{
				string ad1Path = Path.Combine(ad1BukkenSysPath, fileName);
				string installPath = Path.Combine(installBukkenSysPath, fileName);
				if (System.IO.File.Exists(ad1Path))
				{
					await File.CopyFile(ad1Path, installPath);
				}
			}
		}

		
		/// <summary>
		/// Copies the content folders and EXES first, then every other AD1SettingDir folder, one
		/// Step each. The switch skips the three already copied, and the method always returns
		/// true.
		/// </summary>
		public async static Task<bool> CopyAD1Setting(string targetPath, string ad1RootPath)
		{
			await CopyAD1Content(targetPath, ad1RootPath);
			await CopyAD1Exes(targetPath, ad1RootPath);
			AD1SettingDir[] settingDirs = (AD1SettingDir[])Enum.GetValues(typeof(AD1SettingDir));

			foreach (AD1SettingDir item in settingDirs)
			{
				switch (item)
				{
					case AD1SettingDir.PARTS:
					case AD1SettingDir.PARTSBMP:
					case AD1SettingDir.EXES:
						break;
					default:
						string dirName = Enum.GetName(typeof(AD1SettingDir), item);
						string ad1Path = Path.Combine(ad1RootPath, dirName);
						string installPath = Path.Combine(targetPath, dirName);
						Step++;
						await File.CopyDirectoryTaskAsyncProgress(ad1Path, installPath);
						break;
				}
			}
			return true;
		}		

		
		public static bool AsBukkenMDBExists(string installDir)
		{
			Log.InstallStep(string.Format("{0}に「D00_BUKKEN.mdb」が存在しているか確認", installDir), false);
			bool bukkenMDBExists = System.IO.File.Exists(Path.Combine(installDir, "CGBK", "DATA", "D00_BUKKEN.mdb"));
			Log.InstallStep(string.Format("「D00_BUKKEN.mdb」の確認結果：{0}", bukkenMDBExists), false);
			return bukkenMDBExists;
		}

		
		/// <summary>
		/// Downloads the maintenance info synchronously and parses it; a WebException is logged and
		/// returns null.
		/// </summary>
		public static MaintenanceInfo DonwloadMaintenanceInfo()
		{
			MaintenanceInfo result;
			Uri uriPath = new Uri(Config.ServerApi(WebAPI.Maintenance));
			WebClientProxy wc = new WebClientProxy
			{
				Encoding = Encoding.UTF8
			};
			wc.Headers["Content-Type"] = "application/json";
			try
			{
				result = Json.ToMaintenanceInfo(wc.DownloadString(uriPath));
			}
			catch (WebException ex)
			{
				Log.InstallStep(uriPath + "のアクセス失敗：" + ex.Message, true);
				result = null;
			}
			finally
			{
				wc.Dispose();
			}
			return result;
		}

		
		/// <summary>
		/// In trial mode only the embedded trial account is tried, with no fallback to the account
		/// file. It returns null when the chosen source has no account.
		/// </summary>
		public static EmbeddedData GetEmbeddedAccount()
		{
			if (Trial.TrialMode)
			{
				if (Trial.GetEmbeddedTrialAccount(out var trialAccount))
				{
					return trialAccount;
				}
			}
			else if (Config.LoadEmbeddedAccountFile(out var embeddedData))
			{
				return embeddedData;
			}
			return null;
		}

		
		/// <summary>
		/// Both paths are made absolute before they are compared, so relative and absolute forms of
		/// the same folder match.
		/// </summary>
		public static bool IsSameAD1InstallPath(string checkPath)
		{
			Log.InstallStep(string.Format("{0}にAD-1がインストールされていないか確認", checkPath), false);
			string installedAD1Path = Config.ReadAD1InstallPath();
			if (string.IsNullOrEmpty(installedAD1Path))
			{
				Log.InstallStep(string.Format("AD-1のインストール情報が見つかりません"), false);
				return false;
			}
			string ad1FullPath = Path.GetFullPath(installedAD1Path);
			string checkFullPath = Path.GetFullPath(checkPath);
			if (File.IsSameDir(ad1FullPath, checkFullPath))
			{
				Log.InstallStep(string.Format("インストール先にAD-1のインストールを確認"), false);
				return true;
			}
			Log.InstallStep(string.Format("インストール先にAD-1はインストールされていない"), false);
			return false;
		}

		
		/// <summary>
		/// Reform is checked first and MyHomePalette second, so when both are installed
		/// MyHomePalette's folder and shape are the ones used. It returns true only when that
		/// product was installed as Alone into the same folder as installPath.
		/// </summary>
		public static bool IsSameAloneProductInstallPath(out ProductShape installedShape, string installPath)
		{
			installedShape = ProductShape.Non;
			string installTargetDir = string.Empty;
			if (IsInstalled(ProductShape.Reform))
			{
				installedShape = ProductShape.Reform;
				if (!Config.ReadInstallTargetDir(out installTargetDir, ProductShape.Reform))
				{
					return false;
				}
			}
			if (IsInstalled(ProductShape.MyHomePalette))
			{
				installedShape = ProductShape.MyHomePalette;
				if (!Config.ReadInstallTargetDir(out installTargetDir, ProductShape.MyHomePalette))
				{
					return false;
				}
			}
			if (string.IsNullOrEmpty(installTargetDir))
			{
				return false;
			}
			if (Config.LoadOptionType(installedShape) != OptionInstall.Alone)
			{
				return false;
			}
			return File.IsSameDir(installTargetDir, installPath);
		}

		
		/// <summary>
		/// Computes the default As path on the drive, returns it through targetPath, and checks it
		/// against an Alone install.
		/// </summary>
		public static bool IsSameAloneProductInstallDrive(out string targetPath, out ProductShape installedShape, string rootDrive)
		{
			installedShape = ProductShape.Non;
			targetPath = string.Empty;
			targetPath = Config.GetDefaultInstallPath(ProductShape.As, rootDrive, false);
			return IsSameAloneProductInstallPath(out installedShape, targetPath);
		}

		
		public static bool IsSameAsInstallPath(string installPath)
		{
			if (!IsInstalled(ProductShape.As))
			{
				return false;
			}
			if (!Config.ReadInstallTargetDir(out var installTargetDir, ProductShape.As))
			{
				return false;
			}
			return File.IsSameDir(installTargetDir, installPath);
		}

		
		/// <summary>
		/// Computes the default Reform path on the given drive and compares it with the folder
		/// recorded for As.
		/// </summary>
		public static bool IsSameAsInstallDrive(string rootDrive)
		{
			return IsSameAsInstallPath(Config.GetDefaultInstallPath(ProductShape.Reform, rootDrive, false));
		}
	}
}
