/*
 * Base for items that hold child containers and child items in observable collections. The refresh
 * methods do nothing and the add methods return null until a subclass overrides them.
 */
using System;
using System.Collections.ObjectModel;

namespace WelnoTix.Base
{
    public abstract class ContainerBase : Item, IContainer
    {
        #region Fields

        /// <summary>
        /// Both collections are created once per instance and the getters return that same object,
        /// so observers stay attached while subclasses add or remove entries.
        /// </summary>
        protected ObservableCollection<IContainer> lst_ChildContainers = new ObservableCollection<IContainer>();

        protected ObservableCollection<IItem> lst_Children = new ObservableCollection<IItem>();
        #endregion

        #region Interface Properties

        public virtual ObservableCollection<IContainer> ChildContainers
        {
            get { return lst_ChildContainers; }
        }

        public virtual ObservableCollection<IItem> Children
        {
            get { return lst_Children; }
        }
        #endregion

        #region Virtual Methods
        public virtual void RefreshChildContainers(bool bForce)
        {
        }

        public virtual void RefreshChildren(bool bForce)
        {
        }

        public virtual IPhoto AddPhoto(String fullPath, String name)
        {
            return null;
        }

        public virtual IContainer AddContainer(String name)
        {
            return null;
        }
        #endregion
    }
}
