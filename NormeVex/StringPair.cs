/*
 * Holds a key and a value string and raises PropertyChanged with the property's name on every set,
 * including one that stores the same value. The public parameterless constructor lets
 * XmlSerializer create an instance before filling the public properties.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace NormeVex
{
    [Serializable]
    public class StringPair : INotifyPropertyChanged
    {
        [XmlIgnore]
        private String _Key;
        [XmlIgnore]
        private String _Value;

        public StringPair()
        {

        }
        public StringPair(String key, String value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key
        {
            get { return _Key; }
            set { _Key = value; NotifyPropertyChanged("Key"); }
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; NotifyPropertyChanged("Value"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread cannot leave a null to be invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
