/*
 * Lets the user choose a new install, an update or a repair, and preselects a choice from the
 * licenses and the installed state. On load, two scans over every ProductShape value check
 * InstallLicenseInfo for a shape that can be newly installed and for an installed shape whose
 * recorded license matches. New takes precedence over update. Repair, or Next with either choice,
 * sets Mode and the log type and then calls OnOk. InstallLicenseInfo must be set before the page
 * loads, because both scans call Exists on it.
 */
using System.Windows;
using InsMan.Ctrl;
using InsMan.Cmn;
using System.Collections.Generic;
using InsMan.Properties;

namespace InsMan.InsPage
{
    /// <summary>
    /// InstallType.xaml の相互作用ロジック
    /// </summary>
    public partial class InstallType : InstallPage
    {
        public List<LiInfo> InstallLicenseInfo { get; set; }
        public InstallType()
        {
            InitializeComponent();
            this.Loaded += InstallType_Loaded;
            this.velvirioLogo.Source = Cmn.Install.GetLogoImage(ProductShape.Non);
        }

        /// <summary>
        /// Returns true at the first shape, other than Non and VelvirioInfo, that has a license
        /// whose ProductId matches the shape's web license id and is not yet installed.
        /// </summary>
        private bool CanNewInstallVELVIRIOProduct()
        {
            foreach(ProductShape shape in System.Enum.GetValues(typeof(ProductShape)))
            {
                switch (shape)
                {
                    case ProductShape.Non:
                    case ProductShape.VelvirioInfo:
                        continue;
                }                
                if(!InstallLicenseInfo.Exists(info => info.ProductId == Cmn.Config.WebLiProductShape(shape)))
                {
                    continue;
                }

                // ADについてはインストール済みか、年P/ナビのどちらかがインストールされている場合は除外
                if (ProductShape.AD1 == shape || ProductShape.AD2 == shape)
                {
                    if (Cmn.Install.IsInstalled(shape) || Cmn.Install.IsInstalled(ProductShape.As) || Cmn.Install.IsInstalled(ProductShape.Nenpinavi))
                    {
                        continue;
                    }
                    else
                    {
                        // AD shapes are decided here and never reach the general installed check
                        // below.
                        return true;
                    }
                }

                if (false == Cmn.Install.IsInstalled(shape))
                {
                    return true;
                }
            }   

            return false;
        }

        /// <summary>
        /// Returns true at the first shape that has a configured install folder, has installed
        /// product data there sharing a licenseId with InstallLicenseInfo, and is reported as
        /// installed.
        /// </summary>
        private bool CanUpdateOrRepairVELVIRIOProduct()
        {
            foreach (ProductShape shape in System.Enum.GetValues(typeof(ProductShape)))
            {
                switch (shape)
                {
                    case ProductShape.Non:
                    case ProductShape.VelvirioInfo:
                        continue;
                }
                // VelvirioInfo.csvに指定のインストール先が取得できなかった場合は除外
                string insTargetPath;
                if (false == Config.ReadInstallTargetDir(out insTargetPath, shape))
                {
                    continue;
                }
                // 指定のインストール先にインストールされているCsvを取得
                List<InstallProduct> insConfigDatas;
                // The return value is not checked, so the license comparison uses whatever
                // insConfigDatas holds after the call.
                Config.LoadInstalledProductInfo(out insConfigDatas, insTargetPath, shape, true);
                if ((false == InstallLicenseInfo.Exists(info => insConfigDatas.Exists(installInfo => installInfo.licenseId == info.LicenseId)))
                    || (false == Install.IsInstalled(shape)))
                {
                    continue;
                }
                return true;
            }

            return false;
        }

        private void InstallType_Loaded(object sender, RoutedEventArgs e)
        {
            Cmn.Log.InstallStep("インストールタイプの選択画面の表示", false);

            // 新インストール出来るか
            var bNew = CanNewInstallVELVIRIOProduct();
            // CPU単位でのInstallデータからLicIdを取得して一致するかを判定
            var bUpdate = CanUpdateOrRepairVELVIRIOProduct();

            // When both checks pass, New is preselected. When neither passes, both buttons are
            // cleared.
            if (bNew) {
                this.buttonNew.IsChecked = true;
                this.buttonUpdate.IsChecked = false;
            } else if (bUpdate) {
                this.buttonNew.IsChecked = false;
                this.buttonUpdate.IsChecked = true;
            } 
            else {
                this.buttonNew.IsChecked = false;
                this.buttonUpdate.IsChecked = false;
            }

            // デバッグモードでは全てのボタンを有効にする
            if (Config.DebugMode)
            {
                this.buttonNew.IsEnabled = true;
                this.buttonUpdate.IsEnabled = true;
                this.buttonRepair.IsEnabled = true;
            }
        }

        public InstallMode Mode { get; set; }

        private void ButtonPrev_Click(object sender, RoutedEventArgs e)
        {
        }

        public void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            this.buttonNew.IsChecked = true;
            this.buttonUpdate.IsChecked = false;
        }

        public void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.buttonNew.IsChecked = false;
            this.buttonUpdate.IsChecked = true;
        }

        private void ButtonRepair_Click(object sender, RoutedEventArgs e)
        {
            // Repair skips the new/update selection and proceeds immediately.
            this.Mode = InstallMode.Repair;
            Cmn.Log.ModifyLogType(LogType.Repair);
            OnOk();
        }

        private void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Anything other than New being checked, including neither button checked, leads to
            // Update mode and the Update log type.
            this.Mode = this.buttonNew.IsChecked ? InstallMode.New : InstallMode.Update;
            Cmn.Log.ModifyLogType(this.buttonNew.IsChecked ? LogType.Install : LogType.Update);
            OnOk();
        }
    }
}
