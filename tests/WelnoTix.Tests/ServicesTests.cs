using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using WelnoTix.Base;
using WelnoTix.FacebookService;
using WelnoTix.FlickrService;
using WelnoTix.GoogleImageSearchService;
using WelnoTix.LocalFSService;
using WelnoTix.PicasaWAService;
using Xunit;

namespace WelnoTix.Tests
{
    /// <summary>
    /// The services' replies, given as literal texts, read into the classes the connectors fill
    /// their trees from; and the My Computer folder making and listing subfolders, or logging one
    /// it can't make.
    /// </summary>
    public class ServicesTests
    {
        [Fact]
        public void FacebookAlbumListing()
        {
            // The reply holds fields and paging beyond those checked, and reading must still
            // succeed with them.
            string json = "{\"data\":[{\"id\":\"1001\",\"from\":{\"name\":\"Ann\",\"id\":\"7\"},\"name\":\"Holidays\","
                + "\"link\":\"https://www.facebook.com/album.php?aid=1\",\"count\":12,\"type\":\"normal\"}],"
                + "\"paging\":{\"next\":\"https://graph.facebook.com/me/albums?offset=100\"}}";

            FBAlbumResult result = new JavaScriptSerializer().Deserialize<FBAlbumResult>(json);

            Assert.Single(result.data);
            Assert.Equal("1001", result.data[0].id);
            Assert.Equal("Holidays", result.data[0].name);
            Assert.Equal("https://www.facebook.com/album.php?aid=1", result.data[0].link);
        }

        [Fact]
        public void FlickrPhotoSetListing()
        {
            // The second set has no photos and an empty description, and it must still be read.
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><rsp stat=\"ok\"><photosets cancreate=\"1\">"
                + "<photoset id=\"72157\" primary=\"2483\" secret=\"abc\" server=\"8\" farm=\"1\" photos=\"4\" videos=\"0\">"
                + "<title>Trip</title><description>Summer</description></photoset>"
                + "<photoset id=\"72158\" primary=\"2484\" secret=\"def\" server=\"8\" farm=\"1\" photos=\"0\" videos=\"0\">"
                + "<title>Empty</title><description /></photoset></photosets></rsp>";

            // The albums folder's own reader of the reply
            MethodInfo deserialize = typeof(FlickrPhotoSetFolder).GetMethod("Deserialize", BindingFlags.NonPublic | BindingFlags.Instance);
            // Deserialize is private, so renaming it or changing its parameter breaks this lookup
            // at run time, not at compile time.
            RespPhotoSets result = (RespPhotoSets)deserialize.Invoke(new FlickrPhotoSetFolder(null), new object[] { new MemoryStream(Encoding.UTF8.GetBytes(xml)) });

            Assert.Equal(2, result.sets.Length);
            Assert.Equal("72157", result.sets[0].Id);
            Assert.Equal("Trip", result.sets[0].Title);
            Assert.Equal("Empty", result.sets[1].Title);
        }

        [Fact]
        public void GoogleImageSearchPage()
        {
            // width and height come as strings and are compared as strings.
            string json = "{\"responseData\":{\"results\":[{\"GsearchResultClass\":\"GimageSearch\",\"width\":\"1024\",\"height\":\"768\","
                + "\"imageId\":\"ANd9\",\"tbUrl\":\"http://t.example/images?q=tbn:ANd9\",\"unescapedUrl\":\"http://img.example/a b.jpg\","
                + "\"url\":\"http://img.example/a%20b.jpg\",\"titleNoFormatting\":\"A b\"}],"
                + "\"cursor\":{\"pages\":[{\"start\":\"0\",\"label\":1},{\"start\":\"8\",\"label\":2}],"
                + "\"estimatedResultCount\":\"4000\",\"currentPageIndex\":0}},\"responseDetails\":null,\"responseStatus\":200}";

            GSearchResult result = new JavaScriptSerializer().Deserialize<GSearchResult>(json);

            Assert.Equal(200, result.responseStatus);
            GImageResult image = result.responseData.results[0];
            // url keeps the %20 escape, while unescapedUrl holds the space.
            Assert.Equal("http://img.example/a%20b.jpg", image.url);
            Assert.Equal("http://t.example/images?q=tbn:ANd9", image.tbUrl);
            Assert.Equal("A b", image.titleNoFormatting);
            Assert.Equal("1024", image.width);
            Assert.Equal("768", image.height);
            Assert.Equal(0, result.responseData.cursor.currentPageIndex);
            // Pages start at results 0 and 8, so they are 8 results apart.
            Assert.Equal("8", result.responseData.cursor.pages[1].start);
        }

