/*
 * Estimates how long installing each selected product shape will take and shows the estimates
 * before the user moves on. Pressing the calculate button disables input, checks that the web
 * server can be reached, downloads the install product list if the caller did not supply one, and
 * runs a download benchmark in the first product's target folder. For each shape it then derives
 * download, extract and copy sizes and turns them into times. The caller-set properties (shapes,
 * licenses, drive, option type, overwrite paths) feed that download and the size calculation.
 * installProductList is kept and reused on later clicks.
 */
using InsMan.Ctrl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace InsMan.InsPage
{
    /// <summary>
    /// InstallTimeCheck.xaml の相互作用ロジック
    /// </summary>
    public partial class InstallTimeCheck : InstallPage
    {
        /// <summary>
        /// Shapes to estimate, one output line each; null makes CalcInstallTime return false before
        /// input is disabled.
        /// </summary>
        public List<ProductShape> installProductShapeList { get; set; }
        /// <summary>
        /// When the caller sets this, the download is skipped; otherwise the first successful
        /// download fills it and later calculations reuse it.
        /// </summary>
        public List<InstallProduct> installProductList { get; set; }
        public List<LiInfo> liList { get; set; }
        /// <summary>
        /// Only read for the As and Nenpinavi shapes, to size the environment data carried over.
        /// </summary>
        public OverwriteADPaths overwritePaths { get; set; } = null;
        public OptionInstall optionType { get; set; }
        public string easyInstallDrive { get; set; } = string.Empty;
        /// <summary>
        /// Appended as a new line to labelMsg when the page loads, if it is not empty.
        /// </summary>
        public string message { get; set; } = string.Empty;

        public InstallTimeCheck()
        {
            InitializeComponent();
            InitProgressBar();
            this.ErrorMessage = new LabelData();
            this.errorMessage.DataContext = this.ErrorMessage;

            // CPUロゴ画像設定(いったん共通ロゴとする)
            this.velvirioLogo.Source = Cmn.Install.GetLogoImage(ProductShape.Non);

            // インストラ―バージョンテキスト設定
            this.installerVerText.Text = Cmn.Install.MakeTitleText();

            // Stays hidden until a calculation produces at least one line of estimates.
            calcTimeText.Visibility = Visibility.Hidden;
            this.Loaded += InstallTimeCheck_Loaded;
        }

        private void InstallTimeCheck_Loaded(object sender, RoutedEventArgs e)
        {
            // With more than seven inlines, exactly one (the last) is removed before message is
            // appended, so eight inlines become seven.
            int lineCount = this.labelMsg.Inlines.Count();
            if (lineCount > 7)
            {
                this.labelMsg.Inlines.Remove(this.labelMsg.Inlines.LastInline);
            }

            if (!string.IsNullOrEmpty(message))
            {
                this.labelMsg.Inlines.Add(Environment.NewLine + message);
            }

        }

        private double ByteToMByte(double val)
        {
            // Divides by 1,048,576, so 2,097,152 bytes gives 2.0.
            return val / (Math.Pow(1024, 2));
        }

        /// <summary>
        /// Each failure after input is disabled re-enables input, sets ErrorMessage and returns
        /// false. Exceptions are not caught here but reach buttonCalcTime_ClickAsync.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CalcInstallTime()
        {
            // インストール対象がない場合
            if (null == installProductShapeList)
            {
                return false;
            }

            // Disabling input activates the progress ring, so IsInstallNow reports true while the
            // calculation runs.
            EnableInputCtrl(false);

            // Webサーバーに接続できるかを確認
            if (!Cmn.NetWork.CheckWebliServer())
            {
                EnableInputCtrl(true);
                ErrorMessage.Text = "ネットが切断されている等の理由により、サーバーに接続できません。";
                return false;
            }

            if(null == installProductList)
            {
                // 指定されたプロダクトのインストールデータを取得(データファイルを含む)

                installProductList
                    = await Cmn.Install.DownlaodAllInstallProductList(installProductShapeList, liList, easyInstallDrive, optionType);
            }

            if (null == installProductList)
            {
                EnableInputCtrl(true);
                ErrorMessage.Text = "インストールを行う情報の取得に失敗しました。";
                Cmn.Log.InstallStep("インストールを行う情報の取得に失敗しました", true);
                return false;
            }

            // Only the first product's installTargetDir is benchmarked, and an empty list counts
            // as a failure.
            InstallProduct tmpProduct = installProductList.FirstOrDefault();
            if (null == tmpProduct)
            {
                EnableInputCtrl(true);
                ErrorMessage.Text = "インストールを行う情報が見つかりません。";
                Cmn.Log.InstallStep("インストールを行う情報が見つかりません", true);
                return false;
            }

            // ベンチマーク
            string folderName = tmpProduct.installTargetDir;
            if (!await Cmn.WinCtrl.BenchmarkDownloadTime(folderName))
            {
                EnableInputCtrl(true);
                ErrorMessage.Text = "環境の測定に失敗しました。";
                Cmn.Log.InstallStep("環境の測定に失敗しました", true);
                return false;
            }
            // The three speeds read from Cmn.WinCtrl.baseInfo after the benchmark are divided by
            // 1000 before being logged as seconds per MB.
            Cmn.Log.InstallStep(string.Format("ダウンロード速度：{0} sec/MB", Cmn.WinCtrl.baseInfo.download / 1000), false);
            Cmn.Log.InstallStep(string.Format("解凍速度：{0} sec/MB", Cmn.WinCtrl.baseInfo.extract / 1000), false);
            Cmn.Log.InstallStep(string.Format("コピー速度：{0} sec/MB", Cmn.WinCtrl.baseInfo.copy / 1000), false);

            // 予測時間計算
            StringBuilder productMsg = new StringBuilder();
            foreach (var shape in installProductShapeList)
            {
                // A shape with no matching products still gets a line, because its size sums to 0,
                // its total stays 0 ms and it prints as "0 時間0 分".
                var proList = installProductList.FindAll(pro => pro.ProductIdShape == shape);
                if (null == proList)
                {
                    continue;
                }
                var productSize = proList.Select(pro => Cmn.WinCtrl.CheckDataFileSize(pro)).Sum();

                // For example, 104,857,600 bytes of data gives 70 MB to download and 100 MB to
                // extract.
                double downloadSize = ByteToMByte(productSize * 0.7);        // 圧縮率は0.7と仮定
                // In local install mode the download is treated as 0 MB, and its log line below is
                // skipped.
                if (Properties.Settings.Default.localInstallMode)
                {
                    downloadSize = 0d;
                }
                double extractSize = ByteToMByte(productSize);
                double copySize = 0;
                if ((ProductShape.As == shape) || (ProductShape.Nenpinavi == shape))
                {
                    // Only these two shapes have copy time; for every other shape copySize stays
                    // 0.
                    copySize = ByteToMByte(Cmn.Install.CheckOverwriteAD1Size(overwritePaths));
                }
                double downloadTime = Cmn.WinCtrl.CalcDownloadTime(downloadSize);
                double extractTime = Cmn.WinCtrl.CalcExtrTime(extractSize);
                double copyTime = Cmn.WinCtrl.CalcCopyTime(copySize);
                // The three Calc results are added together as milliseconds.
                TimeSpan installTotalTme = TimeSpan.FromMilliseconds(downloadTime + extractTime + copyTime);
                // 0～1分の場合は、1分表示
                if ((0 < installTotalTme.TotalMilliseconds) && (1 >= installTotalTme.TotalMinutes))
                {
                    // Any positive total up to and including one minute shows as one minute, so
                    // 20,000 ms becomes "0 時間1 分". A zero total is left unchanged.
                    installTotalTme = TimeSpan.FromMinutes(1);
                }
                // %h and %m print only the hours and minutes components, so seconds are dropped
                // (90 s shows "0 時間1 分") and any whole days are not shown.
                var totalMsgStr = string.Format("{0:%h} 時間{0:%m} 分", installTotalTme);
                productMsg.AppendFormat("　{0}     ：   {1} {2}"
                    , Cmn.Config.ProductName(shape)
                    , totalMsgStr
                    , Environment.NewLine);

                // ログ出力
                if (!Properties.Settings.Default.localInstallMode)
                {
                    Cmn.Log.InstallStep(string.Format("インストール予測：{0}：ダウンロード {1} MByte {2}", Cmn.Config.ProductName(shape), downloadSize, TimeSpan.FromMilliseconds(downloadTime).ToString()), false);
                }
                Cmn.Log.InstallStep(string.Format("インストール予測：{0}：解凍 {1} MByte {2}", Cmn.Config.ProductName(shape), extractSize, TimeSpan.FromMilliseconds(extractTime).ToString()), false);
                Cmn.Log.InstallStep(string.Format("インストール予測：{0}：環境引継ぎ {1} MByte {2}", Cmn.Config.ProductName(shape), copySize, TimeSpan.FromMilliseconds(copyTime).ToString()), false);
            }
            // This local hides the message property, which is left unchanged.
            string message = productMsg.ToString();

            // 予測時間表示
            if(string.IsNullOrEmpty(message))
            {
                // Reached when installProductShapeList is empty, so no estimate text is shown.
                calcTimeText.Visibility = Visibility.Hidden;
                calcInstallTimeText.Text = string.Empty;
            }
            else
            {
                calcTimeText.Visibility = Visibility.Visible;
                calcInstallTimeText.Text = message;
            }

            EnableInputCtrl(true);
            return true;
        }

        /// <summary>
        /// The catch logs the exception text and re-enables input, because CalcInstallTime restores
        /// input only on its own failure paths.
        /// </summary>
        private async void buttonCalcTime_ClickAsync(object sender, RoutedEventArgs e)
        {
            Cmn.Log.InstallStep("時間予測の開始", false);
            try{
                if(await CalcInstallTime())
                {
                    Cmn.Log.InstallStep("時間予測の成功", false);
                    return;
                }
                Cmn.Log.InstallStep("時間予測の失敗", true);
            }
            catch (Exception er){
                Cmn.Log.InstallStep("時間予測の失敗：" + er.Message, true);
                EnableInputCtrl(true);
            }
        }

        /// <summary>
        /// Moving on requires only a reachable server, not a completed estimate.
        /// </summary>
        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            Cmn.Log.InstallStep("「インストール」ボタンを選択", false);
            // Webサーバーに接続できるかを確認
            if (!Cmn.NetWork.CheckWebliServer())
            {
                ErrorMessage.Text = "ネットが切断されている等の理由により、サーバーに接続できません。";
                return;
            }
            this.OnNext();
        }

        private void buttonPrev_Click(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService.CanGoBack)
                this.NavigationService.GoBack();
        }

        /// <summary>
        /// Passing false disables the three buttons and the scroll viewer, applies CtrlEffect to
        /// the page's visuals, starts the ring and the indeterminate bar, and shows the progress
        /// labels. Passing true reverses all of this before the base class runs.
        /// </summary>
        public override void EnableInputCtrl(bool enable)
        {
            this.buttonPrev.IsEnabled = enable;
            this.buttonNext.IsEnabled = enable;
            this.buttonCalcTime.IsEnabled = enable;
            this.scrollViewer_calcInstallTimeText.IsEnabled = enable;
            this.progRing.IsActive = !enable;
            this.progressBar.IsIndeterminate = !enable;
            var effect = CtrlEffect(enable);
            this.buttonPrev.Effect = effect;
            this.buttonNext.Effect = effect;
            this.errorMessage.Effect = effect;
            this.buttonCalcTime.Effect = effect;
            this.labelMsg.Effect = effect;
            this.installerVerText.Effect = effect;
            this.velvirioLogo.Effect = effect;
            this.velvirioBorder.Effect = effect;
            this.calcInstallTimeText.Effect = effect;
            this.calcTimeText.Effect = effect;
            this.scrollViewer_calcInstallTimeText.Effect = effect;

            this.progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            this.PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            this.progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            base.EnableInputCtrl(enable);
        }

        /// <summary>
        /// Creates the LabelData objects bound to the two progress labels and hides the labels and
        /// the bar until EnableInputCtrl(false) shows them.
        /// </summary>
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
            // The ring is active only while input is disabled by EnableInputCtrl.
            return this.progRing.IsActive;
        }
    }
}
