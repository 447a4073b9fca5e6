/*
 * Confirmation page with an OK-labelled Next button and a Back button. Next only calls OnNext.
 * Back calls InitEvent and then returns through the frame's history. The progress text, percentage
 * and bar stay hidden until EnableInputCtrl(false) shows them together with an indeterminate bar.
 * NextLabel reads and writes the text bound to the Next button.
 */
namespace InsMan.InsPage {
    /// <summary>
    /// OverwriteBukkenMDB
    /// </summary>
    public partial class OverwriteBukkenMDB : InstallPage {
        public OverwriteBukkenMDB() {
            this.InitializeComponent();
            NextButtonLabel = new LabelData();
            // NextButtonLabel must exist before the NextLabel setter runs below, because the
            // setter writes straight to its Text.
            this.buttonNext.DataContext = NextButtonLabel;
            ErrorMessage = new LabelData();
            this.errorMessage.DataContext = ErrorMessage;
            // Progress controls start hidden and become visible only while the inputs are
            // disabled.
            InitProgressBar();
            this.image.Source = InsMan.Cmn.Install.GetLogoImage(ProductShape.As);
            velvirioLogo.Source = InsMan.Cmn.Install.GetLogoImage(ProductShape.Non);
            NextLabel = "OK";
            installerVerText.Text = InsMan.Cmn.Install.MakeTitleText();
        }
        
        /// <summary>
        /// Changing this value relabels the Next button through its DataContext binding.
        /// </summary>
        public string NextLabel {
            get {
                return NextButtonLabel.Text;
            }
            set {
                NextButtonLabel.Text = value;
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
            this.progRing.IsActive = !enable;
            // The bar is indeterminate while busy because this page reports no percentage of its
            // own.
            this.progressBar.IsIndeterminate = !enable;
            var effect = CtrlEffect(enable);
            this.buttonPrev.Effect = effect;
            this.buttonNext.Effect = effect;
            this.errorMessage.Effect = effect;
            this.image.Effect = effect;
            this.velvirioLogo.Effect = effect;
            this.velvirioBorder.Effect = effect;
            this.label.Effect = effect;
            this.labelNew1.Effect = effect;
            // Progress text, percentage and bar are shown exactly while the inputs are disabled.
            this.progressInfo.Visibility = (enable == true ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible);
            this.PercentageInfo.Visibility = (enable == true ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible);
            this.progressBar.Visibility = (enable == true ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible);
            base.EnableInputCtrl(enable);
        }
        
        public override bool IsInstallNow() {
            return progRing.IsActive;
        }
        
        private void ButtonNext_Click(object sender, System.Windows.RoutedEventArgs e) {
            OnNext();
        }
        
        private void ButtonPrev_Click(object sender, System.Windows.RoutedEventArgs e) {
            // InitEvent runs before GoBack; the previous page is reached through the frame's
            // history, not through OnBack.
            InitEvent();
            // Checking CanGoBack avoids calling GoBack when the frame has no back entry.
            if (this.NavigationService.CanGoBack) {
                this.NavigationService.GoBack();
            }
        }
    }
}
