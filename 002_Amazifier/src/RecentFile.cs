namespace Amazifier
{
    /// <summary>
    /// An entry of the recent files list: the photo's path and the copy of its thumbnail.
    /// </summary>
    public class RecentFile
    {
        private string s_FullPath;
        private string s_ThumbnailPath;

        public RecentFile(string fullPath, string thumbnailPath)
        {
            s_FullPath = fullPath;
            s_ThumbnailPath = thumbnailPath;
        }

        public string FullPath
        {
            get { return s_FullPath; }
        }

        public string ThumbnailPath
        {
            get { return s_ThumbnailPath; }
        }
    }
}
