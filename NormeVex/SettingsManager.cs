using System;
using System.IO;
using System.Reflection;
using MineRia;

namespace NormeVex
{
    /// <summary>
    /// Loads and saves a program's settings as XML in the user's application data folder.
    /// </summary>
    public static class SettingsManager<T> where T : class, ISettings
    {
        /// <summary>
        /// The settings file: the program's folder under the user's application data, named after T.
        /// </summary>
        public static string FileName
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    assembly.GetName().Name, typeof(T).Name + ".xml");
            }
        }

        /// <summary>
        /// Gives the saved settings, or null when none are saved or they can't be read.
        /// </summary>
        public static T LoadSettings(bool logErrors)
        {
            if (!File.Exists(FileName))
                return null;
            try
            {
                return XmlHelper.Deserialize<T>(FileName);
            }
            catch (Exception ex)
            {
                if (logErrors)
                    ErrorLog.Log("SettingsManager.LoadSettings", ex);
                return null;
            }
        }

        public static bool SaveSettings(T settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            var removed = settings.RemoveBeforeSave();
            try
            {
                return XmlHelper.Serialize(settings, FileName, true);
            }
            finally
            {
                settings.ReturnAfterSave(removed);
            }
        }
    }
}
