/*
 * Wraps a PhotoInfo record as an item in a folder and tracks edits to it. Each property setter
 * writes the value into Info and ORs the matching PhotoFields flag into Info.DirtyFields; nothing
 * in this class clears those flags. People, authors and keywords also live in three observable
 * string lists. Refresh reloads these lists from Info, and CommitChanges writes them back as
 * arrays through the People, Authors and Keywords setters after dropping numeric index prefixes.
 * The constructor runs Refresh, so the lists match Info from the start.
 */
using System;
using System.Collections.ObjectModel;



namespace WelnoTix.Base
{
    public class Photo : MediaItemBase
    {
        #region PhotoInfo Info
        /// <summary>
        /// Casts m_Info back; the constructor only takes PhotoInfo, so every property below reads
        /// and writes that same record.
        /// </summary>
        public PhotoInfo Info
        {
            get
            {
                return m_Info as PhotoInfo;
            }
        }
        #endregion

        #region Current Updated Data Fields
        /// <summary>
        /// Read-only view of Info.DirtyFields; the setters below only add flags and this class
        /// never removes any.
        /// </summary>
        public PhotoFields 
            DirtyFields
        {
            get
            {
                return Info.DirtyFields;
            }
        }
        /// <summary>
        /// Passed through from Info unchanged; this class only exposes it.
        /// </summary>
        public PhotoFields 
            SupportedFields
        {
            get
            {
                return Info.SupportedFields;
            }
        }
        /// <summary>
        /// Working copies for editing and binding; field initializers run before the base
        /// constructor, so these already exist when the constructor calls Refresh.
        /// </summary>
        protected ObservableCollection<string>
            m_People = new ObservableCollection<string>()
            , m_Authors = new ObservableCollection<string>()
            , m_Keywords = new ObservableCollection<string>();
        #endregion

        /// <summary>
        /// Refresh fills the lists here, so a new Photo's lists hold whatever names and keywords
        /// Info already has.
        /// </summary>
        public Photo(PhotoInfo info, Folder parent)
            :base(info,parent)
        {
            this.Refresh();
        }
        public void AddCommentToPhoto(string contactID, string commentText)
        {
            CommentInfo commentData = new CommentInfo();
            commentData.CommentingContactID = contactID;
            commentData.CommentText = commentText;
        }
        /// <summary>
        /// Copies each list into a fresh array in list order and stores it through its setter, so
        /// each non-null list is flagged dirty on every commit even if nothing changed. With
        /// PhotoPeople holding "1.Anna" and "Ben", People becomes ["Anna", "Ben"]. Other fields are
        /// left as their setters wrote them.
        /// </summary>
        public override void CommitChanges()
        {
            if (this.PhotoPeople != null)
            {
                // Sized to the list's count, so an empty list stores an empty array rather than
                // null.
                string[] newlst = new string[this.PhotoPeople.Count];

                //build the photo space list
                string temp = "";
                int i = 0;
                foreach (string s in this.PhotoPeople)
                {
                    // Drops a leading number and '.', e.g. "12.Anna" becomes "Anna"; any other
                    // entry, such as "J. Smith", is kept whole.
                    temp = StripIndexPrefix(s);
                    newlst[i] = temp;
                    i++;
                }
                // Assigning through the property rather than to Info directly is what sets the
                // People dirty flag.
                this.People = newlst;
            }

            if (this.PhotoAuthors != null)
            {
                string[] newlst = new string[this.PhotoAuthors.Count];

                //build the photo space list
                string temp = "";
                int i = 0;
                foreach (string s in this.PhotoAuthors)
                {
                    // Same rule as for people: a leading number and '.' is dropped, otherwise
                    // the whole entry is kept.
                    temp = StripIndexPrefix(s);
                    newlst[i] = temp;
                    i++;
                }
                // Same step for authors; the Authors setter adds PhotoFields.Authors.
                this.Authors = newlst;
            }

            if (this.PhotoKeywords != null)
            {
                string[] newlst = new string[this.PhotoKeywords.Count];

                //build the photo space list
                string temp = "";
                int i = 0;
                foreach (string s in this.PhotoKeywords)
                {
                    // A keyword such as "7.beach" is stored as "beach", while "beach.sand" is kept
                    // whole because "beach" is not all digits.
                    temp = StripIndexPrefix(s);
                    newlst[i] = temp;
                    i++;
                }
                this.Keywords = newlst;
            }
        }
        /// <summary>
        /// Returns the text after the first '.' only when that dot is past index 0 and every
        /// character before it is a digit; otherwise returns s unchanged. "3." gives an empty
        /// string, ".5" stays ".5", and a null entry throws NullReferenceException at IndexOf.
        /// char.IsDigit also accepts non-ASCII decimal digits.
        /// </summary>
        private static string StripIndexPrefix(string s)
        {
            int dot = s.IndexOf('.');
            // -1 means there is no dot, and 0 means nothing comes before it, so there is no number
            // to drop.
            if (dot <= 0)
                return s;
            for (int j = 0; j < dot; j++)
            {
                if (!char.IsDigit(s[j]))
                    return s;
            }
            // Only the first dot counts: "1.2.x" gives "2.x".
            return s.Substring(dot + 1);
        }
        /// <summary>
        /// Clears the editable lists and reloads them from the info.
        /// </summary>
        public override void Refresh()
        {
            // Repeated calls therefore replace rather than append; Clear raises a Reset and each
            // Add raises an Add notification on the collections.
            m_People.Clear();
            m_Authors.Clear();
            m_Keywords.Clear();
            // A null array leaves the matching list empty; entries are copied in order and
            // unmodified, so any numeric prefixes stay until CommitChanges.
            if (Info.People != null)
            {
                foreach (string name in Info.People)
                {
                    m_People.Add(name);
                }
            }
            if (Info.Authors != null)
            {
                foreach (string name in Info.Authors)
                {
                    m_Authors.Add(name);
                }
            }
            if (Info.Keywords != null)
            {
                foreach (string tag in Info.Keywords)
                {
                    m_Keywords.Add(tag);
                }
            }

        }
        #region IPhotoPublicData Members
#region Public Data collections

