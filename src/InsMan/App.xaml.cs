/*
 * The installer's start. It reads the command-line switches and runs one mode: the relaunch after
 * a self-update first removes the old executable and carries on; then uninstall, the update that
 * the update checker starts, the self-update, the automatic update, and otherwise the install
 * wizard. Every mode waits for the log posts before the process ends.
 */
using InsMan.Cmn;
using InsMan.Flow;
using System;
using System.Collections.Generic;
using System.Windows;

namespace InsMan
{
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Dictionary<String, String> commandLine = Config.ParseCommandLine(Enum.GetNames(typeof(CommandKey)), e.Args);

            //自身の更新後の再起動なら更新前のファイルを削除して続行
            Boolean ownUpdated = OwnUpdate.WaitOwnUpdate(commandLine);

            //アンインストール
            Int32 uninstallProductId;
            if (Int32.TryParse(commandLine[Enum.GetName(typeof(CommandKey), CommandKey.UninstallProductId)], out uninstallProductId))
            {
                End(Uninstaller.Uninstall((ProductShape)uninstallProductId));
                return;
            }

            //アップデートチェッカーからの更新(パイプの更新情報はすぐに受け取る)
            Int32 updateProductId;
            Int32 updateProcessId;
            if (Int32.TryParse(commandLine[Enum.GetName(typeof(CommandKey), CommandKey.UpdateProductId)], out updateProductId)
                && Int32.TryParse(commandLine[Enum.GetName(typeof(CommandKey), CommandKey.UpdateProcessId)], out updateProcessId))
            {
                End(Updater.Update((ProductShape)updateProductId, updateProcessId));
                return;
            }

            //プロキシの判定でキャンセルされたら終了する
            if (Proxy.Check() == false)
            {
                End(false);
                return;
            }

            //インストーラー自身の更新(更新したら新しいプロセスに引き継ぐ)
            Int32 autoUpdateId;
            Boolean autoUpdate = Int32.TryParse(commandLine[Enum.GetName(typeof(CommandKey), CommandKey.AutoUpdateId)], out autoUpdateId);
            if (ownUpdated == false && OwnUpdate.Update(autoUpdate, autoUpdateId))
            {
                End(true);
                return;
            }

            //自動更新ツール
            if (autoUpdate)
            {
                End(Updater.AutoUpdate((ProductShape)autoUpdateId));
                return;
            }

            //新規インストール
            End(Installer.Install(Install.GetEmbeddedAccount()));
        }

        /// <summary>
        /// ログ送信の終了を待ってから終了する
        /// </summary>
        private void End(Boolean result)
        {
            Log.WaitPostEnd();
            Environment.Exit((Int32)(result ? ProcessRet.NormalEnd : ProcessRet.Exception));
            Shutdown();
        }
    }
}
