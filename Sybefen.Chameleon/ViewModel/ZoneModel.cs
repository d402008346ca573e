/*
 * Describes a zone for data binding by name and supported templates, raising a change notification
 * through the base class on every assignment.
 */
using System.Collections.Generic;
using Sybefen.ProductSDK;

namespace Sybefen.Chameleon.ViewModel
{
    class ZoneModel : NormeVex.ViewModel.ModelBase
    {
        private string _Name;
        private List<Template> _SupportedTopics;

        /// <summary>
        /// The list starts empty rather than null, and only replacing it raises a notification.
        /// </summary>
        public ZoneModel()
        {
            SupportedTopics = new List<Template>();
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

        public List<Template> SupportedTopics
        {
            get { return _SupportedTopics; }
            set
            {
                _SupportedTopics = value;
                NotifyPropertyChanged("SupportedTopics");
            }
        }
    }
}
