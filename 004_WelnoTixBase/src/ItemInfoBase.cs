/*
 * Plain data holders for grouped items. A shared abstract base stores an id, a public URI part, a
 * thumbnail path and two timestamps. Album, playlist and contact group classes each add a name, a
 * description, a creation date and a string array of members, and each returns the stored id
 * through the abstract ID property.
 */
namespace WelnoTix.Base
{
    using System;
    using Diag = System.Diagnostics.Debug;

    public abstract class ItemInfoBase
    {
        /// <summary>
        /// Puts id in the protected s_ID field, which every subclass's ID getter returns unchanged;
        /// nothing is checked, so a null id stays null.
        /// </summary>
        public ItemInfoBase(string id, string pubUriPart)
        {
            this.s_ID = id;
            this.PublicURIPart = pubUriPart;
        }

        public string ThumbnailPathPart { get; set; }
        /// <summary>
        /// Nothing here sets these two timestamps, so they start as DateTime.MinValue until a
        /// caller assigns them.
        /// </summary>
        public DateTime SourceItemModifiedTime;
        public DateTime InfoSyncTime;

        protected string s_ID;
        /// <summary>
        /// PublicURIPart can be set only by this constructor; subclasses pass it straight through.
        /// </summary>
        public readonly string PublicURIPart;

        public abstract string ID { get; }
    }

    public class AlbumInfo : ItemInfoBase
    {

        public GroupingClassFields DirtyFields;
        public GroupingClassFields SupportedFields;
        public bool IsCrossServiceAlbum = false;
        
        public string Name;
        public string Description;
        public DateTime CreationDate;
        public string[] PhotoList;

        public AlbumInfo(string id, string pubUriPart) : base(id, pubUriPart)
        {
        }
     
        public override string ID
        {
            get { return s_ID; }
        }
    }

    public class PlayListInfo : ItemInfoBase
    {
        public bool IsCrossServicePlayList = false;

        public string Name;
        public string Description;
        public DateTime CreationDate;
        public string[] VideoList;

        public PlayListInfo(string id, string pubUriPart) : base(id, pubUriPart)
        {
        }

        public override string ID
        {
            get { return s_ID; }
        }
    }

    public class ContactGroupInfo : ItemInfoBase
    {
        public GroupingClassFields DirtyFields;
        public GroupingClassFields SupportedFields;
        public string Name;
        public string Description;
        public DateTime CreationDate;
        public string[] ContactList;

        public ContactGroupInfo(string id, string pubUriPart) : base(id, pubUriPart)
        {
        }

        public override string ID
        {
            get { return s_ID; }
        }
    }
}
