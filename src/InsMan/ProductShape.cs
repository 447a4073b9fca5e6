/*
 * Two code lists with explicit numbers: installed product lines, and product codes for the online
 * licensing service, split into two numeric ranges.
 */
namespace InsMan
{
    public enum ProductShape
    {
        Non = 0, As = 1, Nenpinavi = 2, Flesty = 3, Designer = 4, Reform = 5,
        MyHomePalette = 6, VelvirioInfo = 100, AD1 = 7, AD2 = 8
    }

    /// <summary>
    /// WebLiプロダクトの世代遷移、タイトルチェンジ、名称変更があった場合、
    /// ここの値を合わせて修正してください
    /// add の順番で api上の値は+1されます
    /// </summary>
    public enum WebLiProductShape
    {
        Non = 0, 
        /// <summary>
        /// Implicit values run from 1 to 15 in declaration order.
        /// </summary>
        GOLDENRIVER土木, MADRICAD1, MADRICAD1体験版, MadricEcoNavi, MadricEcoNavi体験版,
        PRESENMAGIC, calrinor太陽光パネル配置, calrinor製品,
        Revo, DiffX, 非住宅モデル建物法申請支援ツール, ACSYS, ACSYSマルチパース, ACSYSLCC, 非住宅モデル建物法申請支援ツール体験版,

        /// <summary>
        /// The explicit 100 restarts the count, so this group takes 100 through 107, and inserting
        /// a member shifts every later value.
        /// </summary>
        MADRICAs = 100, みつもりフレスティ, 建もの燃費ナビ, ReformSimulation,
        Asデザイナー, マイホームパレット, MADRICAs体験版, 建もの燃費ナビ体験版
    }
}
