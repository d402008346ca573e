/*
 * These are the settings types for a list of named servers, plus view models that wrap them for
 * binding. FlowSettings stores the server array and the selected name. FlowSettingsModel builds
 * one FlowServerSettingsModel per stored server and keeps BackingStore.CurrentServerName in step
 * with CurrentFlowServer. UpdateBackingStore must run before the stored data reflects edits to the
 * Servers collection. FlowServerSettings keeps the password only as encrypted bytes, and its
 * Password property encrypts or decrypts on every access.
 */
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
    [Serializable]
    public class FlowSettings : Serializable, ISettings
    {
        public FlowSettings()
        {
        }

        public FlowSettings(FlowSettings original)
        {
            Apply(original);
        }

        /// <summary>
        /// The server array is rebuilt with CloneSubArray over the source's full length, and the
        /// selected name is taken as is.
        /// </summary>
        public void Apply(FlowSettings source)
        {
            CurrentServerName = source.CurrentServerName;
            FlowServers = source.FlowServers.CloneSubArray(0, source.FlowServers.Length);
        }


        public FlowServerSettings[] FlowServers { get; set; }
        public string CurrentServerName { get; set; }

        /// <summary>
        /// Names match case-insensitively under the current culture. When no server matches, the
        /// first one is chosen and CurrentServerName is rewritten, so a stale name gets corrected.
        /// Example: "B" finds a server named "b"; "zzz" with [A, B] returns A and stores "A".
        /// </summary>
        public FlowServerSettings GetCurrentServer()
        {
            if (FlowServers == null || FlowServers.Length == 0) return null;
            var cur = FlowServers.FirstOrDefault(
                x => x.Name.Equals(CurrentServerName, StringComparison.CurrentCultureIgnoreCase));
            if (cur != null) return cur;
            CurrentServerName = FlowServers[0].Name;
            return FlowServers[0];
        }

        /// <summary>
        /// No items are set aside before saving, and ReturnAfterSave accordingly does nothing with
        /// its argument.
        /// </summary>
        public IList<object> RemoveBeforeSave()
        {
            return null;
        }

        public void ReturnAfterSave(IList<object> items)
        {
            
       }
    }

    public class FlowSettingsModel : ModelBase<FlowSettings>
    {
        public FlowSettingsModel() : base(new FlowSettings())
        {
            BackingStore = new FlowSettings();
            Init();
        }

        public FlowSettingsModel(FlowSettings settings) : base(settings)
        {
            Init();
        }

        public FlowSettingsModel(FlowSettingsModel original) : base(new FlowSettings(original.BackingStore))
        {
            Init();
        }

        private static FlowServerSettings[] DefaultServerSettings()
        {
            return new[]{ new FlowServerSettings{Name = "Default"} };
        }

        /// <summary>
        /// An empty or null array is replaced by one "Default" server, and a blank selected name
        /// falls back to the first server. Unlike GetCurrentServer, an unmatched name leaves
        /// CurrentFlowServer null rather than picking the first server.
        /// </summary>
        private void Init()
        {
            if (BackingStore.FlowServers == null || BackingStore.FlowServers.Length == 0)
            {
                BackingStore.FlowServers = DefaultServerSettings();
                BackingStore.CurrentServerName = BackingStore.FlowServers[0].Name;
            }
            else if (string.IsNullOrEmpty(BackingStore.CurrentServerName))
            {
                  BackingStore.CurrentServerName = BackingStore.FlowServers[0].Name;
            }
            Servers = new ObservableCollection<FlowServerSettingsModel>(BackingStore.FlowServers.Select(x => new FlowServerSettingsModel(x)));
            CurrentFlowServer = Servers.FirstOrDefault(x => x.Name.Equals(BackingStore.CurrentServerName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Flushing the source first pulls its Servers edits into its BackingStore before they are
        /// copied. Assigning new wrappers through the CurrentFlowServer setter detaches the handler
        /// from the previous selection.
        /// </summary>
        public void Apply(FlowSettingsModel source)
        {
            source.UpdateBackingStore();
            BackingStore.Apply(source.BackingStore);
            Servers = new ObservableCollection<FlowServerSettingsModel>(BackingStore.FlowServers.Select(x => new FlowServerSettingsModel(x)));
            CurrentFlowServer = Servers.FirstOrDefault(x => x.Name.Equals(BackingStore.CurrentServerName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// With servers present, the stored array takes the wrappers' own BackingStore objects, so
        /// field edits made through the wrappers already live there. Only the array and the
        /// selected name need rebuilding. An emptied list is restored to the single default server.
        /// </summary>
        public override void UpdateBackingStore()
        {
            if (Servers == null || Servers.Count == 0)
            {
                BackingStore.FlowServers = DefaultServerSettings();
                BackingStore.CurrentServerName = BackingStore.FlowServers[0].Name;
                Servers = new ObservableCollection<FlowServerSettingsModel>(BackingStore.FlowServers.Select(x => new FlowServerSettingsModel(x)));
                CurrentFlowServer = Servers.FirstOrDefault(x => x.Name.Equals(BackingStore.CurrentServerName, StringComparison.CurrentCultureIgnoreCase));
            }
            else
            {
                BackingStore.FlowServers = Servers.Select(x => x.BackingStore).ToArray();
                BackingStore.CurrentServerName = CurrentFlowServer?.Name;
            }
        }

        #region Bindable Properies
        private ObservableCollection<FlowServerSettingsModel> _servers;

        public ObservableCollection<FlowServerSettingsModel> Servers
        {
            get { return _servers; }
            set
            {
                _servers = value;
                NotifyPropertyChanged("Servers");
            }
        }

        /// <summary>
        /// A rename of the selected server must also update CurrentServerName, or a later lookup by
        /// name would miss it. Every property change is forwarded as CurrentServerChanged.
        /// </summary>
        private void CurrentFlowServerPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
             if (e.PropertyName == "Name")
            {
                BackingStore.CurrentServerName = _currentFlowServer?.Name;
            }
            NotifyCurrentServerChanged();
        }

        private FlowServerSettingsModel _currentFlowServer;
        public FlowServerSettingsModel CurrentFlowServer
        {
            get { return _currentFlowServer; }
            // Detaching from the old server before swapping stops edits on a deselected server
            // from raising CurrentServerChanged. Null is allowed and clears the stored name.
            set
            {
                if (_currentFlowServer != null)
                {
                    _currentFlowServer.PropertyChanged -= CurrentFlowServerPropertyChangedHandler;
                }
                _currentFlowServer = value;   
                BackingStore.CurrentServerName = _currentFlowServer?.Name;
                if (_currentFlowServer != null)
                {
                    _currentFlowServer.PropertyChanged += CurrentFlowServerPropertyChangedHandler;
                }
                NotifyPropertyChanged("CurrentFlowServer");
                NotifyCurrentServerChanged();
            }
        }

        #endregion
        #region events

        public event EventHandler CurrentServerChanged;

        private void NotifyCurrentServerChanged()
        {
            CurrentServerChanged?.Invoke(this, new EventArgs());
        }

        #endregion
    }

  
    [Serializable]
    public class FlowServerSettings : Serializable, ISettings, ICloneable
    {
        private static readonly byte[] Key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] Vector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// A single static Encryption instance, built from Key and Vector, serves the Password
        /// getter and setter of every instance.
        /// </summary>
        private static readonly Encryption Crypto = new Encryption(Key, Vector);
        public string Name { get; set; }
        public string Url { get; set; }

        public string User { get; set; }
        public byte[] SecurePassword { get; set; }
        public int Timeout { get; set; }

        /// <summary>
        /// XmlIgnore keeps the plain text out of XML serialization, so only SecurePassword is
        /// written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Password
        {
            // Null bytes give an empty string. A null result from Decrypt gives null rather than
            // an empty string.
            get
            {
                if (SecurePassword == null) return string.Empty;
                var decrypted = Crypto.Decrypt(SecurePassword, true);
                return decrypted!=null?Encoding.Unicode.GetString(decrypted):null;
            }
            // Text is encoded as UTF-16 (Encoding.Unicode) before encryption, and null or empty
            // text stores null bytes.
            set { SecurePassword = string.IsNullOrEmpty(value) ? null : Crypto.Encrypt(Encoding.Unicode.GetBytes(value)); }
        }

        public object Clone()
        {
            // MemberwiseClone shares the array reference, so SecurePassword is cloned to keep the
            // copy's bytes independent; the string fields are immutable and can be shared.
            var copy = (FlowServerSettings)MemberwiseClone();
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

    public class FlowServerSettingsModel : ModelBase<FlowServerSettings>
    {

        public FlowServerSettingsModel() : this(new FlowServerSettings())
        {
        }

        public FlowServerSettingsModel(FlowServerSettings data) : base(data)
        {
            // A missing or non-positive stored timeout becomes 15. For example, a deserialized 0
            // is written back to BackingStore as 15.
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

        /// <summary>
        /// FlowUrl maps to BackingStore.Url, and the notification uses the wrapper's property name,
        /// FlowUrl.
        /// </summary>
        public string FlowUrl
        {
            get { return BackingStore.Url; }
            set
            {
                BackingStore.Url = value;
                NotifyPropertyChanged("FlowUrl");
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

        /// <summary>
        /// Each read decrypts and each write re-encrypts through FlowServerSettings.Password.
        /// </summary>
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
