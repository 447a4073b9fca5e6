/*
 * Callback signatures for page actions; only the page-change callback carries a value, an integer
 * page number.
 */
namespace InsMan.InsPage
{
    /// <summary>
    /// The signature sets no range on the page number.
    /// </summary>
    public delegate void PageChangeDelegate(int pageNo);
    public delegate void ClosePageDelegate();
    public delegate void ShutdownDelegate();
    public delegate void HomeDelegate();
    public delegate void NextPageDelegate();
    public delegate void HiddenPageDelegate();
}
