/*
 * Stored settings object holding the database settings; its save hooks do nothing, and
 * RemoveBeforeSave returns null.
 */
using GarmeDex.WPF.ViewModel;
using NormeVex;
using System.Collections.Generic;

namespace SuperTicker.Gears.Model {
    public class Settings : ISettings {
        public DatabaseSettings DatabaseSettings { get; set; }

        public IList<object> RemoveBeforeSave() {
            return null;
        }

        public void ReturnAfterSave(IList<object> items)
        {
        }
    }
}
