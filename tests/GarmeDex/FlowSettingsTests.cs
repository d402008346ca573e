/*
 * Checks the flow server settings: a password kept only in encrypted form, the default server, a
 * copy edited and applied back, a saved current name that matches no server, and the current
 * server following a rename or removal. The model and its backing store are compared after each
 * step, which shows which changes reach the store at once and which wait for Apply or
 * UpdateBackingStore.
 */
using System.Text;
using GarmeDex.WPF.ViewModel;
using Xunit;

namespace SuperTicker.Tests.GarmeDex
{
    public class FlowSettingsTests
    {
        [Fact]
        public void PasswordIsKeptEncryptedAndABadSecurePasswordGivesNull()
        {
            // Setting Password stores encrypted bytes that differ from the UTF-16 text, and
            // reading Password decrypts them back; an empty password sets SecurePassword to null
            // while Password reads as empty.
            var server = new FlowServerSettings { Password = "s3cret" };
            Assert.NotNull(server.SecurePassword);
            Assert.NotEqual(Encoding.Unicode.GetBytes("s3cret"), server.SecurePassword);
            Assert.Equal("s3cret", server.Password);

            server.Password = "";
            Assert.Null(server.SecurePassword);
            Assert.Equal("", server.Password);

            // Bytes that did not come from the encryption make Password read as null instead of
            // throwing.
            server.SecurePassword = new byte[16];
            Assert.Null(server.Password);
        }

        [Fact]
        public void DefaultsCopyAndApply()
        {
            var model = new FlowSettingsModel();
            Assert.Equal("Default", Assert.Single(model.Servers).Name);
            Assert.Same(model.Servers[0], model.CurrentFlowServer);
            Assert.Equal(15, model.CurrentFlowServer.Timeout);

            // the copy the control edits, applied back as an OK would
            var copy = new FlowSettingsModel(model);
            // Adding a server and editing the first one in the copy leaves the original model and
            // its store untouched: Default stays current and its FlowUrl stays null.
            var added = new FlowServerSettingsModel(new FlowServerSettings { Name = "Flow2", Url = "http://127.0.0.1:1", Password = "pw" });
            copy.Servers.Add(added);
            copy.CurrentFlowServer = added;
            copy.Servers[0].FlowUrl = "http://127.0.0.1:2";
            Assert.Equal(new[] { "Default", null }, new[] { model.BackingStore.CurrentServerName, model.Servers[0].FlowUrl });

            // After Apply the original holds both servers in order with Flow2 current, and the new
            // server's password reaches the store.
            model.Apply(copy);
            Assert.Equal(new[] { "Default", "Flow2" }, new[] { model.Servers[0].Name, model.Servers[1].Name });
            Assert.Equal("Flow2", model.CurrentFlowServer.Name);
            Assert.Equal("pw", model.BackingStore.GetCurrentServer().Password);

            // a saved name that matches no server: the first one is current
            var loaded = new FlowSettings { FlowServers = model.BackingStore.FlowServers, CurrentServerName = "gone" };
            // GetCurrentServer falls back to the first server when the saved name matches none,
            // and it also rewrites CurrentServerName to that server's name.
            Assert.Equal("Default", loaded.GetCurrentServer().Name);
            Assert.Equal("Default", loaded.CurrentServerName);
        }

        [Fact]
        public void CurrentServerFollowsARenameAndARemoval()
        {
            var model = new FlowSettingsModel(new FlowSettings
            {
                FlowServers = new[] { new FlowServerSettings { Name = "A" }, new FlowServerSettings { Name = "B" } }
            });
            Assert.Equal("A", model.CurrentFlowServer.Name);
            var changes = 0;
            // Renaming the current server counts as one change of the current server and updates
            // CurrentServerName in the store as well.
            model.CurrentServerChanged += (s, e) => changes++;

            model.CurrentFlowServer.Name = "A2";
            Assert.Equal("A2", model.BackingStore.CurrentServerName);
            Assert.Equal(1, changes);

            // as the control's Remove does
            model.Servers.RemoveAt(0);
            // Removing from the list reaches the store only through UpdateBackingStore, after
            // which the store holds just B.
            model.CurrentFlowServer = model.Servers[0];
            model.UpdateBackingStore();
            Assert.Equal("B", model.BackingStore.GetCurrentServer().Name);
            Assert.Single(model.BackingStore.FlowServers);

            // With the list empty and no current server, UpdateBackingStore adds a Default server
            // and selects it in both the store and the model.
            model.Servers.RemoveAt(0);
            model.CurrentFlowServer = null;
            model.UpdateBackingStore();
            Assert.Equal("Default", model.BackingStore.CurrentServerName);
            Assert.Same(model.Servers[0], model.CurrentFlowServer);
        }
    }
}
