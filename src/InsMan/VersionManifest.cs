/*
 * Plain data models for installer updates, config file versions, maintenance and licence details,
 * step results and benchmarks. LabelData notifies bindings whenever its text is set. LiInfo is the
 * only model with logic: it reads product availability from a bit grid and judges maintenance
 * status by comparing the server time with the maintenance limit.
 */
using System.Collections.Generic;

namespace InsMan
{
    public class LabelData : System.ComponentModel.INotifyPropertyChanged
    {
        string _text = string.Empty;
        /// <summary>
        /// The setter raises PropertyChanged every time, even when the value is unchanged.
        /// </summary>
        public string Text
        {
            set
            {
                _text = value;
                NotifiyPropertyChanged("Text");
            }
            get
            {
                return _text;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void NotifiyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class InstallerUpdate
    {
        public string path { get; set; } = string.Empty;
        public string ver { get; set; } = string.Empty;
        public string installerId { get; set; } = string.Empty;
    }

    public class InstallationConfig
    {
        public string remotePath { get; set; } = string.Empty;
        public string localPath { get; set; } = string.Empty;
        public string ver { get; set; } = string.Empty;
    }

    // メンテナンス期限切れ情報
    public class MaintenanceInfo
    {

        public bool installStop { get; set; }
        public string installerId { get; set; } = string.Empty; // メンテ期限切れのインストーラID
        public string stopMsg { get; set; } = string.Empty;
    }

    // アップデートデータ情報
    public class UpdateInfo
    {
        public string ver
        {
            get; set;
        } = string.Empty;
        public System.Nullable<System.DateTime> nextCheckDay { get; set; }
        public System.Nullable<NetConnectionType> netType { get; set; }

    }

    public class LiInfo
    {
        /// <summary>
        /// This is the number of columns in the bit grid; each column is a long holding up to 64
        /// rows.
        /// </summary>
        private const int ProductCompositeColSize = 10;

        public int LicenseId { get; set; }
        public WebLiProductShape ProductId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public string LicenseName { get; set; } = string.Empty;
        public System.DateTime MaintenanceLimit { get; set; } = System.DateTime.MinValue; // デフォルトはユーザー判定するときに使用
        public System.DateTime ServerTime { get; set; } = System.DateTime.Now; // プロパティを使った場合再計算が起こるので、解析時に初期化する
        public long[] ProductCompositeBit { get; set; } = new long[ProductCompositeColSize];

        /// <summary>
        /// Rows and columns are 1-based, and out-of-range values return false. Example: row 3, col
        /// 2 tests bit 2 (mask 4) of ProductCompositeBit[1]. Row 64 uses the sign bit, and the
        /// nonzero test still works for it.
        /// </summary>
        public bool IsAvailableApp(int row, int col)
        {
            if (row < 1) return false;
            if (row > 64) return false;
            if (col < 1) return false;
            if (col > ProductCompositeColSize) return false;
            return (ProductCompositeBit[col - 1] & System.Convert.ToInt64(1L << (row - 1))) != 0;
        }

        public bool IsEcoNavi()
        {
            return ProductId == WebLiProductShape.MADRICAs && IsAvailableApp(3, 39);
        }
        public int LicenseCount { get; set; }


        /// <summary>
        /// ServerTime starts as the construction time and MaintenanceLimit as DateTime.MinValue, so
        /// a new instance reports false until both are set.
        /// </summary>
        public bool IsMaintenanceUser
        {
            get
            {
                return (ServerTime <= MaintenanceLimit);
            }
        }


        /// <summary>
        /// Non-members get the limit as year/month/day; the "/" in the format becomes the current
        /// culture's date separator.
        /// </summary>
        public string SupportCancelInfo
        {
            get
            {
                if (IsMaintenanceUser)
                    return "会員";
                else
                    return MaintenanceLimit.ToString("yyyy/MM/dd");
            }
        }
    }

    /// <summary>
    /// InstallLog.ReadInstallationMsg fills one of these from each matching report line.
    /// </summary>
    public class StepData
    {
        public bool Error { get; set; }
        public string Msg { get; set; } = string.Empty;
    }

    //アップデートモジュールの情報
    public class UpdateModuleInfo
    {
        public string productId { get; set; } = string.Empty;
        public string ver { get; set; } = string.Empty;
        public List<string> paths { get; set; } = new List<string>();
    }

    public class BenchmarkInfo
    {
        public double download { get; set; }
        public double extract { get; set; }
        public double copy { get; set; }
    }

    public class EmbeddedData
    {
        public string Id { get; set; } = string.Empty;
        public string Pass { get; set; } = string.Empty;
        public System.Nullable<System.DateTime> MaintenanceLimit { get; set; }
    }

    public class ObjLoadData
    {
        /// <summary>
        /// uniqueKey starts empty; verInfoList has no initialiser, so it stays null until assigned.
        /// </summary>
        public string uniqueKey = string.Empty;
        public List<InstallProduct> verInfoList;
        public System.Nullable<System.DateTime> maintenanceLimit { get; set; }
    }
}
