using System.Windows;

namespace SuperTicker.Gears
{
    public partial class App : Application
    {
    }
}
