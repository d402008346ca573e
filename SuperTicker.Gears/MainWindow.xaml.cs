/*
 * Hosts the main view: builds a MainViewModel, selects the dark Telerik palette, and wires the
 * view model's database-config command back to this window. EditDatabase opens a modal settings
 * dialog bound to a new DatabaseSettingsModel built from the current settings. Apply, Save and
 * RefreshDatabase run only when the user accepts the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using MineRia;
using Sybefen.ProductSDK;
using System.Xml.Serialization;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Sybefen.GraphicSDK;
using SuperTicker.Gears.Model;
using Microsoft.Win32;
using SuperTicker.Gears.ViewModel;
using Sybefen.XPression;
using NormeVex.ViewModel;
using GarmeDex.WPF.ViewModel;
using NormeVex;

namespace SuperTicker.Gears
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Utilities.IsWpfApplication = true;
            // Assigned before MainViewModel is constructed, because that constructor already
            // queues work through ModelBase.
            ModelBase.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            var viewModel = new MainViewModel();
            // The command calls back into the window because the dialog needs this window as its
            // owner.
            viewModel.DatabaseConfigCommand =
                new NormeVex.DelegateCommand((x) =>
                {
                    EditDatabase();
                });

            this.DataContext = viewModel;
            VisualStudio2013Palette.LoadPreset(VisualStudio2013Palette.ColorVariation.Dark);
        }

        private void Exit_Click(object sender, RadRoutedEventArgs e)
        {
            Close();
        }

        private void OnlineHelp_Click(object sender, RadRoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://docs.vendor.example");
        }

        public void EditDatabase()
        {
            var viewModel = this.DataContext as MainViewModel;
            var settingsDialog = new DatabaseSettingsWindow();
            settingsDialog.Owner = this;
            var databaseSettings = new DatabaseSettingsModel(viewModel.Settings.DatabaseSettings);
            settingsDialog.DataContext =
                new DatabaseSettingsViewModel(databaseSettings);
            settingsDialog.ShowDialog();
            // DialogResult is a nullable bool, so both a cancel and closing the window without a
            // result skip applying the edits.
            if (settingsDialog.DialogResult == true)
            {
                viewModel.Settings.DatabaseSettings.Apply(databaseSettings);
                viewModel.Settings.Save();
                viewModel.RefreshDatabase();
            }
            // Brings the main window back to the front once the modal dialog has closed.
            this.Activate();

        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
