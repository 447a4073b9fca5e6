/*
 * Opening page that shows the installer title and logo. Pressing OK while Delete and Backspace are
 * both held clears the install information of all products and shuts down; otherwise it logs the
 * click and moves on through OnOk.
 */
using System.Windows;
using System.Windows.Controls;
using InsMan.Cmn;

namespace InsMan.InsPage
{
    /// <summary>
    /// 初期画面
    /// </summary>
    public partial class StartNotes : InstallPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StartNotes()
        {
            InitializeComponent();
            installerVerText.Text = Install.MakeTitleText();
            velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);
        }

        private void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (WinCtrl.IsDeleteKeyPressed() && WinCtrl.IsBackKeyPressed())
            {
                Flow.Uninstaller.AllUninstall();
                Cmn.MessageBox.Show("全製品のインストール情報をクリアしました。");
                OnShutdown();

            }
            else
            {
                Log.InstallStep($"初期画面（弊社製品をご利用いただき、ありがとうございます）で「OK」ボタンをクリック");
                OnOk();
            }
        }
    }
}
