using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ReaderUtils
{
    public static class ReaderHelper
    {
        /// <summary>
        /// Returns the first IPv4 address of this host, in DNS order. An IPv6-only host gets an
        /// empty string.
        /// </summary>
        public static String GetMyIPaddress()
        {
            //Get host Name
            string hostName = Dns.GetHostName();
            //Get Host Entry
            IPHostEntry hostEntry = Dns.GetHostEntry(hostName);

            //Loop through the address list
            foreach (var adress in hostEntry.AddressList)
            {
                //Check for internetwork address
                if (adress.AddressFamily == AddressFamily.InterNetwork)
                {
                    //Return the internetwork address
                    return adress.ToString();
                }
            }

            // An empty string means no IPv4 address was found.
            return string.Empty;
        }

        /// <summary>
        ///     Gets the application GUid.
        /// </summary>
        /// <value>
        ///     The application GUid.
        /// </value>
        public static string AppGuid
        {
            get
            {
                // GetEntryAssembly can be null when called from unmanaged hosts, and then this
                // throws. Every property in this class depends on it.
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false);

                if (attributes.Length == 0)
                {
                    // With no Guid attribute the result is an empty string. SourceTracking then
                    // looks up rows under an empty app_guid.
                    return String.Empty;
                }

                // The value is upper-cased so that the same assembly always gives the same key,
                // whatever case the attribute was written in.
                return ((GuidAttribute)attributes[0]).Value.ToUpper();
            }
        }

        /// <summary>
        /// Gets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        public static string AppVersion { get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Gets the name of the application assembly.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        public static string AppName
        {
            get
            {
                string result = string.Empty;
                // Only the first attribute is read. With none, the result is an empty string.
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length != 0)
                    result = ((AssemblyProductAttribute)attributes[0]).Product;

                return result;
            }
        }

        /// <summary>
        /// Gets the application assembly description.
        /// </summary>
        /// <value>
        /// The application assembly description.
        /// </value>
        public static string AppDescription
        {
            get
            {
                string result = string.Empty;
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length != 0)
                    result = ((AssemblyDescriptionAttribute)attributes[0]).Description;

                return result;
            }
        }


        /// <summary>
        /// Gets the name of the company.
        /// </summary>
        /// <value>
        /// The name of the company.
        /// </value>
        public static string CompanyName
        {
            get
            {
                string result = string.Empty;
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length != 0)
                    result = ((AssemblyCompanyAttribute)attributes[0]).Company;

                return result;
            }
        }


    }
}
