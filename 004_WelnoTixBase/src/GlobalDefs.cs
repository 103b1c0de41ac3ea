/*
 * Public constants shared across the application: product and vendor names, the registry root, a
 * key container name, web addresses split into a server host and relative script paths, folder
 * names for assets, caches and versions, the updater file name, asymmetric key sizes, update
 * intervals, package markers and MIME boundary formatting.
 */
namespace WelnoTix.Base
{
    public static class GlobalDefs
    {
        // Root for all application resources
        public const string APP_ROOT = "WelnoTix";

        public const string APP_NAME = "Amazifier";

        public const string REGHIVE_APP_ADD_REM_PROGRAMS = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Amazifier";

        /// <summary>
        /// Vendor-level key; Defs.REGHIVE_APP_ROOT goes one level deeper beneath it.
        /// </summary>
        public const string REGHIVE_APP_ROOT = @"SOFTWARE\WelnoTix";

        public const string KEY_CONTAINER_NAME = "WelnoTixPrivKeyPair";

        public const string URL_RESET_PASSWORD = "http://www.photoapp.example/resetpwd.aspx";

        public const string URL_CHECK_PMT_STATUS = "http://dyn.vendor.example/appscripts/CheckPaymentStatus.aspx";
        public const string URL_FB_FANPAGE = "http://www.facebook.com/pages/PhotoApp/100000000000000";
        public const string URL_YOUTUBE_FANPAGE = "http://www.youtube.com/photoapp";

        public const string URL_HELP_INDEX_PAGE = "http://www.photoapp.example/helpindex.aspx";

        public const string URL_WHATSUP = "http://www.photoapp.example/happening.aspx";

        public const string URL_LEGAL = "http://www.photoapp.example/Legal.aspx";

        public const string SILVERLIGHT_ASSETS_ROOT = "";

        /// <summary>
        /// Ends with '/' while the AppScripts paths below have no leading '/', so
        /// URL_SERVER_HOSTNAME + URL_SEND_FEEDBACK yields exactly one separator.
        /// </summary>
        public const string URL_SERVER_HOSTNAME = "http://dyn.vendor.example/";

        public const string URL_QUERY_SERVER_FOR_UPDATES = "AppScripts/GetLatestAppVersion.aspx";

        public const string URL_GET_APPREL = "AppScripts/getapprel.aspx";

        public const string URL_GET_REL_KEY = "AppScripts/getrelkey.aspx";

        public const string URL_GET_APP_FILE = "AppScripts/GetAppFile.aspx";

        public const string URL_SEND_ERROR_REPORT = "AppScripts/SendError.aspx";

        public const string URL_SEND_PREMIUM_QUERY = "AppScripts/SendPremiumQuery.aspx";

        public const string URL_SEND_FEEDBACK = "AppScripts/SendFeedback.aspx";

        /// <summary>
        /// Uri schema unique to this software.
        /// </summary>
        public const string URI_WELNOTIX_SCHEMA = @"welnotix://";

        /// <summary>
        /// Folder names end in a backslash so a file or subfolder name can be appended by plain
        /// concatenation.
        /// </summary>
        public const string DIR_ASSETS = @"Assets\";

        public const string DIR_GRADIENT_BRUSHES = @"GradientBrushes\";

        public const string DIR_STENCILS = @"Stencils\";

        public const string DIR_DEMO_PHOTOS = @"DemoPhotos\";

        public const string DIR_SEALS = @"Seals\";

        public const string DIR_HELP_PANELS = @"HelpPanels\";

        public const string DIR_PREMIUM_UPGRADE_PANELS = @"PremiumUpgradePanels\";

        public const string DIR_PHOTO_FRAMES = @"PhotoFrames\";

        public const string DIR_PHOTO_MONTAGES = @"PhotoMontages\";

        public const string DIR_COLLAGE_BKGS = @"CollageBkgs\";        

        public const string DIR_PRINT_TEMPLATES = @"PrintTemplates\";

        public const string DIR_ADS = @"Ads\";

        public const string DIR_CELEBRITIES = @"Celebrities\";

        public const string DIR_STICKERS = @"Stickers\";

        public const string DIR_3DBKGS = @"3DBackgrounds\";

        public const string DIR_NAME_CURRENT_VERSION = @"Current Version\";

        public const string DIR_NAME_DOWNLOAD = @"Download\";

        public const string DIR_NAME_LOGS = @"Logs\";

        public const string DIR_CACHE = @"Cache\";

        public const string DIR_WORKING_FOLDER = @"WorkingDir\";

        public const string DIR_HELP = @"Help\";

        /// <summary>
        /// The one DIR_ name with no trailing backslash, so add a separator before appending to it.
        /// </summary>
        public const string DIR_NAME_OLD_VERSION = "Old Version";

        public const string DIR_APP_THUMBS = @"App Thumbs\";

        public const string DIR_RECENT = @"Recent\";

        public const string DIR_IMAGES = @"Images\";

        public const string DIR_WEB_RESOURCES = @"WebResources\";

        public const string FILE_NAME_UPDATER = @"WelnoTix.Updater.exe";

        public const string NEW_VERSION_PREFIX = "_new_";

        public const int ASYMMETRIC_KEY_SIZE = 1024;
        public const int ASYMMETRIC_BLOCK_SIZE = 128; // 1024 / 8 = 128 
        /// <summary>
        /// 117 is 11 bytes less than ASYMMETRIC_BLOCK_SIZE.
        /// </summary>
        public const int ASYMMETRIC_UNENC_BLOCK_SIZE = 117;

        public const int AUTO_UPDATE_INTERVAL_HOURS = 24;

        public const int MAX_APP_LOG_FILE_LIFE = 7;

        public const int MAX_ERROR_STRING_LENGTH = 32768;

        /// <summary>
        /// In 100 ns ticks: 86,400 seconds times 10,000,000 gives 864,000,000,000, one day; the L
        /// suffix keeps the product long, since in int it would overflow and not compile.
        /// </summary>
        public const long CHECK_ASSET_UPDATE_INTERVAL = 24 * 60 * 60 * 10000000L;

        /// <summary>
        /// Both markers are eight ASCII characters, so each takes 8 bytes in ASCII or UTF-8.
        /// </summary>
        public const string WELNOTIX_PKG_HEADER = @"PBPKGHDR";
        public const string WELNOTIX_PKG_TERMINATOR = @"PBPKGTRM";

        /// <summary>
        /// A multipart boundary line is "--" plus the boundary, lines end in CRLF, and the closing
        /// boundary also gets "--" appended.
        /// </summary>
        public const string MIME_BOUNDARY_PREFIX = @"--";
        public const string NEW_LINE = "\r\n";
    }
}
