/*
 * Checks the Gears settings: loading with no saved file gives a local default server that Save
 * then writes out, and the Test Connection command reports success or the server's own error.
 * Check runs the command and waits for the view model's checking flag to fall, because the result
 * arrives through PropertyChanged and not as the command's return.
 */
using System;
using System.IO;
using System.Threading;
using NormeVex;
using SuperTicker.Gears.Model;
using SuperTicker.Gears.ViewModel;
using Xunit;

namespace SuperTicker.Tests.Gears
{
    public class GearsSettingsTests
    {
        [Fact]
        public void NoSavedSettingsGiveTheLocalDefaultServerWhichIsSaved()
        {
            // Deleting first makes LoadSettings start from defaults, whatever an earlier run left
            // behind.
            File.Delete(SettingsManager<Settings>.FileName);
            var model = new SettingsModel(SettingsManager<Settings>.LoadSettings(true));
            var server = model.DatabaseSettings.CurrentServer;
            Assert.Equal("localhost", server.Server);
            Assert.Equal("superticker", server.Database);
            Assert.Equal(3306, server.Port);

            model.Save();
            var saved = SettingsManager<Settings>.LoadSettings(true);
            // The saved current name is the default server's name, localhost.
            Assert.Equal("localhost", saved.DatabaseSettings.CurrentServerName);
            Assert.Equal("superticker", saved.DatabaseSettings.GetCurrentServer().Database);
            File.Delete(SettingsManager<Settings>.FileName);
        }

        [Fact]
        public void TestConnectionReportsOkayOrTheServersError()
        {
            // Even a null Settings yields a current server, which is then filled in with the test
            // database's values.
            var model = new SettingsModel(null);
            var server = model.DatabaseSettings.CurrentServer;
            server.Server = TestDatabase.Server;
            server.Port = TestDatabase.Port;
            server.Database = TestDatabase.Database;
            server.User = TestDatabase.User;
            server.Password = TestDatabase.Password;
            var viewModel = new DatabaseSettingsViewModel(model.DatabaseSettings);

            Assert.Equal("Connection Okay.", Check(viewModel));
            server.Password = "wrong";
            Assert.Contains("Access denied", Check(viewModel));
        }

        private static string Check(DatabaseSettingsViewModel viewModel)
        {
            var done = new ManualResetEventSlim();
            // The handler sees every property change but signals only when IsCheckingConnection
            // turns false, which marks the end of a check; it is attached before Execute so that a
            // fast finish is not missed.
            viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == "IsCheckingConnection" && !viewModel.IsCheckingConnection) done.Set(); };
            viewModel.TestConnectionCommand.Execute(null);
            // The wait is limited to 30 seconds, so a check that never ends fails the test instead
            // of hanging it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            return viewModel.ConnectionStatus;
        }
    }
}
