/*
 * The label of the install pages; it keeps the look and behaviour of Label.
 */
using System.Windows.Controls;

namespace InsMan.Ctrl
{
    public class MetroLabel : Label
    {
    }
}
