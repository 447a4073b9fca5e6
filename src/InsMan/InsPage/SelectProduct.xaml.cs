/*
 * A WPF page where the user picks products to install from a checkbox tree and chooses a target
 * folder. On first load it fills the path box, downloads the install configuration, prunes it in
 * option mode, sorts versions and builds the tree through UpdateTreeItem and the recursive
 * MakeTreeItemInfo. DownloadTreeInfo is the shared state that marks the tree as built, so
 * returning to the page does not download again. Next collects the checked leaf items, validates
 * them in CheckInstall, stores them in InstallProductList and calls OnNext. The size label is
 * recomputed from checked items plus AD1OverwriteNeedFileSize on every tree click.
 */
using Ionic.Zip;
using InsMan.Cmn;
using InsMan.Ctrl;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace InsMan.InsPage
{
    /// <summary>
    /// SelectProduct.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectProduct : InstallPage
    {
        /// <summary>
        /// Set by ButtonNext_Click to the checked leaf products that passed CheckInstall, after
        /// entries with an empty dataList are removed; null until Next succeeds.
        /// </summary>
        public List<InstallProduct> InstallProductList { get; set; } = null;
        public ProductShape InstallProductShape { get; set; }
        public InstallMode Mode { get; set; }
        public LiInfo InstallLicenseInfo { get; set; }
        /// <summary>
        /// Added to the summed tree size in UpdateInstallSizeMessage, so a positive value shows a
        /// required size even when nothing is checked.
        /// </summary>
        public double AD1OverwriteNeedFileSize { get; set; }
        public OptionInstall OptionType { get; set; }

        public string NextLabel
        {
            get => NextButtonLabel.Text;
            set => NextButtonLabel.Text = value;
        }

        /// <summary>
        /// Bound to labelInstallSize in InitProgressBar; its text is emptied when the total size is
        /// zero or less.
        /// </summary>
        private LabelData InstallSizeMessage { get; set; } = new LabelData();
        /// <summary>
        /// Bound to labelComment; filled while the mouse is over a tree item and cleared when it
        /// leaves.
        /// </summary>
        private LabelData InstallProductComment { get; set; } = new LabelData();

        /// <summary>
        /// Used as the fallback target folder for option installs when no saved ProductShape.As
        /// directory can be read, and compared against the chosen path in CheckInstall for
        /// stand-alone installs.
        /// </summary>
        public string AsInstallTargetPath { get; set; } = string.Empty;

        /// <summary>
        /// Hover handlers and label bindings are wired here, but the product logo, path and tree
        /// wait for LoadedProc because they depend on InstallProductShape and Mode, which the
        /// constructor does not set.
        /// </summary>
        public SelectProduct()
        {
            InitializeComponent();

            InitProgressBar();

            treeViewInstallItem.OnItemMouseEnter += TreeViewInstallItem_OnItemMouseEnter;
            treeViewInstallItem.OnItemMouseLeave += TreeViewInstallItem_OnItemMouseLeave;

            NextButtonLabel = new LabelData { Text = "次へ" };
            buttonNext.DataContext = NextButtonLabel;

            Loaded += LoadedProc;

            // CPUロゴをセット
            velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);
            installerVerText.Text = Install.MakeTitleText();
        }

        /// <summary>
        /// Input stays disabled from before the download until the size message is computed. If the
        /// download fails, DownloadTreeInfo stays null, so the next Loaded event tries again, and
        /// input is re-enabled either way.
        /// </summary>
        private async void LoadedProc(object sender, RoutedEventArgs e)
        {
            // 製品ロゴをセット
            image.Source = Install.GetLogoImage(InstallProductShape);

            // 遷移前に設定されたインストール先は上書きしない
            if (string.IsNullOrEmpty(textBoxInstallPath.Text))
            {
                string installPath;
                // Update mode starts from the directory recorded for this product; a new install
                // starts from the product's default path.
                if (Mode == InstallMode.Update)
                {
                    Config.ReadInstallTargetDir(out installPath, InstallProductShape);
                }
                else
                {
                    installPath = Config.GetDefaultInstallPath(InstallProductShape);
                }
                textBoxInstallPath.Text = installPath;

                // A'sのオプションならインストール済みのA'sのフォルダ
                UpdateInstallTargetPath();
            }

            // GoBackで戻った時も呼ばれるため、ツリーの作成は一度だけ
            if (DownloadTreeInfo != null)
            {
                return;
            }

            EnableInputCtrl(false);

            await InitTreeItemTaskAsync();

            UpdateInstallSizeMessage();

            EnableInputCtrl(true);
        }

        private void TreeViewInstallItem_OnItemMouseLeave()
        {
            InstallProductComment.Text = "";
        }

        /// <summary>
        /// Builds a multi-line hint: the item name, its comment, the version of the last dataList
        /// entry and the needed size when it is positive. Items without InstallInfo or dataList
        /// return early without touching the text.
        /// </summary>
        private void TreeViewInstallItem_OnItemMouseEnter(CheckTreeSource source)
        {
            if (source.InstallInfo == null)
            {
                return;
            }

            if (source.InstallInfo.dataList == null)
            {
                return;
            }

            StringBuilder message = new StringBuilder();
            message.AppendLine(source.InstallInfo.text);

            // The literal placeholder comment counts as no comment and is blanked on the shared
            // InstallInfo object itself, so later hovers and other readers see an empty string.
            if (source.InstallInfo.comment.Equals("コメント"))
            {
                source.InstallInfo.comment = "";
            }

            if (!string.IsNullOrWhiteSpace(source.InstallInfo.comment))
            {
                message.AppendLine("説明：" + source.InstallInfo.comment);
            }

            // The last entry is taken as the version to show; InitTreeItemTaskAsync sorts each
            // product's versions with Install.SortInstallVer before the tree is built.
            Data data = source.InstallInfo.dataList.LastOrDefault();
            if (data != null)
            {
                message.AppendLine("バージョン：" + data.installVer);
            }

            double size = Install.CheckNeedFileSize(source.InstallInfo);
            if (0 < size)
            {
                string stSize = WinCtrl.FileSizeToString(size);
                message.AppendLine("容量：" + stSize);
            }

            InstallProductComment.Text = message.ToString();
        }

        /// <summary>
        /// True only for Reform or MyHomePalette installed as an option. This decides whether skip
        /// data is removed from the downloaded tree and whether the path falls back to the
        /// ProductShape.As folder.
        /// </summary>
        private bool IsOptionInstallMode()
        {
            return (InstallProductShape == ProductShape.Reform || InstallProductShape == ProductShape.MyHomePalette) &&
                    OptionType == OptionInstall.AsOption;
        }

        /// <summary>
        /// Shows the tree spinner until the download finishes, hides the text, percentage and bar
        /// overlays that EnableInputCtrl toggles later, and binds the label data objects to their
        /// controls.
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

            labelInstallSize.DataContext = InstallSizeMessage;

            labelComment.DataContext = InstallProductComment;

            progressBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// True for an item whose DataIdShape is found in installedList and which has at least one
        /// dataList entry, i.e. an installed product that still has data to install;
        /// MakeTreeItemInfo labels such items VerUp.
        /// </summary>
        private static bool IsInstalledOldVer(CheckTreeSource item, List<InstallProduct> installedList)
        {
            if (installedList == null)
            {
                // インストールされたものがないため最新バージョンにしてては行けない
                return false;
            }

            InstallProduct installedProduct = installedList.Find((InstallProduct product) =>
            {
                return product.DataIdShape == item.InstallInfo.DataIdShape;
            });

            // 製品がインストールされていない
            if (installedProduct == null)
            {
                return false;
            }

            if (item.InstallInfo.dataList == null)
            {
                // 根本の製品は最新バージョンにしてしてはいけないです
                return false;
            }

            if (0 >= item.InstallInfo.dataList.Count())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counterpart of IsInstalledOldVer: true for an installed item whose dataList is null or
        /// empty. Because one needs a non-empty list and the other a null or empty one, at most one
        /// of the two is true for an item.
        /// </summary>
        private static bool IsInstalledProduct(CheckTreeSource item, List<InstallProduct> installedList)
        {
            if (installedList == null)
            {
                // インストールされたものがないため最新バージョンにしてては行けない
                return false;
            }

            InstallProduct installedProduct = installedList.Find((InstallProduct product) =>
            {
                return product.DataIdShape == item.InstallInfo.DataIdShape;
            });

            // 製品がインストールされていない
            if (installedProduct == null)
            {
                return false;
            }

            if (item.InstallInfo.dataList == null)
            {
                // 根本の製品
                return true;
            }

            return 0 >= item.InstallInfo.dataList.Count();
        }

        /// <summary>
        /// Builds a CheckTreeSource from data and recurses into its children, so the result mirrors
        /// the whole product subtree. The checks run in order and only the first match applies:
        /// VerUp (checked, no longer required), installed (checked and disabled), then required
        /// (checked and bold). A null installedList, as in new-install mode, rules out the first
        /// two. Example: an installed product with two dataList entries and IsNeed set gets the
        /// VerUp suffix and IsNeed false. The method always returns true.
        /// </summary>
        public static bool MakeTreeItemInfo(out CheckTreeSource item, InstallProduct data, List<InstallProduct> installedList)
        {
            item = new CheckTreeSource
            {
                Text = data.text,
                InstallInfo = data,
                IsExpanded = data.IsExpanded, // 展開 折りたたみ
                IsNeed = data.IsNeed,
                IsChecked = data.defaultChecked
            };

            if (IsInstalledOldVer(item, installedList))
            {
                item.IsChecked = true;
                item.Text += "  【VerUp】";
                item.IsNeed = false;
            }
            else if (IsInstalledProduct(item, installedList))
            {
                item.IsChecked = true;
                item.IsEnabled = false;
                item.Text += "  【インストール済】";
            }
            else if (data.IsNeed)
            {
                item.IsChecked = true;
                item.FontWeight = FontWeights.Bold;
                item.Text += "  【必須】";
            }

            // Children receive the same installedList, so installed status is judged separately
            // for each node at every level.
            if (data.children != null)
            {
                foreach (InstallProduct child in data.children)
                {
                    CheckTreeSource checkTreeSource;
                    MakeTreeItemInfo(out checkTreeSource, child, installedList);

                    item.Add(checkTreeSource);
                }
            }

            return true;
        }

        /// <summary>
        /// Leaves the path box alone when the saved directory for this product exists on disk.
        /// Otherwise, in option mode, it shows the saved ProductShape.As directory or, if that
        /// cannot be read, AsInstallTargetPath; outside option mode nothing changes.
        /// </summary>
        public void UpdateInstallTargetPath()
        {
            string installTargetPath;
            Config.ReadInstallTargetDir(out installTargetPath, InstallProductShape);

            if (IsExistInstallDir(installTargetPath))
            {
                return;
            }

            if (IsOptionInstallMode())
            {
                string readPath;
                if (Config.ReadInstallTargetDir(out readPath, ProductShape.As))
                {
                    textBoxInstallPath.Text = readPath;
                }
                else
                {
                    textBoxInstallPath.Text = AsInstallTargetPath;
                }
            }
        }

        /// <summary>
        /// Rebuilds the single root of TreeItemSource from DownloadTreeInfo and the license and
        /// option settings, and does nothing until a download has succeeded. In update mode the
        /// tree is replaced only when both the target directory and the installed product info
        /// load, otherwise the old contents stay. Parent checkbox states are then refreshed.
        /// </summary>
        public void UpdateTreeItem()
        {
            if (DownloadTreeInfo == null)
            {
                return;
            }

            switch (Mode)
            {
                case InstallMode.New:
                    {
                        InstallProduct rootProduct;
                        Install.GetProductList(out rootProduct, DownloadTreeInfo, InstallLicenseInfo, null, OptionType);

                        CheckTreeSource item;
                        MakeTreeItemInfo(out item, rootProduct, null);

                        // Clearing and refilling keeps the same collection object that is already
                        // the tree's ItemsSource, so the view updates without being rebound.
                        TreeItemSource.Clear();
                        TreeItemSource.Add(item);
                    }
                    break;

                case InstallMode.Update:
                    {
                        string installPath;
                        List<InstallProduct> installedList;
                        if (Config.ReadInstallTargetDir(out installPath, InstallProductShape) &&
                            Config.LoadInstalledProductInfo(out installedList, installPath, InstallProductShape, true))
                        {
                            InstallProduct rootProduct;
                            Install.GetProductList(out rootProduct, DownloadTreeInfo, InstallLicenseInfo, installedList, OptionType);

                            CheckTreeSource item;
                            MakeTreeItemInfo(out item, rootProduct, installedList);

                            TreeItemSource.Clear();
                            TreeItemSource.Add(item);
                        }
                    }
                    break;
            }

            treeViewInstallItem.UpdateParentItemStatus();
        }

        /// <summary>
        /// Set only after a successful download. LoadedProc uses it to skip a second build, and
        /// UpdateTreeItem rebuilds from it.
        /// </summary>
        private InstallProduct DownloadTreeInfo { get; set; } = null;
        private ObservableCollection<CheckTreeSource> TreeItemSource { get; set; } = new ObservableCollection<CheckTreeSource>();

        /// <summary>
        /// Downloads the install configuration for the product id, which is the enum value cast to
        /// int, and reports the percentage to ProgressBar_Tree. On failure it logs, shows a message
        /// and leaves DownloadTreeInfo null. On success it prunes skip data in option mode, sorts
        /// versions, stores the data, binds TreeItemSource and builds the tree. The button and size
        /// handlers read the items back through ItemsSource, so they stay inactive until this
        /// binding happens.
        /// </summary>
        private async Task InitTreeItemTaskAsync()
        {
            Log.InstallStep($"{Config.ProductName(InstallProductShape)}のインストール情報(Tree)の取得開始", false);

            InstallProductConfig productConfig = new InstallProductConfig();

            productConfig.OnDownloadProgressChanged += (object s, System.Net.DownloadProgressChangedEventArgs e) =>
            {
                ProgressBar_Tree.Value = e.ProgressPercentage;
            };

            InstallProduct data = await productConfig.DownloadInstallConfigTaskAsync((int)(InstallProductShape));

            // The spinner and tree progress bar are hidden whether or not data arrived.
            ProgressBar_Tree.Visibility = Visibility.Hidden;
            ProgressBar_Tree.IsIndeterminate = false;
            progRing_Tree.Visibility = Visibility.Hidden;
            progRing_Tree.IsActive = false;

            if (data == null)
            {
                Log.InstallStep($"{Config.ProductName(InstallProductShape)}のインストール情報(Tree)の取得失敗", true);

                Cmn.MessageBox.Show("サーバーからの情報の取得に失敗しました。");
                return;
            }

            if (IsOptionInstallMode())
            {
                Install.RemoveSkipInstallData(ref data);
            }

            Install.SortInstallVer(ref data);

            DownloadTreeInfo = data;

            treeViewInstallItem.ItemsSource = TreeItemSource;

            UpdateTreeItem();

            Log.InstallStep($"{Config.ProductName(InstallProductShape)}のインストール情報(Tree)の取得成功", false);
        }

        /// <summary>
        /// A null or empty path counts as missing without a file-system check.
        /// </summary>
        private bool IsExistInstallDir(string checkInstallDirPath)
        {
            if (string.IsNullOrEmpty(checkInstallDirPath))
            {
                return false;
            }

            return Directory.Exists(checkInstallDirPath);
        }

        public List<InstallProduct> InstallProductConfig { get; set; } = null;

        /// <summary>
        /// Depth-first search that tests children before the node itself and returns the first
        /// selected item, or null if none is selected.
        /// </summary>
        private CheckTreeSource GetSelectItemData(CheckTreeSource checkTreeItem)
        {
            if (checkTreeItem.Children != null)
            {
                foreach (CheckTreeSource child in checkTreeItem.Children)
                {
                    CheckTreeSource item = GetSelectItemData(child);
                    if (item != null)
                    {
                        return item;
                    }
                }
            }

            if (checkTreeItem.IsSelected)
            {
                return checkTreeItem;
            }

            return null;
        }

        /// <summary>
        /// Walks the whole subtree and appends only checked items that have no Children collection;
        /// indeterminate (null) states are skipped. Each added product is stamped with the current
        /// path box text and InstallProductShape, which changes the shared InstallProduct objects
        /// held by the tree.
        /// </summary>
        private void GetCheckItemData(ref List<InstallProduct> checkItemData, CheckTreeSource checkTreeItem)
        {
            if (checkTreeItem.Children != null)
            {
                foreach (CheckTreeSource child in checkTreeItem.Children)
                {
                    GetCheckItemData(ref checkItemData, child);
                }
            }

            bool? isChecked = checkTreeItem.IsChecked;
            if (!isChecked.HasValue)
            {
                return;
            }

            // 終点しかチェックは取れない
            if (checkTreeItem.Children != null)
            {
                return;
            }

            if (isChecked.Value)
            {
                checkTreeItem.InstallInfo.installTargetDir = textBoxInstallPath.Text;
                checkTreeItem.InstallInfo.ProductIdShape = InstallProductShape;

                checkItemData.Add(checkTreeItem.InstallInfo);
            }
        }

        private bool IsExistInstallProduct(List<InstallProduct> productList)
        {
            return productList.Count() > 0;
        }

        /// <summary>
        /// Checks run in a fixed order; the first failure writes its message to ErrorMessage and
        /// returns false, and success clears the message. Server reachability, a non-empty
        /// selection and a non-empty path are always checked. The disk, free-space,
        /// existing-install and old-product checks run only when Config.DebugMode is false after
        /// Config.CheckDebugMode.
        /// </summary>
        private bool CheckInstall(List<InstallProduct> list, string installTargetPath)
        {
            if (!NetWork.CheckWebliServer())
            {
                ErrorMessage.Text = "ネットが切断されている等の理由により、サーバーに接続できません。";
                return false;
            }

            if (!IsExistInstallProduct(list))
            {
                ErrorMessage.Text = "インストールを行う項目にチェックを入れてください";
                return false;
            }

            if (string.IsNullOrEmpty(installTargetPath))
            {
                ErrorMessage.Text = "インストール先を指定してください";
                return false;
            }

            Config.CheckDebugMode();
            if (!Config.DebugMode)
            {
                string diskName;
                if (!WinCtrl.CanInstallPath(out diskName, installTargetPath))
                {
                    string message = string.Format("{0} 他のパスを指定してください。", diskName);
                    ErrorMessage.Text = message;
                    return false;
                }

                // 同じ設定されたインストールIDが居たらエラー
                if (Install.IsSameAD1InstallPath(installTargetPath))
                {
                    string message = string.Format("MADRIC・AD-1がインストールされているパスにはインストールする事ができません。");
                    ErrorMessage.Text = message;
                    return false;
                }

                // On failure freeSpace holds the amount shown as the shortfall in the message.
                double freeSpace;
                if (!WinCtrl.CanInstallFreeSpace(out freeSpace, list, installTargetPath))
                {
                    string freeSpaceStr = WinCtrl.FileSizeToString(freeSpace);
                    ErrorMessage.Text = $"インストール先の空き容量が{freeSpaceStr}不足しています";
                    return false;
                }

                ProductShape foundProductShape;
                if (InstallProductShape == ProductShape.As &&
                    Install.IsSameAloneProductInstallPath(out foundProductShape, installTargetPath))
                {
                    ErrorMessage.Text = $"インストール先に単独製品が存在するためA'sをインストールする事はできません。";
                    return false;
                }

                // A stand-alone Reform or MyHomePalette install is refused when the path matches a
                // ProductShape.As install, found either by Install.IsSameAsInstallPath or by being
                // the same folder as AsInstallTargetPath.
                if (InstallProductShape == ProductShape.Reform ||
                    InstallProductShape == ProductShape.MyHomePalette)
                {
                    if (OptionType == OptionInstall.Alone)
                    {
                        if (Install.IsSameAsInstallPath(installTargetPath) ||
                            Cmn.File.IsSameDir(AsInstallTargetPath, installTargetPath))
                        {
                            ErrorMessage.Text = "A'sと同じインストール先に単独製品としてインストールする事はできません。";
                            return false;
                        }
                    }
                }

                if (InstallProductShape == ProductShape.Flesty &&
                    Config.IsOldFlestyInstallDir(installTargetPath))
                {
                    string message = string.Format("旧製品がインストールされているパスにはインストールする事ができません。");
                    ErrorMessage.Text = message;
                    return false;
                }

                if (InstallProductShape == ProductShape.Reform ||
                    InstallProductShape == ProductShape.MyHomePalette)
                {
                    if (Config.IsOldMyhomePaletteInstallDir(installTargetPath))
                    {
                        string message = string.Format("旧製品がインストールされているパスにはインストールする事ができません。");
                        ErrorMessage.Text = message;
                        return false;
                    }
                }
            }

            ErrorMessage.Text = string.Empty;
            return true;
        }

        /// <summary>
        /// Collects checked leaves from each root, validates them against the path box, drops
        /// entries with no data, stores the result and moves on with OnNext. Validation sees the
        /// list before the zero-data entries are removed.
        /// </summary>
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // ItemsSource is null until the tree download succeeds, so Next does nothing before
            // then.
            ObservableCollection<CheckTreeSource> items = (ObservableCollection<CheckTreeSource>)treeViewInstallItem.ItemsSource;

            if (items == null)
            {
                return;
            }

            List<InstallProduct> list = new List<InstallProduct>();
            foreach (CheckTreeSource item in items)
            {
                GetCheckItemData(ref list, item);
            }

            if (!CheckInstall(list, textBoxInstallPath.Text))
            {
                return;
            }

            // サイズがゼロの物は対象外
            list.RemoveAll(info => info.dataList.Count() == 0);

            InstallProductList = list;

            Log.InstallStep($"{textBoxInstallPath.Text}へを{Config.ProductName(InstallProductShape)}をライセンスID「{InstallLicenseInfo.LicenseId}」の設定でインストールを選択", false);

            OnNext();
        }

        /// <summary>
        /// Opens a folder picker starting at the current path, or at the desktop when the box is
        /// empty; cancelling leaves the path unchanged.
        /// </summary>
        private void ButtonSelPath_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog("インストール先の選択");
            dialog.IsFolderPicker = true;

            string initDir = string.IsNullOrEmpty(textBoxInstallPath.Text) ?
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop) :
                textBoxInstallPath.Text;
            dialog.InitialDirectory = initDir;

            // フォルダが選択された時
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                textBoxInstallPath.Text = dialog.FileName;
            }
        }

        private void TextBoxInstallPath_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Adds this item's needed size only when its checkbox is true, not when it is false or
        /// indeterminate, then adds each child's total recursively. Example: an indeterminate
        /// parent with a checked child needing 3 and an unchecked child needing 5 yields 3.
        /// </summary>
        private double GetInstallFileSize(CheckTreeSource checkTreeItem)
        {
            // 選択されたツリーの合計サイズを取得する
            double size = 0;

            // チェックボックスの状態確認
            if (checkTreeItem.IsChecked.HasValue)
            {
                if (checkTreeItem.IsChecked.Value)
                {
                    size = Install.CheckNeedFileSize(checkTreeItem.InstallInfo);
                }
            }

            if (checkTreeItem.Children != null)
            {
                foreach (CheckTreeSource child in checkTreeItem.Children)
                {
                    size += GetInstallFileSize(child);
                }
            }

            return size;
        }

        /// <summary>
        /// Sums GetInstallFileSize over all roots, adds AD1OverwriteNeedFileSize and shows the
        /// formatted total; a total of zero or less clears the label. It returns early until the
        /// tree is bound.
        /// </summary>
        public void UpdateInstallSizeMessage()
        {
            ObservableCollection<CheckTreeSource> items = (ObservableCollection<CheckTreeSource>)treeViewInstallItem.ItemsSource;

            if (items == null)
            {
                return;
            }

            double size = items.Select((CheckTreeSource item) =>
            {
                return GetInstallFileSize(item);
            }).Sum();

            size += AD1OverwriteNeedFileSize;

            if (size <= 0)
            {
                InstallSizeMessage.Text = "";
            }
            else
            {
                string stSize = WinCtrl.FileSizeToString(size);
                InstallSizeMessage.Text = $"インストール必要容量：{stSize}";
            }
        }

        /// <summary>
        /// Runs after any click in the tree, so checkbox changes update the size label.
        /// </summary>
        private void TreeView_Click(object sender, RoutedEventArgs e)
        {
            UpdateInstallSizeMessage();
        }

        private void ButtonPrev_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Enables or disables all inputs together and swaps the busy indicators. When disabled,
        /// the spinner and indeterminate bar run, the overlays are visible and the blur from
        /// CtrlEffect covers every listed element. The base call runs last.
        /// </summary>
        public override void EnableInputCtrl(bool enable)
        {
            buttonNext.IsEnabled = enable;
            buttonPrev.IsEnabled = enable;
            labelMsg.IsEnabled = enable;
            treeViewInstallItem.IsEnabled = enable;
            labelPath.IsEnabled = enable;
            textBoxInstallPath.IsEnabled = enable;
            buttonSelPath.IsEnabled = enable;
            errorMessage.IsEnabled = enable;

            progRing.IsActive = !enable;
            progressBar.IsIndeterminate = !enable;

            BlurEffect effect = CtrlEffect(enable);
            buttonNext.Effect = effect;
            buttonPrev.Effect = effect;
            labelMsg.Effect = effect;
            treeViewInstallItem.Effect = effect;
            labelPath.Effect = effect;
            textBoxInstallPath.Effect = effect;
            buttonSelPath.Effect = effect;
            errorMessage.Effect = effect;
            labelInstallSize.Effect = effect;
            labelComment.Effect = effect;
            image.Effect = effect;
            velvirioLogo.Effect = effect;
            velvirioBorder.Effect = effect;
            borderComment.Effect = effect;

            progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;

            base.EnableInputCtrl(enable);
        }

        /// <summary>
        /// Reads the busy state from progRing, which EnableInputCtrl(false) activates, so this is
        /// true while input is disabled.
        /// </summary>
        public override bool IsInstallNow()
        {
            return progRing.IsActive;
        }
    }
}
