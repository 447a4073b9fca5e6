/*
 * Replaces the running installer executable with a newer release and cleans up afterwards. Update
 * asks the server for release info and compares versions. It renames the running file to a unique
 * temp name, downloads the new build to the original path, and checks that it has the same signer
 * as the old file. It then starts the new build with the old process id and the temp path on the
 * command line. The started copy calls WaitOwnUpdate, which waits for the old process and deletes
 * the temp file. On a failed download or signer check, Update deletes the download and moves the
 * temp file back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using InsMan.Cmn;

namespace InsMan.Flow
{
	public static class OwnUpdate
	{
		public static bool Update(bool autoUpdateProcess, int autoUpdate_ProductId)
		{
			//ネットに繋がっていない
			//更新用バッチが正しくダウンロードできない
			//自身のモジュールが正しく更新できない
			//システムを再起動する

			string installerVer = Config.GetInstallerVer();

			InstallerUpdate installerUpdate = DownloadNewRelease();
			if (installerUpdate == null) return false;
			// IsNewVer takes the server version first and the current one second; equal or older
			// releases stop here with no file changes.
			if(!Config.IsNewVer(installerUpdate.ver, installerVer)) return false;

			string currentInstallerPath = Assembly.GetExecutingAssembly().Location;
			string tmpInstallerPath = MakeTempFilePath(currentInstallerPath);

			try
			{
				// Moving the running executable frees its original path for the download while the
				// old image stays on disk under the temp name for the signer comparison and
				// rollback.
				System.IO.File.Move(currentInstallerPath, tmpInstallerPath);
			}
			catch (Exception ex)
			{
				Log.InstallStep("自身の更新失敗：" + ex.Message, true);
				return false;
			}

			// Short-circuits, so the signer check runs only when the download reported success.
			if (DownloadNewModlue(installerUpdate, currentInstallerPath) && WinCtrl.IsSameSigner(currentInstallerPath, tmpInstallerPath))
			{
				// ファイルをダウンロードでき、自身と同じ発行元の有効な署名があれば

				try
				{
					Process process = new Process();
					process.StartInfo.FileName = currentInstallerPath;
					// For process id 1234 this builds /OwnUpdateProcessId 1234 /TmpInstaller
					// "<temp path>", using the enum member names as switch names; the temp path is
					// quoted because it may contain spaces.
					process.StartInfo.Arguments = String.Format("/{0} {1} /{2} \"{3}\"", Enum.GetName(typeof(CommandKey), CommandKey.OwnUpdateProcessId), Process.GetCurrentProcess().Id,
						 Enum.GetName(typeof(CommandKey), CommandKey.TmpInstaller), tmpInstallerPath);
					if (autoUpdateProcess)
					{
						process.StartInfo.Arguments += String.Format(" /{0} {1}", Enum.GetName(typeof(CommandKey), CommandKey.AutoUpdateId), autoUpdate_ProductId);
					}

                    process.EnableRaisingEvents = false;

                    process.Start();

                    // Returns right after starting the new process without waiting, so the caller
                    // can exit and let WaitOwnUpdate in the new process proceed.
                    return true;
				}
				catch (Exception ex)
				{
					// Logs the launch failure and falls through to the final return false.
					Log.InstallStep(currentInstallerPath + "実行失敗：" + ex.Message, true);
				}
			}
			else
			{
				//インストーラー更新が失敗したら（署名を確かめられないダウンロードは消して）一時ファイルから戻す
				try
				{
					// Any downloaded file is removed first so the move back onto the original path
					// can succeed.
					Cmn.File.DeleteFile(currentInstallerPath);
					System.IO.File.Move(tmpInstallerPath, currentInstallerPath);
				}
				catch (Exception ex)
				{
					Log.InstallStep(ex.Message, true);
				}
			}

			return false;
		}

		/// <summary>
		/// Inserts a fresh GUID between the name and extension with no separator. For example,
		/// dir\Setup.exe becomes dir\Setup3f2b…-….exe in the same directory, so a rename onto it
		/// stays on the same volume.
		/// </summary>
		public static string MakeTempFilePath(string originFilePath)
		{
			string ext = System.IO.Path.GetExtension(originFilePath);
			string name = System.IO.Path.GetFileNameWithoutExtension(originFilePath);
			string dir = System.IO.Path.GetDirectoryName(originFilePath);
			string guid = Guid.NewGuid().ToString();

			return System.IO.Path.Combine(dir, String.Format("{0}{1}{2}", name, guid, ext));
		}

		/// <summary>
		/// Posts JSON built by MakeOwnUpdatePostData(1) to the App API and parses the reply. It
		/// returns null on any exception, after logging, and the client is disposed in every case.
		/// </summary>
		public static InstallerUpdate DownloadNewRelease()
		{
			Uri apiURL = new Uri(Config.ServerApi(WebAPI.App));

			WebClientProxy webClient = new WebClientProxy();
			webClient.Encoding = Encoding.UTF8;
			webClient.Headers[HttpRequestHeader.ContentType] = "application/json";

			try
			{
				string postData = Json.MakeOwnUpdatePostData(1);
				string responseString = webClient.UploadString(apiURL, "POST", postData);

				return Json.ToInstallerUpdate(responseString);
			}
			catch (Exception ex)
			{
				Log.InstallStep(apiURL + "のアクセス失敗：" + ex.Message, true);
				return null;
			}
			finally
			{
				webClient.Dispose();
			}
		}

		/// <summary>
		/// Any exception counts as failure. Otherwise success is judged by whether the file exists
		/// at savePath after the download.
		/// </summary>
		public static bool DownloadNewModlue(InstallerUpdate installerUpdate, string savePath)
		{
			WebClientProxy webClient = new WebClientProxy();
			try
			{
				webClient.DownloadFile(installerUpdate.path, savePath);
			}
			catch (Exception ex)
			{
				Log.InstallStep(installerUpdate.path + "のアクセス失敗：" + ex.Message, true);
				return false;
			}
			finally
			{
				webClient.Dispose();
			}
			//ダウンロードするのが成功したらファイルがある
			//存在チェックを行うことでダウンロードの成否を判定する
			return System.IO.File.Exists(savePath);									
		}

		/// <summary>
		/// Runs in the newly started copy. It returns false only when an argument is empty or the
		/// process id is not an integer; otherwise it returns true even if the old process could
		/// not be found.
		/// </summary>
		public static bool WaitOwnUpdate(Dictionary<string, string> commandLine)
		{
			//*********************
			//コマンドライン解析
			//*********************
			string ownUpdateProcessIdStr = commandLine[Enum.GetName(typeof(CommandKey), CommandKey.OwnUpdateProcessId)];
			if (String.IsNullOrEmpty(ownUpdateProcessIdStr)) return false;

			string tmpInstallerPath = commandLine[Enum.GetName(typeof(CommandKey), CommandKey.TmpInstaller)];
			if (String.IsNullOrEmpty(tmpInstallerPath)) return false;

			int ownUpdateProcessId;

			//*********************
			//キャスト
			//*********************
			if (!Int32.TryParse(ownUpdateProcessIdStr, out ownUpdateProcessId)) return false;

			//*********************
			//引数チェック
			//*********************
			Process ownUpdataProcess;

			// GetProcessById throws ArgumentException, a SystemException, when the process has
			// already exited. WaitForExit gives up after 5 seconds. In all of these cases the
			// method goes on to delete the temp file.
			try
			{
				//親プロセスが存在しない場合はArgumentExceptionが発生
				ownUpdataProcess = Process.GetProcessById(ownUpdateProcessId);
				//親プロセス終了待機
				ownUpdataProcess.WaitForExit(5000);
			}
			catch (Win32Exception ex)
			{
				Log.InstallStep("WEB更新システム自身の更新：" + ex.Message, true);
				//引数がおかしくても一時ファイルを削除する
			}
			catch (SystemException ex)
			{
				Log.InstallStep("WEB更新システム自身の更新：" + ex.Message, true);
				//引数がおかしくても一時ファイルを削除する
			}

			//*********************
			//自身のインストーラー更新ファイル削除
			//*********************
			Cmn.File.DeleteFile(tmpInstallerPath);

			return true;
		}
	}
}
