/*
 * The check box of the install pages; it keeps the look and behaviour of CheckBox.
 */
using System.Windows.Controls;

namespace InsMan.Ctrl
{
    public class MetroCheckBox : CheckBox
    {
    }
}
