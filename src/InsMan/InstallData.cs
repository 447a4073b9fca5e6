/*
 * Enums and small models shared across the installer: log kinds and events, exit codes, install
 * modes, network mode, prefectures, setting folders, command-line keys and data ids. It also holds
 * the data file and path records of an install item.
 */
using System.Collections.Generic;

namespace InsMan
{
    /// <summary>
    /// Non is 0, which makes it the value of an unset field of this type; the same holds for
    /// ExitCode, InstallMode and OptionInstall.
    /// </summary>
    public enum LogType
    {
        Non,
        Install,
        Update,
        Repair,
        ConfigChange,
        Uninstall,
        AutoUpdate
    }
    /// <summary>
    /// After Non, the members come in _ST/_EN pairs that mark the start and end of a stage; STEP
    /// stands alone.
    /// </summary>
    public enum LogEvent
    {
        Non,
        DL_ST,
        DL_EN,
        EX_ST,
        EX_EN,
        ALL_ST,
        ALL_EN,
        AD_SETTING_ST,
        AD_SETTING_EN,
        AD_BUKEN_ST,
        AD_BUKEN_EN,
        AD_BUKENSKIP_ST,
        AD_BUKENSKIP_EN,
        STEP,
    }

    public enum ExitCode
    {
        Non,
        Start,
        Skip,
        Error
    }
    public enum InstallMode
    {
        Non,
        New,
        Update,
        Repair
    }
    public enum OptionInstall
    {
        Non,
        AsOption,
        Alone
    }
    /// <summary>
    /// Online is 0, so an unset NetConnectionType means online.
    /// </summary>
    public enum NetConnectionType
    {
        Online,
        Offline
    }
    /// <summary>
    /// The 47 prefectures are listed in the customary north-to-south order, so Hokkaido is 0 and
    /// Okinawa is 46.
    /// </summary>
    public enum Prefecture
    {
        北海道,
        青森県,
        岩手県,
        宮城県,
        秋田県,
        山形県,
        福島県,
        茨城県,
        栃木県,
        群馬県,
        埼玉県,
        千葉県,
        東京都,
        神奈川県,
        新潟県,
        富山県,
        石川県,
        福井県,
        山梨県,
        長野県,
        岐阜県,
        静岡県,
        愛知県,
        三重県,
        滋賀県,
        京都府,
        大阪府,
        兵庫県,
        奈良県,
        和歌山県,
        鳥取県,
        島根県,
        岡山県,
        広島県,
        山口県,
        徳島県,
        香川県,
        愛媛県,
        高知県,
        福岡県,
        佐賀県,
        長崎県,
        熊本県,
        大分県,
        宮崎県,
        鹿児島県,
        沖縄県,
    }
    /// <summary>
    /// installVer starts at 0.00.000 until a version is assigned.
    /// </summary>
    public class Data
    {
        public List<DataPath> dataPath { get; set; }
        public string installVer { get; set; } = "0.00.000";
        public string release { get; set; } = string.Empty;
    }

    public enum AD1SettingDir
    {
        PATTERN,
        SIAGE,
        BACKGND,
        DATA_3D,
        SETTING,
        TEMPLATE,
        凡例,
        作成図面,
        EXES,
        PARTS,
        PARTSBMP,
    }
    /// <summary>
    /// Holds a short and a full form of the local path, the remote path and the file size for one
    /// file.
    /// </summary>
    public class DataPath
    {
        public string localPath { get; set; }
        public string remotePath { get; set; }
        public double fileSize { get; set; }
        public string fullLocalPath { get; set; }
        public string fullRemotePath { get; set; }
        public double fullFileSize { get; set; }
        public string admini { get; set; }
        /// <summary>
        /// True only for exactly "true"; null, the default, gives false.
        /// </summary>
        public bool IsAdmini { get { return admini == "true"; } }
    }

    public enum CommandKey
    {
        UpdateProductId,
        UpdatePath,
        UpdateProcessId,
        UninstallProductId,
        OwnUpdateProcessId,
        TmpInstaller,
        S,
        id,
        path,
        AutoUpdateId
    }

    /// <summary>
    /// Exit codes of the update checker and the installer: NormalEnd when nothing is left to do or
    /// the mode ran to its end, Restart when the checker started an updater (the product restarts),
    /// Exception on an error or when the mode stopped early.
    /// </summary>
    public enum ProcessRet
    {
        NormalEnd = 0,
        Restart,
        Exception
    }

    /// <summary>
    /// Values run consecutively from Non = 0, and InstallProduct.dataId is cast to this enum.
    /// Removing or reordering any member, even an _unused one, therefore shifts every later number
    /// and changes what stored ids mean.
    /// </summary>
    public enum DataShape
    {
        Non = 0,
        As_Program,
        As_Data,
        Nenpinavi_Program,
        As_SupportContent,
        Flesty_Program,
        Designer_Program,
        Reform_Program,
        As_Tx_Origin,
        As_Tx_Tategu_All,
        As_Tx_Tategu_Asahitostem_unused,
        As_Tx_Tategu_Noda_unused,
        As_Tx_Tategu_Sankyo_unused,
        As_Tx_Nichiha,
        As_Tx_Ykkap_unused,
        As_Tx_Karimoku_unused,
        As_Tx_Matusita_unused,
        As_Tx_Shikoku_unused,
        As_Tx_Sankyo_unused,
        As_Tx_Lixil,
        As_Tx_Noda,
        As_Tx_Asahitostem,
        As_Tx_Asahikasei,
        As_Tx_Kmew,
        As_Tx_Toray,
        As_Tx_Ig,
        As_Tx_Konoshima,
        As_Tx_Sincol,
        As_Tx_Owens,
        As_Tx_Nisshin,
        As_Tx_Tsuruya,
        As_Tx_Sangetsu,
        As_Pt_Origin,
        As_Pt_Speed,
        As_Pt_Web,
        As_Pt_Lixil,
        As_Pt_Panasonic,
        As_Pt_Toto,
        As_Pt_Ykkap_unused,
        As_Pt_Nichiha_unused,
        As_Pt_Shikoku_unused,
        As_Pt_Mutenka_unused,
        As_Tx_Tategu_Mutenka,
        As_Tx_Mutenka_unused,
        As_Trial,
        Nenpinavi_Trial,
        MyHomePalette_Program,
        Rf_Tx_Tategu_All,
        Rf_Tx_Nichiha,
        Rf_Tx_Lixil,
        Rf_Tx_Noda,
        Rf_Tx_Asahitostem,
        Rf_Tx_Asahikasei,
        Rf_Tx_Kmew,
        Rf_Tx_Toray,
        Rf_Tx_Ig,
        Rf_Tx_Konoshima,
        Rf_Tx_Sincol,
        Rf_Tx_Nisshin,
        Rf_Tx_Tsuruya,
        Rf_Tx_Sangetsu,
        Mhp_Tx_Tategu_All,
        Mhp_Tx_Nichiha,
        Mhp_Tx_Lixil,
        Mhp_Tx_Noda,
        Mhp_Tx_Asahitostem,
        Mhp_Tx_Asahikasei,
        Mhp_Tx_Kmew,
        Mhp_Tx_Toray,
        Mhp_Tx_Ig,
        Mhp_Tx_Konoshima,
        Mhp_Tx_Sincol,
        Mhp_Tx_Nisshin,
        Mhp_Tx_Tsuruya,
        Mhp_Tx_Sangetsu,
    }
}
