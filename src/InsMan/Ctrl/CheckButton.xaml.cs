/*
 * Draws a product tile whose logo, title and optional subtitle come from dependency properties,
 * and which flips IsChecked and raises a bubbling Click on each press. Setting Product looks up
 * the product's name into Title, whose callback copies it into the name label. It also loads the
 * logo, in greyscale when the control is disabled. The same logo logic runs again whenever
 * IsEnabled changes, so the logo follows the enabled state whichever is set first. A transparent
 * button spanning all three grid rows catches presses over the whole tile.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace InsMan.Ctrl
{
    /// <summary>
    /// CheckButton.xaml の相互作用ロジック
    /// </summary>
    public partial class CheckButton : UserControl
    {
        /// <summary>
        /// Registered under the name Product, which is the name XAML and bindings use.
        /// OnImageChanged only runs when a value different from the default Non is set.
        /// </summary>
        public static readonly DependencyProperty ProductProperty = DependencyProperty.Register(
            "Product", typeof(ProductShape), typeof(CheckButton),
                                new FrameworkPropertyMetadata(ProductShape.Non, new PropertyChangedCallback(OnImageChanged)));

        public ProductShape Product
        {
            get => (ProductShape)GetValue(ProductProperty);
            set => SetValue(ProductProperty, value);
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(CheckButton),
                                new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        private static void OnTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is CheckButton chk)
            {
                chk.productName.Content = chk.Title;
            }
        }

        public static readonly DependencyProperty SubTitleProperty = DependencyProperty.Register(
            "SubTitle", typeof(string), typeof(CheckButton),
                                new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnSubTitleChanged)));

        public string SubTitle
        {
            get => (string)GetValue(SubTitleProperty);
            set => SetValue(SubTitleProperty, value);
        }
        private static void OnSubTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is CheckButton chk)
            {
                chk.subTitleText.Content = chk.SubTitle;
                // Height 0 collapses the Auto-sized third row when there is no subtitle, so null
                // and empty text both hide it; any other text gets a fixed height of 26.
                chk.subTitleText.Height = string.IsNullOrEmpty(chk.SubTitle) ? 0 : 26;
            }
        }

        /// <summary>
        /// A plain flag with no change callback: nothing in this control redraws on it, and
        /// Button_Click is the only place here that changes it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool), typeof(CheckButton), new PropertyMetadata(false));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        private LabelData nameLabel = new LabelData();

        public CheckButton()
        {
            InitializeComponent();
            IsEnabledChanged += Image_IsEnabledChanged;
        }
        private static void OnImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is CheckButton chk)
            {
                // Assigning Title fires OnTitleChanged, which fills the name label, so any Title
                // set earlier is replaced by the configured product name.
                chk.Title = Cmn.Config.ProductName(chk.Product);
                if (chk.IsEnabled)
                {
                    chk.iconImage.Source = Cmn.Install.GetLogoImage(chk.Product);
                }
                else
                {
                    var bitmap = Cmn.Install.GetLogoImage(chk.Product);
                    // Gray32Float carries no alpha, so transparent areas of the logo would turn
                    // solid. Using the original bitmap as an OpacityMask brush puts its
                    // transparency back onto the grey copy.
                    var greyImage = new System.Windows.Media.Imaging.FormatConvertedBitmap(bitmap, System.Windows.Media.PixelFormats.Gray32Float, null, 0);
                    // Freezing makes the converted bitmap read-only, so WPF does not have to track
                    // changes to it.
                    if (greyImage.CanFreeze && !greyImage.IsFrozen)
                    {
                        greyImage.Freeze();
                    }
                    chk.iconImage.Source = greyImage;
                    var brush = new ImageBrush(bitmap);
                    chk.iconImage.OpacityMask = brush;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The state flips before the event is raised, so Click handlers read the new value.
            IsChecked = !IsChecked;
            RaiseClickEvent();
        }

        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckButton));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        void RaiseClickEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ClickEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Runs on every IsEnabled change and repeats OnImageChanged's logo logic, but does not
        /// touch Title.
        /// </summary>
        private static void Image_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var chk = sender as CheckButton;
            if (chk.IsEnabled)
            {
                chk.iconImage.Source = Cmn.Install.GetLogoImage(chk.Product);
            }
            else
            {
                var bitmap = Cmn.Install.GetLogoImage(chk.Product);
                var greyImage = new System.Windows.Media.Imaging.FormatConvertedBitmap(bitmap, System.Windows.Media.PixelFormats.Gray32Float, null, 0);
                if (greyImage.CanFreeze && !greyImage.IsFrozen)
                {
                    greyImage.Freeze();
                }
                chk.iconImage.Source = greyImage;
                var brush = new ImageBrush(bitmap);
                chk.iconImage.OpacityMask = brush;
            }
        }
    }
}
