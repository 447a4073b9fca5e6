/*
 * Hosts the install pages using the stock NavigationWindow behaviour, with nothing added.
 */
using System.Windows.Navigation;

namespace InsMan.Ctrl
{
    public class InstallWindow : NavigationWindow
    {
        public InstallWindow()
        {
        }
    }
}
