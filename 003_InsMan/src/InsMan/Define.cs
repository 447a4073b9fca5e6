using Ionic.Zip;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;

namespace InsMan
{
    public enum ExitCode
    {
        Non = 0,
        Start = 1,
        Skip = 2,
        Error = 3
    }

    public enum RepairMode
    {
        Program = 0,
        All = 1
    }

    /// <summary>
    /// 製品番号と 対になる配列だから、
    /// 末尾に追加だけしてください。
    /// </summary>
    public enum ProductShape
    {
        Non = 0,
        As = 1,
        Nenpinavi = 2,
        Flesty = 3,
        Designer = 4,
        Reform = 5,
        MyHomePalette = 6,
        VelvirioInfo = 100
    }

    /// <summary>
    /// サーバーJson情報で指定されている 製品を定義する
    /// </summary>
    public enum WebLiProductShape
    {
        Non = 0,
        GOLDENRIVER土木 = 1,
        MADRICAD1 = 2,
        MADRICAD1体験版 = 3,
        MadricEcoNavi = 4,
        MadricEcoNavi体験版 = 5,
        PRESENMAGIC = 6,
        calrinor太陽光パネル配置 = 7,
        calrinor製品 = 8,
        Revo = 9,
        DiffX = 10,
        非住宅モデル建物法申請支援ツール = 11,
        ACSYS = 12,
        ACSYSマルチパース = 13,
        ACSYSLCC = 14,
        非住宅モデル建物法申請支援ツール体験版 = 15,

        MADRICAs = 100,
        みつもりフレスティ = 101,
        建もの燃費ナビ = 102,
        ReformSimulation = 103,
        Asデザイナー = 104,
        マイホームパレット = 105,
        MADRICAs体験版 = 106,
        建もの燃費ナビ体験版 = 107,

    }

    public enum DataShape
    {
        Non = 0,

        As_Program = 1,
        As_Data = 2,
        Nenpinavi_Program = 3,
        As_SupportContent = 4,
        Flesty_Program = 5,
        Designer_Program = 6,
        Reform_Program = 7,

        As_Tx_Origin = 8,
        As_Tx_Tategu_All = 9,
        As_Tx_Tategu_Asahitostem_unused = 10,
        As_Tx_Tategu_Noda_unused = 11,
        As_Tx_Tategu_Sankyo_unused = 12,
        As_Tx_Nichiha = 13,
        As_Tx_Ykkap_unused = 14,
        As_Tx_Karimoku_unused = 15,
        As_Tx_Matusita_unused = 16,
        As_Tx_Shikoku_unused = 17,
        As_Tx_Sankyo_unused = 18,
        As_Tx_Lixil = 19,
        As_Tx_Noda = 20,
        As_Tx_Asahitostem = 21,
        As_Tx_Asahikasei = 22,
        As_Tx_Kmew = 23,
        As_Tx_Toray = 24,
        As_Tx_Ig = 25,
        As_Tx_Konoshima = 26,
        As_Tx_Sincol = 27,
        As_Tx_Owens = 28,
        As_Tx_Nisshin = 29,
        As_Tx_Tsuruya = 30,
        As_Tx_Sangetsu = 31,

        As_Pt_Origin = 32,
        As_Pt_Speed = 33,
        As_Pt_Web = 34,
        As_Pt_Lixil = 35,
        As_Pt_Panasonic = 36,
        As_Pt_Toto = 37,
        As_Pt_Ykkap_unused = 38,
        As_Pt_Nichiha_unused = 39,
        As_Pt_Shikoku_unused = 40,
        As_Pt_Mutenka_unused = 41,

        As_Tx_Tategu_Mutenka = 42,
        As_Tx_Mutenka_unused = 43,
        As_Trial = 44,
        Nenpinavi_Trial = 45,

        MyHomePalette_Program = 46,

        Rf_Tx_Tategu_All = 47,
        Rf_Tx_Nichiha = 48,
        Rf_Tx_Lixil = 49,
        Rf_Tx_Noda = 50,
        Rf_Tx_Asahitostem = 51,
        Rf_Tx_Asahikasei = 52,
        Rf_Tx_Kmew = 53,
        Rf_Tx_Toray = 54,
        Rf_Tx_Ig = 55,
        Rf_Tx_Konoshima = 56,
        Rf_Tx_Sincol = 57,
        Rf_Tx_Nisshin = 58,
        Rf_Tx_Tsuruya = 59,
        Rf_Tx_Sangetsu = 60,

