using InsMan.Cmn;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace InsMan.InsPage
{
    /// <summary>
    /// 完了画面（インストール成功・失敗の結果表示）
    /// </summary>
    public partial class Finish : InstallPage
    {
        /// <summary>
        /// インストールに失敗した製品（失敗時のみ）
        /// </summary>
        public List<InstallProduct> ErrorProductLsit { get; set; }

        /// <summary>
        /// 記録されたエラー（失敗時のみ）
        /// </summary>
        public List<string> ExceptionList { get; set; }

        /// <summary>
        /// インストールに成功した製品（成功時のみ）
        /// </summary>
        public List<InstallProduct> InstalledProductList { get; set; }

        /// <summary>
        /// インストールを選択した製品（成功時のみ）
        /// </summary>
        public List<ProductShape> SelectInstallProductShapeList { get; set; }

        /// <summary>
        /// デバッグモード時のみ表示する情報
        /// </summary>
        public string DebugMsg { get; set; } = string.Empty;

        public Finish()
        {
            InitializeComponent();

            this.velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);
            this.installerVerText.Text = Install.MakeTitleText();

            this.Loaded += Finish_Loaded;
        }

        private void Finish_Loaded(object sender, RoutedEventArgs e)
        {
            var text = new StringBuilder();

            if (null != ErrorProductLsit)
            {
                this.labelMsg.Text = "インストールに失敗しました。";
                foreach (var product in ErrorProductLsit)
                {
                    text.AppendLine(string.Format("{0} {1}", Config.ProductName(product.DataIdShape), product.text));
                }
                foreach (var error in ExceptionList)
                {
                    text.AppendLine(error);
                }
            }
            else
            {
                this.labelMsg.Text = string.Join("、", SelectInstallProductShapeList.Select(shape => Config.ProductName(shape))) + "のインストールが完了しました。";
                foreach (var product in InstalledProductList)
                {
                    Data data = product.dataList.LastOrDefault();
                    text.AppendLine(string.Format("{0} {1} Ver{2}", Config.ProductName(product.DataIdShape), product.text, (null == data) ? string.Empty : data.installVer));
                }
            }
            this.resultText.Text = text.ToString();

            this.debugText.Text = DebugMsg;
            this.debugText.Visibility = Config.DebugMode ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void ButtonOk_ClickAsync(object sender, RoutedEventArgs e)
        {
            Log.InstallStep("完了画面で「OK」ボタンをクリック", false);
            EnableInputCtrl(false);

            // ログを送り終わるまで待つ
            await Log.WaitPostEndTaskAsync();
            OnOk();
        }

        public override void EnableInputCtrl(bool enable)
        {
            this.buttonOk.IsEnabled = enable;
            this.scrollViewer_resultText.IsEnabled = enable;
            this.progRing.IsActive = !enable;
            var effect = CtrlEffect(enable);
            this.buttonOk.Effect = effect;
            this.labelMsg.Effect = effect;
            this.resultText.Effect = effect;
            this.debugText.Effect = effect;
            this.scrollViewer_resultText.Effect = effect;
            this.installerVerText.Effect = effect;
            this.velvirioLogo.Effect = effect;
            this.velvirioBorder.Effect = effect;
            base.EnableInputCtrl(enable);
        }

        public override bool IsInstallNow()
        {
            return this.progRing.IsActive;
        }
    }
}