        /// <summary>
        /// The live list, not a copy: edits here reach Info only when CommitChanges runs, and
        /// setting People directly does not change this list until Refresh.
        /// </summary>
        public ObservableCollection<string> PhotoPeople
        {
            get { return m_People; }
        }

        /// <summary>
        /// Holds the editable authors; Refresh reloads it from Info.Authors and discards any list
        /// edits not yet committed.
        /// </summary>
        public ObservableCollection<string> PhotoAuthors
        {
            get { return m_Authors; }
        }

        /// <summary>
        /// CommitChanges writes this list to Keywords after prefix stripping.
        /// </summary>
        public ObservableCollection<string> PhotoKeywords
        {
            get { return m_Keywords; }
        }
#endregion

#region Public Data properties

        /// <summary>
        /// Each setter stores the value in Info and ORs its flag into Info.DirtyFields, even when
        /// the value equals the old one; getters read Info directly.
        /// </summary>
        public int Size
        {
            get { return Info.Size; }
            set
            {
                Info.Size = value;
                Info.DirtyFields |= PhotoFields.Size;
            }
        }

        public Guid Guid
        {
            get { return Info.Guid; }
            set
            {
                Info.Guid = value;
                Info.DirtyFields |= PhotoFields.Guid;
            }
        }

        public int Version
        {
            get { return Info.Version; }
            set
            {
                Info.Version = value;
                Info.DirtyFields |= PhotoFields.Version;
            }
        }

        public int LastDerivativeVer
        {
            get { return Info.LastDerivativeVer; }
            set
            {
                Info.LastDerivativeVer = value;
                // The flag set here is named LastDerivedVer, not after the property.
                Info.DirtyFields |= PhotoFields.LastDerivedVer;
            }
        }

        public string Occasion
        {
            get { return Info.Occasion; }
            set
            {
                Info.Occasion = value;
                Info.DirtyFields |= PhotoFields.Occasion;
            }
        }

        /// <summary>
        /// No range check: any int, such as -1 or 10, is stored and flagged.
        /// </summary>
        public int StarRating
        {
            get { return Info.StarRating; }
            set
            {
                Info.StarRating = value;
                Info.DirtyFields |= PhotoFields.StarRating;
            }
        }

        public string AppName
        {
            get { return Info.AppName; }
            set
            {
                Info.AppName = value;
                Info.DirtyFields |= PhotoFields.AppName;
            }
        }

        /// <summary>
        /// Setting Authors leaves PhotoAuthors unchanged, and the next CommitChanges replaces this
        /// value with that list's contents.
        /// </summary>
        public string[] Authors
        {
            get { return Info.Authors; }
            set
            {
                Info.Authors = value;
                Info.DirtyFields |= PhotoFields.Authors;
            }
        }

        /// <summary>
        /// Marks PhotoFields.CameraManufacturer.
        /// </summary>
        public string CameraManuf
        {
            get { return Info.CameraManuf; }
            set
            {
                Info.CameraManuf = value;
                Info.DirtyFields |= PhotoFields.CameraManufacturer;
            }
        }

        public string CameraModel
        {
            get { return Info.CameraModel; }
            set
            {
                Info.CameraModel = value;
                Info.DirtyFields |= PhotoFields.CameraModel;
            }
        }

        public string Comment
        {
            get { return Info.Comment; }
            set
            {
                Info.Comment = value;
                Info.DirtyFields |= PhotoFields.Comment;
            }
        }

