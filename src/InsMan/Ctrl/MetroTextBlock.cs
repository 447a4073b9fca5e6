/*
 * The text of the install pages; it keeps the look and behaviour of TextBlock.
 */
using System.Windows.Controls;

namespace InsMan.Ctrl
{
    public class MetroTextBlock : TextBlock
    {
    }
}
