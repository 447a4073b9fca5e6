/*
 * An installer wizard page that shows the licenses in LiList, sorted by license ID, and lets the
 * user pick one before going on. Callers fill LiList and InstallProductShape before the page
 * loads. On Loaded the list is sorted, bound to the list box and logged, and the product logo is
 * set only when the list has entries. Next stores the chosen item in SelectLicenseInfo and calls
 * OnNext, or shows an error when nothing is selected. EnableInputCtrl switches the controls and
 * the progress display together, and IsInstallNow reads the busy state back from the progress
 * ring.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace InsMan.InsPage
{
    /// <summary>
    /// SelectLicense.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectLicense : InstallPage
    {
        public LiInfo SelectLicenseInfo { get; set; }
        public ProductShape InstallProductShape { get; set; }

        /// <summary>
        /// Must be filled before Loaded fires, and it is sorted in place there, so the caller's
        /// list ends up in license ID order too.
        /// </summary>
        public List<LiInfo> LiList { get; set; } = new List<LiInfo>();

        public SelectLicense()
        {
            InitializeComponent();
            InitProgressBar();
            NextButtonLabel = new LabelData { Text = "次へ" };
            buttonNext.DataContext = NextButtonLabel;
            ErrorMessage = new LabelData();
            errorMessage.DataContext = ErrorMessage;

            // Binding and logo selection wait for Loaded, so values set on LiList and
            // InstallProductShape after construction are still used.
            Loaded += LoadedProc;
            velvirioLogo.Source = Cmn.Install.GetLogoImage(ProductShape.Non);
            installerVerText.Text = Cmn.Install.MakeTitleText();
        }

        public string NextLabel
        {
            get { return NextButtonLabel.Text; }
            set { NextButtonLabel.Text = value; }
        }
        private void InitProgressBar()
        {
            ProgressText = new LabelData();
            progressInfo.DataContext = ProgressText;
            progressInfo.Visibility = Visibility.Hidden;

            PercentageText = new LabelData();
            PercentageInfo.DataContext = PercentageText;
            PercentageInfo.Visibility = Visibility.Hidden;
            progressBar.Visibility = Visibility.Hidden;
        }
        // ページが読み込まれた時に呼び出されるイベントハンドラ
        private void LoadedProc(object sender, RoutedEventArgs e)
        {
            // ライセンスIDでソート
            LiList.Sort((dataA, dataB) => dataA.LicenseId.CompareTo(dataB.LicenseId));

            ObservableCollection<LiInfo> liInfos = new ObservableCollection<LiInfo>(LiList);
            listBox.ItemsSource = liInfos;
            Cmn.Log.InstallStep(String.Format("複数ライセンスの選択：{0}の有効なライセンス{1}つを表示",
                                              Cmn.Config.ProductName(InstallProductShape),
                                              liInfos.Count()), false);


            // With no licenses, the product image is never assigned, though the empty list is
            // still bound and its count of 0 is logged.
            if (LiList.FirstOrDefault() == null)
            {
                return;
            }

            // 製品ロゴを切り替える
            image.Source = Cmn.Install.GetLogoImage(InstallProductShape);
        }

        // ボタンが押された時に呼び出されるイベントハンドラ
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // The pattern match is false when SelectedItem is null, so having no selection falls
            // through to the error branch.
            if (listBox.SelectedItem is LiInfo liInfo)
            {
                //以降の画面で使用するので、選択されたライセンス情報を覚えておく
                ErrorMessage.Text = string.Empty;
                // This is set before OnNext so that the following pages can read the chosen
                // license.
                SelectLicenseInfo = liInfo;
                Cmn.Log.InstallStep(String.Format("ライセンスの選択：ライセンスID {0} ライセンス名 {1}", SelectLicenseInfo.LicenseId, SelectLicenseInfo.LicenseName), false);
                OnNext();
            }
            else
            {
                ErrorMessage.Text = "インストールを行うライセンスを選択してください。";
            }

        }

        private void ButtonPrev_Click(object sender, RoutedEventArgs e)
        {
            // GoBack throws when the journal has no back entry, so the Prev button does nothing in
            // that case.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        public override void EnableInputCtrl(bool enable)
        {
            buttonPrev.IsEnabled = enable;
            buttonNext.IsEnabled = enable;
            listBox.IsEnabled = enable;
            // The ring's active state is also the busy flag read by IsInstallNow, so passing false
            // here marks the page as working.
            progRing.IsActive = !enable;
            progressBar.IsIndeterminate = !enable;
            var effect = CtrlEffect(enable);
            labelInfo.Effect = effect;
            buttonPrev.Effect = effect;
            buttonNext.Effect = effect;
            errorMessage.Effect = effect;
            listBox.Effect = effect;
            image.Effect = effect;
            velvirioLogo.Effect = effect;
            velvirioBorder.Effect = effect;
            // The progress texts and bar are shown only while input is disabled; passing true
            // returns them to the hidden state set in InitProgressBar.
            progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;

            base.EnableInputCtrl(enable);
        }
        //処理中であればtrue
        public override bool IsInstallNow()
        {
            return progRing.IsActive;
        }
    }
}
