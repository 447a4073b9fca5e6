/*
 * The secondary (back, cancel, browse) button of the install pages; it keeps the look and behaviour of Button.
 */
using System.Windows.Controls;

namespace InsMan.Ctrl
{
    public class SubButton : Button
    {
    }
}
