/*
 * Checks the database settings model the editor works on: a default server when none is given, a
 * copy that is edited and then applied back, the current server name following a rename or a
 * cleared list, and a save-and-load round trip. TwoServers builds the fixture, and each test makes
 * its own instance, so one test's edits cannot reach another.
 */
using System.IO;
using GarmeDex.WPF.ViewModel;
using NormeVex;
using Xunit;

namespace SuperTicker.Tests.GarmeDex
{
    public class DatabaseSettingsTests
    {
        /// <summary>
        /// Two servers, with the current name given in lower case as "b" while the server is named
        /// "B", so finding the current server has to ignore case; only B sets a Timeout, and A
        /// keeps the default of 15.
        /// </summary>
        private static DatabaseSettings TwoServers()
        {
            return new DatabaseSettings
            {
                Servers = new[]
                {
                    new ServerSettings { Name = "A", Server = "127.0.0.1", Port = 3306, Database = "superticker", User = "u", Password = "pa" },
                    new ServerSettings { Name = "B", Server = "localhost", Port = 3307, Database = "superticker2", User = "v", Password = "pb", Timeout = 30 }
                },
                CurrentServerName = "b"
            };
        }

        [Fact]
        public void DefaultsCopyAndApply()
        {
            // An empty DatabaseSettings gets a single server named Default, which becomes the
            // current one, with a Timeout of 15.
            var empty = new DatabaseSettingsModel(new DatabaseSettings());
            Assert.Equal("Default", Assert.Single(empty.Servers).Name);
            Assert.Equal("Default", empty.BackingStore.CurrentServerName);
            Assert.Equal(15, empty.CurrentServer.Timeout);

            // as MainWindow.EditDatabase: edit a copy, apply it on OK
            var model = new DatabaseSettingsModel(TwoServers());
            Assert.Equal("B", model.CurrentServer.Name);
            // The copy must hold its own server objects: the edits below change the copy's current
            // server and its first server, yet the original still has B as current and 3306 and pa
            // on its first server.
            var copy = new DatabaseSettingsModel(model);
            copy.CurrentServer = copy.Servers[0];
            copy.CurrentServer.Password = "new";
            copy.CurrentServer.Port = 9999;
            Assert.Equal("B", model.CurrentServer.Name);
            Assert.Equal(new object[] { 3306, "pa" }, new object[] { model.Servers[0].Port, model.Servers[0].Password });

            // Apply carries the copy's current choice and edited servers back, so the store then
            // returns A with port 9999, password new and the default timeout.
            model.Apply(copy);
            Assert.Equal("A", model.CurrentServer.Name);
            var current = model.BackingStore.GetCurrentServer();
            Assert.Equal(new object[] { "127.0.0.1", 9999, "superticker", "u", "new", 15 },
                new object[] { current.Server, current.Port, current.Database, current.User, current.Password, current.Timeout });
        }

        [Fact]
        public void CurrentServerFollowsARenameAndARemoval()
        {
            var model = new DatabaseSettingsModel(TwoServers());
            // Renaming the current server updates the store's CurrentServerName at once, with no
            // UpdateBackingStore call.
            model.CurrentServer.Name = "B2";
            Assert.Equal("B2", model.BackingStore.CurrentServerName);

            // With the list cleared and no current server, UpdateBackingStore makes a fresh
            // Default server, and the model also takes it as current rather than staying null.
            model.Servers.Clear();
            model.CurrentServer = null;
            model.UpdateBackingStore();
            Assert.Equal("Default", model.BackingStore.GetCurrentServer().Name);
            Assert.Same(model.Servers[0], model.CurrentServer);
        }

        [Fact]
        public void SavedAndLoadedKeepsServersAndPasswords()
        {
            try
            {
                // SaveSettings writes to the file SettingsManager names, and the second password
                // must not appear in it as plain text; loading still gives both passwords back,
                // the current name exactly as saved in lower case, and every field of B.
                Assert.True(SettingsManager<DatabaseSettings>.SaveSettings(TwoServers()));
                Assert.DoesNotContain("pb", File.ReadAllText(SettingsManager<DatabaseSettings>.FileName));
                var loaded = SettingsManager<DatabaseSettings>.LoadSettings(true);
                Assert.Equal("b", loaded.CurrentServerName);
                Assert.Equal(new[] { "pa", "pb" }, new[] { loaded.Servers[0].Password, loaded.Servers[1].Password });
                var b = loaded.GetCurrentServer();
                Assert.Equal(new object[] { "B", "localhost", 3307, "superticker2", "v", 30 },
                    new object[] { b.Name, b.Server, b.Port, b.Database, b.User, b.Timeout });
            }
            finally
            {
                // Deleted in finally so that a failed assertion does not leave the file for the
                // next run to load.
                File.Delete(SettingsManager<DatabaseSettings>.FileName);
            }
        }
    }
}
