/*
 * Sign-in page that checks a company ID and password against the licence server and keeps the
 * licences it gets back. When it loads, it fills the two fields from the embedded account if one
 * was set, or else from the saved login. The Next handler checks the input locally, locks the
 * controls, tests that the server can be reached and then fetches the licence list asynchronously.
 * On success it saves the login, sets up the log's user details, stores the list in
 * InstallLicenseInfo and calls OnOk. progRing.IsActive is the busy flag, and IsInstallNow reports
 * it.
 */
using System.Collections.Generic;
using System.Windows;
using InsMan.Cmn;

namespace InsMan.InsPage
{
    /// <summary>
    /// ライセンス認証（ログイン）画面
    /// </summary>
    public partial class LicenceCheck : InstallPage
    {
        /// <summary>
        /// 埋め込みアカウント情報（無ければnull）
        /// </summary>
        public EmbeddedData EmbeddedAccountInfo { get; set; }
        /// <summary>
        /// ログインしたアカウントのライセンス情報
        /// </summary>
        public List<LiInfo> InstallLicenseInfo { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LicenceCheck()
        {
            InitializeComponent();
            ErrorMessage = new LabelData();
            // errorMessage shows this object through its DataContext, so the handlers below only
            // assign ErrorMessage.Text.
            errorMessage.DataContext = ErrorMessage;
            // The fields are filled in Loaded, not here, because EmbeddedAccountInfo is a settable
            // property and gets its value only after construction.
            Loaded += LicenceCheck_Loaded;
            velvirioLogo.Source = Install.GetLogoImage(ProductShape.Non);
            installerVerText.Text = Install.MakeTitleText();
        }

        // 前回のログイン情報、または埋め込みアカウントを入力欄に設定
        private void LicenceCheck_Loaded(object sender, RoutedEventArgs e)
        {
            Log.InstallStep("ライセンス認証画面の表示", false);
            // The embedded account wins over the saved login; if neither exists, both fields stay
            // empty.
            if (EmbeddedAccountInfo != null)
            {
                textBoxId.Text = EmbeddedAccountInfo.Id;
                passwordBox.Password = EmbeddedAccountInfo.Pass;
            }
            else if (WebLi.LoadLoginUserInfo(out string id, out string pass, out string name))
            {
                textBoxId.Text = id;
                passwordBox.Password = pass;
            }
        }

        private async void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            string id = textBoxId.Text;
            string pass = passwordBox.Password;
            // Both fields are required, and this check runs before any trial or network work.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(pass))
            {
                ErrorMessage.Text = "会社IDとパスワードを入力してください。";
                return;
            }

            // 体験版では体験版のアカウントのみ
            if (Trial.TrialMode && !Trial.CheckTrialAccount(id, pass))
            {
                ErrorMessage.Text = "体験版のアカウントではありません。";
                return;
            }

            ErrorMessage.Text = string.Empty;
            // Locks the inputs and starts the ring, so IsInstallNow returns true until a later
            // EnableInputCtrl(true).
            EnableInputCtrl(false);

            // Webサーバーに接続できるかを確認
            if (!NetWork.CheckWebliServer())
            {
                // Controls are unlocked before each early return so the user can correct the input
                // and try again.
                EnableInputCtrl(true);
                ErrorMessage.Text = "ネットが切断されている等の理由により、サーバーに接続できません。";
                return;
            }

            // A null result means the request failed; an empty list means the credentials were
            // rejected or no valid licence exists. Each case gets its own message.
            List<LiInfo> liList = await WebLi.GetAllInfoTaskAsync(id, pass);
            // The controls are unlocked before the result checks, so every path after the await
            // leaves them usable.
            EnableInputCtrl(true);
            if (liList == null)
            {
                ErrorMessage.Text = "ライセンス認証に失敗しました。";
                return;
            }
            if (liList.Count == 0)
            {
                ErrorMessage.Text = "会社ID・パスワードが違うか、有効なライセンスがありません。";
                Log.InstallStep("ライセンス認証失敗：ライセンス情報なし", true);
                return;
            }

            // Passed by ref so the trial conversion can replace the list itself, not only its
            // items.
            Trial.ConvTrialLiInfo(ref liList);

            // 使用者名（体験版では体験版の表示名、製品版ではID）
            string name = Trial.ConvDispTrialName(id);
            // Saving here lets LoadLoginUserInfo fill the fields the next time the page loads.
            WebLi.SaveLoginUserInfo(id, pass, name);
            Log.InitUserInfo(id, pass, name, LogType.Install);
            Log.InstallStep(string.Format("ライセンス認証成功：ライセンス{0}件", liList.Count), false);

            // Set before OnOk so that the code reacting to OnOk can read the licences.
            InstallLicenseInfo = liList;
            OnOk();
        }

        /// <summary>
        /// コントロールの使用可能、不可制御
        /// </summary>
        public override void EnableInputCtrl(bool enable)
        {
            textBoxId.IsEnabled = enable;
            passwordBox.IsEnabled = enable;
            buttonNext.IsEnabled = enable;
            // The ring runs opposite to the inputs, and IsInstallNow reads it as the busy state.
            progRing.IsActive = !enable;
            var effect = CtrlEffect(enable);
            label.Effect = effect;
            labelId.Effect = effect;
            labelPass.Effect = effect;
            textBoxId.Effect = effect;
            passwordBox.Effect = effect;
            buttonNext.Effect = effect;
            errorMessage.Effect = effect;
            velvirioLogo.Effect = effect;
            velvirioBorder.Effect = effect;
            installerVerText.Effect = effect;
            base.EnableInputCtrl(enable);
        }

        //処理中であればtrue
        public override bool IsInstallNow()
        {
            return progRing.IsActive;
        }
    }
}
