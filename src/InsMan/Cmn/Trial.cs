/*
 * Holds trial-edition settings, account checks and product conversions. TrialMode is fixed to
 * false and TrialProduct to As, so the conversion methods return their input unchanged and
 * GetEmbeddedTrialAccount reports false while still filling its output. CheckTrialAccount does not
 * consult TrialMode and matches against the built-in table in any mode.
 */
using System;
using System.Collections.Generic;
using InsMan.Cmn;

namespace InsMan.Cmn
{
    /// <summary>
    /// トライアル処理クラス
    /// </summary>
    public static class Trial
    {
        /// <summary>
        /// Maps each trial account ID to the passwords accepted for it; any listed password
        /// matches.
        /// </summary>
        private static Dictionary<string, string[]> TrialAccounts = new Dictionary<string, string[]>
        {
            { "AS_TAIKEN", new string[] { "TAIKENv1", "TAIKENv2" } },
            { "N_TAIKEN", new string[] { "TAIKENv1", "TAIKENv2" } },
        };

        /// <summary>
        /// Display names used by ConvDispTrialName; keys missing from this table pass through
        /// unchanged.
        /// </summary>
        private static Dictionary<string, string> DispNames = new Dictionary<string, string>
        {
            { "AS_TAIKEN", "体験版" },
            { "TAIKENv1", "体験版v1" },
            { "TAIKENv2", "体験版v2" },
            { "N_TAIKEN", "体験版" },
        };

        /// <summary>
        /// トライアルモードか
        /// </summary>
        public static bool TrialMode { get; } = false;
        /// <summary>
        /// トライアル対象製品
        /// </summary>
        public static ProductShape TrialProduct { get; } = ProductShape.As;
        /// <summary>
        /// トライアル製品用モジュールの名称
        /// </summary>
        public static string TrialModuleName
        {
            get
            {
                // Any product other than Nenpinavi selects the As module, so the fixed As setting
                // yields the As module name.
                return (TrialProduct != ProductShape.Nenpinavi) ?
                "obronor_trial_As.exe" :
                "obronor_trial_Nenpi.exe"
                ;
            }
        }

        /// <summary>
        /// 埋め込みデータ
        /// </summary>
        /// <param name="data">埋め込みアカウント情報</param>
        /// <returns></returns>
        public static bool GetEmbeddedTrialAccount(out EmbeddedData data)
        {
            // Only As and Nenpinavi receive embedded account data; other products get null. The
            // return value is TrialMode and does not depend on data, so callers must check both.
            switch (TrialProduct)
            {
                case ProductShape.As:
                    data = new EmbeddedData { Id = "AS_TAIKEN", Pass = "TAIKENv1" };
                    break;
                case ProductShape.Nenpinavi:
                    data = new EmbeddedData { Id = "N_TAIKEN", Pass = "TAIKENv1" };
                    break;
                default:
                    data = null;
                    break;
            }

            return TrialMode;
        }

        /// <summary>
        /// ライセンス情報の製品を本製品に変換
        /// </summary>
        /// <param name="list">ライセンス情報</param>
        public static void ConvTrialLiInfo(ref List<LiInfo> list)
        {
            if (!TrialMode)
            {
                return;
            }
            foreach(var item in list)
            {
                // Trial product IDs are replaced in place by their full-product IDs, and other
                // entries are left untouched.
                switch(item.ProductId)
                {
                    case WebLiProductShape.MADRICAs体験版:
                        item.ProductId = WebLiProductShape.MADRICAs;
                        break;
                    case WebLiProductShape.建もの燃費ナビ体験版:
                        item.ProductId = WebLiProductShape.建もの燃費ナビ;
                        break;
                }
            }
        }

        public static string ConvDispTrialName(string id)
        {
            if (!TrialMode)
            {
                return id;
            }
            // IDs without a display name are returned as given.
            if (!DispNames.ContainsKey(id))
            {
                return id;
            }
            return DispNames[id];
        }

        /// <summary>
        /// ログイン情報が体験版ものと一致するか
        /// </summary>
        /// <param name="id">ユーザーID</param>
        /// <param name="pass">パスワード</param>
        /// <returns></returns>
        public static bool CheckTrialAccount(string id, string pass)
        {
            if (!TrialAccounts.ContainsKey(id))
            {
                return false;
            }
            var passes = TrialAccounts[id];

            // id must not be null, because ContainsKey rejects a null key. A null pass compares
            // unequal to every entry and yields false.
            return passes != null && Array.Exists(passes, checkPass => string.Compare(pass, checkPass) == 0);
        }

        /// <summary>
        /// 本製品から体験版製品に変換
        /// </summary>
        /// <param name="dataShape">データ区分</param>
        public static void ConvTrialDataShape(ref DataShape dataShape)
        {
            if (!TrialMode)
            {
                return;
            }
            // This is the reverse direction: program data shapes become their trial shapes, and
            // other shapes stay as they are.
            switch (dataShape)
            {
                case DataShape.As_Program:
                    dataShape = DataShape.As_Trial;
                    break;
                case DataShape.Nenpinavi_Program:
                    dataShape = DataShape.Nenpinavi_Trial;
                    break;
            }
        }
    }
}
