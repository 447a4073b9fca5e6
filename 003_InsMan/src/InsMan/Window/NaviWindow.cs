/*
 * The window that Install.ShowPage opens for a page: a MetroWindow whose whole content is a Frame
 * without navigation UI, so that the pages move back and forth inside one window.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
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
    }
}
