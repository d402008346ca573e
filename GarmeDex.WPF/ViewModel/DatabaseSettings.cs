using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using NormeVex;
using NormeVex.Collections;
using NormeVex.Extensions;
using NormeVex.ViewModel;

namespace GarmeDex.WPF.ViewModel
{
    /// <summary>
    /// Serialized settings holding a server list and the name of the selected server. The selection
    /// is kept by name, not by index or reference.
    /// </summary>
    [Serializable]
    public class DatabaseSettings : Serializable, ISettings
    {
        public DatabaseSettings()
        {
        }

        public DatabaseSettings(DatabaseSettings original)
        {
            Apply(original);
        }

        /// <summary>
        /// source.Servers must not be null, because its Length is read.
        /// </summary>
        public void Apply(DatabaseSettings source)
        {
            CurrentServerName = source.CurrentServerName;
            Servers = source.Servers.CloneSubArray(0, source.Servers.Length);
        }

        public ServerSettings[] Servers { get; set; }
        public string CurrentServerName { get; set; }

        /// <summary>
        /// Returns null for a null or empty list. When no name matches (case-insensitive, current
        /// culture), it picks the first server and writes that name back, so later calls agree. A
        /// server with a null Name throws here.
        /// </summary>
        public ServerSettings GetCurrentServer()
        {
            if (Servers == null || Servers.Length == 0) return null;
            var cur = Servers.FirstOrDefault(
                x => x.Name.Equals(CurrentServerName, StringComparison.CurrentCultureIgnoreCase));
            if (cur != null) return cur;
            CurrentServerName = Servers[0].Name;
            return Servers[0];
        }

        public IList<object> RemoveBeforeSave()
        {
            return null;
        }

        public void ReturnAfterSave(IList<object> items)
        {
        }
    }

    public class DatabaseSettingsModel : ModelBase<DatabaseSettings>
    {
        public DatabaseSettingsModel(DatabaseSettings settings) : base(settings)
        {
            Init();
        }

        /// <summary>
        /// Copies through the DatabaseSettings copy constructor, so the copy gets its own server
        /// array.
        /// </summary>
        public DatabaseSettingsModel(DatabaseSettingsModel original) : base(new DatabaseSettings(original.BackingStore))
        {
            Init();
        }

        private static ServerSettings[] DefaultServerSettings()
        {
            return new[] { new ServerSettings { Name = "Default" } };
        }

        /// <summary>
        /// Guarantees at least one server and a current name before the models are built. A stored
        /// name that matches no server leaves CurrentServer null, and the setter then clears the
        /// name.
        /// </summary>
        private void Init()
        {
            if (BackingStore.Servers == null || BackingStore.Servers.Length == 0)
            {
                BackingStore.Servers = DefaultServerSettings();
                BackingStore.CurrentServerName = BackingStore.Servers[0].Name;
            }
            else if (string.IsNullOrEmpty(BackingStore.CurrentServerName))
            {
                BackingStore.CurrentServerName = BackingStore.Servers[0].Name;
            }
            Servers = new ObservableCollection<ServerSettingsModel>(BackingStore.Servers.Select(x => new ServerSettingsModel(x)));
            CurrentServer = Servers.FirstOrDefault(x => x.Name.Equals(BackingStore.CurrentServerName, StringComparison.CurrentCultureIgnoreCase));
        }

        public void Apply(DatabaseSettingsModel source)
        {
            // The source is flushed first, so its pending list edits and selection are what gets
            // copied. The models are then rebuilt, which drops any ServerSettingsModel references
            // taken from this object.
            source.UpdateBackingStore();
            BackingStore.Apply(source.BackingStore);
            Servers = new ObservableCollection<ServerSettingsModel>(BackingStore.Servers.Select(x => new ServerSettingsModel(x)));
            CurrentServer = Servers.FirstOrDefault(x => x.Name.Equals(BackingStore.CurrentServerName, StringComparison.CurrentCultureIgnoreCase));
        }

        public override void UpdateBackingStore()
        {
            // An empty list is never saved. It is replaced by a single "Default" server, which
            // becomes the current one.
            if (Servers == null || Servers.Count == 0)
            {
                BackingStore.Servers = DefaultServerSettings();
                BackingStore.CurrentServerName = BackingStore.Servers[0].Name;
                Servers = new ObservableCollection<ServerSettingsModel>(BackingStore.Servers.Select(x => new ServerSettingsModel(x)));
                CurrentServer = Servers[0];
            }
            else
            {
                // The array holds the models' own ServerSettings objects, not copies.
                BackingStore.Servers = Servers.Select(x => x.BackingStore).ToArray();
                BackingStore.CurrentServerName = CurrentServer?.Name;
            }
        }