        [Fact]
        public void LocalFolderCreatesAndListsSubfolders()
        {
            // A folder of its own under temp, removed in finally even when an assert fails.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "old"));
            try
            {
                LocalFSFolder folder = new LocalFSFolder("root", "root", root, null);

                IContainer added = folder.AddContainer("new");
                Assert.True(Directory.Exists(Path.Combine(root, "new")));
                // FullName ends with a directory separator.
                Assert.Equal(Path.Combine(root, "new") + Path.DirectorySeparatorChar, added.FullName);

                folder.RefreshChildContainers(true);
                string[] names = new string[folder.ChildContainers.Count];
                for (int i = 0; i < names.Length; i++)
                    names[i] = folder.ChildContainers[i].Name;
                // Sorted, since the order in which folders are listed is not fixed.
                Array.Sort(names);
                Assert.Equal(new string[] { "new", "old" }, names);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void LocalFolderThatCantBeMade_IsLoggedAndLeavesNoNode()
        {
            // The program logs into this process's own installation, with error sending off
            _ = IsolatedConfig.Instance;
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(root);
            // An empty file where the folder should go makes its creation fail with an
            // IOException.
            File.WriteAllText(Path.Combine(root, "taken"), "");
            try
            {
                LocalFSFolder folder = new LocalFSFolder("root", "root", root, null);

                // A file of that name stands where the folder would go
                Assert.Null(folder.AddContainer("taken"));
                // The failed add leaves no child behind.
                Assert.Empty(folder.ChildContainers);
                // AddContainer returns null rather than throwing, so the failure shows only in the
                // log.
                Assert.Contains("IOException", IsolatedConfig.Log());
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void PicasaAlbumFeed()
        {
            // The second entry has no entry id, links or summary.
            string feed = "<?xml version='1.0' encoding='UTF-8'?>"
                + "<feed xmlns='http://www.w3.org/2005/Atom' xmlns:gphoto='http://schemas.google.com/photos/2007' xmlns:media='http://search.yahoo.com/mrss/'>"
                + "<title>ann</title>"
                + "<entry><id>http://picasaweb.google.com/data/entry/api/user/ann/albumid/5001</id>"
                + "<title type='text'>Trip</title><summary type='text'>Summer</summary>"
                + "<link rel='http://schemas.google.com/g/2005#feed' href='http://picasaweb.google.com/data/feed/api/user/ann/albumid/5001'/>"
                + "<link rel='alternate' type='text/html' href='http://picasaweb.google.com/ann/Trip'/>"
                + "<gphoto:id>5001</gphoto:id><gphoto:numphotos>3</gphoto:numphotos><gphoto:user>ann</gphoto:user></entry>"
                + "<entry><title type='text'>Bare</title><gphoto:id>5002</gphoto:id><gphoto:numphotos>0</gphoto:numphotos></entry>"
                + "</feed>";

            RespPhotoAlbums result = PicasaPhotoAlbumFolder.ParseAlbums(feed);

            Assert.Equal(2, result.albums.Count);
            PhotoAlbum album = result.albums[0];
            Assert.Equal("5001", album.Id);
            Assert.Equal("Trip", album.Title);
            Assert.Equal("Summer", album.Description);
            Assert.Equal(3, album.NumberOfPhotos);
            // Url comes from the rel='alternate' link, not the feed link.
            Assert.Equal("http://picasaweb.google.com/ann/Trip", album.Url);
            Assert.Equal("5002", result.albums[1].Id);
            // Missing elements read as "" rather than null.
            Assert.Equal("", result.albums[1].Url);
            Assert.Equal("", result.albums[1].Description);
        }
    }
}
