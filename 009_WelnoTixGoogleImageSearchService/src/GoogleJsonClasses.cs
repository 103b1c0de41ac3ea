/*
 * Shapes the JavaScriptSerializer fills from the search response JSON, matched by property name,
 * which is why the names are lowercase like the JSON keys. Search checks only responseStatus
 * before using responseData.
 */
namespace WelnoTix.GoogleImageSearchService
{
    public class GSearchResult
    {
        public GSearchResponseData responseData { get; set; }
        public string responseDetails { get; set; }
        public int responseStatus { get; set; }
    }

    public class GSearchResponseData
    {
        public GImageResult[] results { get; set; }
        public GResultSetData cursor { get; set; }
    }

    public class GImageResult
    {
        /// <summary>
        /// Width and height stay strings here; ListPhotosCompleted parses them with int.Parse and
        /// leaves the photo's size unset if they are empty or not numeric.
        /// </summary>
        public string width { get; set; }
        public string height { get; set; }
        public string imageId { get; set; }
        public string unescapedUrl { get; set; }
        public string url { get; set; }
        public string visibleUrl { get; set; }
        public string cacheUrl { get; set; }
        public string title { get; set; }
        public string titleNoFormatting { get; set; }
        public string content { get; set; }
        public string tbUrl { get; set; }
    }

    public class GResultSetData
    {
        /// <summary>
        /// ExecuteSearch requests every page after currentPageIndex, parsing each page's start as
        /// the offset and using 0 if it does not parse.
        /// </summary>
        public GSearchResultPage[] pages { get; set; }
        public string estimatedResultCount { get; set; }
        public int currentPageIndex { get; set; }
        public string moreResultsUrl { get; set; }

    }

    public class GSearchResultPage
    {
        public string start { get; set; }
        public int label { get; set; }
    }
}
