/*
 * Downloads the installable-product tree for the chosen product shape when the page loads,
 * flattens it into data-grid rows, and lets the user tick rows, pick versions (by hand or by
 * release date) and choose a target folder. LoadedProc disables input, awaits
 * InitTreeItemTaskAsync, and that method calls UpdateTreeItem, which builds rows through
 * Install.GetProductList, Install.SortInstallVer and the recursive MakeProductData.
 * ButtonNext_Click reads the grid's item source back, trims each ticked product to the picked
 * version, stores the result in InstallProductList and calls OnNext. InstallProductShape,
 * InstallLicenseInfo and optionType are read by the download, the row build and the Next handler,
 * so they need to be set before the page loads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using InsMan.Cmn;
using InsMan.Ctrl;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace InsMan.InsPage
{
    /// <summary>
    /// インストール情報(フルインストール用)
    /// </summary>
    public partial class SelectProductFull : InstallPage
    {
        /// <summary>
        /// インストール製品
        /// </summary>
        public List<InstallProduct> InstallProductList { get; set; }

        /// <summary>
        /// インストール製品種別
        /// </summary>
        public ProductShape InstallProductShape { get; set; }

        /// <summary>
        /// インストールモード
        /// </summary>
        public InstallMode Mode { get; set; }

        /// <summary>
        /// ライセンス情報
        /// </summary>
        public LiInfo InstallLicenseInfo { get; set; }

        /// <summary>
        /// オプションインストール区分
        /// </summary>
        public OptionInstall optionType { get; set; }

        /// <summary>
        /// 「次へ」ボタンラベル
        /// </summary>
        public string NextLabel
        {
            get { return NextButtonLabel.Text; }
            set { NextButtonLabel.Text = value; }
        }

        private LabelData InstallSizeMessage { get; set; } = new LabelData();

        private LabelData InstallProductComment { get; set; } = new LabelData();

        private ObservableCollection<CheckTreeSource> TreeItemSource { get; set; } =
            new ObservableCollection<CheckTreeSource>();

        private ObservableCollection<InstallProduct> ProductList { get; set; } =
            new ObservableCollection<InstallProduct>();

        /// <summary>
        /// Backing collection for the grid; UpdateTreeItem swaps in a new instance, so the click
        /// handlers read dataGrid.ItemsSource rather than this field.
        /// </summary>
        private ObservableCollection<ProductData> lsitViewItemSource { get; set; } =
            new ObservableCollection<ProductData>();

        public SelectProductFull()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it touches the named XAML elements, and it
            // creates ErrorMessage, which Button_release_Click writes to.
            InitProgressBar();
            // NextLabel reads and writes this object, so it only works once the constructor has
            // created it.
            NextButtonLabel = new LabelData { Text = "次へ" };
            buttonNext.DataContext = NextButtonLabel;

            // The download waits for Loaded so the page is already shown, with its progress ring,
            // while the data arrives.
            Loaded += LoadedProc;
            velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);
            installerVerText.Text = Install.MakeTitleText();
        }

        /// <summary>
        /// Input stays disabled while the tree downloads, and it is enabled again even when the
        /// download fails, because InitTreeItemTaskAsync returns normally after showing its error.
        /// </summary>
        private async void LoadedProc(object sender, RoutedEventArgs e)
        {
            EnableInputCtrl(false);

            await InitTreeItemTaskAsync();

            EnableInputCtrl(true);
        }


        /// <summary>
        /// Depth-first walk in which each node with at least one data entry becomes one row, tagged
        /// with its parent's text (empty for the root). For example, root A with child B (entries
        /// 1.0, 1.1) and child C (no entries) gives one row B, tagged A, with ver 1.1, the last
        /// entry in the order left by SortInstallVer.
        /// </summary>
        private void MakeProductData(ref ObservableCollection<ProductData> dataList, InstallProduct checkProduct, string bunrui = "")
        {
            if (checkProduct.dataList != null && 0 < checkProduct.dataList.Count())
            {
                var data = new ProductData
                {
                    product = checkProduct,
                    bunrui = bunrui,
                    verList = checkProduct.dataList.Select((d) => d.installVer).ToList()
                };
                data.ver = data.verList.LastOrDefault();
                dataList.Add(data);
            }

            // A node with no data of its own still passes its children on, so grouping nodes add
            // no row but their products do.
            if (checkProduct.children == null) return;
            foreach (var child in checkProduct.children)
            {
                MakeProductData(ref dataList, child, checkProduct.text);
            }
        }


        /// <summary>
        /// Shows the tree's spinner, hides the progress text, percentage and bar, and binds fresh
        /// LabelData objects to those labels.
        /// </summary>
        private void InitProgressBar()
        {
            progRing_Tree.Visibility = Visibility.Visible;
            progRing_Tree.IsActive = true;

            ProgressText = new LabelData();
            progressInfo.DataContext = ProgressText;
            progressInfo.Visibility = Visibility.Hidden;

            PercentageText = new LabelData();
            PercentageInfo.DataContext = PercentageText;
            PercentageInfo.Visibility = Visibility.Hidden;

            ErrorMessage = new LabelData();
            errorMessage.DataContext = ErrorMessage;

            progressBar.Visibility = Visibility.Hidden;
        }

        private InstallProduct DownloadTreeInfo { get; set; }

        private async System.Threading.Tasks.Task InitTreeItemTaskAsync()
        {
            Log.InstallStep($"{Config.ProductName(InstallProductShape)}のインストール情報(List)の取得開始");

            // A null result means the download failed; the spinner is hidden in both cases.
            this.DownloadTreeInfo = await (new InstallProductConfig()).DownloadInstallConfigTaskAsync((int)InstallProductShape);
            progRing_Tree.Visibility = Visibility.Hidden;
            progRing_Tree.IsActive = false;
            if (this.DownloadTreeInfo == null)
            {
                Log.InstallStep($"{Config.ProductName(InstallProductShape)}のインストール情報(List)の取得失敗", true);
                Cmn.MessageBox.Show("サーバーからの情報の取得に失敗しました。");
                // After a failure DownloadTreeInfo stays null and the grid has no source, so
                // UpdateTreeItem and the grid buttons do nothing.
                return;
            }
            UpdateTreeItem();

            Log.InstallStep($"{Config.ProductName(InstallProductShape)}のインストール情報(List)の取得成功");
        }


        /// <summary>
        /// Rebuilds the rows from the cached download using the current license and option
        /// settings, so calling it again reflects changed settings without another download.
        /// </summary>
        public void UpdateTreeItem()
        {
            if (this.DownloadTreeInfo == null) return;

            Install.GetProductList(out InstallProduct rootProduct, this.DownloadTreeInfo, this.InstallLicenseInfo, null, this.optionType);
            Install.SortInstallVer(ref rootProduct);

            var productList = new ObservableCollection<ProductData>();
            MakeProductData(ref productList, rootProduct);

            lsitViewItemSource.Clear();

            // Rebinding to a new collection discards any ticks and version choices already made in
            // the grid.
            lsitViewItemSource = productList;
            dataGrid.ItemsSource = lsitViewItemSource;
        }

        private void TextBoxInstallPath_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens a folder picker starting at the typed path, or at the desktop when the box is
        /// empty; cancelling leaves the text unchanged.
        /// </summary>
        private void ButtonSelPath_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new CommonOpenFileDialog("インストール先の選択")
            {
                IsFolderPicker = true
            };

            var folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            if (!(string.IsNullOrEmpty(textBoxInstallPath.Text)))
            {
                folderPath = textBoxInstallPath.Text;

            }
            dlg.InitialDirectory = folderPath;
            var result = dlg.ShowDialog();
            if (result == CommonFileDialogResult.Ok)
            {
                textBoxInstallPath.Text = dlg.FileName;
            }
       
        }

        /// <summary>
        /// Returns without navigating when the grid was never filled.
        /// </summary>
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            var dataGridItemsSource = dataGrid.ItemsSource as ObservableCollection<ProductData>;
            if (dataGridItemsSource == null) return;

            var productList = new List<InstallProduct>();

            foreach (var checkTreeItem in dataGridItemsSource)
            {
                if (checkTreeItem.isCheck)
                {
                    checkTreeItem.product.installTargetDir = textBoxInstallPath.Text;
                    checkTreeItem.product.ProductIdShape = InstallProductShape;
                    // Drops data entries that Config.IsNewVer rates newer than the row's chosen
                    // version, so the product is installed only up to that version; this edits the
                    // row's product object in place.
                    checkTreeItem.product.dataList.RemoveAll(d => Config.IsNewVer(d.installVer, checkTreeItem.ver));
                    productList.Add(checkTreeItem.product);
                }
            }
            // A ticked product with no entries left after trimming is not passed on.
            productList.RemoveAll(info => {
                return info.dataList.Count() == 0;
            });

            InstallProductList = productList;
            // Reads InstallLicenseInfo.LicenseId, so the license info has to be set before Next is
            // pressed.
            Log.InstallStep($@"{textBoxInstallPath.Text}へを{Config.ProductName(InstallProductShape)}をライセンスID「{InstallLicenseInfo.LicenseId}」の設定でインストールを選択");
            OnNext();
        }


        private void ButtonPrev_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Returns the version of the entry with the latest release date not after checkTime;
        /// entries with unparsable dates are skipped, equal dates keep the first one found, and no
        /// match gives an empty string. With entries released in January and June and a check time
        /// in March, the January entry wins.
        /// </summary>
        private string GetLatestDataVer(InstallProduct product, DateTime checkTime)
        {
            String latestVer = String.Empty;
            var latestData = DateTime.MinValue;
            foreach (var data in product.dataList)
            {
                if (DateTime.TryParse(data.release, out var release) == true)
                {
                    if(checkTime >= release)
                    {
                        if(latestData < release)
                        {
                            latestData = release;
                            latestVer = data.installVer;
                        }
                    }
                }
            }
            return latestVer;
        }


        /// <summary>
        /// For each row, sets the version to the latest one released by the picked date and ticks
        /// only the rows that found one; Items.Refresh redraws the grid so the changed fields
        /// appear.
        /// </summary>
        private void Button_release_Click(object sender, RoutedEventArgs e)
        {
            if (dataPicker.SelectedDate is DateTime selectDate)
            {
                ErrorMessage.Text = "";
                var dataGridItemsSource = dataGrid.ItemsSource as ObservableCollection<ProductData>;
                if (dataGridItemsSource == null) return;
                foreach (var checkTreeItem in dataGridItemsSource)
              {
                    var ver = GetLatestDataVer(checkTreeItem.product, selectDate);
                    checkTreeItem.ver = ver;
                    checkTreeItem.isCheck = !string.IsNullOrEmpty(ver);
                }
                dataGrid.Items.Refresh();
            }
            else
            {
                // Shown through the ErrorMessage label when no date is picked.
                ErrorMessage.Text = "リリース日を入力してください。";
                return;
            }

        }

        /// <summary>
        /// Enables or disables all inputs together, applies the effect from CtrlEffect, and shows
        /// the progress ring, bar and texts only while input is disabled.
        /// </summary>
        public override void EnableInputCtrl(bool enable)
        {
            buttonNext.IsEnabled =
            buttonPrev.IsEnabled =
            labelPath.IsEnabled =
            textBoxInstallPath.IsEnabled =
            buttonSelPath.IsEnabled =
            errorMessage.IsEnabled =
            button_release.IsEnabled =
            dataPicker.IsEnabled =
            dataGrid.IsEnabled =
            button_checkOn.IsEnabled =
            button_checkOff.IsEnabled =
                enable;

            progRing.IsActive = !enable;
            progressBar.IsIndeterminate = !enable;
            var effect = CtrlEffect(enable);

            buttonNext.Effect =
            buttonPrev.Effect =
            labelPath.Effect =
            textBoxInstallPath.Effect =
            buttonSelPath.Effect =
            errorMessage.Effect =
            label_release.Effect =
            button_release.Effect =
            dataPicker.Effect =
            dataGrid.Effect =
            image.Effect =
            velvirioLogo.Effect =
            velvirioBorder.Effect =
            button_checkOn.Effect =
            button_checkOff.Effect =
                effect;
            progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;

            base.EnableInputCtrl(enable);
        }

        /// <summary>
        /// The ring spins exactly while EnableInputCtrl(false) is in force, so this reports whether
        /// the page is busy.
        /// </summary>
        public override bool IsInstallNow()
        {
            return progRing.IsActive;
        }

        /// <summary>
        /// Ticks every row; Refresh is needed so the grid redraws the changed flags.
        /// </summary>
        private void Button_checkOn_Click(object sender, RoutedEventArgs e)
        {
            var dataGridItemsSource = dataGrid.ItemsSource as ObservableCollection<ProductData>;
            if (dataGridItemsSource == null) return;
            foreach (var checkTreeItem in dataGridItemsSource)
            {
                checkTreeItem.isCheck = true;
            }
            dataGrid.Items.Refresh();

        }

        private void Button_checkOff_Click(object sender, RoutedEventArgs e)
        {
            var dataGridItemsSource = dataGrid.ItemsSource as ObservableCollection<ProductData>;
            if (dataGridItemsSource == null) return;
            foreach (var checkTreeItem in dataGridItemsSource)
            {
                checkTreeItem.isCheck = false;
            }
            dataGrid.Items.Refresh();

        }
    }
}
