using System;
using System.Collections.Generic;
using System.Linq;

using WelnoTix.Base;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.IO;

namespace WelnoTix.GoogleImageSearchService
{
    /// <summary>
    /// One search term's results. It has its own cache subfolders, named from the creation-time
    /// ticks, so repeated searches for the same term do not share files.
    /// </summary>
    public class GoogleSearchFolder: ContainerBase
    {

        private string s_SearchUrl = @"http://ajax.googleapis.com/ajax/services/search/images?v=1.0&rsz=large&q=" ;
        private string s_FolderName = "";
        
        public GoogleSearchFolder(string searchTerm, GoogleImageSearchProvider parent)
        {
            s_Name = searchTerm;
            // Tick values can repeat for folders created within the same clock tick, which would
            // then share directories.
            s_FolderName = System.DateTime.Now.Ticks.ToString();            
            m_Parent = parent;

            if (!Directory.Exists(LocalCopyFullPath))            
                Directory.CreateDirectory(LocalCopyFullPath);

            if (!Directory.Exists(ThumbnailFullPath))            
                Directory.CreateDirectory(ThumbnailFullPath);

            // The term is escaped as a query value before it is appended.
            // SetSearchParameters appends to this same string, so it must be called before
            // RefreshChildren, and calling it twice adds the parameters twice.
            s_SearchUrl += Uri.EscapeDataString(searchTerm);
        }

        public override IPhoto AddPhoto(string url, string name)
        {
            throw new NotSupportedException();
        }
        
        //This runs the search in the background
        public override void RefreshChildren(bool bForce)
        {            
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ExecuteSearch));    
        }

        public override IContainer AddContainer(string name)
        {
            throw new NotSupportedException();
        }

        public override void RefreshChildContainers(bool bForce)
        {
            //This container doesn't have any children
        }

        #region SearchMethodns

        
        private void ExecuteSearch(object state)
        {
            try
            {
                //We wait for the image lookup to finish and grab its results. In the results is a cursor object which tells you how many pages were returned. 
                //Each request returns a page at a time and nodes are contained within.
                //To get all pages we loop through each. The first request starts at 0 (default)
                //To get additional request we increment the startpage number in the HttpRequest
                GSearchResult response = Search(0);

                // Search returns null when responseStatus is not 200. This dereference then
                // throws, and the catch block logs it.
                if (response.responseData.cursor == null)
                    return;

                GSearchResultPage[] pages = response.responseData.cursor.pages;
                if (pages == null)
                    return;

                // The first page has already been fetched, so the loop starts after the current
                // page index. Each later page is requested by its start offset.
                for (int i = response.responseData.cursor.currentPageIndex + 1; i < pages.Length; i++)
                {
                    int start = 0;
                    int.TryParse(pages[i].start,out start);
                    Search(start);
                }
                
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);                
            }
        }
       
        private GSearchResult Search(int start)
        {
            GoogleImageSearchProvider p = this.Owner as GoogleImageSearchProvider;

            string requestUrl = s_SearchUrl;
            
            // Start 0 is the default, so the parameter is omitted for the first page.
            if (start > 0)
                requestUrl = s_SearchUrl + "&start=" + start;

            // The term was escaped when it was appended, so the URL is used as it stands.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestUrl);
            request.Method = "GET";           
           
            WebResponse response = request.GetResponse();
            
            Stream responsestream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(responsestream);
            string googleresult = streamReader.ReadToEnd();
            streamReader.Close();
            responsestream.Close();

            JavaScriptSerializer javascript = new JavaScriptSerializer();
            GSearchResult googleSearchResult = javascript.Deserialize<GSearchResult>(googleresult);
           
            response.Close();

            //Check if the result returned from Google is valid
            if (googleSearchResult.responseStatus != 200)
                return null;

            // Results are added on the UI thread when a dispatcher is present, because the
            // children collection may be bound to the UI. Invoke blocks this worker until that
            // finishes.
            if (p.UIDispatcher != null)
                p.UIDispatcher.Invoke(new Action<GSearchResult>(ListPhotosCompleted), googleSearchResult);
            else
               ListPhotosCompleted(googleSearchResult);
            
            return googleSearchResult;
        }

        private void ListPhotosCompleted(GSearchResult searchResult)
        {
            // A null results array throws in the foreach below.
            GImageResult[] imageResults = searchResult.responseData.results;

            Queue<GoogleSearchPhoto> queue = new Queue<GoogleSearchPhoto>();                          

            foreach (GImageResult currentPhotoresult in imageResults)
            {
                GoogleSearchPhoto photo = new GoogleSearchPhoto(currentPhotoresult.url, currentPhotoresult.tbUrl,
                                                                currentPhotoresult.titleNoFormatting, this);
                //Check if width and height are present
                //Width == 0 indiciates that wasn't present in meta data for photo
                
                if (!string.IsNullOrEmpty(currentPhotoresult.width))
                    try { photo.Width = int.Parse(currentPhotoresult.width); }
                    catch {}

                if (!string.IsNullOrEmpty(currentPhotoresult.height))
                    try { photo.Height = int.Parse(currentPhotoresult.height); }
                    catch { }                
                queue.Enqueue(photo);
                // The lock is needed because the dispatcher may be null, in which case this runs
                // on the pool thread.
                lock (lst_Children) lst_Children.Add(photo);                 
            }

            // Thumbnails are fetched one after another on a single pool thread, away from the UI
            // thread.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DownloadThumbnails), queue);
        }


        private void DownloadThumbnails(object state)
        {
            try
            {
                
                if (state is Queue<GoogleSearchPhoto>)
                {
                    Queue<GoogleSearchPhoto> queue = state as Queue<GoogleSearchPhoto>;

                    // The first thumbnail that fails ends the loop, so the remaining photos in
                    // this batch get no thumbnail.
                    foreach (GoogleSearchPhoto photo in queue)
                        photo.GetThumbNail(); 
               
                }
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);   
            }

        }
      
        #endregion
        #region Search Options
      
        public override string LocalCopyFullPath
        {
            get { return Parent.LocalCopyFullPath + s_FolderName + @"\";}
        }


        public override string ThumbnailFullPath
        {
            get { return Parent.ThumbnailFullPath + s_FolderName + @"\"; }
        }

        public void SetSearchParameters(bool safe, bool faces, string size)
        {
            if (safe)
                s_SearchUrl += @"&safe=active";

            if (faces)
                s_SearchUrl += @"&imgtype=face";

            //Use filesize to reflect and not the name of the drop down options
            if (size == "All Photo Sizes")            
                s_SearchUrl += @"&imgsz=medium|large|xlarge|xxlarge|huge";

            if (size == "Medium Photos")
                s_SearchUrl += @"&imgsz=medium|large|xlarge";

            if (size == "Large Photos")
                s_SearchUrl += @"&imgsz=xxlarge";

            if (size == "Huge Photos")
                s_SearchUrl += @"&imgsz=huge";
        }


        #endregion
    }
}
