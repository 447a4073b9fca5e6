/*
 * Page where the user may name the folder of an older installation whose files are carried over
 * into the product given by ProductShape. The constructor fills the path from the detected old
 * installation. Loaded clears the results and sets the heading and check-box text. Next validates
 * the path for that shape only when the check box is ticked, then stores OverwriteOldProductPath
 * and, for Flesty, works out CopyFilePath or OverwriteMessage before OnNext. Back clears those
 * results and calls OnBack.
 */
using System;

namespace InsMan.InsPage {
    /// <summary>
    /// OverwriteProductSettingPage
    /// </summary>
    public partial class OverwriteProductSettingPage : InstallPage {
        /// <summary>
        /// An empty value means nothing is carried over.
        /// </summary>
        public string OverwriteOldProductPath { get; set; } = string.Empty;
        public ProductShape OverwriteProduct { get; set; }
        /// <summary>
        /// Bound to the check box's DataContext, so setting Text relabels the check box.
        /// </summary>
        private LabelData CheckBoxText { get; set; } = new LabelData();
        public string OverwriteMessage { get; set; } = string.Empty;
        public string CopyFilePath { get; set; } = string.Empty;

        public OverwriteProductSettingPage(ProductShape shape) {
            OverwriteProduct = shape;
            this.InitializeComponent();
            ErrorMessage = new LabelData();
            this.errorMessage.DataContext = ErrorMessage;
            this.image.Source = InsMan.Cmn.Install.GetLogoImage(shape);
            this.velvirioLogo.Source = InsMan.Cmn.Install.GetLogoImage(ProductShape.Non);
            this.installerVerText.Text = InsMan.Cmn.Install.MakeTitleText();
            // The path is filled only at construction. Loaded does not touch the text box, so an
            // edited path survives when the page is shown again.
            this.textBoxInstallPath_template.Text = DefaultOldProductPath(shape);
            Loaded += Overwrite_Loaded;
            this.checkBox_template.DataContext = CheckBoxText;
        }

        /// <summary>
        /// Returns an empty string when the old product is not detected or the shape has no case.
        /// Reform and MyHomePalette share the same detection and path.
        /// </summary>
        private string DefaultOldProductPath(ProductShape shape) {
            string path;
            switch (shape) {
            case ProductShape.Flesty:
                if (!InsMan.Cmn.Config.IsInstalledOldFlesty()) {
                    return string.Empty;
                }
                path = InsMan.Cmn.Config.ReadOldFlestyInstallPath();
                break;
            case ProductShape.Designer:
                if (!InsMan.Cmn.Config.IsInstalledPMAGIC()) {
                    return string.Empty;
                }
                path = InsMan.Cmn.Config.ReadPMAGICInstallPath();
                break;
            case ProductShape.Reform:
            case ProductShape.MyHomePalette:
                if (!InsMan.Cmn.Config.IsInstalledOldMyhomePalett()) {
                    return string.Empty;
                }
                path = InsMan.Cmn.Config.ReadOldMyhomepalettePath();
                break;
            default:
                return string.Empty;
            }
            return path;
        }

        /// <summary>
        /// Results are reset each time the page loads, so values from an earlier pass do not reach
        /// the next page unless Next runs again.
        /// </summary>
        private void Overwrite_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            OverwriteOldProductPath = string.Empty;
            ErrorMessage.Text = string.Empty;
            labelPath.Text = MakeTopTitle(OverwriteProduct);
            CheckBoxText.Text = MakeOverwriteItmeText(OverwriteProduct);
            OverwriteMessage = string.Empty;
            CopyFilePath = string.Empty;
        }

        /// <summary>
        /// The item word is used in the check-box text and in the path error messages. Designer
        /// gets its own word, the other three shapes share one, and any other shape gets an empty
        /// string.
        /// </summary>
        private string MakeOverwriteItmeText(ProductShape shape) {
            switch (shape) {
            case ProductShape.Flesty:
                return "保存先";
            case ProductShape.Designer:
                return "テンプレート";
            case ProductShape.Reform:
                return "保存先";
            case ProductShape.MyHomePalette:
                return "保存先";
            default:
                return "";
            }
        }

