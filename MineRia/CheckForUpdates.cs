using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Threading.Tasks;

namespace MineRia
{
    /// <summary>
    /// This class creates a request for information on the given product's latest available version.
    /// </summary>
    public sealed class CheckForUpdates
    {
        public static string URL { get; set; } = "https://api.vendor.example/productinfo/{0}";

        //
        // Summary:
        //      This function download string from the response.
        //
        private static string GetDownloadString(string product)
        {
            // The product name is escaped so that spaces, slashes or other reserved characters
            // stay inside the single path segment filled in by {0}.
            var request = WebRequest.Create(String.Format(URL, Uri.EscapeDataString(product)));
            // WebRequest.Timeout is in milliseconds, so 8000 means 8 seconds; this synchronous
            // path waits less than DownloadDataAsync, which uses 10000.
            request.Timeout = 8000; // Set the Timeoout to 8 seconds.
            using (var response = request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    // The body is always read as UTF-8, whatever charset the response headers
                    // name.
                    return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                }
            }
        }

        //
        // Summary:
        //     This function check for updates and return true if the given product version is uptodate or
        //     false if the given product version is out of date or Can NOT check for updates.
        //
        public static bool IsUpToDate(string product, string version)
        {

            // Every failure, whether network, timeout or malformed JSON, ends up as false, so a
            // false result does not tell "out of date" apart from "could not check".
            try
            {
                var _json = GetDownloadString(product);

                JObject jObject = JObject.Parse(_json);

                // A response counts only when its ProductName matches the requested name exactly,
                // case included; any other name falls through to false.
                if ((string)jObject["ProductName"] == product)
                    return version == (string)jObject["Version"];
            }
            catch { return false; }
            // Reached when the response names a different product, so that case also reads as not
            // up to date.
            return false;
        }

        //
        // Summary: 
        //      This function check for updates and return the product version from the response.
        //      Or the function return empty string "" if not found.
        //
        public static string GetCurrentVersion(string product)
        {            
            // Each getter makes its own request, so asking for the version, installer and release
            // notes costs three round trips.
            try
            {
                var _json = GetDownloadString(product);

                JObject jObject = JObject.Parse(_json);

                // If the response matches but has no Version property, the cast gives null, not an
                // empty string.
                if ((string)jObject["ProductName"] == product)
                    return (string)jObject["Version"];

            }
            catch { return string.Empty; }

            // An empty string means either a failed request or a response for another product.
            return string.Empty;
        }
        //
        // Summary:
        //      This function check for updates and return the download URL
        //      for a product installer from the response.
        //      Or the function return empty string "" if not found.
        //
        public static string GetInstallerURL(string product)
        {
            try
            {
                var _json = GetDownloadString(product);

                JObject jObject = JObject.Parse(_json);

                // The installer link is read from "ProductInstallUri", a different key from the
                // property name InstallerUri.
                if ((string)jObject["ProductName"] == product)
                    return (string)jObject["ProductInstallUri"];

            }
            catch { return string.Empty; }

            return string.Empty;
        }
        //
        // Summary:
        //      This function check for updates and return the product release notes URL
        //      from the response.
        //      Or the function return empty string "" if not found.
        //
        public static string GetReleaseNotesURL(string product)
        {
            try
            {
                var _json = GetDownloadString(product);

                JObject jObject = JObject.Parse(_json);

                // A matching response without "ReleaseNotesUri" returns null here, not
                // string.Empty.
                if ((string)jObject["ProductName"] == product)
                    return (string)jObject["ReleaseNotesUri"];

            }
            catch { return string.Empty; }

            return string.Empty;
        }
        #region Task
        //-------------------------------------------
        //Summary:
        //This class creates a request for information on the given product's latest available verision.
        CheckForUpdates(string product, string version)
        {
            // The constructor is private, so instances are only built through CreateAsync, which
            // fetches the data before handing the object out.
            this.GivenVersion = version;
            this.ProductName = product;
        }

        //
        // Summary:
        // Returns a Task that will initialize a new instance of the CheckForUpdates class.
        //
        private async Task<CheckForUpdates> InitializeAsync()
        {
            // ConfigureAwait(false) lets the continuation run off the caller's synchronization
            // context, so awaiting CreateAsync from a Windows Forms thread does not need that
            // thread to come back.
            await GetDataAsync().ConfigureAwait(false);

            return this;
        }

        //
        // Summary:
        // Creates a new CheckForUpdates and asynchronously initializes it.
        //
        public static Task<CheckForUpdates> CreateAsync(string product, string version)
        {
            // GetDataAsync catches every exception itself, so the returned task completes even
            // when the server is unreachable.
            var ret = new CheckForUpdates(product, version);
            return ret.InitializeAsync();
        }

        //
        // Summary:
        // Returns a Task that will download the update data for the given product.
        //
        static async Task<string> DownloadDataAsync(string product)
        {
            var request = WebRequest.Create(String.Format(URL, Uri.EscapeDataString(product)));
            
            // 10000 ms is 10 seconds; this async path waits longer than the 8 s used by
            // GetDownloadString.
            request.Timeout = 10000; // Timeout is in milliseconds (10 seconds).

            // Timeout holds only for GetResponse, so the asynchronous request is aborted once it
            // has passed; the await below then throws.
            var responseTask = request.GetResponseAsync();
            if (await Task.WhenAny(responseTask, Task.Delay(request.Timeout)).ConfigureAwait(false) != responseTask)
                request.Abort();
            using (var response = await responseTask.ConfigureAwait(false))
            using (var stream = response.GetResponseStream())
            {
                // The body is always decoded as UTF-8.
                return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }

        }

        //
        // Summary:
        // Checks for updates on the update server in the background.
        // Call AvailableVersion to see the online version number and compare it to the local one.
        public async Task GetDataAsync()
        {
            try
            {
                var _json = await DownloadDataAsync(ProductName).ConfigureAwait(false);
                JObject jObject = JObject.Parse(_json);
                // When the name does not match, the three cached properties keep their earlier
                // values, which are null on a new instance.
                if (GetString(jObject, "ProductName") == ProductName)
                {
                    ReleaseNotesUri = GetString(jObject, "ReleaseNotesUri");
                    InstallerUri = GetString(jObject, "ProductInstallUri");
                    AvailableVersion = GetString(jObject, "Version");
                }
            }
            catch
            {
                // On any failure all three values become empty strings, so IsLatestVersion is
                // false unless GivenVersion is also empty.
                ReleaseNotesUri = "";
                InstallerUri = "";
                AvailableVersion = "";
            }
        }
        /// <summary>
        /// The cast yields null for a missing property; a property whose value cannot convert to a
        /// string yields "" instead.
        /// </summary>
        static string GetString(JObject json, string property)
        {
            string ret = null;
            try
            {
                ret = (string)json[property];
            }
            catch
            {
                ret = "";
            }
            return ret;
        }

        //
        // Summary:
        // A cached copy of the release notes uri from the update server.
        public string ReleaseNotesUri { get; private set; }
        //
        // Summary:
        // A cached copy of the installer uri from the update server.
        public string InstallerUri { get; private set; }
        //
        // Summary:
        // A cached copy of the most recent version from the update server.
        public string AvailableVersion { get; private set; }
        //
        // Summary:
        // This returns true if the version given is equal to what is on the server.
        public bool IsLatestVersion { get { return GivenVersion == AvailableVersion; } }
        //
        // Summary:
        // The the version provided in the constructor for comparison to the server.
        public string GivenVersion { get; private set; }
        //
        // Summary:
        // The the product provided in the constructor for comparison to the server.
        public string ProductName { get; private set; }
        #endregion
    }

}
