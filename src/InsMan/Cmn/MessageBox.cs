/*
 * Shows a WPF message box whose caption comes from Install.MakeTitleText, so every dialog shown
 * through it carries the same title.
 */
using System.Security.Cryptography.X509Certificates;
using Ionic.Zip;
using System.Windows;

using Newtonsoft.Json;

namespace InsMan.Cmn
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string msg)
        {
            return System.Windows.MessageBox.Show(msg, Install.MakeTitleText());
        }
    }
}
