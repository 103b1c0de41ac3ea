/*
 * Abstract base for items in a folder tree. Each item holds its info record and an optional parent
 * Folder, and derives its ID path, public URI path and thumbnail path by walking up the parents
 * and joining each level's part with "//". A node without a parent acts as the root and returns
 * its own part. Subclasses supply CommitChanges and Refresh.
 */
using System;
using System.Windows;
namespace WelnoTix.Base
{
    public abstract class ItemBase
    {
        protected 
            ItemInfoBase m_Info;
        #region Read Only Properties
        /// <summary>
        /// Recurses to the root: root ID "a", child "b" and grandchild "c" give "a//b//c".
        /// </summary>
        public string FullPath
        {
            get
            {
                if (m_Parent == null)
                {
                    //this a catalog
                    return m_Info.ID;
                }
                else
                    return m_Parent.FullPath + "//" + m_Info.ID;
            }
        }
        public string PublicFullPath
        {
            get
            {
                if (m_Parent == null)
                {
                    //this a catalog
                    return m_Info.PublicURIPart;
                }
                else
                    return this.m_Parent.PublicFullPath + "//" + m_Info.PublicURIPart;
            }
        }

        public string ThumbnailPath
        {
            get
            {
                if (m_Parent == null)
                {
                    //this a catalog
                    return m_Info.ThumbnailPathPart;
                }
                else
                    return m_Parent.ThumbnailPath
                        + "//"
                        + m_Info.ThumbnailPathPart;
            }
        }
        protected Folder m_Parent;
        #endregion

        public abstract void CommitChanges();
        public abstract void Refresh();

        public ItemBase(ItemInfoBase info, Folder parent)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            this.m_Parent = parent;
            m_Info = info;
        }
        /// <summary>
        /// Leaves the parent null, so the item is the root of its own paths.
        /// </summary>
        protected ItemBase(ItemInfoBase info)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            m_Info = info;
        }
    }
}
