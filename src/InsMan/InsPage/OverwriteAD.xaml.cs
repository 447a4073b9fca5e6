/*
 * A wizard page that lets the user choose which data to carry over from an old environment:
 * settings, 物件管理 data and 物件選択 data. The user picks a folder for each. Checkbox changes and folder
 * picks refresh which inputs are enabled and the 物件 counts shown. The Next handler checks the
 * checked items against Config, writes the accepted paths into OverwritePaths, and can await a
 * size estimate while the inputs are locked. Only then does it call OnNext. The Loaded handler and
 * the Back handler both clear OverwritePaths, so selections do not survive leaving or reloading
 * the page.
 */
using InsMan.Cmn;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace InsMan.InsPage
{
    /// <summary>
    /// OverwriteAD.xaml の相互作用ロジック
    /// </summary>
    public partial class OverwriteAD : InstallPage
    {
        // 必要と見積られる容量。見積に失敗した場合は-1
        public double InstallNeedSize { get; set; }

        // 必要と見積られる容量を計算するか
        public bool CheckInstallSize { get; set; }

        // 旧環境引き継ぎ 各種設定にチェック指示あり
        public bool IsCheckedSetting
        {
            // Reading .Value on the nullable IsChecked throws if the checkbox is ever in the
            // indeterminate state, so all three checkboxes must stay two-state.
            get { return checkBox_setting.IsChecked.Value; }
            set
            {
                checkBox_setting.IsChecked = value;
                // Setting IsChecked from code does not raise the Click event, so the enabled state
                // and the counts are refreshed here instead of through CheckBox_setting_Click.
                EnableInstallPathState();
            }
        }

        // 旧環境引き継ぎ 物件管理にチェック指示あり
        public bool IsCheckedBukken
        {
            get { return checkBox_bukken.IsChecked.Value; }
            set
            {
                checkBox_bukken.IsChecked = value;
                EnableInstallPathState();
            }
        }

        // 旧環境引き継ぎ 物件選択にチェック指示あり
        public bool IsCheckedBukkenSkip
        {
            get { return checkBox_bukkenSkip.IsChecked.Value; }
            set
            {
                checkBox_bukkenSkip.IsChecked = value;
                EnableInstallPathState();
            }
        }

        // 物件フォルダ中の物件数取得
        private string GetBukeknCountText(string path)
        {
            // Every call logs and asks Config for a fresh count, so each checkbox change or folder
            // pick that reaches here touches the folder again.
            Log.InstallStep($"{path}の物件数の取得");

            int cnt = Config.GetADPlanDataCount(path);

            Log.InstallStep($"物件数：{cnt}");

            string ret = string.Format("物件数：{0}", cnt);
            // A count of zero or below is shown as an access error rather than as a number: a
            // count of 3 gives "物件数：3", while 0 or -1 gives the access message.
            if (0 >= cnt)
            {
                ret = "フォルダにアクセス出来ません";
            }

            return ret;
        }

        // 旧環境引き継ぎパス
        public OverwriteADPaths OverwritePaths { get; set; } = new OverwriteADPaths();

        // この設定のクライアント情報
        public ProductShape OverwriteProduct { get; set; } = ProductShape.As;

        // コンストラクタ
        public OverwriteAD()
        {
            InitializeComponent();

            // ※バインディングでラベルを反映させる為、個別テキストオブジェクトを作成＋参照設定
            NextButtonLabel = new LabelData();
            // Each label gets its own LabelData as DataContext, so later code only assigns .Text
            // and the XAML binding updates the control.
            buttonNext.DataContext = NextButtonLabel;

            // エラー文 & 進捗文言
            ErrorMessage = new LabelData();
            errorMessage.DataContext = ErrorMessage;

            InitProgressBar();

            // 入力欄初期化
            textBoxInstallPath_setting.Text = Config.ReadAD1InstallPath();
            // The path boxes start from values read through Config; their counts and enabled
            // states are filled in later by EnableInstallPathState when Loaded fires.
            textBoxInstallPath_bukken.Text = Config.LoadBukkenKanriDataPath();
            textBoxInstallPath_bukkenSkip.Text = Config.LoadBukkenSkipDataPath();

            // The logo and intro text depend on OverwriteProduct, which callers set after
            // construction, so that work waits for Loaded.
            Loaded += OverwriteAD_Loaded;

            // ロゴ表示
            velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);

            // インストーラーバージョン表示
            installerVerText.Text = Install.MakeTitleText();
        }

        // ロード処理
        private void OverwriteAD_Loaded(object sender, RoutedEventArgs e)
        {
            // ロゴ表示
            image.Source = Install.GetLogoImage(OverwriteProduct);

            // Each Loaded event wipes any previous error and any paths accepted earlier, so
            // returning to this page always requires pressing Next again.
            ErrorMessage.Text = string.Empty;

            // インストールパス初期化
            OverwritePaths.Clear();
            EnableInstallPathState();

            StringBuilder sb = new StringBuilder();
            // Every OverwriteProduct value other than As gets the second heading line.
            if (ProductShape.As == OverwriteProduct)
            {
                sb.AppendLine("MADRIC・AD-1 → A'ｓ（エース）");
            }
            else
            {
                sb.AppendLine("Madric EcoNavi → 建もの燃費ナビ");
            }

            sb.AppendLine("旧環境を引き継ぐファイル等が保存されている先を指定し、");
            sb.AppendLine("「次へ」をクリックしてください。");
            labelPath.Text = sb.ToString();
        }

        // 次へボタンラベル
        public string NextLabel
        {
            get { return NextButtonLabel.Text; }
            set { NextButtonLabel.Text = value; }
        }

        // インストール進捗ラベル初期化
        private void InitProgressBar()
        {
            // ProgressText and PercentageText get their own LabelData here. The progress label,
            // the percentage label and the bar start hidden; EnableInputCtrl toggles them.
            ProgressText = new LabelData();
            progressInfo.DataContext = ProgressText;
            progressInfo.Visibility = Visibility.Hidden;

            PercentageText = new LabelData();
            PercentageInfo.DataContext = PercentageText;
            PercentageInfo.Visibility = Visibility.Hidden;

            progressBar.Visibility = Visibility.Hidden;
        }

        // 物件数を再取得
        public void UpdateBukkenCountText()
        {
            // Refreshes both counts whether or not their checkboxes are ticked, unlike
            // EnableInstallPathState, which only counts the visible ones.
            text_BukkenCount.Text = GetBukeknCountText(textBoxInstallPath_bukken.Text);
            text_BukkenSkipCount.Text = GetBukeknCountText(textBoxInstallPath_bukkenSkip.Text);
        }

        // 物件管理引き継ぎフォルダ選択ボタンクリック
        private void ButtonSelPath_bukken_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog ofd = new CommonOpenFileDialog("物件管理インストール先の選択");

            ofd.IsFolderPicker = true;

            // テキストボックスに何もない時の初期フォルダ
            string initDir = string.IsNullOrEmpty(textBoxInstallPath_bukken.Text)
                            ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                            : textBoxInstallPath_bukken.Text;
            ofd.InitialDirectory = initDir;

            // 実行
            if (CommonFileDialogResult.Ok == ofd.ShowDialog())
            {
                // Only an OK result replaces the path, and the count is refreshed at once so it
                // matches the new folder.
                textBoxInstallPath_bukken.Text = ofd.FileName;
                text_BukkenCount.Text = GetBukeknCountText(textBoxInstallPath_bukken.Text);
            }
        }

        // 物件選択引き継ぎフォルダ選択ボタンクリック
        private void ButtonSelPath_bukkenSkip_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog ofd = new CommonOpenFileDialog("物件選択インストール先の選択");

            ofd.IsFolderPicker = true;

            // テキストボックスに何もない時の初期フォルダ
            string initDir = string.IsNullOrEmpty(textBoxInstallPath_bukkenSkip.Text)
                            ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                            : textBoxInstallPath_bukkenSkip.Text;
            ofd.InitialDirectory = initDir;

            // 実行
            if (CommonFileDialogResult.Ok == ofd.ShowDialog())
            {
                textBoxInstallPath_bukkenSkip.Text = ofd.FileName;
                text_BukkenSkipCount.Text = GetBukeknCountText(textBoxInstallPath_bukkenSkip.Text);
            }
        }

        // 各種設定引き継ぎフォルダ選択ボタンクリック
        private void ButtonSelPath_setting_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog ofd = new CommonOpenFileDialog("MADRIC・AD-1インストール先の選択");

            ofd.IsFolderPicker = true;

            // テキストボックスに何もない時の初期フォルダ
            string initDir = string.IsNullOrEmpty(textBoxInstallPath_setting.Text)
                            ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                            : textBoxInstallPath_setting.Text;
            ofd.InitialDirectory = initDir;

            // 実行
            if (CommonFileDialogResult.Ok == ofd.ShowDialog())
            {
                // No count is shown for the settings folder; it is checked only on Next, through
                // Config.IsAd1InstallDir.
                textBoxInstallPath_setting.Text = ofd.FileName;
            }
        }

        // 次へクリック
        private async void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            // 各種設定引き継ぎ確認
            string settingPath = string.Empty;
            // Each check below returns early with an error, leaving OverwritePaths untouched; the
            // first failing check decides the message shown.
            if (checkBox_setting.IsChecked.Value)
            {
                settingPath = textBoxInstallPath_setting.Text;
                if (string.IsNullOrEmpty(settingPath))
                {
                    ErrorMessage.Text = "各種設定のパスを設定してください。";
                    return;
                }
                else
                {
                    if (!Config.IsAd1InstallDir(settingPath))
                    {
                        ErrorMessage.Text = "各種設定にはMADRIC・AD-1のインストールパスを指定してください。";
                        return;
                    }
                }
            }

            // 物件管理・物件選択引き継ぎ確認
            string bukkenPath = string.Empty;
            string bukkenSkipPath = string.Empty;
            // The three bukken blocks cover both ticked, only 物件管理 and only 物件選択, and exactly one
            // of them acts. If neither box is ticked, both paths stay empty and Next still
            // proceeds.
            if (checkBox_bukken.IsChecked.Value)
            {
                // 物件管理・物件選択両方
                if (checkBox_bukkenSkip.IsChecked.Value)
                {
                    bukkenPath = textBoxInstallPath_bukken.Text;
                    bukkenSkipPath = textBoxInstallPath_bukkenSkip.Text;
                    int checkCnt1 = Config.GetADPlanDataCount(bukkenPath);
                    int checkCnt2 = Config.GetADPlanDataCount(bukkenSkipPath);

                    // With both ticked, an error appears only if both folders yield no data. Empty
                    // text is not checked separately and is judged by the count alone.
                    if ((0 >= checkCnt1)
                     && (0 >= checkCnt2))
                    {
                        ErrorMessage.Text = "物件データが見つかりません。正しいパスに修正してください。"
                                            + $"物件が無い場合は、物件管理{Environment.NewLine}と"
                                            + "物件選択のチェックを外してください。";

                        return;
                    }

                    // A folder with no data is silently dropped instead of rejected: counts of 5
                    // and 0 keep bukkenPath, empty bukkenSkipPath and continue.
                    if (0 >= checkCnt1)
                    {
                        bukkenPath = string.Empty;
                    }
                    if (0 >= checkCnt2)
                    {
                        bukkenSkipPath = string.Empty;
                    }
                }
            }
            if (checkBox_bukken.IsChecked.Value)
            {
                // 物件管理のみ
                if (!checkBox_bukkenSkip.IsChecked.Value)
                {
                    bukkenPath = textBoxInstallPath_bukken.Text;
                    if (string.IsNullOrEmpty(bukkenPath))
                    {
                        ErrorMessage.Text = "物件管理のパスを設定してください。";
                        return;
                    }
                    else if (0 >= Config.GetADPlanDataCount(bukkenPath))
                    {
                        ErrorMessage.Text = "物件データが見つかりません。正しいパスに修正してください。"
                                            + $"物件が無い場合は、物件管理{Environment.NewLine}のチェックを外してください。";

                        return;
                    }
                }
            }
            if (!checkBox_bukken.IsChecked.Value)
            {
                // 物件選択のみ
                if (checkBox_bukkenSkip.IsChecked.Value)
                {
                    bukkenSkipPath = textBoxInstallPath_bukkenSkip.Text;
                    if (string.IsNullOrEmpty(bukkenSkipPath))
                    {
                        ErrorMessage.Text = "物件選択のパスを設定してください。";
                        return;
                    }
                    else if (0 >= Config.GetADPlanDataCount(bukkenSkipPath))
                    {
                        ErrorMessage.Text = "物件データが見つかりません。正しいパスに修正してください。"
                                            + $"物件が無い場合は、物件選択{Environment.NewLine}のチェックを外してください。";

                        return;
                    }
                }
            }

            // Unchecked or dropped items are stored as empty strings, and the log lines below use
            // the same emptiness test to skip them.
            OverwritePaths.setting = settingPath;
            OverwritePaths.bukken = bukkenPath;
            OverwritePaths.bukkenSkip = bukkenSkipPath;

            // インストールパスの必要容量を計算
            if (CheckInstallSize)
            {
                // Inputs are locked and the progress ring runs while the estimate is awaited, so
                // the user cannot change paths or press Next twice meanwhile.
                EnableInputCtrl(false);

                progressBar.Visibility = Visibility.Visible;
                Log.InstallStep("旧環境引継ぎに必要な容量の計算開始");

                InstallNeedSize = await Install.CheckOverwriteAD1SizeAsync(OverwritePaths);

                Log.InstallStep($"旧環境引継ぎに必要な容量：{WinCtrl.FileSizeToString(InstallNeedSize)}");

                progressBar.Visibility = Visibility.Hidden;

                // Re-enabling sets all path boxes and pickers to enabled, whatever the checkbox
                // state.
                EnableInputCtrl(true);
            }

            if (!string.IsNullOrEmpty(settingPath))
            {
                Log.InstallStep($"各種設定引継ぎパスを設定：{settingPath}");
            }
            if (!string.IsNullOrEmpty(bukkenPath))
            {
                Log.InstallStep($"物件管理引継ぎパスを設定：{bukkenPath}");
            }
            if (!string.IsNullOrEmpty(bukkenSkipPath))
            {
                Log.InstallStep($"物件管理スキップ引継ぎパスを設定：{bukkenSkipPath}");
            }

            ErrorMessage.Text = string.Empty;
            // The error is cleared before leaving, so the page does not show a stale message if it
            // is shown again.
            OnNext();
        }

        // 前へクリック
        private void ButtonPrev_Click(object sender, RoutedEventArgs e)
        {
            // Going back discards the accepted paths, so no earlier selection is carried to
            // another page.
            OverwritePaths.Clear();
            OnBack();
        }

        // ページ遷移ボタン等の操作権設定
        public override void EnableInputCtrl(bool enable)
        {
            buttonNext.IsEnabled = enable;
            buttonPrev.IsEnabled = enable;

            // 引き継気設定
            textBoxInstallPath_bukken.IsEnabled = enable;
            textBoxInstallPath_bukkenSkip.IsEnabled = enable;
            textBoxInstallPath_setting.IsEnabled = enable;

            buttonSelPath_bukken.IsEnabled = enable;
            buttonSelPath_bukkenSkip.IsEnabled = enable;
            buttonSelPath_setting.IsEnabled = enable;

            labelPath.IsEnabled = enable;

            // progRing.IsActive doubles as the busy flag that IsInstallNow reports.
            progRing.IsActive = !enable;
            progressBar.IsIndeterminate = !enable;

            // The same effect object, whatever CtrlEffect returns for this state, is applied to
            // every visual control, so they blur or clear together.
            var blur = CtrlEffect(enable);

            buttonNext.Effect = blur;
            buttonPrev.Effect = blur;

            // 引き継気設定
            textBoxInstallPath_bukken.Effect = blur;
            textBoxInstallPath_bukkenSkip.Effect = blur;
            textBoxInstallPath_setting.Effect = blur;

            buttonSelPath_bukken.Effect = blur;
            buttonSelPath_bukkenSkip.Effect = blur;
            buttonSelPath_setting.Effect = blur;

            labelPath.Effect = blur;

            errorMessage.Effect = blur;

            image.Effect = blur;

            velvirioLogo.Effect = blur;
            velvirioBorder.Effect = blur;

            // 引き継ぎ設定
            checkBox_setting.Effect = blur;
            checkBox_bukken.Effect = blur;
            checkBox_bukkenSkip.Effect = blur;
            label_pdf.Effect = blur;

            text_BukkenCount.Effect = blur;
            text_BukkenSkipCount.Effect = blur;

            installerVerText.Effect = blur;

            // Progress text, percentage and bar are shown exactly while input is disabled.
            progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;

            // The base class is called last, after this page's own controls are set.
            base.EnableInputCtrl(enable);
        }

        // 他にアクティブ制御があるもの等の現在値問合せ
        public override bool IsInstallNow()
        {
            // True only between EnableInputCtrl(false) and EnableInputCtrl(true), for example
            // during the size estimate in the Next handler.
            return progRing.IsActive;
        }

        // 引き継ぎ項目の設定に応じてパスの表示を見せる
        private void EnableInstallPathState()
        {
            textBoxInstallPath_setting.IsEnabled = checkBox_setting.IsChecked.Value;
            buttonSelPath_setting.IsEnabled = checkBox_setting.IsChecked.Value;

            textBoxInstallPath_bukken.IsEnabled = checkBox_bukken.IsChecked.Value;
            buttonSelPath_bukken.IsEnabled = checkBox_bukken.IsChecked.Value;
            // 物件数カウント
            text_BukkenCount.Visibility = checkBox_bukken.IsChecked.Value ? Visibility.Visible : Visibility.Hidden;
            // Counting happens only while the count is visible, so an unticked item never queries
            // its folder here.
            if (Visibility.Visible == text_BukkenCount.Visibility)
            {
                text_BukkenCount.Text = GetBukeknCountText(textBoxInstallPath_bukken.Text);
            }

            textBoxInstallPath_bukkenSkip.IsEnabled = checkBox_bukkenSkip.IsChecked.Value;
            buttonSelPath_bukkenSkip.IsEnabled = checkBox_bukkenSkip.IsChecked.Value;
            // 物件数カウント
            text_BukkenSkipCount.Visibility = checkBox_bukkenSkip.IsChecked.Value ? Visibility.Visible : Visibility.Hidden;
            if (Visibility.Visible == text_BukkenSkipCount.Visibility)
            {
                text_BukkenSkipCount.Text = GetBukeknCountText(textBoxInstallPath_bukkenSkip.Text);
            }
        }

        // 各種設定チェックボックスクリック
        private void CheckBox_setting_Click(object sender, RoutedEventArgs e)
        {
            EnableInstallPathState();
        }

        // 物件管理チェックボックスクリック
        private void CheckBox_bukken_Click(object sender, RoutedEventArgs e)
        {
            EnableInstallPathState();
        }

        // 物件選択チェックボックスクリック
        private void CheckBox_bukkenSkip_Click(object sender, RoutedEventArgs e)
        {
            EnableInstallPathState();
        }

        // リンク先PDFファイルの取得
        private static string HelpLink(ProductShape shape)
        {
            // Any product other than the two listed yields an empty string.
            switch (shape)
            {
                default: return string.Empty;               // 取れない時は空文字
                case ProductShape.As: return "http://info.example/Infomation/TakeOverFromAnotherPC_As.pdf";          // A's用
                case ProductShape.Nenpinavi: return "http://info.example/Infomation/TakeOverFromAnotherPC_Nenpi.pdf";       // 建もの燃費ナビ
            }
        }

        // リンクを開く
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Log.InstallStep("他のPCから引き継ぐPDFマニュアルを開く（A's）");
            // The link comes from OverwriteProduct, not from the hyperlink's own URI, and the log
            // text names A's even when the product differs.
            string link = HelpLink(OverwriteProduct);
            try
            {
                // Any exception from Process.Start is logged and swallowed, so a missing link or
                // viewer never stops the page.
                Process.Start(link);
            }
            catch (Exception excpt)
            {
                Log.InstallStep("他のPCから引き継ぐPDFマニュアルを開く失敗：" + excpt.Message, true);
                // 開けない時は何もしない
            }

            // Marking the event handled stops the hyperlink from also performing its own
            // navigation.
            e.Handled = true;
        }
    }
}