        public string Copyright
        {
            get { return Info.Copyright; }
            set
            {
                Info.Copyright = value;
                Info.DirtyFields |= PhotoFields.Copyright;
            }
        }

        /// <summary>
        /// The date taken is kept as text; the setter stores any string, including null or one that
        /// is not a valid date.
        /// </summary>
        public string DateTaken
        {
            get { return Info.DateTaken; }
            set
            {
                Info.DateTaken = value;
                Info.DirtyFields |= PhotoFields.DateTaken;
            }
        }

        public string Format
        {
            get { return Info.Format; }
            set
            {
                Info.Format = value;
                Info.DirtyFields |= PhotoFields.Format;
            }
        }

        /// <summary>
        /// Like Authors, a value set here is overwritten from PhotoKeywords by the next
        /// CommitChanges.
        /// </summary>
        public string[] Keywords
        {
            get { return Info.Keywords; }
            set
            {
                Info.Keywords = value;
                Info.DirtyFields |= PhotoFields.Keywords;
            }
        }

        public string Subject
        {
            get { return Info.Subject; }
            set
            {
                Info.Subject = value;
                Info.DirtyFields |= PhotoFields.Subject;
            }
        }

        public string Title
        {
            get { return Info.Title; }
            set
            {
                Info.Title = value;
                Info.DirtyFields |= PhotoFields.Title;
            }
        }

        /// <summary>
        /// The location values are strings except AltitudeRef, a ushort; none is parsed or checked
        /// here.
        /// </summary>
        public string Altitude
        {
            get { return Info.Altitude; }
            set
            {
                Info.Altitude = value;
                Info.DirtyFields |= PhotoFields.Altitude;
            }
        }

        public ushort AltitudeRef
        {
            get { return Info.AltitudeRef; }
            set
            {
                Info.AltitudeRef = value;
                Info.DirtyFields |= PhotoFields.AltitudeRef;
            }
        }

        public string Latitude
        {
            get { return Info.Latitude; }
            set
            {
                Info.Latitude = value;
                Info.DirtyFields |= PhotoFields.Latitude;
            }
        }

        public string Longitude
        {
            get { return Info.Longitude; }
            set
            {
                Info.Longitude = value;
                Info.DirtyFields |= PhotoFields.Longitude;
            }
        }

        public ushort ColorSpace
        {
            get { return Info.ColorSpace; }
            set
            {
                Info.ColorSpace = value;
                Info.DirtyFields |= PhotoFields.ColorSpace;
            }
        }

        public ushort Compression
        {
            get { return Info.Compression; }
            set
            {
                Info.Compression = value;
                Info.DirtyFields |= PhotoFields.Compression;
            }
        }

        public int Height
        {
            get { return Info.Height; }
            set
            {
                Info.Height = value;
                Info.DirtyFields |= PhotoFields.Height;
            }
        }

        public int Width
        {
            get { return Info.Width; }
            set
            {
                Info.Width = value;
                Info.DirtyFields |= PhotoFields.Width;
            }
        }

        /// <summary>
        /// The resolution flags are HResolution and VResolution.
        /// </summary>
        public string HorizontalResolution
        {
            get { return Info.HorizontalResolution; }
            set
            {
                Info.HorizontalResolution = value;
                Info.DirtyFields |= PhotoFields.HResolution;
            }
        }

        public string VerticalResolution
        {
            get { return Info.VerticalResolution; }
            set
            {
                Info.VerticalResolution = value;
                Info.DirtyFields |= PhotoFields.VResolution;
            }
        }

        public string Aperture
        {
            get { return Info.Aperture; }
            set
            {
                Info.Aperture = value;
                Info.DirtyFields |= PhotoFields.Aperture;
            }
        }

        public double Brightness
        {
            get { return Info.Brightness; }
            set
            {
                Info.Brightness = value;
                Info.DirtyFields |= PhotoFields.Brightness;
            }
        }

        /// <summary>
        /// Marks PhotoFields.CameraSerialNo.
        /// </summary>
        public string CameraSerialNumber
        {
            get { return Info.CameraSerialNumber; }
            set
            {
                Info.CameraSerialNumber = value;
                Info.DirtyFields |= PhotoFields.CameraSerialNo;
            }
        }

        public ushort Contrast
        {
            get { return Info.Contrast; }
            set
            {
                Info.Contrast = value;
                Info.DirtyFields |= PhotoFields.Contrast;
            }
        }

        public string DigitalZoom
        {
            get { return Info.DigitalZoom; }
            set
            {
                Info.DigitalZoom = value;
                Info.DirtyFields |= PhotoFields.DigitalZoom;
            }
        }

        public string EXIFVersion
        {
            get { return Info.EXIFVersion; }
            set
            {
                Info.EXIFVersion = value;
                Info.DirtyFields |= PhotoFields.EXIFVersion;
            }
        }

