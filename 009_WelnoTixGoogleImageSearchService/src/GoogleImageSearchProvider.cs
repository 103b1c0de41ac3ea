/*
 * Sets up the disk cache for image searches and acts as the root container holding one
 * GoogleSearchFolder per search term. The constructor creates the cache and thumbnail folders
 * under the configured working folder. Folders created here build their own subfolders from these
 * paths. The search folders use the dispatcher passed in to hand search results back to the UI
 * thread.
 */
using System;
using WelnoTix.Base;
using System.IO;
using System.Windows.Threading;

namespace WelnoTix.GoogleImageSearchService
{
    public class GoogleImageSearchProvider: ServiceBase
    {
        private string s_LocalCopyRoot = "";
        private string s_ThumbNailRoot = "";

        private Dispatcher m_Dispatcher = null;

        public GoogleImageSearchProvider(Dispatcher disp)
        {
            // The strings are joined directly, so WorkingFolder must already end with a backslash
            // for these to be subfolders of it.
            s_LocalCopyRoot = WelnoTixConfig.Instance.WorkingFolder + @"Cache\GoogleSearch\";
            s_ThumbNailRoot = WelnoTixConfig.Instance.WorkingFolder + @"Cache\GoogleSearch\Thumbnails\";
            m_Dispatcher = disp;
            
            if (!Directory.Exists(s_LocalCopyRoot))
                Directory.CreateDirectory(s_LocalCopyRoot);

            if (!Directory.Exists(s_ThumbNailRoot))
                Directory.CreateDirectory(s_ThumbNailRoot);
        }

        public override string LocalCopyFullPath
        {
            get
            {
                return s_LocalCopyRoot;

            }
        }

        public override string ThumbnailFullPath
        {
            get
            {
                return s_ThumbNailRoot;

            }
        }
    
        public override IPhoto AddPhoto(string path, string name)
        {
            throw new NotSupportedException();
        }

        public override IContainer AddContainer(string searchTerm)
        {
            // There is no duplicate check, so the same term can be added twice; GetSearchFolder
            // then returns whichever was added first.
            GoogleSearchFolder folder = new GoogleSearchFolder(searchTerm,this);
               
            //Add the item to the current containers collection
            this.lst_ChildContainers.Add(folder);
           
            return folder;
        }

        public override void RefreshChildContainers(bool bForce)
        {
        }

        public override void RefreshChildren(bool bForce)
        {
            throw new NotSupportedException("There are no photos to display");            
        }


        /// <summary>
        /// Matching ignores case, so "Cats" finds a folder added as "cats"; it returns null when
        /// nothing matches.
        /// </summary>
        public GoogleSearchFolder GetSearchFolder(string searchTerm)
        {
            GoogleSearchFolder folder = null;
            string searchLower = searchTerm.ToLowerInvariant();
            foreach (GoogleSearchFolder current in this.lst_ChildContainers)
            {
                if (current.Name.ToLowerInvariant() == searchLower)
                {
                    folder = current;
                    break;
                }
            }
            return folder;
        }

        /// <summary>
        /// Search uses this to run ListPhotosCompleted through Invoke on the UI thread; when it is
        /// null, the results are handled on the worker thread instead.
        /// </summary>
        internal Dispatcher UIDispatcher
        {
            get { return m_Dispatcher; }
        }

        public IPhoto GetWebPhoto(string uri)
        {
            // Each call builds a new throwaway folder, and that folder's constructor creates its
            // own timestamp-named cache and thumbnail directories.
            GoogleSearchFolder temp = new GoogleSearchFolder("Default", this);
            GoogleSearchPhoto photo = new GoogleSearchPhoto(uri,null,null,temp);
            photo.GetThumbNailAsync();
            return photo;
        }
    }
}
