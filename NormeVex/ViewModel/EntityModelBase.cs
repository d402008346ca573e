/*
 * Base for view models that pair an Entity Framework ObjectContext with one entity; DeleteObject
 * marks that entity for deletion in the context, which applies it when the context saves changes.
 */
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;

namespace NormeVex.ViewModel
{
    public abstract class EntityModelBase<U, V> : ModelBase
        where U : ObjectContext
        where V : EntityObject
    {
        protected EntityModelBase(U context, V data)
        {
            this.Context = context;
            this.BackingStore = data;
        }

        public void DeleteObject()
        {
            // Only an entity the context tracks and has not already marked is passed on, since
            // DeleteObject on a detached entity throws.
            if (this.BackingStore.EntityState != EntityState.Detached &&
                this.BackingStore.EntityState != EntityState.Deleted)
            {
                this.Context.DeleteObject(BackingStore);
            }
        }

        public U Context { get; protected set; }
        public V BackingStore { get; protected set; }
    }
}