        private ObservableCollection<ServerSettingsModel> _servers;

        public ObservableCollection<ServerSettingsModel> Servers
        {
            get { return _servers; }
            set
            {
                _servers = value;
                NotifyPropertyChanged("Servers");
            }
        }

        /// <summary>
        /// Selection is by name, so renaming the selected server must update the stored name.
        /// </summary>
        private void CurrentServerPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                BackingStore.CurrentServerName = _currentServer?.Name;
            }
        }

        private ServerSettingsModel _currentServer;
        public ServerSettingsModel CurrentServer
        {
            get { return _currentServer; }
            set
            {
                // The Name listener moves with the selection, so only the selected server's
                // renames update CurrentServerName. Setting null clears the name.
                if (_currentServer != null)
                {
                    _currentServer.PropertyChanged -= CurrentServerPropertyChangedHandler;
                }
                _currentServer = value;
                BackingStore.CurrentServerName = _currentServer?.Name;
                if (_currentServer != null)
                {
                    _currentServer.PropertyChanged += CurrentServerPropertyChangedHandler;
                }
                NotifyPropertyChanged("CurrentServer");
            }
        }
    }

    /// <summary>
    /// The password is kept only as encrypted bytes in SecurePassword. Password is XmlIgnore, so
    /// only those bytes are written to XML.
    /// </summary>
    [Serializable]
    public class ServerSettings : Serializable, ISettings, ICloneable
    {
        private static readonly byte[] Key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] Vector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly Encryption Crypto = new Encryption(Key, Vector);
        public string Name { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        public byte[] SecurePassword { get; set; }
        public string Url { get; set; }
        public int Timeout { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string Password
        {
            get
            {
                // Returns an empty string when nothing is stored, but null when the stored bytes
                // fail to decrypt.
                if (SecurePassword == null) return string.Empty;
                var decrypted = Crypto.Decrypt(SecurePassword, true);
                return decrypted != null ? Encoding.Unicode.GetString(decrypted) : null;
            }
            // Null or empty clears SecurePassword, so it reads back as an empty string. UTF-16
            // (Encoding.Unicode) must match the getter.
            set { SecurePassword = string.IsNullOrEmpty(value) ? null : Crypto.Encrypt(Encoding.Unicode.GetBytes(value)); }
        }

        public object Clone()
        {
            var copy = (ServerSettings)MemberwiseClone();
            // MemberwiseClone would share the array, so it is copied, leaving the clone with no
            // array in common with this object.
            copy.SecurePassword = (byte[])SecurePassword?.Clone();
            return copy;
        }

        public IList<object> RemoveBeforeSave()
        {
            return null;
        }

        public void ReturnAfterSave(IList<object> items)
        {
        }
    }

    public class ServerSettingsModel : ModelBase<ServerSettings>
    {
        public ServerSettingsModel(ServerSettings data) : base(data)
        {
            // A Timeout of zero or less becomes 15, written into the wrapped ServerSettings
            // itself.
            if (Timeout <= 0) Timeout = 15;
        }

        public string Name
        {
            get { return BackingStore.Name; }
            set
            {
                BackingStore.Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Server
        {
            get { return BackingStore.Server; }
            set
            {
                BackingStore.Server = value;
                NotifyPropertyChanged("Server");
            }
        }

        public int Port
        {
            get { return BackingStore.Port; }
            set
            {
                BackingStore.Port = value;
                NotifyPropertyChanged("Port");
            }
        }

        public string Database
        {
            get { return BackingStore.Database; }
            set
            {
                BackingStore.Database = value;
                NotifyPropertyChanged("Database");
            }
        }

        public string User
        {
            get { return BackingStore.User; }
            set
            {
                BackingStore.User = value;
                NotifyPropertyChanged("User");
            }
        }

        public string Password
        {
            get { return BackingStore.Password; }
            set
            {
                BackingStore.Password = value;
                NotifyPropertyChanged("Password");
            }
        }

        public int Timeout
        {
            get { return BackingStore.Timeout; }
            set
            {
                BackingStore.Timeout = value;
                NotifyPropertyChanged("Timeout");
            }
        }
    }
}
