/*
 * Abstract base for media items, built from MediaItemInfoBase and a parent folder.
 */
namespace WelnoTix.Base
{
    public abstract class MediaItemBase : ItemBase
    {
        public MediaItemBase(MediaItemInfoBase info, Folder parent)
            :base(info,parent)
        {
        }
    }
}
