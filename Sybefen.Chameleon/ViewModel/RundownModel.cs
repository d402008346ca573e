/*
 * Holds a rundown name for data binding, raising a "Name" change notification on every assignment,
 * even unchanged ones.
 */
using Sybefen.ProductSDK;

namespace Sybefen.Chameleon.ViewModel
{
    class RundownModel : NormeVex.ViewModel.ModelBase
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }       
    }
}
