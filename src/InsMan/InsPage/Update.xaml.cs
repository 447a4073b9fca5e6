/*
 * Page that starts a differential update as soon as it loads, with no input from the user. It
 * takes the update list from AutoUpdateInfoList, or receives it over a pipe on a worker thread. If
 * no list arrives, it shows an error and shuts down. Otherwise it waits for the launching process
 * to exit, if an ID was given, and then passes everything to DownloadDataTaskAsync in Update mode.
 * The page stays busy the whole time, so IsInstallNow returns true.
 */
using InsMan.Cmn;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace InsMan.InsPage
{
    /// <summary>
    /// 差分更新画面（表示されると自動で更新を開始する）
    /// </summary>
    public partial class Update : InstallPage
    {
        /// <summary>
        /// The single product passed to the update download.
        /// </summary>
        public ProductShape UpdateProductShape { get; set; }
        /// <summary>
        /// ID of the process to wait for before updating; zero or less means no wait.
        /// </summary>
        public int UpdateModlueProcessId { get; set; }
        /// <summary>
        /// A list set here replaces the pipe receive.
        /// </summary>
        public List<InstallProduct> AutoUpdateInfoList { get; set; }

        public Update()
        {
            InitializeComponent();
            InitProgressBar();
            this.ErrorMessage = new LabelData();
            this.errorMessage.DataContext = this.ErrorMessage;

            this.velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);
            this.installerVerText.Text = Install.MakeTitleText();

            // The work starts in Loaded so that the properties set after construction have their
            // values.
            this.Loaded += Update_Loaded;
        }

        private async void Update_Loaded(object sender, RoutedEventArgs e)
        {
            // Locks the page at once; only the failure path below unlocks it again.
            EnableInputCtrl(false);

            // 更新情報（自動更新ツールなら受け取り済み、それ以外は起動元からパイプで受信）
            // 起動元は約5秒しか待たないので最初に受信する
            List<InstallProduct> updateInfoList = AutoUpdateInfoList;
            if (null == updateInfoList)
            {
                // The blocking pipe receive runs off the UI thread; the lambda writes the captured
                // local variable, so the result can be read after the await.
                await Task.Run(() => Pipe.ReceiveUpdateInfo(out updateInfoList));
            }

            // A null here means neither source supplied a list.
            if (null == updateInfoList)
            {
                var msg = "更新情報を受信できませんでした。";
                Log.InstallStep(msg, true);
                // Unlocking first makes IsInstallNow false, so the window no longer refuses to
                // close during shutdown.
                EnableInputCtrl(true);
                this.ErrorMessage.Text = msg;
                Cmn.MessageBox.Show(msg);
                OnShutdown();
                return;
            }

            // 起動元の終了を待つ（自動更新ツールからは起動元のプロセスIDなし）
            if (0 < UpdateModlueProcessId)
            {
                // The wait also runs on a worker thread, because WaitForExit blocks until the
                // process ends.
                await Task.Run(() => WaitProcessExit(UpdateModlueProcessId));
            }

            Log.InstallStep(string.Format("{0}の差分更新を開始", Config.ProductName(UpdateProductShape)), false);

            // 完了・失敗どちらも完了画面へ遷移する
            await DownloadDataTaskAsync(new List<ProductShape> { UpdateProductShape }, updateInfoList, null, InstallMode.Update, null, OptionInstall.Non);
        }

        private static void WaitProcessExit(int processId)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has this ID, which is
                // treated as already exited.
                using (var process = Process.GetProcessById(processId))
                {
                    process.WaitForExit();
                }
            }
            catch (ArgumentException)
            {
                // 既に終了している
            }
        }

        public override void EnableInputCtrl(bool enable)
        {
            // While busy, the ring runs, the bar is indeterminate and the progress controls are
            // shown.
            this.progRing.IsActive = !enable;
            this.progressBar.IsIndeterminate = !enable;
            var effect = CtrlEffect(enable);
            this.errorMessage.Effect = effect;
            this.labelMsg.Effect = effect;
            this.installerVerText.Effect = effect;
            this.velvirioLogo.Effect = effect;
            this.velvirioBorder.Effect = effect;

            this.progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            this.PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            this.progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            base.EnableInputCtrl(enable);
        }

        private void InitProgressBar()
        {
            this.ProgressText = new LabelData();
            this.progressInfo.DataContext = this.ProgressText;
            this.progressInfo.Visibility = Visibility.Hidden;

            this.PercentageText = new LabelData();
            this.PercentageInfo.DataContext = this.PercentageText;
            this.PercentageInfo.Visibility = Visibility.Hidden;

            this.progressBar.Visibility = Visibility.Hidden;
        }

        public override bool IsInstallNow()
        {
            // True from Loaded onward, except after a failed receive, when the page unlocks
            // itself.
            return this.progRing.IsActive;
        }
    }
}
