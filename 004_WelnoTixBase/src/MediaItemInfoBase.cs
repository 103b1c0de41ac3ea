namespace WelnoTix.Base
{
    /// <summary>
    /// Record of a media item (a photo or a video): the store-side ID and URI part, plus the part
    /// of the path its local copy is kept under.
    /// </summary>
    public abstract class MediaItemInfoBase : ItemInfoBase
    {
        public string LocalCopyPathPart;

        public MediaItemInfoBase(string id, string pubUriPart) : base(id, pubUriPart)
        {
        }
    }
}
