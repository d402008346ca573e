using System;

namespace ReaderUtils.FlowRemotePreferences {
    /// <summary>
    /// Remote Preference Item
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "RemotePreferenceItem", Namespace = "http://schemas.datacontract.org/2004/07/Flow.FlowCode.Preferences")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(RemotePreferenceItem[]))]
    [Serializable]
    public class RemotePreferenceItem : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyGroupNameField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyNameField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private object KeyValueField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string KeyGroupName {
            get {
                return this.KeyGroupNameField;
            }
            set {
                if ((object.ReferenceEquals(this.KeyGroupNameField, value) != true)) {
                    this.KeyGroupNameField = value;
                    this.RaisePropertyChanged("KeyGroupName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string KeyName {
            get {
                return this.KeyNameField;
            }
            set {
                if ((object.ReferenceEquals(this.KeyNameField, value) != true)) {
                    this.KeyNameField = value;
                    this.RaisePropertyChanged("KeyName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public object KeyValue {
            get {
                return this.KeyValueField;
            }
            set {
                if ((object.ReferenceEquals(this.KeyValueField, value) != true)) {
                    this.KeyValueField = value;
                    this.RaisePropertyChanged("KeyValue");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }



    /// <summary>
    /// Interface for the Remote Preferences.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName = "FlowRemotePreferences.IRemotePreferences")]
    public interface IRemotePreferences {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemotePreferences/GetPreferenceKeys", 
                                                        ReplyAction="http://tempuri.org/IRemotePreferences/GetPreferenceKeysResponse")]
        RemotePreferenceItem[] GetPreferenceKeys();
    }

    /// <summary>
    ///     The Remote Preferences client object.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RemotePreferencesClient : System.ServiceModel.ClientBase<IRemotePreferences>, IRemotePreferences {
        public RemotePreferencesClient() {
        }
        
        public RemotePreferencesClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RemotePreferencesClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RemotePreferencesClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RemotePreferencesClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public RemotePreferenceItem[] GetPreferenceKeys() {
            return base.Channel.GetPreferenceKeys();
        }
    }
}
