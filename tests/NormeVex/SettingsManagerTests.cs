/*
 * Exercises SettingsManager's save and load cycle with a settings type that can set aside items it
 * cannot save. The test expects a save to call RemoveBeforeSave, write the file, then hand the
 * items back through ReturnAfterSave. It expects a load with no file present to return null.
 */
using System.Collections.Generic;
using System.IO;
using NormeVex;
using Xunit;

namespace SuperTicker.Tests.NormeVex
{
    public class SettingsManagerTests
    {
        public class SampleSettings : ISettings
        {
            public string Server { get; set; }
            public List<string> Extra { get; set; } = new List<string>();
            public int Returned;

            /// <summary>
            /// Copies every Extra item out and empties the list, so the written file holds an empty
            /// list; the copy keeps the original order for ReturnAfterSave.
            /// </summary>
            public IList<object> RemoveBeforeSave()
            {
                var removed = new List<object>(Extra);
                Extra.Clear();
                return removed;
            }

            public void ReturnAfterSave(IList<object> items)
            {
                foreach (string item in items) Extra.Add(item);
                // Counts hand-backs so the test can assert that ReturnAfterSave ran exactly once
                // per save.
                Returned++;
            }
        }

        [Fact]
        public void SaveThenLoadKeepsTheSettingsAndNoFileGivesNull()
        {
            // Deleting first makes the null check independent of earlier runs; FileName is a
            // static of the closed generic type.
            File.Delete(SettingsManager<SampleSettings>.FileName);
            Assert.Null(SettingsManager<SampleSettings>.LoadSettings(true));

            var settings = new SampleSettings { Server = "db1", Extra = { "unsavable" } };
            Assert.True(SettingsManager<SampleSettings>.SaveSettings(settings));
            Assert.Equal(1, settings.Returned);
            Assert.Equal(new[] { "unsavable" }, settings.Extra);

            var loaded = SettingsManager<SampleSettings>.LoadSettings(true);
            Assert.Equal("db1", loaded.Server);
            // Extra was emptied before writing, so the loaded copy has none even though the
            // in-memory object got its item back.
            Assert.Empty(loaded.Extra);
        }
    }
}
