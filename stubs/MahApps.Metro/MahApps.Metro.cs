/*
 * Stand-in for the MahApps.Metro UI library, which no package registry here serves. It holds only
 * the members that the installer and the update checker call: a window with the Metro title-bar
 * switches, the progress ring and bar, and a theme manager that keeps the accent and theme it is
 * given. It draws plain WPF controls, not the Metro look.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro
{
    public class AppTheme
    {
        public AppTheme(string name) { Name = name; }
        public string Name { get; }
    }

    public class Accent
    {
        public Accent(string name) { Name = name; }
        public string Name { get; }
    }

    public static class ThemeManager
    {
        private static readonly Dictionary<Application, Tuple<AppTheme, Accent>> styles = new Dictionary<Application, Tuple<AppTheme, Accent>>();

        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            return app != null && styles.TryGetValue(app, out var style) ? style : Tuple.Create(new AppTheme("BaseLight"), new Accent("Blue"));
        }

        public static void ChangeAppStyle(Application app, Accent accent, AppTheme theme)
        {
            styles[app] = Tuple.Create(theme, accent);
        }

        public static Accent GetAccent(string name)
        {
            return new Accent(name);
        }
    }
}

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public bool ShowTitleBar { get; set; } = true;
        public CharacterCasing TitleCharacterCasing { get; set; } = CharacterCasing.Upper;
        public bool ShowMinButton { get; set; } = true;
        public bool ShowMaxRestoreButton { get; set; } = true;
        public bool WindowTransitionsEnabled { get; set; } = true;
    }

    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(false, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public ProgressRing()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }

    public class MetroProgressBar : ProgressBar
    {
    }
}
