/*
 * Shared constants for the asset manager: the server endpoints for the version check, the asset
 * list, and asset and thumbnail downloads, the local asset list file name, and the numbers that
 * set thumbnail download thread behaviour.
 */
using WelnoTix.Base;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;

namespace WelnoTix.AssetManager
{
    class Defs
    {
        /// <summary>
        /// All four endpoints share one host and folder, so moving the service means editing each
        /// of them.
        /// </summary>
        internal const string URL_CHECK_SERVER_VERSION = @"http://content.example/AssetManager/CheckServerVersion.aspx";
        internal const string URL_GET_LATEST_ASSET_LIST = @"http://content.example/AssetManager/ListAssets.aspx";
        internal const string URL_GET_ASSET = @"http://content.example/AssetManager/GetAsset.aspx";
        internal const string URL_GET_ASSET_THUMB = @"http://content.example/AssetManager/DownloadThumbnail.aspx";

        internal const string ASSET_LIST_FILENAME = @"AssetList.xml";
        internal const int THUMB_DOWNLOAD_THREAD_SLEEP = 500;
        internal const int THUMB_THREAD_START_HELPER_ITEM_COUNT = 30;
        internal const int MAX_DOWNLOAD_HELPER_THREADS = 10;
    }
}
