/*
 * Holds the full paths, drive included, where each module keeps its settings. Clear resets every
 * path to an empty string, and the nested paths are reset too when they exist.
 */
namespace InsMan
{
    // 各モジュールが設定を保存しているパスをドライブ含めてフルパスで
    public class OverwriteSettingPaths
    {
        public OverwriteADPaths ad { get; set; }
        public string pmagic { get; set; } = string.Empty;
        public string flesty { get; set; } = string.Empty;
        public string flestySystemFile { get; set; } = string.Empty; // Fleetyに指定する為のXMLファイル
        public string reform { get; set; } = string.Empty;
        public string myhomepalette { get; set; } = string.Empty;


        /// <summary>
        /// Clears the nested ad paths in place but keeps the object; when ad is null it stays null
        /// and is skipped.
        /// </summary>
        public void Clear()
        {
            if (ad != null) ad.Clear();
            pmagic = string.Empty;
            flesty = string.Empty;
            flestySystemFile = string.Empty;
            reform = string.Empty;
            myhomepalette = string.Empty;
        }
    }
    public class OverwriteADPaths
    {
        public string setting { get; set; } = string.Empty;
        public string bukken { get; set; } = string.Empty;
        public string bukkenSkip { get; set; } = string.Empty;

        public void Clear()
        {
            setting = string.Empty;
            bukken = string.Empty;
            bukkenSkip = string.Empty;
        }
        /// <summary>
        /// Returns true only when all three paths are null or empty; a single filled path makes it
        /// false.
        /// </summary>
        public bool IsEmpty()
        {
            if (!string.IsNullOrEmpty(setting)) return false;
            if (!string.IsNullOrEmpty(bukken)) return false;
            if (!string.IsNullOrEmpty(bukkenSkip)) return false;
            return true;
        }
    }
}
