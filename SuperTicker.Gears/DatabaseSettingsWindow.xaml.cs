using System.Windows;
using SuperTicker.Gears.ViewModel;

namespace SuperTicker.Gears
{
    /// <summary>
    /// Interaction logic for DatabaseSettingsWindow.xaml
    /// </summary>
    public partial class DatabaseSettingsWindow : Window
    {
        public DatabaseSettingsWindow()
        {
            InitializeComponent();
        }

        private DatabaseSettingsViewModel ViewModel
        {
            get { return DataContext as DatabaseSettingsViewModel; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be bound in WPF, so it is copied in here and copied back
            // on each change.
            passwordBox.Password = ViewModel.Settings.CurrentServer.Password;
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Settings.CurrentServer.Password = passwordBox.Password;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog; EditDatabase applies the settings only on true.
            DialogResult = true;
        }
    }
}
