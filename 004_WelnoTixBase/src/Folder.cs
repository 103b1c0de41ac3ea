/*
 * Represents a folder node in the item tree. It carries a ContainerInfo and two observable
 * collections, one of media items and one of child folders, which callers fill and watch for
 * changes. Its path properties come from ItemBase, which walks the parent chain set at
 * construction. Property change notifications go through OnPropertyChanged, which keeps handler
 * exceptions from reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WelnoTix.Base
{
    #region Folder
    public class Folder : ItemBase, 
        IList<MediaItemBase>, 
        INotifyPropertyChanged, 
        INotifyCollectionChanged
    {
        #region ContainerInfo Info
        /// <summary>
        /// Casts the stored info back; both constructors only accept ContainerInfo, so this is
        /// non-null unless a subclass replaces m_Info.
        /// </summary>
        public ContainerInfo Info
        {
            get
            {
                return m_Info as ContainerInfo;
            }
        }
        #endregion

        #region Read Write Props
        /// <summary>
        /// Collection of all Photos
        /// </summary>
        public ObservableCollection<MediaItemBase> MediaItems
        {
            get
            {
                return lst_MediaItems;
            }
        }
        /// <summary>
        /// Collection of All Sub(Child) Collections
        /// </summary>
        public ObservableCollection<Folder> ChildContainers
        {
            get
            {
                return lst_ChildContainers;
            }
        }
        /// <summary>
        /// Created with the object and exposed directly, so callers add and remove items on the
        /// live collection and its own change events fire.
        /// </summary>
        protected ObservableCollection<MediaItemBase> lst_MediaItems = new ObservableCollection<MediaItemBase>();
        /// <summary>
        /// Adding a Folder here does not set its parent; a folder's parent, and so its paths, comes
        /// from its constructor.
        /// </summary>
        protected ObservableCollection<Folder> lst_ChildContainers = new ObservableCollection<Folder>();
        #endregion

        /// <summary>
        /// Use for nested folders: the parent given here is what FullPath, PublicFullPath and
        /// ThumbnailPath build on.
        /// </summary>
        public Folder(ContainerInfo info, Folder parent)
            : base(info, parent)
        {
        }
        /// <summary>
        /// For subclasses creating a root folder, whose paths are just its own info parts.
        /// </summary>
        protected Folder(ContainerInfo info)
            : base(info)
        {
        }
        #region IPhotoCollection Members

        public override void CommitChanges()
        {
            throw new NotImplementedException();
        }

        public override void Refresh()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region INotifyCollectionChanged Members
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Builds the event args and invokes the subscribers in order; if one throws, the exception
        /// is caught and dropped, so the handlers after it in the list do not run but the caller
        /// carries on.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propName);
                try
                {
                    this.PropertyChanged(this, e);
                }
                catch
                {
                    //eat it
                }
            }

        }
        #endregion

        #region IList<IPhotoBase> Members

        public int IndexOf(MediaItemBase item)
        {
            throw new NotImplementedException();
        }

        public void Insert(int index, MediaItemBase item)
        {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        public MediaItemBase this[int index]
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region ICollection<IPhotoBase> Members

        public void Add(MediaItemBase item)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public bool Contains(MediaItemBase item)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(MediaItemBase[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public int Count
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsReadOnly
        {
            get { throw new NotImplementedException(); }
        }

        public bool Remove(MediaItemBase item)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable<IPhotoBase> Members

        public IEnumerator<MediaItemBase> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
    #endregion
}
