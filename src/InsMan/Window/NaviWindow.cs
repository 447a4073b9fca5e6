/*
 * The window that Install.ShowPage opens for a page: a MetroWindow whose whole content is a Frame
 * without navigation UI, so that the pages move back and forth inside one window. A close that the
 * user starts is refused while the page shown is installing; a close through DialogResult is not.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;
using InsMan.InsPage;
using MahApps.Metro.Controls;

namespace InsMan.Window
{
    public class NaviWindow : MetroWindow
    {
        private readonly Frame frame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };

        public NaviWindow()
        {
            Content = frame;
        }

        public bool Navigate(object page)
        {
            return frame.Navigate(page);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (DialogResult == null && frame.Content is InstallPage page && page.IsInstallNow())
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }
    }
}
