/*
 * Opens the About box and checks that its title and control texts show the MineRia assembly's
 * product name and version 1.0.0.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MineRia;
using Xunit;

namespace SuperTicker.Tests.MineRia
{
    public class FormAboutTests
    {
        [Fact]
        public void AboutBoxShowsTheProductNameAndVersion()
        {
            // The test host has no entry assembly, so Application's product and version come
            // from the calling assembly, MineRia.
            var assembly = typeof(FormAbout).Assembly;
            var product = assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            using (var form = new FormAbout())
            {
                form.Show();
                // DoEvents lets the form handle the messages Show queued before Visible and the
                // texts are checked.
                Application.DoEvents();
                Assert.True(form.Visible);
                var text = form.Text + "\n" + string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text));
                Assert.Contains("About " + product, text);
                // Carriage returns are dropped and a newline is added at the end, so the version
                // line matches whether or not the last control's text ends in a line break.
                Assert.Contains(product + "\nVersion 1.0.0\n", text.Replace("\r", "") + "\n");
                form.Close();
            }
        }
    }
}
