/*
 * Options for a silent install; unset, they default to Online and Non.
 */
namespace InsMan
{
    /// <summary>
    /// サイレントインストール用の引数情報
    /// </summary>
    public class InstallerData
    {
        public NetConnectionType NetType { get; set; }
        public OptionInstall Option { get; set; }
    }
}
