/*
 * Page for choosing the repair scope: program files only, or everything. Two buttons act as an
 * exclusive pair, and each click handler checks one and unchecks the other. Next turns the state
 * of buttonProgram into Mode, logs the choice and calls OnNext. Back returns through the frame's
 * history and is hidden in trial mode. The progress text, percentage and bar appear only while
 * EnableInputCtrl(false) holds the page busy.
 */
namespace InsMan.InsPage {
    /// <summary>
    /// RepairType
    /// </summary>
    public partial class RepairType : InstallPage {
        public RepairMode Mode { get; set; }

        public RepairType() {
            InitializeComponent();
            // The buttons are set from whatever Mode holds while the constructor runs.
            buttonProgram.IsChecked = (Mode == RepairMode.Program);
            buttonAll.IsChecked = (Mode == RepairMode.All);
            ErrorMessage = new LabelData();
            this.errorMessage.DataContext = ErrorMessage;
            InitProgressBar();
            velvirioLogo.Source = InsMan.Cmn.Install.GetLogoImage(ProductShape.Non);
            installerVerText.Text = InsMan.Cmn.Install.MakeTitleText();
            // In trial mode the Back button is hidden, so this page cannot return to the previous
            // one.
            if (InsMan.Cmn.Trial.TrialMode) {
                this.buttonPrev.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void InitProgressBar() {
            ProgressText = new LabelData();
            this.progressInfo.DataContext = ProgressText;
            this.progressInfo.Visibility = System.Windows.Visibility.Hidden;
            PercentageText = new LabelData();
            this.PercentageInfo.DataContext = PercentageText;
            this.PercentageInfo.Visibility = System.Windows.Visibility.Hidden;
            this.progressBar.Visibility = System.Windows.Visibility.Hidden;
        }

        public override void EnableInputCtrl(bool enable) {
            this.buttonPrev.IsEnabled = enable;
            this.buttonNext.IsEnabled = enable;
            this.buttonProgram.IsEnabled = enable;
            this.buttonAll.IsEnabled = enable;
            this.progRing.IsActive = !enable;
            // The bar is indeterminate while busy, because this page itself sets no percentage.
            this.progressBar.IsIndeterminate = !enable;
            var effect = CtrlEffect(enable);
            this.buttonPrev.Effect = effect;
            this.buttonNext.Effect = effect;
            this.errorMessage.Effect = effect;
            this.velvirioLogo.Effect = effect;
            this.velvirioBorder.Effect = effect;
            this.label.Effect = effect;
            this.labelNew.Effect = effect;
            this.buttonProgram.Effect = effect;
            this.buttonAll.Effect = effect;
            this.labelNew.Effect = effect;
            this.labelUpdate.Effect = effect;
            this.installerVerText.Effect = effect;
            this.progressInfo.Visibility = (enable == true ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible);
            this.PercentageInfo.Visibility = (enable == true ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible);
            this.progressBar.Visibility = (enable == true ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible);
            base.EnableInputCtrl(enable);
        }
        
        public override bool IsInstallNow() {
            return progRing.IsActive;
        }
        
        
        private void ButtonProgram_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Checking one button and clearing the other keeps exactly one choice selected.
            this.buttonProgram.IsChecked = true;
            this.buttonAll.IsChecked = false;
        }
        
        private void ButtonNext_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Mode comes from buttonProgram alone: checked gives Program, and anything else gives
            // All.
            Mode = (this.buttonProgram.IsChecked ? RepairMode.Program : RepairMode.All);
            InsMan.Cmn.Log.InstallStep(string.Format("修復タイプ「{0}」を選択", (this.buttonProgram.IsChecked ? "プログラム" : "全て")));
            OnNext();
        }
        
        private void ButtonAll_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.buttonProgram.IsChecked = false;
            this.buttonAll.IsChecked = true;
        }
        
        private void ButtonPrev_Click(object sender, System.Windows.RoutedEventArgs e) {
            // GoBack is called only when the frame has a back entry.
            if (this.NavigationService.CanGoBack) {
                this.NavigationService.GoBack();
            }
        }
    }
}
