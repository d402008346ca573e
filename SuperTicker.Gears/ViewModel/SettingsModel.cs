/*
 * Wraps the stored Settings, using a new Settings when the data is null. When no database settings
 * exist, it seeds them with a single localhost server entry. Every property change raised by the
 * DatabaseSettingsModel saves the whole settings object at once, and Save does the same on
 * request.
 */
using GarmeDex.WPF.ViewModel;
using NormeVex;
using NormeVex.ViewModel;
using SuperTicker.Gears.Model;

namespace SuperTicker.Gears.ViewModel {
    class SettingsModel : ModelBase<Settings> {

        private DatabaseSettingsModel _DatabaseSettings;

        public SettingsModel(Settings data) : base(data ?? new Settings()) {
            if (this.BackingStore.DatabaseSettings == null)
            {
                this.BackingStore.DatabaseSettings = new DatabaseSettings();
                this.BackingStore.DatabaseSettings.Servers =
                    new ServerSettings[] {
                        new ServerSettings()
                        {
                            Name = "localhost",
                            Server = "localhost",
                            Database = "superticker",
                            User = "Updater",
                            Password = "<password>",
                            Port = 3306,
                            Url = null
                        }
                    };
                // Points the current server at the seeded entry by its name, "localhost".
                this.BackingStore.DatabaseSettings.CurrentServerName = this.BackingStore.DatabaseSettings.Servers[0].Name;
            }
            this.DatabaseSettings = new DatabaseSettingsModel(this.BackingStore.DatabaseSettings);
            // Edits made through DatabaseSettings are saved as each property changes, without a
            // separate call to Save.
            this.DatabaseSettings.PropertyChanged +=
                (s, e) =>
                {
                    SettingsManager<Settings>.SaveSettings(this.BackingStore);
                };
        }

        public DatabaseSettingsModel DatabaseSettings {
            get { return _DatabaseSettings; }
            set { _DatabaseSettings = value; NotifyPropertyChanged();}
        }

        /// <summary>
        /// Explicit save, used after settings are applied from the database dialog.
        /// </summary>
        public void Save() {
            SettingsManager<Settings>.SaveSettings(this.BackingStore);
        }
    }
}
