using InsMan.InsPage;

namespace InsMan
{
	public enum DataShape
	{
		Non,

		As_Program,		//	A'sプログラム
		As_Data,        //	A'sデータ
		Nenpinavi_Program,

		As_SupportContent,

		Flesty_Program,	//	フレスティプログラム

		Designer_Program,	//	A's Designer

		Reform_Program,	//	リフォームA's

		As_Tx_Origin,	//	A's オリジナルテクスチャ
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

		As_Pt_Origin,	//	A's オリジナルパーツ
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

	public enum ProductShape
	{
		Non,
		As,			//マドリック・Aｓ
		Nenpinavi,	//見積ナビ
		Flesty,		//フレスティ
		Designer,	//A's Designer
		Reform,		//リフォームA's

		MyHomePalette,	//マイホームパレット

		VelvirioInfo = 100,
	}

	public enum InstallMode
	{
		Non,
		New,        //新規インストール呼出
		Update,     //更新
		Repair,     //修復
	}

	public enum ExitCode
	{
		Non,		//何の情報も取得できていない状態で終了
		Start,		//通常プログラム起動
		Skip,		//更新無し
		Error,		//失敗終了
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
		AutoUpdateId,
	}

	public enum RepairMode
	{
		Program,
		All,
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

	public enum OptionInstall
	{
		Non,
		AsOption,
		Alone,
	}

	public enum WebLiProductShape
	{
		Non,

		GOLDENRIVER土木,

		MADRICAD1,
		MADRICAD1体験版,

		MadricEcoNavi,
		MadricEcoNavi体験版,

		PRESENMAGIC,

		生活産業研究所太陽光パネル配置,

		生活産業研究所製品,

		Revo,

		DiffX,

		非住宅モデル建物法申請支援ツール,

		ACSYS,

		ACSYSマルチパース,

		ACSYSLCC,

		非住宅モデル建物法申請支援ツール体験版,

		MADRICAs = 100,	//	A's本体

		みつもりフレスティ,	//	見積もりフレスティ

		建もの燃費ナビ,	//　建もの燃費ナビ

		ReformSimulation,	//	リフォームシミュレーション

		Asデザイナー,	//	A's Designer

		マイホームパレット = 105,	//	マイホームパレット

		MADRICAs体験版,		//	A's体験版

		建もの燃費ナビ体験版,	//　建もの燃費ナビ体験版
	}

	public enum NetConnectionType
	{
		Online,
		Offline,
	}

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

	public enum WebAPI
	{
		App,
		Installation,
		Module,
		TreeInfo,
		Update,
		Log,
		License,
		Maintenance
	}

	public enum LogType
	{
		Non,
		Install,
		Update,
		Repair,
		ConfigChange,
		Uninstall,
		AutoUpdate,
	}

	public enum LogEvent
	{
		Non,
		DL_ST,
		DL_EN,

		EX_ST,
		EX_EN,

		ALL_ST,				//	インストール作業開始時
		ALL_EN,				//	インストール作業完了時

		AD_SETTING_ST,
		AD_SETTING_EN,

		AD_BUKEN_ST,
		AD_BUKEN_EN,

		AD_BUKENSKIP_ST,
		AD_BUKENSKIP_EN,

		STEP,
	}
}
