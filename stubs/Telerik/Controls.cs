// Stand-in for the Telerik WPF controls, which can't be had: plain WPF controls under the Telerik
// XAML namespace with only the members 005's PublishControl.xaml and 009's MainWindow use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public class RadMenu : Menu { }

    /// <summary>
    /// A menu item whose Click handlers take RadRoutedEventArgs; commands run as on a MenuItem.
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        public static new readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        public new event RadRoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        protected override void OnClick()
        {
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
            base.OnClick();
        }
    }

    /// <summary>
    /// Loads a colour preset: the window, control and text brushes of the application's resources.
    /// </summary>
    public static class VisualStudio2013Palette
    {
        public enum ColorVariation { Light, Dark }

        public static void LoadPreset(ColorVariation variation)
        {
            var dark = variation == ColorVariation.Dark;
            var resources = Application.Current.Resources;
            resources[SystemColors.WindowBrushKey] = new SolidColorBrush(dark ? Color.FromRgb(0x25, 0x25, 0x26) : Colors.White);
            resources[SystemColors.ControlBrushKey] = new SolidColorBrush(dark ? Color.FromRgb(0x2D, 0x2D, 0x30) : Color.FromRgb(0xEE, 0xEE, 0xF2));
            resources[SystemColors.WindowTextBrushKey] = resources[SystemColors.ControlTextBrushKey] = dark ? Brushes.WhiteSmoke : Brushes.Black;
        }
    }
}
