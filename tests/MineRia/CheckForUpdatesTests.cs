/*
 * Checks the update lookups against a local stub server on a free port, and against a port where
 * nothing listens. CheckForUpdates.URL is a static template with {0} for the product, so each test
 * sets it before its calls, and the last value set stays in place for any later caller.
 */
using MineRia;
using UpdateServerStub;
using Xunit;

namespace SuperTicker.Tests.MineRia
{
    public class CheckForUpdatesTests
    {
        const string Product = "SuperTicker Gears";

        [Fact]
        public void AnswersFromTheUpdateServerSayWhetherTheVersionIsTheLatest()
        {
            var port = NormeVex.TcpTests.FreePort();
            // The stub reports 2.4.1 for this product, so 2.4.1 counts as up to date and 2.3.0
            // does not.
            using (new UpdateServer(port))
            {
                CheckForUpdates.URL = "http://127.0.0.1:" + port + "/productinfo/{0}";
                Assert.True(CheckForUpdates.IsUpToDate(Product, "2.4.1"));
                Assert.False(CheckForUpdates.IsUpToDate(Product, "2.3.0"));
                Assert.Equal("2.4.1", CheckForUpdates.GetCurrentVersion(Product));
                Assert.Equal("https://downloads.vendor.example/SuperTickerGears-2.4.1.msi", CheckForUpdates.GetInstallerURL(Product));
                Assert.Equal("https://downloads.vendor.example/SuperTickerGears-2.4.1.html", CheckForUpdates.GetReleaseNotesURL(Product));

                // CreateAsync gathers the same answers into one object; .Result blocks until the
                // lookup has finished.
                var latest = CheckForUpdates.CreateAsync(Product, "2.4.1").Result;
                Assert.True(latest.IsLatestVersion);
                Assert.Equal("https://downloads.vendor.example/SuperTickerGears-2.4.1.msi", latest.InstallerUri);
                Assert.Equal("https://downloads.vendor.example/SuperTickerGears-2.4.1.html", latest.ReleaseNotesUri);
                Assert.False(CheckForUpdates.CreateAsync(Product, "2.3.0").Result.IsLatestVersion);
            }
        }

        [Fact]
        public void AnUnreachableServerGivesFalseAndEmptyStrings()
        {
            // FreePort finds a port, but no server is started on it, so each lookup fails and the
            // calls give false or empty strings rather than throwing.
            CheckForUpdates.URL = "http://127.0.0.1:" + NormeVex.TcpTests.FreePort() + "/productinfo/{0}";
            Assert.False(CheckForUpdates.IsUpToDate(Product, "2.4.1"));
            Assert.Equal("", CheckForUpdates.GetCurrentVersion(Product));
            Assert.Equal("", CheckForUpdates.GetInstallerURL(Product));
            Assert.Equal("", CheckForUpdates.GetReleaseNotesURL(Product));
            var check = CheckForUpdates.CreateAsync(Product, "2.4.1").Result;
            Assert.False(check.IsLatestVersion);
            Assert.Equal("", check.AvailableVersion);
            Assert.Equal("", check.InstallerUri);
        }
    }
}
