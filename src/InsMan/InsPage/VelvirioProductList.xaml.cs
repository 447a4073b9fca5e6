/*
 * Drives the product-selection page of a WPF installer. The user toggles up to six product
 * buttons, picks a fixed drive, sets overwrite checkboxes for older products, and chooses whether
 * reform-type products go in as an A's option or stand alone. The caller must set Mode and
 * InstallLicenseInfo before the Loaded event, because LoadedProc reads both to decide which
 * buttons are enabled. The next, custom and Hard buttons each build a list of follow-up pages
 * (overwrite settings, license choice, product settings) and chain them through
 * OnNextPageNavigated handlers. The last page in the chain leads to the shared
 * InstallTimeCheckPage, sometimes by way of OverwriteBukkenPage. The page objects are kept in
 * properties and reused by every start, and OldProductDataPaths is filled from them just before
 * the time-check page is prepared.
 */
namespace InsMan.InsPage
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using InsMan.Cmn;

    public partial class VelvirioProductList : InstallPage
    {
        /// <summary>
        /// インストールモードを取得または設定します。
        /// </summary>
        public InstallMode Mode { get; set; }

        /// <summary>
        /// ライセンス情報リストを取得または設定します。
        /// </summary>
        public List<LiInfo> InstallLicenseInfo { get; set; }

        /// <summary>
        /// A's（エース）がインストールされているかを示す値を取得または設定します。
        /// </summary>
        bool IsInstalledAs { get; set; }

        /// <summary>
        /// 旧リフォームシミュレーションを上書きするかを示す値を取得します。
        /// </summary>
        public bool OverwriteRf
        {
            // Rebuilds the checked-product list on every read, so the value always follows the
            // current button state. It is true only when ProductShape.Reform is selected and the
            // shared reform checkbox is ticked; an indeterminate (null) checkbox counts as false.
            get
            {
                List<ProductShape> productList;
                // GetInstallProductList also adds the trial product in trial mode, so the trial
                // product counts as selected here.
                GetInstallProductList(out productList);
                if (productList.Exists(p => p == ProductShape.Reform))
                {
                    if (checkBoxOverwriteRf.IsChecked.HasValue)
                    {
                        return checkBoxOverwriteRf.IsChecked.Value;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 旧マイホームパレットを上書きするかを示す値を取得します。
        /// </summary>
        public bool OverwriteMyHomePalette
        {
            // Same pattern as OverwriteRf, but keyed on ProductShape.MyHomePalette. It reads the
            // same checkBoxOverwriteRf, so one checkbox serves both reform-type products;
            // EnableCheckBoxState swaps that checkbox's wording to match whichever product is
            // relevant.
            get
            {
                List<ProductShape> productList;
                GetInstallProductList(out productList);
                if (productList.Exists(p => p == ProductShape.MyHomePalette))
                {
                    if (checkBoxOverwriteRf.IsChecked.HasValue)
                    {
                        return checkBoxOverwriteRf.IsChecked.Value;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 旧みつもりフレスティを上書きするかを示す値を取得します。
        /// </summary>
        public bool OverwriteFlesty
        {
            // True only when ProductShape.Flesty is selected and checkBoxOverwriteFlesty is
            // ticked; a null IsChecked gives false.
            get
            {
                List<ProductShape> productList;
                GetInstallProductList(out productList);
                if (productList.Exists(p => p == ProductShape.Flesty))
                {
                    if (checkBoxOverwriteFlesty.IsChecked.HasValue)
                    {
                        return checkBoxOverwriteFlesty.IsChecked.Value;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// アドワン・1.0を上書きするかを示す値を取得します。
        /// </summary>
        public bool OverwriteADFlg
        {
            // ProductShape.As and ProductShape.Nenpinavi share checkBoxOverwriteAD, so selecting
            // either one lets the checkbox decide. AddOverwriteADPage uses this flag to decide
            // whether OverwriteADPage joins the page chain.
            get
            {
                List<ProductShape> productList;
                GetInstallProductList(out productList);
                if (productList.Exists(p => p == ProductShape.As || p == ProductShape.Nenpinavi))
                {
                    if (checkBoxOverwriteAD.IsChecked.HasValue)
                    {
                        return checkBoxOverwriteAD.IsChecked.Value;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Designer（Pマジ）・2.0を上書きするかを示す値を取得します。
        /// </summary>
        public bool OverwritePMAGICFlg
        {
            // True only when ProductShape.Designer is selected and checkBoxOverwritePMAGIC is
            // ticked; AddOverwriteProductSettingPage reads it to add OverwritePMAGICPage.
            get
            {
                List<ProductShape> productList;
                GetInstallProductList(out productList);
                if (productList.Exists(p => p == ProductShape.Designer))
                {
                    if (checkBoxOverwritePMAGIC.IsChecked.HasValue)
                    {
                        return checkBoxOverwritePMAGIC.IsChecked.Value;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// インストール先のドライブを示す値を取得します。
        /// </summary>
        public string RootDrive
        {
            // The combo items are the drive-root strings built in InitDriveInfo. The as-cast gives
            // null when nothing is selected, and that null then flows into
            // CheckAsOptionEasyInstall, IsDispOverwriteBukkenMDBPage and the time-check page.
            get
            {
                return comboBoxDrive.SelectedValue as string;
            }
        }

        /// <summary>
        /// メッセージを取得または設定します。
        /// </summary>
        private LabelData Message { get; set; } = new LabelData();

        /// <summary>
        /// A'sのチェックボックス文言を取得または設定します。
        /// </summary>
        private LabelData CheckBoxTextAs { get; set; } = new LabelData();

        /// <summary>
        /// リフォームシミュレーションのチェックボックス文言を取得または設定します。
        /// </summary>
        private LabelData CheckBoxTextRf { get; set; } = new LabelData();

        /// <summary>
        /// 旧製品のデータパスを取得または設定します。
        /// </summary>
        private OverwriteSettingPaths OldProductDataPaths { get; set; } = new OverwriteSettingPaths();

        /// <summary>
        /// アドワン設定ページを取得または設定します。
        /// </summary>
        private OverwriteAD OverwriteADPage { get; set; } = new OverwriteAD();

        /// <summary>
        /// Pマジのページを取得または設定します。
        /// </summary>
        private OverwriteProductSettingPage OverwritePMAGICPage { get; set; } = new OverwriteProductSettingPage(ProductShape.Designer);

        /// <summary>
        /// フレスティ設定ページを取得または設定します。
        /// </summary>
        private OverwriteProductSettingPage OverwriteFlestyPage { get; set; } = new OverwriteProductSettingPage(ProductShape.Flesty);

        /// <summary>
        /// リフォームシミュレーション設定ページを取得または設定します。
        /// </summary>
        private OverwriteProductSettingPage OverwriteReformPage { get; set; } = new OverwriteProductSettingPage(ProductShape.Reform);

        /// <summary>
        /// マイホームパレットページを取得または設定します。
        /// </summary>
        private OverwriteProductSettingPage OverwriteMyHomePalettePage { get; set; } = new OverwriteProductSettingPage(ProductShape.MyHomePalette);

        /// <summary>
        /// 物件データ設定ページを取得または設定します。
        /// </summary>
        private OverwriteBukkenMDB OverwriteBukkenPage { get; set; } = new OverwriteBukkenMDB();

        /// <summary>
        /// インストール時間確認ページを取得または設定します。
        /// </summary>
        private InstallTimeCheck InstallTimeCheckPage { get; set; } = new InstallTimeCheck();

        /// <summary>
        /// Initializes a new instance of the VelvirioProductList class.
        /// </summary>
        public VelvirioProductList()
        {
            // Must run first: every later line in the constructor touches controls declared in
            // XAML.
            this.InitializeComponent();

            // Creates the progress bindings and hides the progress controls until
            // EnableInputCtrl(false) shows them.
            this.InitProgressBar();

            // Fills the drive list and preselects the system drive, so RootDrive has a value
            // before any button can be pressed.
            this.InitDriveInfo();

            // バインド
            this.label.DataContext = this.Message;
            // Only the binding object is created here; InitViewCtrl writes the caption that
            // matches Mode once the page has loaded.
            this.NextButtonLabel = new LabelData();
            this.buttonNext.DataContext = this.NextButtonLabel;

            // The validation methods (InputCheck, CheckInstalledProduct, CheckAsOptionEasyInstall)
            // write failures into this; InputCheck clears it on success.
            this.ErrorMessage = new LabelData();
            this.errorMessage.DataContext = this.ErrorMessage;

            // Mode and InstallLicenseInfo are settable properties assigned after construction, so
            // everything that depends on them waits for the Loaded event rather than running here.
            this.Loaded += this.LoadedProc;

            this.velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);
            // Cached once. CheckAsOptionEasyInstall and InputCheck compare against this value, so
            // an install of A's made after this point is not seen by this page.
            this.IsInstalledAs = Install.IsInstalled(ProductShape.As);
            // Each overwrite checkbox starts ticked when Config detects the matching older
            // product. The reform checkbox is seeded from the older MyHomePalette detection.
            // Ticking alone does nothing: the Overwrite* properties also require the matching
            // product button to be checked.
            this.checkBoxOverwriteAD.IsChecked = Config.IsInstalledAD1();
            this.checkBoxOverwritePMAGIC.IsChecked = Config.IsInstalledPMAGIC();
            this.checkBoxOverwriteFlesty.IsChecked = Config.IsInstalledOldFlesty();
            this.checkBoxOverwriteRf.IsChecked = Config.IsInstalledOldMyhomePalett();
            // The default install type is the A's option. OptionType only reports it while both
            // radio buttons are visible and enabled.
            this.radioButtonAsOption.IsChecked = true;

            // Config.DebugModeがtrueならインストールレベルを表示にする（デバッグ・リリースアプリ判定）
            if (Config.DebugMode)
            {
                // buttonHard opens ButtonHard_Click, which skips InputCheck and the drive
                // consistency checks.
                this.buttonHard.Visibility = Visibility.Visible;
            }

            // installerVerText is later shown only in update and repair modes (see InitViewCtrl).
            this.installerVerText.Text = Install.MakeTitleText();

            // EnableCheckBoxState rewrites CheckBoxTextAs.Text and CheckBoxTextRf.Text, and these
            // checkboxes display that text through their DataContext.
            this.checkBoxOverwriteAD.DataContext = this.CheckBoxTextAs;
            this.checkBoxOverwriteRf.DataContext = this.CheckBoxTextRf;

            // 体験版対応
            if (Trial.TrialMode)
            {
                // UI制御
                this.grid_product.Visibility = Visibility.Hidden;
                // The trial button replaces the product grid. GetInstallProductList then adds
                // Trial.TrialProduct on its own, so the selection is never empty in trial mode.
                this.button_Trial.Visibility = Visibility.Visible;
                this.trial_iconImage.Source = Install.GetLogoImage(Trial.TrialProduct);

                // Only ProductShape.As and ProductShape.Nenpinavi get a name; any other trial
                // product keeps whatever the XAML holds. Each return simply ends the constructor,
                // since nothing follows the switch.
                switch (Trial.TrialProduct)
                {
                    case ProductShape.As:
                        this.trial_productName.Content = "A's（エース）";
                        return;
                    case ProductShape.Nenpinavi:
                        this.trial_productName.Content = "建もの燃費ナビ";
                        this.trial_subTitleText.Content = "powered by A's";
                        // The height is raised only when a subtitle is shown, leaving room for the
                        // second line.
                        this.trial_subTitleText.Height = 26;
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Creates separate LabelData objects for the progress text and the percentage, and starts
        /// all three progress elements hidden. EnableInputCtrl toggles their visibility against the
        /// input state.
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

        /// <summary>
        /// Applies the mode-specific layout. New mode enables buttons for products that are not
        /// installed yet; update and repair modes enable only installed ones. LoadedProc calls this
        /// first and then disables unlicensed products, so a missing license always wins over this
        /// method's settings.
        /// </summary>
        private void InitViewCtrl()
        {
            switch (this.Mode)
            {
                // New mode shows the overwrite, custom, drive and install-type controls; the
                // update and repair branches hide all of them.
                case InstallMode.New:
                    this.NextButtonLabel.Text = "簡単インストール";

                    this.checkBoxOverwriteAD.Visibility = Visibility.Visible;
                    this.checkBoxOverwritePMAGIC.Visibility = Visibility.Visible;
                    this.checkBoxOverwriteFlesty.Visibility = Visibility.Visible;
                    this.checkBoxOverwriteRf.Visibility = Visibility.Visible;
                    this.label_OverwriteAD.Visibility = Visibility.Visible;

                    this.buttonCstm.Visibility = Visibility.Visible;
                    this.comboBoxDrive.Visibility = Visibility.Visible;
                    this.subLabel.Visibility = Visibility.Visible;

                    this.installerVerText.Visibility = Visibility.Hidden;

                    this.label_InstallType.Visibility = Visibility.Visible;
                    this.radioButtonAsOption.Visibility = Visibility.Visible;
                    this.radioButtonAlone.Visibility = Visibility.Visible;

                    // 体験版対応
                    if (Trial.TrialMode)
                    {
                        this.Message.Text = Trial.TrialProduct == ProductShape.Nenpinavi ? "建もの燃費ナビ　体験版のインストールを行います。" : "A’s体験版のインストールを行います。";
                        // The {0} placeholders become Environment.NewLine, which splits the hint
                        // into three lines.
                        this.subLabel.Text = string.Format("「簡単インストール」または「カスタムインストール」をクリックしてください。{0}「簡単インストール」は、インストール先のドライブを選択することができます。{0}「カスタムインストール」は、詳細設定後、インストールを行います。", Environment.NewLine);
                    }
                    else
                    {
                        this.Message.Text = "インストールする製品をクリックし選択してください（複数選択可）。";
                    }

                    // buttonA and buttonN block each other: if either ProductShape.As or
                    // ProductShape.Nenpinavi is installed, both buttons are disabled. The same
                    // applies to buttonR and buttonM with ProductShape.Reform and
                    // ProductShape.MyHomePalette.
                    this.buttonA.IsEnabled = !Install.IsInstalled(ProductShape.As) && !Install.IsInstalled(ProductShape.Nenpinavi);
                    this.buttonP.IsEnabled = !Install.IsInstalled(ProductShape.Designer);
                    this.buttonF.IsEnabled = !Install.IsInstalled(ProductShape.Flesty);
                    this.buttonN.IsEnabled = !Install.IsInstalled(ProductShape.As) && !Install.IsInstalled(ProductShape.Nenpinavi);
                    this.buttonR.IsEnabled = !Install.IsInstalled(ProductShape.Reform) && !Install.IsInstalled(ProductShape.MyHomePalette);
                    this.buttonM.IsEnabled = !Install.IsInstalled(ProductShape.Reform) && !Install.IsInstalled(ProductShape.MyHomePalette);

                    // These values do not last: LoadedProc calls EnableCheckBoxState right after
                    // this method, and it sets each checkbox's IsEnabled from the button's checked
                    // state instead.
                    this.checkBoxOverwriteAD.IsEnabled = this.buttonA.IsEnabled || this.buttonN.IsEnabled;
                    this.checkBoxOverwritePMAGIC.IsEnabled = this.buttonP.IsEnabled;
                    this.checkBoxOverwriteFlesty.IsEnabled = this.buttonF.IsEnabled;
                    this.checkBoxOverwriteRf.IsEnabled = this.buttonR.IsEnabled || this.buttonM.IsEnabled;

                    // In debug mode every button is enabled even if the product is installed.
                    // LoadedProc's license checks still run afterwards and can disable them again.
                    if (Config.DebugMode)
                    {
                        this.buttonA.IsEnabled = true;
                        this.buttonP.IsEnabled = true;
                        this.buttonF.IsEnabled = true;
                        this.buttonN.IsEnabled = true;
                        this.buttonR.IsEnabled = true;
                        this.buttonM.IsEnabled = true;
                        this.checkBoxOverwriteAD.IsEnabled = true;
                        this.checkBoxOverwritePMAGIC.IsEnabled = true;
                        this.checkBoxOverwriteFlesty.IsEnabled = true;
                        this.checkBoxOverwriteRf.IsEnabled = true;
                    }

                    break;
                // With the install-type radio buttons hidden, OptionType returns OptionInstall.Non
                // for every update.
                case InstallMode.Update:
                    this.NextButtonLabel.Text = "更 新";

                    this.checkBoxOverwriteAD.Visibility = Visibility.Hidden;
                    this.checkBoxOverwritePMAGIC.Visibility = Visibility.Hidden;
                    this.checkBoxOverwriteFlesty.Visibility = Visibility.Hidden;
                    this.checkBoxOverwriteRf.Visibility = Visibility.Hidden;
                    this.label_OverwriteAD.Visibility = Visibility.Hidden;

                    this.buttonCstm.Visibility = Visibility.Hidden;
                    this.comboBoxDrive.Visibility = Visibility.Hidden;
                    this.subLabel.Visibility = Visibility.Hidden;

                    this.label_InstallType.Visibility = Visibility.Hidden;
                    this.radioButtonAsOption.Visibility = Visibility.Hidden;
                    this.radioButtonAlone.Visibility = Visibility.Hidden;

                    this.Message.Text = "更新する製品を選択し、「更新」をクリックしてください。";

                    // Here, unlike New mode, each button depends only on its own product being
                    // installed. For example, ProductShape.As installed and ProductShape.Nenpinavi
                    // not installed enables buttonA and leaves buttonN disabled.
                    this.buttonA.IsEnabled = Install.IsInstalled(ProductShape.As);
                    this.buttonP.IsEnabled = Install.IsInstalled(ProductShape.Designer);
                    this.buttonF.IsEnabled = Install.IsInstalled(ProductShape.Flesty);
                    this.buttonN.IsEnabled = Install.IsInstalled(ProductShape.Nenpinavi);
                    this.buttonR.IsEnabled = Install.IsInstalled(ProductShape.Reform);
                    this.buttonM.IsEnabled = Install.IsInstalled(ProductShape.MyHomePalette);

                    this.installerVerText.Visibility = Visibility.Visible;

                    break;
                // Repair mirrors update: the same controls are hidden and the same enable rule
                // applies; only the caption and message differ.
                case InstallMode.Repair:
                    this.NextButtonLabel.Text = "修 復";

                    this.checkBoxOverwriteAD.Visibility = Visibility.Hidden;
                    this.checkBoxOverwritePMAGIC.Visibility = Visibility.Hidden;
                    this.checkBoxOverwriteFlesty.Visibility = Visibility.Hidden;
                    this.checkBoxOverwriteRf.Visibility = Visibility.Hidden;
                    this.label_OverwriteAD.Visibility = Visibility.Hidden;

                    this.buttonCstm.Visibility = Visibility.Hidden;
                    this.comboBoxDrive.Visibility = Visibility.Hidden;
                    this.subLabel.Visibility = Visibility.Hidden;

                    this.label_InstallType.Visibility = Visibility.Hidden;
                    this.radioButtonAsOption.Visibility = Visibility.Hidden;
                    this.radioButtonAlone.Visibility = Visibility.Hidden;

                    this.Message.Text = "修復する製品を選択し、「修復」をクリックしてください。";

                    // 多重インストール対応
                    this.buttonA.IsEnabled = Install.IsInstalled(ProductShape.As);
                    this.buttonP.IsEnabled = Install.IsInstalled(ProductShape.Designer);
                    this.buttonF.IsEnabled = Install.IsInstalled(ProductShape.Flesty);
                    this.buttonN.IsEnabled = Install.IsInstalled(ProductShape.Nenpinavi);
                    this.buttonR.IsEnabled = Install.IsInstalled(ProductShape.Reform);
                    this.buttonM.IsEnabled = Install.IsInstalled(ProductShape.MyHomePalette);

                    this.installerVerText.Visibility = Visibility.Visible;

                    break;
                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// 入力コントロールの有効有無を設定します。
        /// </summary>
        /// <param name="enable">入力になるかを示す値。</param>
        public override void EnableInputCtrl(bool enable)
        {
            this.buttonCstm.IsEnabled = enable;
            this.buttonNext.IsEnabled = enable;
            this.comboBoxDrive.IsEnabled = enable;
            this.checkBoxOverwriteAD.IsEnabled = enable;
            this.checkBoxOverwritePMAGIC.IsEnabled = enable;
            this.checkBoxOverwriteFlesty.IsEnabled = enable;
            this.checkBoxOverwriteRf.IsEnabled = enable;
            this.buttonA.IsEnabled = enable;
            this.buttonP.IsEnabled = enable;
            this.buttonF.IsEnabled = enable;
            this.buttonN.IsEnabled = enable;
            this.buttonR.IsEnabled = enable;
            this.buttonM.IsEnabled = enable;
            this.progRing.IsActive = !enable;
            this.progressBar.IsIndeterminate = !enable;
            this.radioButtonAsOption.IsEnabled = enable;
            this.radioButtonAlone.IsEnabled = enable;

            // One effect object from the base class's CtrlEffect is shared by all the listed
            // elements, so they blur or clear together.
            System.Windows.Media.Effects.BlurEffect effect = this.CtrlEffect(enable);
            this.label.Effect = effect;
            this.buttonCstm.Effect = effect;
            this.buttonNext.Effect = effect;
            this.comboBoxDrive.Effect = effect;
            this.checkBoxOverwriteAD.Effect = effect;
            this.checkBoxOverwritePMAGIC.Effect = effect;
            this.checkBoxOverwriteFlesty.Effect = effect;
            this.checkBoxOverwriteRf.Effect = effect;
            this.buttonA.Effect = effect;
            this.buttonP.Effect = effect;
            this.buttonF.Effect = effect;
            this.buttonN.Effect = effect;
            this.buttonR.Effect = effect;
            this.buttonM.Effect = effect;
            this.errorMessage.Effect = effect;
            this.velvirioLogo.Effect = effect;
            this.velvirioBorder.Effect = effect;
            this.label_OverwriteAD.Effect = effect;
            this.buttonHard.Effect = effect;
            this.subLabel.Effect = effect;
            this.installerVerText.Effect = effect;
            this.label_InstallType.Effect = effect;
            this.radioButtonAsOption.Effect = effect;
            this.radioButtonAlone.Effect = effect;

            // The progress text, percentage and bar appear only while input is disabled, which is
            // the inverse of the controls above.
            this.progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            this.PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            this.progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;

            base.EnableInputCtrl(enable);
        }

        /// <summary>
        /// チェックされたボタンに対応する製品のリストを取得します。
        /// </summary>
        /// <param name="productList">インストール製品のリスト</param>
        /// <returns>取得が成功したら true。それ以外で false。</returns>
        private bool GetInstallProductList(out List<ProductShape> productList)
        {
            productList = new List<ProductShape>();
            if (this.buttonA.IsChecked == true)
            {
                productList.Add(ProductShape.As);
            }

            if (this.buttonP.IsChecked == true)
            {
                productList.Add(ProductShape.Designer);
            }

            if (this.buttonF.IsChecked == true)
            {
                productList.Add(ProductShape.Flesty);
            }

            if (this.buttonN.IsChecked == true)
            {
                productList.Add(ProductShape.Nenpinavi);
            }

            if (this.buttonR.IsChecked == true)
            {
                productList.Add(ProductShape.Reform);
            }

            if (this.buttonM.IsChecked == true)
            {
                productList.Add(ProductShape.MyHomePalette);
            }

            // 体験版対応
            if (Trial.TrialMode)
            {
                productList.Add(Trial.TrialProduct);
            }

            // False only when nothing was added. Callers use false to stop quietly or, in
            // InputCheck, to show a selection error.
            return productList.Count() > 0;
        }

        /// <summary>
        /// ドライブの情報を初期化します。
        /// </summary>
        private void InitDriveInfo()
        {

            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            // GetPathRoot returns the root in the same form as DriveInfo.Name (for example "C:\"),
            // so the exact string comparison below can match.
            string osDriveName = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            ObservableCollection<string> driveNameList = new ObservableCollection<string>();
            var defaultIndex = 0;

            foreach (System.IO.DriveInfo drive in drives)
            {
                
                switch(drive.DriveType)
                {
                    case System.IO.DriveType.Fixed:
                        driveNameList.Add(drive.Name);
                        break;

                    case System.IO.DriveType.NoRootDirectory:
                        break;
                    case System.IO.DriveType.Unknown:
                        break;
                    case System.IO.DriveType.Removable:
                        break;
                    case System.IO.DriveType.Network:
                        break;
                    case System.IO.DriveType.CDRom:
                        break;
                    case System.IO.DriveType.Ram:
                        break;
                    default :
                        break;
                }

                // This runs after the Add, so Count() - 1 is the index of the entry just added. If
                // the matching drive were not of type Fixed, the index would instead point to the
                // last fixed drive listed before it, or be -1 if none had been listed.
                if(osDriveName == drive.Name)
                {
                    defaultIndex = driveNameList.Count() - 1;
                }
            }

            this.comboBoxDrive.ItemsSource = driveNameList;
            this.comboBoxDrive.SelectedIndex = defaultIndex;
        }

        /// <summary>
        /// 製品のライセンスを取得しているかどうかを示す値を取得します。
        /// </summary>
        /// <param name="productShape">製品</param>
        /// <returns>取得していれば true。それ以外で false。</returns>
        private bool HasLicense(ProductShape productShape)
        {
            switch (productShape)
            {
                case ProductShape.As:
                    return this.InstallLicenseInfo.Exists(item => item.ProductId == WebLiProductShape.MADRICAs);
                case ProductShape.Nenpinavi:
                    return this.InstallLicenseInfo.Exists(item => item.ProductId == WebLiProductShape.建もの燃費ナビ);
                case ProductShape.Flesty:
                    return this.InstallLicenseInfo.Exists(item => item.ProductId == WebLiProductShape.みつもりフレスティ);
                case ProductShape.Designer:
                    return this.InstallLicenseInfo.Exists(item => item.ProductId == WebLiProductShape.Asデザイナー);
                case ProductShape.Reform:
                    return this.InstallLicenseInfo.Exists(item => item.ProductId == WebLiProductShape.ReformSimulation);
                case ProductShape.MyHomePalette:
                    return this.InstallLicenseInfo.Exists(item => item.ProductId == WebLiProductShape.マイホームパレット);
                default:
                    return false;
            }
        }

        /// <summary>
        /// ロード処理
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        private void LoadedProc(object sender, RoutedEventArgs e)
        {
            switch (this.Mode)
            {
                case InstallMode.New:
                    Log.InstallStep("新規インストールプロジェクト選択画面の表示", false);
                    break;
                case InstallMode.Update:
                    Log.InstallStep("更新インストールプロジェクト選択画面の表示", false);
                    break;
                case InstallMode.Repair:
                    Log.InstallStep("修復インストールプロジェクト選択画面の表示", false);
                    break;
                default:
                    break;
            }

            this.InitViewCtrl();

            // MADアップ対応 START
            this.buttonA.Title = this.InstallLicenseInfo.Exists(item => item.IsEcoNavi()) ? "A's（エース）\r\nEcoNavi" : "A's（エース）";

            // MADアップ対応 END
            this.buttonP.Title = "デザイナー";
            this.buttonF.Title = "みつもり\r\nフレスティ";
            this.buttonN.Title = "建もの燃費ナビ";
            this.buttonN.SubTitle = "powered by A's";
            this.buttonR.Title = "リフォーム\r\nシミュレーション";
            this.buttonM.Title = "マイホーム\r\nパレット";

            if (!this.HasLicense(ProductShape.As))
            {
                this.buttonA.IsEnabled = false;
            }

            if (!this.HasLicense(ProductShape.Designer))
            {
                this.buttonP.IsEnabled = false;
            }

            if (!this.HasLicense(ProductShape.Flesty))
            {
                this.buttonF.IsEnabled = false;
            }

            if (!this.HasLicense(ProductShape.Nenpinavi))
            {
                this.buttonN.IsEnabled = false;
            }

            if (!this.HasLicense(ProductShape.Reform))
            {
                this.buttonR.IsEnabled = false;
            }

            // MyHomePalette without a license is hidden, not disabled as the other products are. A
            // hidden button cannot be checked, so GetInstallProductList never returns that
            // product.
            if (!this.HasLicense(ProductShape.MyHomePalette))
            {
                this.buttonM.Visibility = Visibility.Hidden;
            }

            // Nothing is checked yet at this point, so the overwrite checkboxes and the
            // install-type radio buttons all start disabled.
            this.EnableCheckBoxState();
        }

        /// <summary>
        /// ライセンス情報リストを取得します。
        /// </summary>
        /// <param name="installLicenseList">既存のインストール用ライセンス情報リスト</param>
        /// <param name="selLiPageList">ライセンス選択ページのインストール情報リスト</param>
        private void GetInstallLicenseList(ref List<LiInfo> installLicenseList, List<InstallPage> selLiPageList)
        {
            foreach (var it in selLiPageList)
            {
                if (it is SelectLicense sl)
                {
                    installLicenseList.Add(sl.SelectLicenseInfo);
                }
            }
        }

        /// <summary>
        /// 製品の修復を行います。
        /// </summary>
        /// <param name="page">コントロールの入力を許可するページ</param>
        /// <param name="installProductShapeList">インストール製品のリスト</param>
        /// <param name="mode">修復モード</param>
        private async Task RepairProduct(InstallPage page, List<ProductShape> installProductShapeList, RepairMode mode)
        {
            page.EnableInputCtrl(false);

            var installProductList = new List<InstallProduct>();
            foreach (var targetShape in installProductShapeList)
            {
                var repairInstallProductList = await MakeRepairProductDataList(targetShape, this.InstallLicenseInfo, mode);
                if (repairInstallProductList != null)
                {
                    installProductList.AddRange(repairInstallProductList);
                }
            }

            // A null license list with a non-null product list makes InitInstallTimeCheckPage take
            // its non-easy branch, which leads to DownloadDataTaskAsync.
            this.InitInstallTimeCheckPage(installProductShapeList, null, installProductList, InstallMode.Repair);
            page.EnableInputCtrl(true);
            page.NavigationService.Navigate(this.InstallTimeCheckPage);
        }

        /// <summary>
        /// 修復インストールを開始します。
        /// </summary>
        private async Task RepairStart()
        {
            List<ProductShape> installProductShapeList;
            if (!this.GetInstallProductList(out installProductShapeList))
            {
                return;
            }

            if (installProductShapeList.Exists(s => s == ProductShape.As || s == ProductShape.Nenpinavi))
            {
                var selectPage = new RepairType();
                // The handler captures installProductShapeList and selectPage, so the repair uses
                // the selection as it was when the RepairType page opened.
                selectPage.OnNextPageNavigated += async () =>
                {
                    await this.RepairProduct(selectPage, installProductShapeList, selectPage.Mode);
                };
                selectPage.OnClosePageNavigated += () =>
                {
                    this.OnOk();
                };

                this.NavigationService.Navigate(selectPage);
            }
            else
            {
                await this.RepairProduct(this, installProductShapeList, RepairMode.All);
            }
        }

        /// <summary>
        /// 製品が存在しているかを判断します。
        /// </summary>
        private bool CheckInstalledProduct()
        {
            List<ProductShape> productShapeList;
            if (!this.GetInstallProductList(out productShapeList))
            {
                return false;
            }

            foreach (var shape in productShapeList)
            {
                int licenseId;
                if (!Config.LoadInstalledLicenseId(out licenseId, shape))
                {
                    this.ErrorMessage.Text = "既存のインストール環境の情報が取得できない為、修復インストールは実行できません。";
                    return false;
                }

                var info = this.InstallLicenseInfo.Find(item => item.LicenseId == licenseId);
                if (info == null)
                {
                    this.ErrorMessage.Text = "既存のインストール環境の情報が取得できない為、修復インストールは実行できません。";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// インストールオプションを取得します。
        /// </summary>
        private OptionInstall OptionType
        {
            get
            {
                if (this.radioButtonAsOption.Visibility != Visibility.Visible ||
                     this.radioButtonAlone.Visibility != Visibility.Visible)
                {
                    return OptionInstall.Non;
                }

                if (this.radioButtonAsOption.IsEnabled == true &&
                    this.radioButtonAlone.IsEnabled == true)
                {
                    return this.radioButtonAsOption.IsChecked.HasValue && this.radioButtonAsOption.IsChecked.Value ? OptionInstall.AsOption : OptionInstall.Alone;
                }
                else
                {
                    return OptionInstall.Non;
                }
            }
        }

        /// <summary>
        /// 更新インストールを開始します。
        /// </summary>
        private void UpdateStart()
        {
            List<ProductShape> productShapeList;
            if (!this.GetInstallProductList(out productShapeList))
            {
                return;
            }

            List<InstallPage> pageList = new List<InstallPage>();
            foreach (var productShape in productShapeList)
            {
                LiInfo info = Config.GetInstalledLicense(productShape, this.InstallLicenseInfo);
                if (info != null)
                {
                    var page = new SelectProduct
                    {
                        Mode = InstallMode.Update,
                        InstallProductShape = productShape,
                        InstallLicenseInfo = info,
                        OptionType = Config.LoadOptionType(productShape)
                    };
                    page.OnClosePageNavigated += () =>
                    {
                        this.OnOk();
                    };
                    pageList.Add(page);
                }
            }

            foreach (var page in pageList)
            {
                // Each handler captures its own page and finds that page's position by reference
                // at the moment it fires, so every page moves on to the page after it in pageList.
                page.OnNextPageNavigated += () =>
                {
                    // 次のページに版推移
                    int index = pageList.FindIndex(p => p == page);
                    if (index + 1 < pageList.Count())
                    {
                        var nextPage = pageList[index + 1];
                        page.NavigationService.Navigate(nextPage);
                        return;
                    }
                    else
                    {
                        // 次のページは結果報告
                        List<InstallProduct> installProductList;
                        // Gathers what the user chose on every product page, and
                        // InitInstallTimeCheckPage receives it as the non-easy product list.
                        this.GetSelectInstallProductList(out installProductList, pageList);
                        this.InitInstallTimeCheckPage(productShapeList, null, installProductList, InstallMode.Update);
                        page.NavigationService.Navigate(this.InstallTimeCheckPage);
                    }
                };
            }

            var firstPage = pageList.FirstOrDefault();
            if (firstPage == null)
            {
                return;
            }
            this.NavigationService.Navigate(firstPage);
        }

        /// <summary>
        /// 物件データページを表示するかを判断します。
        /// </summary>
        /// <param name="list">インストール製品リスト</param>
        /// <returns>表示する場合は true。それ以外で false。</returns>
        private bool IsDispOverwriteBukkenMDBPage(List<InstallProduct> list)
        {
            Predicate<InstallProduct> pred = (pro => pro.ProductIdShape == ProductShape.As ||
                                                    pro.ProductIdShape == ProductShape.Nenpinavi);

            var installProduct = list.Find(pred);
            if (installProduct == null)
            {
                return false;
            }

            //　簡単で開くしない場合は物件DBをインポートしない
            if (!this.OverwriteADPage.OverwritePaths.IsEmpty())
            {
                return false;
            }

            // Find returns the first match in page order, so when both shapes are present only the
            // first product's directory is checked.
            return Install.AsBukkenMDBExists(installProduct.installTargetDir);
        }

        /// <summary>
        /// 物件データページを表示するかを判断します。
        /// </summary>
        /// <param name="installProductShapeList">インストール製品リスト</param>
        /// <param name="rootDir">ドライブ</param>
        /// <returns>表示する場合は True。それ以外で False。</returns>
        private bool IsDispOverwriteBukkenMDBPage(List<ProductShape> installProductShapeList, string rootDir)
        {
            Predicate<ProductShape> pred = (s => s == ProductShape.As ||
                                                 s == ProductShape.Nenpinavi);
            int index = installProductShapeList.FindIndex(pred);
            if (index == -1)
            {
                return false;
            }

            //　簡単で開くしない場合は物件DBをインポートしない
            if (!this.OverwriteADPage.OverwritePaths.IsEmpty())
            {
                return false;
            }

            // FindIndex gives the first match, and GetInstallProductList puts As before Nenpinavi,
            // so As wins when both are selected.
            string installDir = Config.GetDefaultInstallPath(installProductShapeList[index], rootDir, false);
            if (!Install.AsBukkenMDBExists(installDir))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// インストール時間確認ページの初期化を行います。
        /// </summary>
        /// <param name="installProductShapeList">インストール製品リスト</param>
        /// <param name="installLicenseList">インストールライセンスリスト</param>
        /// <param name="installProductList">インストール製品リスト</param>
        /// <param name="installMode">インストールモード</param>
        protected void InitInstallTimeCheckPage(List<ProductShape> installProductShapeList, List<LiInfo> installLicenseList, List<InstallProduct> installProductList, InstallMode installMode)
        {
            // 旧製品設定情報
            this.OldProductDataPaths.ad = this.OverwriteADPage.OverwritePaths;
            this.OldProductDataPaths.pmagic = this.OverwritePMAGICPage.OverwriteOldProductPath;
            this.OldProductDataPaths.flesty = this.OverwriteFlestyPage.OverwriteOldProductPath;
            this.OldProductDataPaths.flestySystemFile = this.OverwriteFlestyPage.CopyFilePath;
            this.OldProductDataPaths.reform = this.OverwriteReformPage.OverwriteOldProductPath;
            this.OldProductDataPaths.myhomepalette = this.OverwriteMyHomePalettePage.OverwriteOldProductPath;
            if (this.OverwriteRf == true && this.OptionType == OptionInstall.AsOption && this.buttonA.IsChecked == true)
            {
                // AddOverwriteProductSettingPage skips the reform and MyHomePalette pages under
                // this same condition (A's option with buttonA checked). Those products therefore
                // take the AD page's setting path instead of their own page's path.
                this.OldProductDataPaths.reform = this.OldProductDataPaths.ad.setting;
            }

            if (this.OverwriteMyHomePalette == true && this.OptionType == OptionInstall.AsOption && this.buttonA.IsChecked == true)
            {
                this.OldProductDataPaths.myhomepalette = this.OldProductDataPaths.ad.setting;
            }

            // The easy install passes a license list and a null product list; the custom, Hard,
            // update and repair flows pass products and a null license list. For example,
            // InstallEasyStart's call makes easyInstall true, so liList is set and
            // installProductList is cleared.
            bool easyInstall = installProductList == null;

            // The page object is reused across starts, so InitEvent runs before the handlers below
            // are attached.
            this.InstallTimeCheckPage.InitEvent();
            this.InstallTimeCheckPage.message = this.OverwriteFlestyPage.OverwriteMessage;
            this.InstallTimeCheckPage.installProductShapeList = installProductShapeList;
            this.InstallTimeCheckPage.installProductList = (easyInstall == true) ? null : installProductList;
            this.InstallTimeCheckPage.liList = easyInstall == true ? installLicenseList : null;
            this.InstallTimeCheckPage.easyInstallDrive = this.RootDrive;
            // Old AD paths are passed only for a new install; update and repair get null.
            this.InstallTimeCheckPage.overwritePaths = (installMode == InstallMode.New) ? this.OverwriteADPage.OverwritePaths : null;
            this.InstallTimeCheckPage.optionType = this.OptionType;
            if (easyInstall == true)
            {
                // These lambdas read RootDrive and OptionType when the next event fires, not when
                // they are attached.
                this.InstallTimeCheckPage.OnNextPageNavigated += async () =>
                {
                    await this.InstallTimeCheckPage.EasyInstallStart(installProductShapeList, installLicenseList, this.RootDrive, this.OldProductDataPaths, this.OptionType);
                };
            }
            else
            {
                this.InstallTimeCheckPage.OnNextPageNavigated += async () =>
                {
                    await this.InstallTimeCheckPage.DownloadDataTaskAsync(installProductShapeList, installProductList, this.OldProductDataPaths, installMode, null, this.OptionType);
                };
            }

            this.InstallTimeCheckPage.OnClosePageNavigated += () =>
            {
                this.OnOk();
            };
        }

        /// <summary>
        /// リフォームシミュレーション系の製品が含まれているかを判断します。
        /// </summary>
        /// <param name="installProductShapeList">インストール製品</param>
        /// <returns>リフォームシミュレーション系の製品が含まれている場合は true。それ以外で false。</returns>
        private bool ReformProductExists(List<ProductShape> installProductShapeList)
        {
            // True when ProductShape.Reform or ProductShape.MyHomePalette is selected. Both
            // CheckAsOptionEasyInstall and InputCheck use it to decide whether the install-type
            // rules apply.
            return installProductShapeList.Exists(shape => shape == ProductShape.Reform || shape == ProductShape.MyHomePalette);
        }

        /// <summary>
        /// A's オプションのインストールの整合性をチェックします。
        /// </summary>
        /// <param name="installProductShapeList">インストール製品</param>
        /// <returns>インストール可能なら True。それ以外で False。</returns>
        private bool CheckAsOptionEasyInstall(List<ProductShape> installProductShapeList)
        {
            // リフォームシミュレーションのいずれかが含まれている場合に整合性をチェック
            if (this.ReformProductExists(installProductShapeList))
            {
                var optionType = this.OptionType;
                // OptionType can also be OptionInstall.Non. No case matches it, so only the A's
                // standalone check below applies.
                switch (optionType)
                {
                    case OptionInstall.AsOption:
                        {
                            string asDrive;
                            if (this.IsInstalledAs && !this.IsSameAsInstallDrive(out asDrive, this.RootDrive))
                            {
                                this.ErrorMessage.Text = $"A'sが{asDrive}にインストールされているため、{this.RootDrive}にオプションインストールする事はできません。";
                                return false;
                            }
                        }
                        break;
                    case OptionInstall.Alone:
                        {
                            if (installProductShapeList.Exists(s => s == ProductShape.As))
                            {
                                this.ErrorMessage.Text = $"A'sと同じインストール先に単独製品としてインストールする事はできません。";
                                return false;
                            }

                            if (Install.IsSameAsInstallDrive(this.RootDrive))
                            {
                                this.ErrorMessage.Text = $"A'sが{this.RootDrive}にインストールされてるため、単独インストールする事はできません。";
                                return false;
                            }
                        }
                        break;
                }
            }

            // A's が含まれている場合に単独製品との整合性をチェック
            if (installProductShapeList.Exists(s => s == ProductShape.As))
            {
                string targetDrive;
                ProductShape productShape;
                // Only the boolean result is used. The drive and product it reports are not put
                // into the message.
                if (Install.IsSameAloneProductInstallDrive(out targetDrive, out productShape, this.RootDrive))
                {
                    this.ErrorMessage.Text = $"インストール先に単独製品が存在するためA'sをインストールする事はできません。";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 同じメンテナンス期限なのかを判断（複数シリアルは取れない仕様なので、プロダクトの数だけ返ってくる）
        /// </summary>
        /// <param name="liList">ライセンスリスト</param>
        /// <returns>同じなら true。それ以外で false。</returns>
        private static bool SameMaintenanceLimit(List<LiInfo> liList)
        {
            if (liList == null)
            {
                return false;
            }

            // 先頭を取得
            var first = liList.FirstOrDefault();
            if (first == null)
            {
                return false;
            }

            // 先頭がすべて一致しているかをチェック
            return liList.FindAll(l => l.MaintenanceLimit == first.MaintenanceLimit).Count == liList.Count();
        }

        /// <summary>
        /// 製品所に存在するスライセンスが 1 つかを判断し、特殊分岐
        /// </summary>
        /// <param name="license">ライセンス取得情報</param>
        /// <param name="dispSelLicensePage">ライセンス選択ページを表示するかを示す値</param>
        /// <param name="productShape">製品</param>
        /// <param name="allLicenseList">全ライセンス情報リスト</param>
        /// <returns>取得できたで True。それ以外で False。</returns>
        private static bool GetInstallLicense(out List<LiInfo> license, out bool dispSelLicensePage, ProductShape productShape, List<LiInfo> allLicenseList)
        {
            license = new List<LiInfo>();
            dispSelLicensePage = false;

            if (allLicenseList == null)
            {
                return false;
            }

            var productList = allLicenseList.FindAll(info => info.ProductId == Config.WebLiProductShape(productShape));

            // FindAll returns an empty list rather than null, so the Count check below is the one
            // that handles a product with no licenses.
            if (productList == null)
            {
                return false;
            }

            if (productList.Count() <= 0)
            {
                return false;
            }

            // ソート
            productList.Sort((a, b) => a.LicenseId - b.LicenseId);

            // デバッグ環境ではリリース扱いで選択ページを表示する
            if (Config.DebugMode)
            {
                // In debug mode a single license is taken directly; two or more open the selection
                // page with all of them.
                if (productList.Count() == 1)
                {
                    var lic = productList.FirstOrDefault();
                    if (lic == null)
                    {
                        return false;
                    }

                    dispSelLicensePage = false;
                    license.Add(lic);
                }
                else
                {
                    dispSelLicensePage = true;
                    license.AddRange(productList);
                }

                return true;
            }

            // Trial mode never shows the selection page; it takes the lowest id.
            if (InsMan.Cmn.Trial.TrialMode)
            {
                var lic = productList.FirstOrDefault();
                if (lic == null)
                {
                    return false;
                }
                dispSelLicensePage = false;
                license.Add(lic);
                return true;
            }

            // One license without maintenance status is enough to show the selection page with
            // every license for the product, even when there is only one.
            if (productList.Exists(l => !l.IsMaintenanceUser))
            {
                dispSelLicensePage = true;
                license.AddRange(productList);
                return true;
            }

            {
                // Reached only when every license has maintenance status.
                var lic = productList.FirstOrDefault();
                if (lic == null)
                {
                    return false;
                }

                // A's のインストールで先頭が EcoNavi のライセンスの場合はその他を優先する
                if (productShape == ProductShape.As && lic.IsEcoNavi())
                {
                    // Example: an A's install with ids 3 (IsEcoNavi true) and 7 (false) ends up
                    // with 7, even though 3 sorts first.
                    var other = productList.Find(l => l.IsEcoNavi() == false);
                    if (other != null)
                    {
                        lic = other;
                    }
                }
                dispSelLicensePage = false;
                license.Add(lic);
                return true;
            }
        }

        /// <summary>
        /// ライセンスの選択ページを追加します。
        /// </summary>
        /// <param name="pageList">インストールページリスト</param>
        /// <param name="installLicenseList">インストールライセンスリスト</param>
        /// <param name="installProductShapeList">インストール製品リスト</param>
        /// <param name="allLicenseList">ライセンス取得情報</param>
        private void AddLicenseSelectPages(ref List<InstallPage> pageList, ref List<LiInfo> installLicenseList, List<ProductShape> installProductShapeList, List<LiInfo> allLicenseList)
        {
            foreach (var productShape in installProductShapeList)
            {
                List<LiInfo> license;
                bool dispSelLicensePage;
                if (GetInstallLicense(out license, out dispSelLicensePage, productShape, this.InstallLicenseInfo) == true)
                {
                    if (dispSelLicensePage)
                    {
                        var page = new SelectLicense
                        {
                            LiList = license,
                            InstallProductShape = productShape
                        };
                        // Closing any page in the chain ends the flow through OnOk.
                        page.OnClosePageNavigated += () =>
                        {
                            this.OnOk();
                        };
                        pageList.Add(page);
                    }
                    else
                    {
                        installLicenseList.AddRange(license);
                    }
                }
            }
        }

        /// <summary>
        /// アドワン設定ページをリストに追加します。
        /// </summary>
        /// <param name="pageList">ページリスト</param>
        private void AddOverwriteADPage(ref List<InstallPage> pageList, bool checkInstallSize)
        {
            if (this.OverwriteADFlg == true)
            {
                this.OverwriteADPage.InitEvent();
                this.OverwriteADPage.UpdateBukkenCountText();
                this.OverwriteADPage.CheckInstallSize = checkInstallSize;
                this.OverwriteADPage.OnClosePageNavigated += () =>
                {
                    this.OnOk();
                };
                // buttonA takes priority; otherwise the flag can only be true through buttonN, so
                // Nenpinavi is the target.
                this.OverwriteADPage.OverwriteProduct = this.buttonA.IsChecked == true ? ProductShape.As : ProductShape.Nenpinavi;

                // 体験版対応
                if (Trial.TrialMode)
                {
                    // In trial mode GetInstallProductList adds the trial product and no button is
                    // checked, so the target comes from Trial.TrialProduct.
                    this.OverwriteADPage.OverwriteProduct = Trial.TrialProduct;
                }

                pageList.Add(this.OverwriteADPage);
            }
        }

        /// <summary>
        /// 製品設定ページをリストに追加します。
        /// </summary>
        /// <param name="pageList">ページリスト</param>
        private void AddOverwriteProductSettingPage(ref List<InstallPage> pageList)
        {
            if (this.OverwritePMAGICFlg == true)
            {
                this.OverwritePMAGICPage.InitEvent();
                this.OverwritePMAGICPage.OnClosePageNavigated += () =>
                {
                    this.OnOk();
                };
                pageList.Add(this.OverwritePMAGICPage);
            }
            if (this.OverwriteFlesty == true)
            {
                this.OverwriteFlestyPage.InitEvent();
                this.OverwriteFlestyPage.OnClosePageNavigated += () =>
                {
                    this.OnOk();
                };
                pageList.Add(this.OverwriteFlestyPage);
            }
            if (this.OverwriteRf == true)
            {
                // Skipped when reform-type data goes in as an A's option with A's also checked.
                // InitInstallTimeCheckPage then supplies the AD page's setting path instead.
                if (this.OptionType != OptionInstall.AsOption || this.buttonA.IsChecked != true)
                {
                    this.OverwriteReformPage.InitEvent();
                    this.OverwriteReformPage.OnClosePageNavigated += () =>
                    {
                        this.OnOk();
                    };
                    pageList.Add(this.OverwriteReformPage);
                }
            }
            if (this.OverwriteMyHomePalette == true)
            {
                if (this.OptionType != OptionInstall.AsOption || this.buttonA.IsChecked != true)
                {
                    this.OverwriteMyHomePalettePage.InitEvent();
                    this.OverwriteMyHomePalettePage.OnClosePageNavigated += () =>
                    {
                        this.OnOk();
                    };
                    pageList.Add(this.OverwriteMyHomePalettePage);
                }
            }
        }

        /// <summary>
        /// 簡単インストールを開始します。
        /// </summary>
        private void InstallEasyStart()
        {
            List<ProductShape> installProductShapeList;
            if (!this.GetInstallProductList(out installProductShapeList))
            {
                return;
            }

            // A's オプションインストールの場合に、リフォームとマイホームのいずれかが含まれている場合の条件チェック
            if (!this.CheckAsOptionEasyInstall(installProductShapeList))
            {
                return;
            }

            List<LiInfo> installLicenseList = new List<LiInfo>();
            List<InstallPage> pageList = new List<InstallPage>();

            // checkInstallSize is false here. Only the custom install asks the AD page to check
            // the required size.
            this.AddOverwriteADPage(ref pageList, false);
            this.AddOverwriteProductSettingPage(ref pageList);
            this.AddLicenseSelectPages(ref pageList, ref installLicenseList, installProductShapeList, this.InstallLicenseInfo);

            foreach (var page in pageList)
            {
                page.OnNextPageNavigated += () =>
                {
                    // 次のページに版推移
                    int index = pageList.FindIndex(p => p == page);
                    if (index + 1 < pageList.Count())
                    {
                        var nextPage = pageList[index + 1];
                        page.NavigationService.Navigate(nextPage);
                        return;
                    }
                    else
                    {
                        // installLicenseList already holds the licenses chosen automatically; the
                        // user's choices from the SelectLicense pages are appended to it here.
                        this.GetInstallLicenseList(ref installLicenseList, pageList);

                        // The default install path on the chosen drive decides whether the
                        // data-import page appears before the time-check page.
                        if (this.IsDispOverwriteBukkenMDBPage(installProductShapeList, this.RootDrive))
                        {
                            // 物件データのインポートが必要な場合は、物件データのインポートページへ遷移する
                            this.OverwriteBukkenPage.InitEvent();
                            // InitEvent runs before each subscription because this page object is
                            // shared with the other flows.
                            this.OverwriteBukkenPage.OnNextPageNavigated += () =>
                            {
                                this.InitInstallTimeCheckPage(installProductShapeList, installLicenseList, null, InstallMode.New);
                                this.OverwriteBukkenPage.NavigationService.Navigate(this.InstallTimeCheckPage);
                            };

                            this.OverwriteBukkenPage.OnClosePageNavigated += () =>
                            {
                                this.OnOk();
                            };

                            page.NavigationService.Navigate(this.OverwriteBukkenPage);
                        }
                        else
                        {
                            // ライセンスページは最後 → 確認画面へ
                            this.InitInstallTimeCheckPage(installProductShapeList, installLicenseList, null, InstallMode.New);
                            page.NavigationService.Navigate(this.InstallTimeCheckPage);
                        }
                    }
                };
            }

            // ページがあるか
            if (pageList.Count() > 0)
            {
                this.NavigationService.Navigate(pageList.FirstOrDefault());
            }
            else
            {
                // 遷移先の確認
                if (this.IsDispOverwriteBukkenMDBPage(installProductShapeList, this.RootDrive))
                {
                    // 物件データのインポートが必要な場合は、物件データのインポートページへ遷移する
                    this.OverwriteBukkenPage.InitEvent();
                    this.OverwriteBukkenPage.OnNextPageNavigated += () =>
                    {
                        this.InitInstallTimeCheckPage(installProductShapeList, installLicenseList, null, InstallMode.New);
                        this.OverwriteBukkenPage.NavigationService.Navigate(this.InstallTimeCheckPage);
                    };

                    this.OverwriteBukkenPage.OnClosePageNavigated += () =>
                    {
                        this.OnOk();
                    };

                    this.NavigationService.Navigate(this.OverwriteBukkenPage);
                }
                else
                {
                    // ライセンスページは最後 → 確認画面へ
                    this.InitInstallTimeCheckPage(installProductShapeList, installLicenseList, null, InstallMode.New);
                    this.NavigationService.Navigate(this.InstallTimeCheckPage);
                }
            }
        }

        /// <summary>
        /// インストール先ドライブが A's で既に使用されているか
        /// </summary>
        /// <param name="asDrive">A's としてインストールされているドライブ</param>
        /// <param name="rootDrive">選択したドライブ</param>
        /// <returns>使用している場合は True</returns>
        private bool IsSameAsInstallDrive(out string asDrive, string rootDrive)
        {
            asDrive = string.Empty;

            string asInstallPath;
            if (!Config.ReadInstallTargetDir(out asInstallPath, ProductShape.As))
            {
                return false;
            }

            try
            {
                string pureRootDrive = System.IO.Path.GetPathRoot(rootDrive);
                asDrive = System.IO.Path.GetPathRoot(asInstallPath);
                return string.Compare(pureRootDrive, asDrive, true) == 0;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, false);
                return false;
            }
        }

        /// <summary>
        /// 入力チェックを行います。
        /// </summary>
        private bool InputCheck()
        {
            if (!NetWork.CheckWebliServer())
            {
                this.ErrorMessage.Text = "ネットが切断されている等の理由により、サーバーに接続できません。";
                return false;
            }

            List<ProductShape> productShapeList;
            if (!this.GetInstallProductList(out productShapeList))
            {
                this.ErrorMessage.Text = "インストールする製品をクリックし選択してください。";
                return false;
            }

            if (productShapeList.Exists(shape => shape == ProductShape.As))
            {
                if (productShapeList.Exists(shape => shape == ProductShape.Nenpinavi))
                {
                    this.ErrorMessage.Text = "A'sと建もの燃費ナビを同時にインストールする事はできません。";
                    return false;
                }
            }

            if (productShapeList.Exists(shape => shape == ProductShape.Reform))
            {
                if (productShapeList.Exists(shape => shape == ProductShape.MyHomePalette))
                {
                    this.ErrorMessage.Text = "リフォームシミュレーションとマイホームパレットを同時にインストールする事はできません。";
                    return false;
                }
            }

            // すでに A's のインストールが存在しない場合は、A's のオプションにすることはできない
            if (this.ReformProductExists(productShapeList) && !this.IsInstalledAs)
            {
                if (!productShapeList.Exists(s => s == ProductShape.As) &&
                     this.OptionType == OptionInstall.AsOption)
                {
                    this.ErrorMessage.Text = $"オプションとしてインストールするには、A'sをインストールする必要があります。";
                    return false;
                }
            }

            // 体験版対応
            if (Trial.TrialMode)
            {
                switch (Trial.TrialProduct)
                {
                    case ProductShape.As:
                        if (Config.IsInstalledAsTrial())
                        {
                            this.ErrorMessage.Text = $"A's体験版が既にインストールされており新規インストールする事はできません。";
                            return false;
                        }
                        break;
                    case ProductShape.Nenpinavi:
                        if (Config.IsInstalledNenpiNaviTrial())
                        {
                            this.ErrorMessage.Text = $"建もの燃費ナビ体験版が既にインストールされており新規インストールする事はできません。";
                            return false;
                        }
                        break;
                    default:
                        break;
                }
            }

            this.ErrorMessage.Text = string.Empty;
            return true;
        }

        /// <summary>
        /// 次へボタンのクリック処理
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        private async void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (!this.InputCheck())
            {
                return;
            }

            switch (this.Mode)
            {
                case InstallMode.New:
                    Log.InstallStep("簡単インストールを選択", false);
                    this.InstallEasyStart();
                    break;
                case InstallMode.Update:
                    if (!this.CheckInstalledProduct())
                    {
                        return;
                    }
                    Log.InstallStep("更新インストールを選択", false);
                    this.UpdateStart();
                    break;
                case InstallMode.Repair:
                    if (!this.CheckInstalledProduct())
                    {
                        return;
                    }
                    Log.InstallStep("修復インストールを選択", false);
                    // Awaited so that, when no RepairType page is needed, the repair starts before
                    // this handler returns.
                    await this.RepairStart();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// インストール終了イベント
        /// </summary>
        public override void EndInstall()
        {
            this.progressBar.Visibility = Visibility.Hidden;
            this.progRing.IsActive = false;
        }

        /// <summary>
        /// ページリストからインストール製品リスト
        /// </summary>
        /// <param name="installProductList">インストール製品リスト</param>
        /// <param name="pageList">ページリスト</param>
        private void GetSelectInstallProductList(out List<InstallProduct> installProductList, List<InstallPage> pageList)
        {
            installProductList = new List<InstallProduct>();
            foreach (var page in pageList)
            {
                if (page is SelectProduct p)
                {
                    installProductList.AddRange(p.InstallProductList);
                }

                if (page is SelectProductFull f)
                {
                    installProductList.AddRange(f.InstallProductList);
                }
            }
        }

        /// <summary>
        /// カスタムインストールボタンのクリック処理
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        private void ButtonCstm_Click(object sender, RoutedEventArgs e)
        {
            if (!this.InputCheck())
            {
                return;
            }

            List<ProductShape> installProductShapeList;
            if (!this.GetInstallProductList(out installProductShapeList))
            {
                return;
            }

            Log.InstallStep("カスタムインストール開始", false);

            List<LiInfo> installLicenseList = new List<LiInfo>();
            List<InstallPage> pageList = new List<InstallPage>();

            this.AddOverwriteADPage(ref pageList, true);
            this.AddOverwriteProductSettingPage(ref pageList);
            this.AddLicenseSelectPages(ref pageList, ref installLicenseList, installProductShapeList, this.InstallLicenseInfo);

            // The product pages come after the license pages. By the time a product page is
            // reached, SetLicenseInfo can read the license the user picked on the SelectLicense
            // page.
            for (int i = 0; i < installProductShapeList.Count(); i++)
            {
                var page = new SelectProduct
                {
                    Mode = InstallMode.New,
                    InstallProductShape = installProductShapeList[i],
                    OptionType = this.OptionType
                };
                page.OnClosePageNavigated += () =>
                {
                    this.OnOk();
                };

                pageList.Add(page);
            }

            foreach (var page in pageList)
            {
                // 次のページに推移
                page.OnNextPageNavigated += () =>
                {
                    int index = pageList.FindIndex(p => p == page);
                    if (index + 1 < pageList.Count())
                    {
                        var nextPage = pageList[index + 1];
                        // These run just before the next page is shown, so they see what the user
                        // entered on earlier pages. The license, the AD overwrite size and the A's
                        // install path are each applied only when they fit the next page.
                        this.SetLicenseInfo(ref nextPage, pageList, installLicenseList);
                        this.SetOverwriteAD1Size(ref nextPage, pageList);
                        this.SetAsInstallTargetPath(ref nextPage, pageList);
                        page.NavigationService.Navigate(nextPage);
                        return;
                    }
                    else
                    {
                        List<InstallProduct> installProductList;
                        this.GetSelectInstallProductList(out installProductList, pageList);

                        // Uses the install directory the user picked on the product page, rather
                        // than a default path.
                        if (this.IsDispOverwriteBukkenMDBPage(installProductList))
                        {
                            this.OverwriteBukkenPage.InitEvent();
                            this.OverwriteBukkenPage.OnNextPageNavigated += () =>
                            {
                                this.InitInstallTimeCheckPage(installProductShapeList, null, installProductList, InstallMode.New);
                                this.OverwriteBukkenPage.NavigationService.Navigate(this.InstallTimeCheckPage);
                            };

                            this.OverwriteBukkenPage.OnClosePageNavigated += () =>
                            {
                                this.OnOk();
                            };

                            page.NavigationService.Navigate(this.OverwriteBukkenPage);
                        }
                        else
                        {
                            // ライセンスページは最後 → 確認画面へ
                            this.InitInstallTimeCheckPage(installProductShapeList, null, installProductList, InstallMode.New);
                            page.NavigationService.Navigate(this.InstallTimeCheckPage);
                        }
                    }
                };
            }

            var firstPage = pageList.FirstOrDefault();
            if (firstPage == null)
            {
                return;
            }
            // The first page has no earlier page to prepare it, so only its license is set here.
            // For any page other than a product page this does nothing.
            this.SetLicenseInfo(ref firstPage, pageList, installLicenseList);
            this.NavigationService.Navigate(firstPage);
        }

        /// <summary>
        /// A'sのインストール先のパスをセットします。
        /// </summary>
        /// <param name="page">A'sのページ</param>
        /// <param name="allPageList">全てのインストールページ</param>
        private void SetAsInstallTargetPath(ref InstallPage page, List<InstallPage> allPageList)
        {
            if (!(page is SelectProduct selectProductPage))
            {
                return;
            }

            foreach (var tempPage in allPageList)
            {
                if (tempPage is SelectProduct asPage && asPage.InstallProductShape == ProductShape.As)
                {
                    // A's is first in the product order, so its page has already been shown and
                    // edited by the time later product pages read this text.
                    selectProductPage.AsInstallTargetPath = asPage.textBoxInstallPath.Text;
                    selectProductPage.UpdateInstallTargetPath();
                    break;
                }
                else
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// A's を新規インストールまたは、旧 A's に上書きする際に必要なサイズをセットします。
        /// </summary>
        /// <param name="page">この製品のページ</param>
        /// <param name="allPageList">全てのインストールページ</param>
        private void SetOverwriteAD1Size(ref InstallPage page, List<InstallPage> allPageList)
        {
            if (!(page is SelectProduct selectProductPage))
            {
                return;
            }

            var ad1Page = (OverwriteAD)allPageList.Find(p => p is OverwriteAD);
            if (ad1Page == null)
            {
                return;
            }

            switch (selectProductPage.InstallProductShape)
            {
                case ProductShape.As:
                case ProductShape.Nenpinavi:
                    selectProductPage.AD1OverwriteNeedFileSize = ad1Page.InstallNeedSize;
                    selectProductPage.UpdateInstallSizeMessage();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// インストール情報を設定します。
        /// </summary>
        /// <param name="page">設定するページ</param>
        /// <param name="allPageList">ページリスト</param>
        /// <param name="installLicenseList">ライセンスリスト</param>
        private void SetLicenseInfo(ref InstallPage page, List<InstallPage> allPageList, List<LiInfo> installLicenseList)
        {
            if (page is SelectProduct selectProductPage)
            {
                var licenseInfo = this.GetInstallLicenseInfo(allPageList, installLicenseList, selectProductPage.InstallProductShape);
                if (selectProductPage.InstallLicenseInfo == null ||
                     selectProductPage.InstallLicenseInfo.LicenseId != licenseInfo.LicenseId)
                {
                    selectProductPage.InstallLicenseInfo = licenseInfo;
                    selectProductPage.UpdateTreeItem();
                }
            }

            if (page is SelectProductFull selectProductFullPage)
            {
                var licenseInfo = this.GetInstallLicenseInfo(allPageList, installLicenseList, selectProductFullPage.InstallProductShape);
                if (selectProductFullPage.InstallLicenseInfo == null ||
                     selectProductFullPage.InstallLicenseInfo.LicenseId != licenseInfo.LicenseId)
                {
                    selectProductFullPage.InstallLicenseInfo = licenseInfo;
                    selectProductFullPage.UpdateTreeItem();
                }
            }
        }

        /// <summary>
        /// インストールプロダクトのライセンス情報を取得します。
        /// </summary>
        /// <param name="pageList">ページリスト</param>
        /// <param name="installLicenseList">ライセンスリスト</param>
        /// <param name="productShape">製品</param>
        /// <returns>ライセンス情報</returns>
        private LiInfo GetInstallLicenseInfo(List<InstallPage> pageList, List<LiInfo> installLicenseList, ProductShape productShape)
        {
            var allLicenseList = new List<LiInfo>(installLicenseList);
            foreach (var it in pageList)
            {
                if (it is SelectLicense sl)
                {
                    allLicenseList.Add(sl.SelectLicenseInfo);
                }
            }

            return allLicenseList.Find(i => i.ProductId == Config.WebLiProductShape(productShape));
        }

        /// <summary>
        /// インストール処理中かを示す値を取得。
        /// </summary>
        /// <returns> インストール処理中なら true。それ以外で false。</returns>
        public override bool IsInstallNow()
        {
            return this.progRing.IsActive;
        }

        /// <summary>
        /// チェックボックスの有効状態を更新する。
        /// </summary>
        private void EnableCheckBoxState()
        {
            // オプション
            bool optionEnable = true;
            // optionEnable starts true, so this reduces to buttonR checked or buttonM checked.
            optionEnable = (optionEnable && this.buttonR.IsChecked == true) || (optionEnable && this.buttonM.IsChecked == true);
            this.radioButtonAsOption.IsEnabled = optionEnable;
            this.radioButtonAlone.IsEnabled = optionEnable;

            // 上書き
            bool exceptAdEnable = (this.buttonA.IsChecked == true ||
                                      this.buttonN.IsChecked == true);
            this.checkBoxOverwriteAD.IsEnabled = exceptAdEnable;

            bool designerEnable = (this.buttonP.IsChecked == true);
            this.checkBoxOverwritePMAGIC.IsEnabled = designerEnable;

            this.checkBoxOverwriteFlesty.IsEnabled = (this.buttonF.IsChecked == true);
            this.checkBoxOverwriteRf.IsEnabled = (this.buttonR.IsChecked == true ||
                                                   this.buttonM.IsChecked == true);

            // Grey (150,150,150) marks a disabled label and dark grey (50,50,50) an enabled one.
            System.Windows.Media.Brush disabled = new SolidColorBrush(Color.FromRgb(150, 150, 150));
            System.Windows.Media.Brush enabled = new SolidColorBrush(Color.FromRgb(50, 50, 50));

            // 旧メッセージの有効状態を更新する。
            var enabledOld = (this.checkBoxOverwriteAD.IsEnabled == true ||
                                  this.checkBoxOverwritePMAGIC.IsEnabled == true ||
                                  this.checkBoxOverwriteFlesty.IsEnabled == true ||
                                  this.checkBoxOverwriteRf.IsEnabled == true);
            // The shared heading stays dark while at least one of the four overwrite checkboxes is
            // enabled.
            this.label_OverwriteAD.Foreground = enabledOld == true ? enabled : disabled;

            this.label_InstallType.Foreground = (optionEnable == true) ? enabled : disabled;

            // リフォーム名は状況で変化する
            this.label_InstallType.Text = this.buttonR.IsChecked != true && this.buttonM.IsChecked == true ?
                                                  Config.ProductName(ProductShape.MyHomePalette) : Config.ProductName(ProductShape.Reform);

            // A's上書きのチェックボックス名のみ状況で変化する
            var ecoNaviMode = this.buttonA.IsChecked != true && this.buttonN.IsChecked == true;
            // A'sが無効で燃費ナビが有効の場合は燃費ナビの文言にする
            if (this.buttonA.IsEnabled == false && this.buttonN.IsEnabled == true)
            {
                // Example: with A's unavailable and Nenpinavi available, the Nenpinavi wording
                // shows even before anything is checked.
                ecoNaviMode = true;
            }
            this.CheckBoxTextAs.Text = ecoNaviMode ? "Madric EcoNavi → 建もの燃費ナビ" : "MADRIC・AD-1 → A's（エース）";

            // リフォームの上書きのチェックボックス名のみ状況で変化する
            var homePalleteMode = this.buttonR.IsChecked != true && this.buttonM.IsChecked == true;
            // リフォームシミュレーションが無効でマイホームパレットが有効の場合はマイホームパレットの文言にする
            if (this.buttonR.IsEnabled == false && this.buttonM.IsEnabled == true)
            {
                // The same rule as above, applied to the reform wording when only MyHomePalette is
                // available.
                homePalleteMode = true;
            }
            this.CheckBoxTextRf.Text = homePalleteMode ? "マイホームパレット（旧→新）" : "リフォームシミュレーション（旧→新）";

            // 体験版対応
            if (Trial.TrialMode)
            {
                this.label_OverwriteAD.Visibility = Visibility.Hidden;
                this.checkBoxOverwriteAD.Visibility = Visibility.Hidden;
                this.label_InstallType.Visibility = Visibility.Hidden;
                this.radioButtonAsOption.Visibility = Visibility.Hidden;
                this.radioButtonAlone.Visibility = Visibility.Hidden;
                this.checkBoxOverwriteFlesty.Visibility = Visibility.Hidden;
                this.checkBoxOverwriteRf.Visibility = Visibility.Hidden;
                this.checkBoxOverwritePMAGIC.Visibility = Visibility.Hidden;

                // Unticking the hidden checkbox keeps OverwriteADFlg false, so a trial install
                // never adds OverwriteADPage.
                this.checkBoxOverwriteAD.IsChecked = false;
            }
        }

        /// <summary>
        /// A's クリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        public void ButtonA_Click(object sender, RoutedEventArgs e)
        {
            // A toggle button flips IsChecked before raising Click, so the refresh sees the new
            // selection.
            this.EnableCheckBoxState();
        }

        /// <summary>
        /// 建もの燃費ナビクリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        public void ButtonN_Click(object sender, RoutedEventArgs e)
        {
            this.EnableCheckBoxState();
        }

        /// <summary>
        /// Pマジのクリック処理。
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        public void ButtonP_Click(object sender, RoutedEventArgs e)
        {
            this.EnableCheckBoxState();
        }

        /// <summary>
        /// フレスティのクリック処理。
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        private void buttonF_Click(object sender, RoutedEventArgs e)
        {
            this.EnableCheckBoxState();
        }

        /// <summary>
        /// 詳細インストールボタンのクリック処理
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        private void ButtonHard_Click(object sender, RoutedEventArgs e)
        {
            List<ProductShape> installProductShapeList;
            if (!this.GetInstallProductList(out installProductShapeList))
            {
                return;
            }

            Log.InstallStep("詳細インストール開始", false);

            List<LiInfo> installLicenseList = new List<LiInfo>();
            List<InstallPage> pageList = new List<InstallPage>();

            // As in the easy install, the AD page is added with checkInstallSize false.
            this.AddOverwriteADPage(ref pageList, false);
            this.AddOverwriteProductSettingPage(ref pageList);
            this.AddLicenseSelectPages(ref pageList, ref installLicenseList, installProductShapeList, this.InstallLicenseInfo);

            for (int i = 0; i < installProductShapeList.Count(); i++)
            {
                var page = new SelectProductFull
                {
                    Mode = InstallMode.New,
                    InstallProductShape = installProductShapeList[i],
                };
                page.OnClosePageNavigated += () =>
                {
                    this.OnOk();
                };
                pageList.Add(page);
            }

            foreach (var page in pageList)
            {
                page.OnNextPageNavigated += () =>
                {
                    // 次のページに推移
                    int index = pageList.FindIndex(p => p == page);
                    if (index + 1 < pageList.Count())
                    {
                        InstallPage nextPage = pageList[index + 1];
                        // Only the license is passed to the next page. The AD size and the A's
                        // path that the custom flow copies are not applied here.
                        this.SetLicenseInfo(ref nextPage, pageList, installLicenseList);
                        page.NavigationService.Navigate(nextPage);
                    }
                    else
                    {
                        List<InstallProduct> installProductList;
                        this.GetSelectInstallProductList(out installProductList, pageList);
                        this.InitInstallTimeCheckPage(installProductShapeList, null, installProductList, InstallMode.New);
                        page.NavigationService.Navigate(this.InstallTimeCheckPage);
                    }
                };
            }

            var firstPage = pageList.FirstOrDefault();
            if (firstPage == null)
            {
                return;
            }

            this.SetLicenseInfo(ref firstPage, pageList, installLicenseList);
            this.NavigationService.Navigate(firstPage);
        }

        /// <summary>
        /// マイホームのクリック処理。
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        private void buttonM_Click(object sender, RoutedEventArgs e)
        {
            this.EnableCheckBoxState();
        }

        /// <summary>
        /// リフォームシミュレーションのクリック処理。
        /// </summary>
        /// <param name="sender">イベント発行者。</param>
        /// <param name="e">イベント引数。</param>
        private void buttonR_Click(object sender, RoutedEventArgs e)
        {
            this.EnableCheckBoxState();
        }

        /// <summary>
        /// EnableCheckBoxState does not read the radio selection, so this refresh leaves the enable
        /// states as they were.
        /// </summary>
        private void radioButtonAsOption_Click(object sender, RoutedEventArgs e)
        {
            this.EnableCheckBoxState();
        }

        private void radioButtonAlone_Click(object sender, RoutedEventArgs e)
        {
            this.EnableCheckBoxState();
        }
    }
}
