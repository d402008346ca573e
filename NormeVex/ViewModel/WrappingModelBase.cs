/*
 * Base view model holding a reference-type object to wrap; the parameterless constructor leaves
 * BackingStore null, and it is hidden from XML serialization and property grids.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace NormeVex.ViewModel
{
    public abstract class WrappingModelBase<T> : ModelBase where T : class
    {
        protected WrappingModelBase()
        {

        }

        protected WrappingModelBase(T data)
        {
            this.BackingStore = data;
        }

        [XmlIgnore, Browsable(false)]
        public T BackingStore { get; protected set; }
    }
}
