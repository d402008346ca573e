using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace MineRia
{
    /// <summary>
    /// Common helpers for the product's applications.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Set by WPF programs so that shared code knows which UI framework hosts it.
        /// </summary>
        public static bool IsWpfApplication { get; set; }

        /// <summary>
        /// The folder shared by all users where the running program keeps its data.
        /// </summary>
        public static string BaseCommonAppPath()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), assembly.GetName().Name);
        }

        /// <summary>
        /// Opens the vendor's contact page in the default browser.
        /// </summary>
        public static void StartProcessContactUs()
        {
            Process.Start("http://www.vendor.example/contact");
        }
    }
}
