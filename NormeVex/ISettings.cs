using System.Collections.Generic;

namespace NormeVex {

    /// <summary>
    /// View Model setting interface to be shared by the Application ViewModel and Server ViewModel
    /// </summary>
    public interface ISettings {

        /// <summary>
        /// Removes any unsavable bizobjects from collection and saves on return list
        /// </summary>
        IList<object> RemoveBeforeSave();

        /// <summary>
        /// Reattaches any removed bizobjects into collection
        /// </summary>
        /// <param name="items">Previously removed BizObjects</param>
        void ReturnAfterSave(IList<object> items);

    }

}
