/*
 * A selectable tile: a transparent button laid over the whole grid catches every click, flips the
 * checkbox (which ignores hit testing, so it never toggles itself), repaints background and
 * border, and then raises a bubbling Click routed event for parent elements. Title and SubTitle
 * are dependency properties whose change callbacks copy the new value into the two labels.
 * IsChecked reads and writes the checkbox directly, and writing it also repaints the tile.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace InsMan.Ctrl
{
    /// <summary>
    /// SwitchButton.xaml の相互作用ロジック
    /// </summary>
    public partial class SwitchButton : UserControl
    {
        #region dependency properties
        /// <summary>
        /// property of Title
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(SwitchButton),
                new FrameworkPropertyMetadata("", OnTitleChanged));
        /// <summary>
        /// property of SubTitle
        /// </summary>
        public static readonly DependencyProperty SubTitleProperty =
            DependencyProperty.Register(nameof(SubTitle), typeof(string), typeof(SwitchButton),
                new FrameworkPropertyMetadata("", OnSubTitleChanged));
        #endregion

        #region properties

        /// <summary>
        /// show title text on style 
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// show Sub Title text on style
        /// </summary>
        public string SubTitle
        {
            get { return (string)this.GetValue(SubTitleProperty); }
            set { this.SetValue(SubTitleProperty, value); }
        }

        /// <summary>
        /// check box IsChecked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                // A null (indeterminate) checkbox state is reported as false, so callers always
                // get a plain bool.
                if (this.checkBox.IsChecked == null) return false;
                return (bool)this.checkBox.IsChecked;
            }
            set
            {
                // A programmatic change has to repaint as well, because ChangeColor otherwise runs
                // only from a click and the tile would keep its old colors.
                this.checkBox.IsChecked = value;
                this.ChangeColor();
            }
        }

        #endregion

        #region property changed methods

        private static void OnTitleChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance whose labels must be updated is recovered
            // from obj, and any other sender is ignored.
            var target = obj as SwitchButton;
            if (target != null)
            {
                // The labels are not bound in the XAML, so this copy is the only way a Title value
                // reaches the screen.
                target.label_Title.Content = target.Title;
            }
        }

        private static void OnSubTitleChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            var target = obj as SwitchButton;
            if (target != null)
            {
                target.label_SubTitle.Content = target.SubTitle;
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// constructor
        /// </summary>
        public SwitchButton()
        {
            InitializeComponent();
        }

        #endregion

        #region event handler

        /// <summary>
        /// Checked gives the 0xfdf3f3 background and the 0x9f263c border. Unchecked restores white
        /// and the 0xcbcbcb border that the XAML starts with, so an unchecked tile looks the same
        /// as a new one.
        /// </summary>
        private void ChangeColor()
        {
            var brushFrameOn = new SolidColorBrush()
            {
                Color = Color.FromRgb(0x9f, 0x26, 0x3c)
            };
            var brushFrameOff = new SolidColorBrush()
            {
                Color = Color.FromRgb(0xcb, 0xcb, 0xcb)
            };
            var brushBgOn = new SolidColorBrush()
            {
                Color = Color.FromRgb(0xfd, 0xf3, 0xf3)
            };
            var brushBgOff = new SolidColorBrush()
            {
                Color = Colors.White
            };
            this.gridArea.Background = (bool)this.checkBox.IsChecked ? brushBgOn : brushBgOff;
            this.frame.BorderBrush = (bool)this.checkBox.IsChecked ? brushFrameOn : brushFrameOff;
        }

        /// <summary>
        /// Button_Click
        /// </summary>
        /// <param name="sender">link to Button(checkbox)</param>
        /// <param name="e">click</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The state is flipped before the repaint and before the event, so Click handlers read
            // the new IsChecked value.
            this.checkBox.IsChecked = !this.checkBox.IsChecked;
            this.ChangeColor();
            this.RaiseClickEvent();
        }


        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SwitchButton.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Bubble routing lets an ancestor such as a list container handle every tile's Click in
        /// one place.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SwitchButton));

        /// <summary>
        /// This wrapper forwards subscriptions to the element's routed handler store, so C# "+="
        /// and XAML Click attributes both work.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        #endregion
    }
}
