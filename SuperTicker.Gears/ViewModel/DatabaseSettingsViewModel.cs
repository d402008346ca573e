/*
 * View model for the database settings dialog. The test command queues CheckConnection, which
 * builds a MySQL connection string from the current server, tries to open a connection, and
 * reports the result in ConnectionStatus. IsCheckingConnection stays true while the check runs.
 */
using NormeVex.ViewModel;
using GarmeDex.WPF.ViewModel;
using System;
using System.Windows.Input;
using NormeVex;
using MySql.Data.MySqlClient;

namespace SuperTicker.Gears.ViewModel {
    class DatabaseSettingsViewModel : ModelBase {
        private DatabaseSettingsModel _Settings;
        private bool _IsCheckingConnection;
        private string _ConnectionStatus;

        public DatabaseSettingsViewModel(DatabaseSettingsModel data) {
            Settings = data;
            TestConnectionCommand =
                new DelegateCommand((x) =>
                {
                    QueueTask(CheckConnection);
                });
        }

        public DatabaseSettingsModel Settings {
            get { return _Settings; }
            set { _Settings = value; NotifyPropertyChanged(); }
        }

        public bool IsCheckingConnection {
            get { return _IsCheckingConnection; }
            set { _IsCheckingConnection = value; NotifyPropertyChanged(); }
        }

        public ICommand TestConnectionCommand { get; set; }

        private void CheckConnection()
        {
            IsCheckingConnection = true;
            ConnectionStatus = "Checking Connection...";
            // Placeholders are filled in argument order. A Timeout of 0 is replaced by 15, so an
            // unset timeout gives "Connection Timeout=15".
            string constr = @"server={0};Port={1};User Id={2};password={3};Persist Security Info=True;CharSet=utf8;database={4};Connection Timeout={5}".Format(
                Settings.CurrentServer.Server, Settings.CurrentServer.Port,
                Settings.CurrentServer.User, Settings.CurrentServer.Password,
                Settings.CurrentServer.Database, 
                Settings.CurrentServer.Timeout == 0 ? 15 : Settings.CurrentServer.Timeout);

            try {
                // Only opening the connection is tested; the using block disposes it straight
                // afterwards.
                using (var conn = new MySqlConnection(constr)) {
                    conn.Open();
                    ConnectionStatus = "Connection Okay.";
                }
            } catch (Exception ex) {
                // On failure the exception message itself becomes the visible status.
                ConnectionStatus = ex.Message;
            } finally {
                // Runs on success and failure alike, so the busy flag is always cleared.
                IsCheckingConnection = false;
            }
        }

        public string ConnectionStatus {
            get { return _ConnectionStatus; }
            set { _ConnectionStatus = value; NotifyPropertyChanged(); }
        }
    }
}