        Mhp_Tx_Tategu_All = 61,
        Mhp_Tx_Nichiha = 62,
        Mhp_Tx_Lixil = 63,
        Mhp_Tx_Noda = 64,
        Mhp_Tx_Asahitostem = 65,
        Mhp_Tx_Asahikasei = 66,
        Mhp_Tx_Kmew = 67,
        Mhp_Tx_Toray = 68,
        Mhp_Tx_Ig = 69,
        Mhp_Tx_Konoshima = 70,
        Mhp_Tx_Sincol = 71,
        Mhp_Tx_Nisshin = 72,
        Mhp_Tx_Tsuruya = 73,
        Mhp_Tx_Sangetsu = 74,

    }

    public enum AD1SettingDir
    {
        PATTERN = 0,
        SIAGE = 1,
        BACKGND = 2,
        DATA_3D = 3,
        SETTING = 4,
        TEMPLATE = 5,
        凡例 = 6,
        作成図面 = 7,
        EXES = 8,
        PARTS = 9,
        PARTSBMP = 10,
    }

    public enum WebAPI
    {
        App = 0,
        Installation = 1,
        Module = 2,
        TreeInfo = 3,
        Update = 4,
        Log = 5,
        License = 6,
        Maintenance = 7,
    }

    public enum OptionInstall
    {
        Non = 0,

        AsOption = 1,
        Alone = 2,
    }

    public enum Prefecture
    {
        北海道 = 0,
        青森県 = 1,
        岩手県 = 2,
        宮城県 = 3,
        秋田県 = 4,
        山形県 = 5,
        福島県 = 6,
        茨城県 = 7,
        栃木県 = 8,
        群馬県 = 9,
        埼玉県 = 10,
        千葉県 = 11,
        東京都 = 12,
        神奈川県 = 13,
        新潟県 = 14,
        富山県 = 15,
        石川県 = 16,
        福井県 = 17,
        山梨県 = 18,
        長野県 = 19,
        岐阜県 = 20,
        静岡県 = 21,
        愛知県 = 22,
        三重県 = 23,
        滋賀県 = 24,
        京都府 = 25,
        大阪府 = 26,
        兵庫県 = 27,
        奈良県 = 28,
        和歌山県 = 29,
        鳥取県 = 30,
        島根県 = 31,
        岡山県 = 32,
        広島県 = 33,
        山口県 = 34,
        徳島県 = 35,
        香川県 = 36,
        愛媛県 = 37,
        高知県 = 38,
        福岡県 = 39,
        佐賀県 = 40,
        長崎県 = 41,
        熊本県 = 42,
        大分県 = 43,
        宮崎県 = 44,
        鹿児島県 = 45,
        沖縄県 = 46,
    }

    public enum CommandKey
    {
        UpdateProductId = 0,
        UpdatePath = 1,
        UpdateProcessId = 2,
        UninstallProductId = 3,
        OwnUpdateProcessId = 4,
        TmpInstaller = 5,
        S = 6,
        id = 7,
        path = 8,
        AutoUpdateId = 9
    }

    public enum InstallMode
    {
        Non = 0,

        New = 1,
        Update = 2,
        Repair = 3,
    }

    public enum LogEvent
    {
        Non = 0,
        DL_ST = 1,
        DL_EN = 2,
        EX_ST = 3,
        EX_EN = 4,
        ALL_ST = 5,
        ALL_EN = 6,
        AD_SETTING_ST = 7,
        AD_SETTING_EN = 8,
        AD_BUKEN_ST = 9,
        AD_BUKEN_EN = 10,
        AD_BUKENSKIP_ST = 11,
        AD_BUKENSKIP_EN = 12,

        STEP = 13,
    }

    public enum LogType
    {
        Non = 0,
        Install = 1,
        Update = 2,
        Repair = 3,
        ConfigChange = 4,
        Uninstall = 5,
        AutoUpdate = 6,
    }

    public enum NetConnectionType
    {
        Online = 0,
        Offline = 1,
    }
}