        private string MakeTopTitle(ProductShape shape) {
            // For a shape with no case the title stays empty, so the message starts with a line
            // break.
            string title = string.Empty;
            switch (shape) {
            case ProductShape.Flesty:
                title = "みつもりフレスティ（旧）→ みつもりフレスティ（新）";
                break;
            case ProductShape.Designer:
                title = "PRESEN MAGIC → デザイナー";
                break;
            case ProductShape.Reform:
                title = "リフォームシミュレーション（旧）→ リフォームシミュレーション（新）";
                break;
            case ProductShape.MyHomePalette:
                title = "マイホームパレット（旧）→ マイホームパレット（新）";
                break;
            }
            // Argument {1} is the platform line break, used twice to split the instruction over
            // lines.
            return string.Format("{0}{1}旧環境を引き継ぐファイル等が保存されている先を指定し、{1}「次へ」をクリックしてください。", title, Environment.NewLine);
        }

        private void ButtonSelPath_Click(object sender, System.Windows.RoutedEventArgs e) {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog("インストール先の選択");
            dialog.IsFolderPicker = true;
            // The dialog opens at the typed path, or at the Desktop when the text box is empty.
            string currentDir =
                (string.IsNullOrEmpty(this.textBoxInstallPath_template.Text)) ?
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop) :
                this.textBoxInstallPath_template.Text;
            dialog.InitialDirectory = currentDir;
            // Only an OK result replaces the text; cancelling keeps whatever was there.
            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok) {
                this.textBoxInstallPath_template.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// The empty check runs first for every shape, so a shape outside the switch passes
        /// whenever the path is non-empty. Reform and MyHomePalette use the same folder test but
        /// give different messages.
        /// </summary>
        private bool CheckInstallPath(out string errorMsg, string path, ProductShape shape) {
            errorMsg = string.Empty;

            string itemText = MakeOverwriteItmeText(shape);
            if (string.IsNullOrEmpty(path)) {
                errorMsg = string.Format("{0}のパスを設定してください。", itemText);
                return false;
            }

            switch (shape) {
            case ProductShape.Flesty:
                if (!InsMan.Cmn.Config.IsFlestyInstallDir(path)) {
                    errorMsg = string.Format("みつもりフレスティの環境ではないので引き継げません");
                    return false;
                }
                break;
            case ProductShape.Designer:
                if (!InsMan.Cmn.Config.IsPMAGICInstallDir(path)) {
                    errorMsg = string.Format("{0}にはPRESEN MAGICのインストールパスを指定してください。", itemText);
                    return false;
                }
                break;
            case ProductShape.Reform:
                if (!InsMan.Cmn.Config.IsOldMyhomePaletteInstallDir(path)) {
                    errorMsg = string.Format("リフォームシミュレーションの環境ではないので引き継げません");
                    return false;
                }
                break;
            case ProductShape.MyHomePalette:
                if (!InsMan.Cmn.Config.IsOldMyhomePaletteInstallDir(path)) {
                    errorMsg = string.Format("マイホームパレットの環境ではないので引き継げません");
                    return false;
                }
                break;
            }

            return true;
        }

        /// <summary>
        /// Only Flesty produces copy information; every other shape leaves both results empty. If
        /// Flesty.ini already exists in the chosen folder, nothing is copied and no message is set.
        /// Otherwise the Windows folder's Flesty.ini becomes the copy source, and if that file is
        /// missing too, a message says default settings will be used.
        /// </summary>
        private void MakeSystemFileCopyInfo() {
            OverwriteMessage = string.Empty;
            CopyFilePath = string.Empty;
            // みつもりフレスティの旧設定ファイル：Flesty.ini
            if (OverwriteProduct == ProductShape.Flesty) {
                // みつもりフレスティの新環境に設定保存先に既に旧設定ファイルが存在してる
                string targetPath = System.IO.Path.Combine(OverwriteOldProductPath, "Flesty.ini");
                if (System.IO.File.Exists(targetPath)) {
                    return;
                }

                // 旧環境の設定ファイルをコピー元として設定
                string flesty07Ini = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Flesty.ini");
                if (System.IO.File.Exists(flesty07Ini)) {
                    CopyFilePath = flesty07Ini;
                } else {
                    OverwriteMessage = "みつもりフレスティの環境引継ぎ先に旧設定ファイルがない為、初期値で設定します。";
                }
            }
        }


        private void ButtonNext_Click(object sender, System.Windows.RoutedEventArgs e) {
            MakeOverwriteItmeText(OverwriteProduct);
            string overwritePath = string.Empty;
            // With the box unticked the path is neither validated nor used, so overwritePath stays
            // empty.
            if (this.checkBox_template.IsChecked.Value) {
                string errorMessage;
                if (!CheckInstallPath(out errorMessage, this.textBoxInstallPath_template.Text, OverwriteProduct)) {
                    ErrorMessage.Text = errorMessage;
                    return;
                }
                overwritePath = this.textBoxInstallPath_template.Text;
            }

            OverwriteOldProductPath = overwritePath;
            if (!string.IsNullOrEmpty(overwritePath)) {
                InsMan.Cmn.Log.InstallStep(string.Format("{0}引継ぎパスを設定：{1}", InsMan.Cmn.Config.ProductName(OverwriteProduct), overwritePath));
            }
            ErrorMessage.Text = string.Empty;

            // This must follow the assignment of OverwriteOldProductPath, because the Flesty check
            // combines that path with the file name.
            MakeSystemFileCopyInfo();
            OnNext();
        }

        private void ButtonPrev_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Clearing the results before OnBack stops a takeover choice from an earlier pass from
            // outliving the back step.
            OverwriteOldProductPath = string.Empty;
            OverwriteMessage = string.Empty;
            CopyFilePath = string.Empty;
            OnBack();
        }

        /// <summary>
        /// コントロールの使用可能、不可制御
        /// </summary>
        public override void EnableInputCtrl(bool enable) {
            this.buttonNext.IsEnabled = enable;
            this.buttonPrev.IsEnabled = enable;
            this.labelPath.IsEnabled = enable;
            // The ring marks the busy state that IsInstallNow reports.
            this.progRing.IsActive = !enable;
            var effect = CtrlEffect(enable);
            this.buttonNext.Effect = effect;
            this.buttonPrev.Effect = effect;
            this.labelPath.Effect = effect;
            this.errorMessage.Effect = effect;
            this.image.Effect = effect;
            this.velvirioLogo.Effect = effect;
            this.velvirioBorder.Effect = effect;
            this.installerVerText.Effect = effect;
            base.EnableInputCtrl(enable);
        }
        
        public override bool IsInstallNow() {
            return progRing.IsActive;
        }

        private void checkBox_template_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The path box and the browse button are usable only while the check box is ticked.
            this.textBoxInstallPath_template.IsEnabled = this.checkBox_template.IsChecked.Value;
            this.buttonSelPath_template.IsEnabled = this.checkBox_template.IsChecked.Value;
        }

        /// <summary>
        /// Each supported shape maps to its own manual document; any other shape gets an empty
        /// string.
        /// </summary>
        private string HelpPath(ProductShape shape) {
            switch (shape) {
            case ProductShape.Flesty:
                return "http://info.manual-site.example/Infomation/TakeOverFromAnotherPC_Flesty.pdf";
            case ProductShape.Designer:
                return "http://info.manual-site.example/Infomation/TakeOverFromAnotherPC_Designer.pdf";
            case ProductShape.Reform:
                return "http://info.manual-site.example/Infomation/TakeOverFromAnotherPC_Reform.pdf";
            case ProductShape.MyHomePalette:
                return "http://info.manual-site.example/Infomation/TakeOverFromAnotherPC_MyHomePalette.pdf";
            default:
                return "";
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            InsMan.Cmn.Log.InstallStep("他のPCから引き継ぐPDFマニュアルを開く（デザイナー）");
            try {
                // Process.Start hands the address to the shell's default handler. Any exception is
                // logged, not rethrown.
                System.Diagnostics.Process.Start(HelpPath(OverwriteProduct));
            } catch (Exception ex) {
                InsMan.Cmn.Log.InstallStep("他のPCから引き継ぐPDFマニュアルを開く失敗：" + ex.Message, true);
            }
            // Marking the event handled stops the Hyperlink from navigating the frame to the
            // address itself.
            e.Handled = true;
        }
    }
}
