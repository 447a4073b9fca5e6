/*
 * Shows the dialog that offers an available product update and reports the user's choice through
 * DialogResult and the skip check box. Before showing it, the caller sets productShape,
 * AdminiUpdateMode and VerInfo, because Window_Loaded reads them to fill the logo, the version
 * text and the optional shield icon. The update button closes the dialog with true only after a
 * server reachability check passes. In admin mode, the shield icon comes from the Windows shell
 * through P/Invoke and is converted into a frozen WPF image.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.IO;

namespace CheckVelvirioUpdate
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Sizes the fixed inline character buffer of szPath so that the marshaled struct has the
        /// same layout as the native SHSTOCKICONINFO.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// Sequential layout with Unicode strings matches the native struct that SHGetStockIconInfo
        /// fills; the caller must set cbSize to the marshaled size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPath;
        }

        /// <summary>
        /// Flags for SHGetStockIconInfo; the only one used here is SHGSI_ICON, which asks the shell
        /// to return an icon handle in hIcon.
        /// </summary>
        public enum SHGSI : uint
        {
            SHGSI_ICONLOCATION = 0,
            SHGSI_ICON = 0x000000100,
            SHGSI_SYSICONINDEX = 0x000004000,
            SHGSI_LINKOVERLAY = 0x000008000,
            SHGSI_SELECTED = 0x000010000,
            SHGSI_LARGEICON = 0x000000000,
            SHGSI_mediumICON = 0x00000001,
            SHGSI_SHELLICONSIZE = 0x00000004
        }

        public enum SHSTOCKICONID : uint
        {
            SIID_DOCNOASSOC = 0,
            SIID_DOCASSOC = 1,
            SIID_APPLICATION = 2,
            SIID_FOLDER = 3,
            SIID_FOLDEROPEN = 4,
            SIID_DRIVE525 = 5,
            SIID_DRIVE35 = 6,
            SIID_DRIVEREMOVE = 7,
            SIID_DRIVEFIXED = 8,
            SIID_DRIVENET = 9,
            SIID_DRIVENETDISABLED = 10,
            SIID_DRIVECD = 11,
            SIID_DRIVERAM = 12,
            SIID_WORLD = 13,
            SIID_SERVER = 15,
            SIID_PRINTER = 16,
            SIID_MYNETWORK = 17,
            SIID_FIND = 22,
            SIID_HELP = 23,
            SIID_SHARE = 28,
            SIID_LINK = 29,
            SIID_SLOWFILE = 30,
            SIID_RECYCLER = 31,
            SIID_RECYCLERFULL = 32,
            SIID_MEDIACDAUDIO = 40,
            SIID_LOCK = 47,
            SIID_AUTOLIST = 49,
            SIID_PRINTERNET = 50,
            SIID_SERVERSHARE = 51,
            SIID_PRINTERFAX = 52,
            SIID_PRINTERFAXNET = 53,
            SIID_PRINTERFILE = 54,
            SIID_STACK = 55,
            SIID_MEDIASVCD = 56,
            SIID_STUFFEDFOLDER = 57,
            SIID_DRIVEUNKNOWN = 58,
            SIID_DRIVEDVD = 59,
            SIID_MEDIADVD = 60,
            SIID_MEDIADVDRAM = 61,
            SIID_MEDIADVDRW = 62,
            SIID_MEDIADVDR = 63,
            SIID_MEDIADVDROM = 64,
            SIID_MEDIACDAUDIOPLUS = 65,
            SIID_MEDIACDRW = 66,
            SIID_MEDIACDR = 67,
            SIID_MEDIACDBURN = 68,
            SIID_MEDIABLANKCD = 69,
            SIID_MEDIACDROM = 70,
            SIID_AUDIOFILES = 71,
            SIID_IMAGEFILES = 72,
            SIID_VIDEOFILES = 73,
            SIID_MIXEDFILES = 74,
            SIID_FOLDERBACK = 75,
            SIID_FOLDERFRONT = 76,
            SIID_SHIELD = 77,
            SIID_WARNING = 78,
            SIID_INFO = 79,
            SIID_ERROR = 80,
            SIID_KEY = 81,
            SIID_SOFTWARE = 82,
            SIID_RENAME = 83,
            SIID_DELETE = 84,
            SIID_MEDIAAUDIODVD = 85,
            SIID_MEDIAMOVIEDVD = 86,
            SIID_MEDIAENHANCEDCD = 87,
            SIID_MEDIAENHANCEDDVD = 88,
            SIID_MEDIAHDDVD = 89,
            SIID_MEDIABLURAY = 90,
            SIID_MEDIAVCD = 91,
            SIID_MEDIADVDPLUSR = 92,
            SIID_MEDIADVDPLUSRW = 93,
            SIID_DESKTOPPC = 94,
            SIID_MOBILEPC = 95,
            SIID_USERS = 96,
            SIID_MEDIASMARTMEDIA = 97,
            SIID_MEDIACOMPACTFLASH = 98,
            SIID_DEVICECELLPHONE = 99,
            SIID_DEVICECAMERA = 100,
            SIID_DEVICEVIDEOCAMERA = 101,
            SIID_DEVICEAUDIOPLAYER = 102,
            SIID_NETWORKCONNECT = 103,
            SIID_INTERNET = 104,
            SIID_ZIPFILE = 105,
            SIID_SETTINGS = 106,
            SIID_DRIVEHDDVD = 132,
            SIID_DRIVEBD = 133,
            SIID_MEDIAHDDVDROM = 134,
            SIID_MEDIAHDDVDR = 135,
            SIID_MEDIAHDDVDRAM = 136,
            SIID_MEDIABDROM = 137,
            SIID_MEDIABDR = 138,
            SIID_MEDIABDRE = 139,
            SIID_CLUSTEREDDRIVE = 140,
            SIID_MAX_ICONS = 174
        }

        /// <summary>
        /// Chooses which embedded logo Window_Loaded shows; the caller must set it before the
        /// window loads.
        /// </summary>
        public InsMan.ProductShape productShape { get; set; } = InsMan.ProductShape.As;

        /// <summary>
        /// When true, Window_Loaded puts the shell's shield icon next to the update action; it must
        /// be set before the window loads.
        /// </summary>
        public bool AdiminiUpdateMode { get; set; } = false;

        /// <summary>
        /// Version text that Window_Loaded copies into updateVerInfo; it stays empty unless the
        /// caller sets it.
        /// </summary>
        public string VerInfo { get; set; } = string.Empty;

        public UpdateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks that the server can be reached before accepting the update. On failure it shows a
        /// message and returns, so the dialog stays open. Otherwise DialogResult true closes a
        /// dialog opened with ShowDialog and signals that the user chose to update.
        /// </summary>
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (!InsMan.Cmn.NetWork.CheckWebliServer())
            {
                MessageBox.Show("ネットが切断されている等の理由により、サーバーに接続できません。");
                return;
            }

            this.DialogResult = true;
        }

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(HandleRef hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("Shell32.dll")]
        public static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags,
            ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Asks the shell for the stock shield icon, copies it into a BitmapSource, releases the
        /// native icon handle, and then re-encodes the image as PNG so that it can be returned as a
        /// frozen BitmapImage.
        /// </summary>
        private BitmapImage GetShieldImage()
        {
            var info = new SHSTOCKICONINFO();
            // The API checks cbSize against the struct size, so it has to be filled in before the
            // call.
            info.cbSize = (UInt32)Marshal.SizeOf(typeof(SHSTOCKICONINFO));

            // Turns a failing HRESULT into an exception, so hIcon is never used when the shell did
            // not supply it.
            Marshal.ThrowExceptionForHR(SHGetStockIconInfo(SHSTOCKICONID.SIID_SHIELD, SHGSI.SHGSI_ICON, ref info));

            var bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                info.hIcon,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            //アイコンを解放する
            DestroyIcon(info.hIcon);

            //BitmapSourceをBitmapImageに変換する
            var encoder = new PngBitmapEncoder();
            // The bitmap gets its own MemoryStream built from a byte copy of ms, so closing ms
            // afterwards does not affect it; Freeze makes the image immutable so it can be shared
            // across threads.
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            var ms = new MemoryStream();
            encoder.Save(ms);
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(ms.ToArray());
            bitmap.EndInit();
            bitmap.Freeze();
            ms.Close();

            return bitmap;
        }

        /// <summary>
        /// Runs when the window loads, so productShape, AdminiUpdateMode and VerInfo must be set
        /// before ShowDialog.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (AdiminiUpdateMode)
            {
                imageShield.Source = GetShieldImage();
            }

            updateVerInfo.Text = VerInfo;
            // GetLogoImage returns null when no resource matches the shape; the image then stays
            // empty.
            image.Source = InsMan.Cmn.Install.GetLogoImage(productShape);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Returns the skip check box state after the dialog closes; the value is nullable because
        /// IsChecked is, so callers must handle null.
        /// </summary>
        public bool? CheckNextSkipFlg()
        {
            return this.checkBox_skip.IsChecked;
        }

        /// <summary>
        /// Logs the step, opens the link's absolute URI through the shell's default handler, and
        /// marks the event as handled so the window itself does not navigate.
        /// </summary>
        private void hyperlinkPrivacy_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            InsMan.Cmn.Log.InstallStep("更新内容を開く", false);
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
