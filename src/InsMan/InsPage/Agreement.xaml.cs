using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Navigation;
using InsMan.Cmn;

namespace InsMan.InsPage
{
    /// <summary>
    /// 同意画面
    /// </summary>
    public partial class Agreement : InstallPage
    {
        // 同梱PDFの相対パス（設定が無ければ既定値）
        private LocalPaths localPaths;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Agreement()
        {
            InitializeComponent();
            Config.LoadLocalPaths(out localPaths);
            velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);
            installerVerText.Text = Install.MakeTitleText();
        }

        // 同梱PDFを開く
        private void OpenPdf(string relativePath)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
            Log.InstallStep("PDFを開く：" + path);
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Log.InstallStep("PDFを開く失敗：" + ex.Message, true);
            }
        }

        private void HyperlinkPrivacy_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OpenPdf(localPaths.Privacypolicy);
            e.Handled = true;
        }

        private void HyperlinkLicense_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OpenPdf(localPaths.OpenLicense);
            e.Handled = true;
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            Log.InstallStep("同意画面で「同意する」ボタンをクリック");
            OnOk();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Log.InstallStep("同意画面で「キャンセル」ボタンをクリック");
            OnShutdown();
        }
    }
}