        public string ExposureBias
        {
            get { return Info.ExposureBias; }
            set
            {
                Info.ExposureBias = value;
                Info.DirtyFields |= PhotoFields.ExposureBias;
            }
        }

        public ushort ExposureProgram
        {
            get { return Info.ExposureProgram; }
            set
            {
                Info.ExposureProgram = value;
                Info.DirtyFields |= PhotoFields.ExposureProgram;
            }
        }

        public string ExposureTime
        {
            get { return Info.ExposureTime; }
            set
            {
                Info.ExposureTime = value;
                Info.DirtyFields |= PhotoFields.ExposureTime;
            }
        }

        public string Flash
        {
            get { return Info.Flash; }
            set
            {
                Info.Flash = value;
                Info.DirtyFields |= PhotoFields.Flash;
            }
        }

        public string FNumber
        {
            get { return Info.FNumber; }
            set
            {
                Info.FNumber = value;
                Info.DirtyFields |= PhotoFields.FNumber;
            }
        }

        public string FocalLength
        {
            get { return Info.FocalLength; }
            set
            {
                Info.FocalLength = value;
                Info.DirtyFields |= PhotoFields.FocalLength;
            }
        }

        /// <summary>
        /// Marks PhotoFields.FocalLengthIn35mmFilm.
        /// </summary>
        public ushort FocalLength35mm
        {
            get { return Info.FocalLength35mm; }
            set
            {
                Info.FocalLength35mm = value;
                Info.DirtyFields |= PhotoFields.FocalLengthIn35mmFilm;
            }
        }

        public ushort ISOSpeed
        {
            get { return Info.ISOSpeed; }
            set
            {
                Info.ISOSpeed = value;
                Info.DirtyFields |= PhotoFields.ISOSpeed;
            }
        }

        public ushort LightSource
        {
            get { return Info.LightSource; }
            set
            {
                Info.LightSource = value;
                Info.DirtyFields |= PhotoFields.LightSource;
            }
        }

        public ushort MeteringMode
        {
            get { return Info.MeteringMode; }
            set
            {
                Info.MeteringMode = value;
                Info.DirtyFields |= PhotoFields.MeteringMode;
            }
        }

        public ushort Orientation
        {
            get { return Info.Orientation; }
            set
            {
                Info.Orientation = value;
                Info.DirtyFields |= PhotoFields.Orientation;
            }
        }

        public ushort Saturation
        {
            get { return Info.Saturation; }
            set
            {
                Info.Saturation = value;
                Info.DirtyFields |= PhotoFields.Saturation;
            }
        }

        public ushort Sharpness
        {
            get { return Info.Sharpness; }
            set
            {
                Info.Sharpness = value;
                Info.DirtyFields |= PhotoFields.Sharpness;
            }
        }

        public string ShutterSpeed
        {
            get { return Info.ShutterSpeed; }
            set
            {
                Info.ShutterSpeed = value;
                Info.DirtyFields |= PhotoFields.ShutterSpeed;
            }
        }

        public ushort WhiteBalance
        {
            get { return Info.WhiteBalance; }
            set
            {
                Info.WhiteBalance = value;
                Info.DirtyFields |= PhotoFields.WhiteBalance;
            }
        }

        /// <summary>
        /// People behaves like Authors and Keywords: CommitChanges overwrites it from PhotoPeople,
        /// and Refresh copies it into that list.
        /// </summary>
        public string[] People
        {
            get { return Info.People; }
            set
            {
                Info.People = value;
                Info.DirtyFields |= PhotoFields.People;
            }
        }

        public string LocationCountry
        {
            get { return Info.LocationCountry; }
            set
            {
                Info.LocationCountry = value;
                Info.DirtyFields |= PhotoFields.LocationCountry;
            }
        }

        public string LocationState
        {
            get { return Info.LocationState; }
            set
            {
                Info.LocationState = value;
                Info.DirtyFields |= PhotoFields.LocationState;
            }
        }

        public string LocationCity
        {
            get { return Info.LocationCity; }
            set
            {
                Info.LocationCity = value;
                Info.DirtyFields |= PhotoFields.LocationCity;
            }
        }

        /// <summary>
        /// Marks PhotoFields.LocationPlace.
        /// </summary>
        public string LocationPlaceName
        {
            get { return Info.LocationPlaceName; }
            set
            {
                Info.LocationPlaceName = value;
                Info.DirtyFields |= PhotoFields.LocationPlace;
            }
        }

        /// <summary>
        /// Unlike People, Authors and Keywords, tags have no observable list and no prefix
        /// stripping.
        /// </summary>
        public PhotoTag[] PhotoTags
        {
            get { return Info.PhotoTags; }
            set
            {
                Info.PhotoTags = value;
                Info.DirtyFields |= PhotoFields.PhotoTags;
            }
        }
#endregion

#endregion
    }
}
