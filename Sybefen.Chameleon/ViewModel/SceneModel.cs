/*
 * Describes one scene for data binding: its name, short name, layer, master, zone, supported
 * templates and selectable states. Each setter stores the value and raises a change notification
 * through the base class so that bound views refresh. Master is the only property that skips the
 * notification when the new value equals the old one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sybefen.ProductSDK;

namespace Sybefen.Chameleon.ViewModel
{
    class SceneModel : NormeVex.ViewModel.ModelBase
    {
        private string _Name;
        private List<Template> _SupportedTopics;
        private int _Layer;
        private string _ShortName;
        private string _Master;
        private string _Zone;
        private ObservableCollection<string> _States;

        /// <summary>
        /// Both collections are created here so callers and bindings never start from null, and
        /// States begins with "Online" and "Offline".
        /// </summary>
        public SceneModel()
        {
            SupportedTopics = new List<Template>();
            States = new ObservableCollection<string>(new string[] { "Online", "Offline" });
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Replacing the list raises a notification, but adding to or removing from the existing
        /// list does not, because List&lt;T&gt; raises no change events.
        /// </summary>
        public List<Template> SupportedTopics
        {
            get { return _SupportedTopics; }
            set
            {
                _SupportedTopics = value;
                NotifyPropertyChanged("SupportedTopics");
            }
        }

        public int Layer
        {
            get { return _Layer; }
            set
            {
                _Layer = value;
                NotifyPropertyChanged("Layer");
            }
        }

        public string ShortName
        {
            get { return _ShortName; }
            set
            {
                _ShortName = value;
                NotifyPropertyChanged("ShortName");
            }
        }

        public string Master
        {
            get { return _Master; }
            set
            {
                // String != compares by value, so assigning "A" over "A" raises no notification.
                if (_Master != value)
                {
                    _Master = value;
                    NotifyPropertyChanged("Master");
                }
            }
        }

        public string Zone
        {
            get { return _Zone; }
            set
            {
                _Zone = value;
                NotifyPropertyChanged("Zone");
            }
        }

        public ObservableCollection<string> States
        {
            get { return _States; }
            set
            {
                _States = value;
                NotifyPropertyChanged("States");
            }
        }
    }
}
