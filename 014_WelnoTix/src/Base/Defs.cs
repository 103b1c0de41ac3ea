/*
 * Holds the program's shared constants: registry key and value names, media extensions and type
 * names, tag prefixes, metadata namespaces and runtime configuration templates, plus, in the
 * public GlobalDefs, product names, server script paths, folder names, encryption sizes and timing
 * intervals. None of it carries state. Callers build paths and addresses by plain string
 * concatenation, so trailing separators matter. The Updater, for example, joins the install path
 * with folder names such as Current Version and writes APP_CONFIG_V35 as an executable's .config
 * file. Defs composes its per-app registry paths from GlobalDefs names.
 */
using System;
using System.Windows;

namespace WelnoTix.Base
{
    /// <summary>
    /// Internal names for this assembly; the names meant for use elsewhere sit in GlobalDefs below.
    /// </summary>
    internal static class Defs
    {
        /// <summary>
        /// REGKEY_ constants name registry subkeys and REGVAL_ constants name values. They carry no
        /// hive or parent path, so the reading code decides where they are opened.
        /// </summary>
        internal const string REGKEY_INSTALLATION = "Installation";
        internal const string REGVAL_INSTALL_PATH = "InstallationPath";
        internal const string REGVAL_INSTALL_GUID = "InstallationGuid";
        internal const string REGVAL_INSTALL_VERSION = "InstalledVersion";
        /// <summary>
        /// Per-app registry key under the product root, e.g. SOFTWARE\WelnoTix\Amazifier.
        /// </summary>
        internal const string REGHIVE_APP_ROOT = GlobalDefs.REGHIVE_APP_ROOT + @"\" + GlobalDefs.APP_NAME;
        /// <summary>
        /// Resolves to the same text as GlobalDefs.REGHIVE_APP_ADD_REM_PROGRAMS. This one is built
        /// from APP_NAME while the public one is a literal, so keep the two equal by hand. The path
        /// is the Windows uninstall entry location where installed programs are listed.
        /// </summary>
        internal const string REGHIVE_APP_ADD_REM_PROGRAMS = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + GlobalDefs.APP_NAME;
        /// <summary>
        /// Standard value name under an uninstall entry that holds the version Windows shows for
        /// the program.
        /// </summary>
        internal const string REG_VAL_APP_VERSION = "DisplayVersion";
        /// <summary>
        /// Windows Run key, whose values name programs started at logon. It is relative, so it
        /// applies to whichever root, current user or local machine, the caller opens it under.
        /// </summary>
        internal const string REG_KEY_RUN = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// SetAppConfig in the Updater opens this under HKEY_LOCAL_MACHINE and scans its subkeys
        /// for a .NET 4 install.
        /// </summary>
        internal const string REG_KEY_DOTNET_HIVE = @"Software\Microsoft\NET Framework Setup\NDP";
        internal const string REGKEY_APP_CONFIG = "AppConfig";
        internal const string REGVAL_IS_AUTO_UPDATE = "AutoUpdateSet";
        internal const string REGVAL_LAST_UPDATE_DATETIME = "LastUpdateAt";
        internal const string REGVAL_SEND_ERROR = "SendErrors";
        internal const string REGVAL_SENT_ERROR_LOG = "SentErrorLog";
        internal const string REGVAL_AUTO_SYNC_REMOVABLE_DRIVES = "AutoSyncRemovableDrives";
        /// <summary>
        /// The string is the stored value name, so its spelling must stay exactly as it is;
        /// altering it would stop previously saved settings from being found.
        /// </summary>
        internal const string REGVAL_APP_IS_PREFFERED_DVD_PLAYER = "PrefferredDVDPlayback";
        internal const string REGVAL_PENDING_ERROR_REPORT = "PendingErrRep";
        internal const string REGVAL_SERVICE_ACCOUNTS = "SvcAccts";
        internal const string REGVAL_INSTALL_SOURCE = "InstallSource";
        internal const string REGVAL_SERIAL = "Serial";
        internal const string REGVAL_TOTAL_INVOCATIONS = "TotalInvocations";
        internal const string REGVAL_TOTAL_ABNORMAL_TERMINATIONS = "TotalAbnormalTerminations";
        internal const string REGVAL_FEATURE_BLOCK = "FeatureBlock";
        internal const string REGVAL_WORKING_FOLDER_ROOT = "WorkingFolderRoot";
        internal const string REGVAL_THEME_COLOR = "ThemeColor";
        internal const string REGVAL_VOICE_VOLUME = "VoiceVol";
        internal const string REGVAL_RECENT_FILES = "RecentFiles";
        internal const string REGVAL_LAST_ASSET_UPDATE_DATETIME = "LastAssetUpdate";
        internal const string REGVAL_UPDATE_PENDING = "UpdatePending";
        internal const string REGVAL_VERSION_PENDING = "PendingVer";
        internal const string REGVAL_FB_CONNECT_DATA = "ConData_fb";
        internal const string REGVAL_TWITTER_CONNECT_DATA = "ConData_tw";
        /// <summary>
        /// Paired by name with DEFAULT_MAX_RECENT_FILE_SIZE (10) further down.
        /// </summary>
        internal const string REGVAL_MAX_RECENT_FILE_SIZE = "MaxRecentFileCnt";
        internal const string REGVAL_AUTO_SCROLL_SPEED = "AutoScrollSpeed";
        internal const string REGVAL_ANIMATIONS_ENABLED = "AnimationsEnabled";
        internal const string REGVAL_AUTO_LOGIN_DATA = "ALData";
        internal const string REGVAL_AUTO_LOGIN = "AutoLogin";
        internal const string REGVAL_PROMPT_LINK_FB_LOGIN = "PromptLinkFBLogin";
        internal const string REGVAL_SHOW_SYS_TRAY = "ShowTray";        
        internal const string REGVAL_RE_TARGET_DOT_NET = "ReTargetDotNet";
        internal const string REGKEY_UI_CONFIG = "UIConfig";
        internal const string REGKEY_APP_SERVICE_CONFIG = "SvcConfig";
        internal const string REGVAL_DLL_VERSION = "DllVersion";
        internal const string REGVAL_DLL_PK_TOKEN = "DllPubKeyToken";
        internal const string REGKEY_CONNECTOR_CLASSES = "CONNECTORS";

        /// <summary>
        /// Extensions include the leading dot, the same form Path.GetExtension returns, so they
        /// compare without trimming. Only the four-letter .tiff form is listed.
        /// </summary>
        internal const string FILE_EXT_JPEG = ".jpg";
        internal const string FILE_EXT_TIFF = ".tiff";
        internal const string FILE_EXT_PNG = ".png";

        /// <summary>
        /// Type names are uppercase, so matching text in another case needs a case-insensitive
        /// comparison.
        /// </summary>
        internal const string MEDIA_FILE_TYPE_NAME_JPEG = "JPEG";
        internal const string MEDIA_FILE_TYPE_NAME_PNG = "PNG";
        internal const string MEDIA_FILE_TYPE_NAME_TIF = "TIF";

        internal const string MEDIA_FILE_TYPE_NAME_AVI = "AVI";
        internal const string MEDIA_FILE_TYPE_NAME_WMV = "WMV";
        internal const string MEDIA_FILE_TYPE_NAME_MOV = "MOV";
        internal const string MEDIA_FILE_TYPE_NAME_MPG = "MPG";
        internal const string MEDIA_FILE_TYPE_NAME_MP4 = "MP4";
        internal const string MEDIA_FILE_TYPE_NAME_3GP = "3GP";
        internal const string MEDIA_FILE_TYPE_NAME_DIVX = "DIVX";
        internal const string MEDIA_FILE_TYPE_NAME_MKV = "MKV";
        internal const string MEDIA_FILE_TYPE_NAME_OGG = "OGG";
        internal const string MEDIA_FILE_TYPE_NAME_FLV = "FLV";

        /// <summary>
        /// The value follows the colon directly, so Location: plus Paris gives Location:Paris. Both
        /// prefixes are 9 characters long, so skipping 9 characters recovers the value.
        /// </summary>
        internal const string LOC_NAME_TAG_PREFIX = "Location:";
        internal const string OCCASION_TAG_PREFIX = "Occasion:";

        /// <summary>
        /// Every colon and slash in these namespace URIs is preceded by a backslash, so the strings
        /// are in escaped form and differ from the plain namespace text; use them as they are.
        /// </summary>
        internal const string XMP_NS_SMTP = @"http\:\/\/ns.photometa.example\/photometadata\/1.0\/";
        internal const string XMP_NS_MSPhoto_1_2 = @"http\:\/\/ns.microsoft.com\/photo\/1.2\/";

        internal const int DEFAULT_MAX_RECENT_FILE_SIZE = 10;

        /// <summary>
        /// The order of the supportedRuntime elements sets preference, so this template runs the
        /// program on 4.0 when present and falls back to 2.0.50727. connectionManagement raises the
        /// outgoing HTTP connection limit per host to 100 for every address (*).
        /// </summary>
        internal const string APP_CONFIG_V4 = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                              "<configuration>" +
                                              "<startup>" +
                                              "<supportedRuntime version=\"v4.0\" />" +
                                              "<supportedRuntime version=\"v2.0.50727\" />" +
                                              "</startup>" +
                                              "<system.net>" +
                                              "<connectionManagement>" +
                                              "<add address=\"*\" maxconnection=\"100\" />" +
                                              "</connectionManagement>" +
                                              "</system.net>" +
                                              "</configuration>";
        /// <summary>
        /// Same as APP_CONFIG_V4 but with the runtimes swapped, so 2.0.50727 (the runtime .NET 3.5
        /// builds on) is preferred and 4.0 is the fallback. SetAppConfig writes this one when only
        /// the .NET 4 client profile is found.
        /// </summary>
        internal const string APP_CONFIG_V35 = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                            "<configuration>" +
                                            "<startup>" +
                                            "<supportedRuntime version=\"v2.0.50727\"/>" +
                                            "<supportedRuntime version=\"v4.0\"/>" +
                                            "</startup>" +
                                            "<system.net>" +
                                            "<connectionManagement>" +
                                            "<add address=\"*\" maxconnection=\"100\"/>" +
                                            "</connectionManagement>" +
                                            "</system.net>" +
                                            "</configuration>";
    }

    /// <summary>
    /// Public constants are compiled into every assembly that references them, so changing a value
    /// here requires rebuilding those callers.
    /// </summary>
    public static class GlobalDefs
    {
        public const string APP_ROOT = "WelnoTix";
        /// <summary>
        /// The Updater uses this as the process name, the main window title, and the base of the
        /// executable and .apprel file names; Defs uses it in registry paths. Renaming it changes
        /// all of these at once.
        /// </summary>
        public const string APP_NAME = "Amazifier";
        public const string REGHIVE_APP_ADD_REM_PROGRAMS = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Amazifier";
        public const string REGHIVE_APP_ROOT = @"SOFTWARE\WelnoTix";
        public const string KEY_CONTAINER_NAME = "WelnoTixPrivKeyPair";

        /// <summary>
        /// Absolute page addresses, unlike the relative script paths further down that are joined
        /// to URL_SERVER_HOSTNAME.
        /// </summary>
        public const string URL_RESET_PASSWORD = @"http://www.app-site.example/resetpwd.aspx";
        public const string URL_CHECK_PMT_STATUS = @"http://dyn.app-server.example/appscripts/CheckPaymentStatus.aspx";
        public const string URL_FB_FANPAGE = @"http://www.facebook.com/pages/ExamplePage/000000000000000";
        public const string URL_YOUTUBE_FANPAGE = @"http://www.youtube.com/examplechannel";
        public const string URL_HELP_INDEX_PAGE = @"http://www.app-site.example/helpindex.aspx";
        public const string URL_WHATSUP = @"http://www.app-site.example/happening.aspx";
        public const string URL_LEGAL = @"http://www.app-site.example/Legal.aspx";






        public const string SILVERLIGHT_ASSETS_ROOT = @"";

        public const string URL_SERVER_HOSTNAME = @"http://dyn.app-server.example/";  // must end in /

        /// <summary>
        /// Relative paths with no leading slash. They are appended to URL_SERVER_HOSTNAME, whose
        /// trailing slash supplies the separator, giving for example the server base followed by
        /// AppScripts/SendError.aspx for error reports.
        /// </summary>
        public const string URL_QUERY_SERVER_FOR_UPDATES = @"AppScripts/GetLatestAppVersion.aspx";
        public const string URL_GET_APPREL = @"AppScripts/getapprel.aspx";
        public const string URL_GET_REL_KEY = @"AppScripts/getrelkey.aspx";
        public const string URL_GET_APP_FILE = @"AppScripts/GetAppFile.aspx";
        public const string URL_SEND_ERROR_REPORT = @"AppScripts/SendError.aspx";
        public const string URL_SEND_PREMIUM_QUERY = @"AppScripts/SendPremiumQuery.aspx";
        public const string URL_SEND_FEEDBACK = @"AppScripts/SendFeedback.aspx";



        public const string URI_WELNOTIX_SCHEMA = "welnotix://";
        /// <summary>
        /// Folder names end in a backslash so another name can be appended directly, e.g. install
        /// path + Current Version\ + Amazifier.exe.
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
        /// Unlike its neighbours this name has no trailing backslash, and the Updater builds its
        /// Old Version path the same way, so add a separator before appending a file name.
        /// </summary>
        public const string DIR_NAME_OLD_VERSION = @"Old Version";
        public const string DIR_APP_THUMBS = @"App Thumbs\";
        public const string DIR_RECENT = @"Recent\";
        public const string DIR_IMAGES = @"Images\";
        public const string DIR_WEB_RESOURCES = @"WebResources\";

        public const string FILE_NAME_UPDATER = @"WelnoTix.Updater.exe";

        public const string NEW_VERSION_PREFIX = "_new_";

        /// <summary>
        /// The three sizes are linked. A 1024-bit key gives 1024/8 = 128 bytes of output per block,
        /// and PKCS#1 v1.5 padding takes 11 bytes, leaving 117 bytes of plain input. A 2048-bit key
        /// would need 256 and 245.
        /// </summary>
        public const int ASYMMETRIC_KEY_SIZE = 1024;              //enc o/p=128,          unenc i/p = 117 
        public const int ASYMMETRIC_BLOCK_SIZE = 128;             //enc o/p=ASYM_BLOCK    unenc i/p = ASYM_Block - 11
        public const int ASYMMETRIC_UNENC_BLOCK_SIZE = 117;       //key=1024

        /// <summary>
        /// Hours between automatic update checks; 24 gives one check a day.
        /// </summary>
        public const int AUTO_UPDATE_INTERVAL_HOURS = 24;
        public const int MAX_APP_LOG_FILE_LIFE = 7;
        /// <summary>
        /// Limit of 32768 (2^15) characters for error text.
        /// </summary>
        public const int MAX_ERROR_STRING_LENGTH = 32768;
        /// <summary>
        /// Expressed in ticks, not days: TimeSpan.TicksPerDay is 864,000,000,000, so ten days is
        /// 8,640,000,000,000 ticks. Compare it with tick differences or convert it with
        /// TimeSpan.FromTicks.
        /// </summary>
        public const long CHECK_ASSET_UPDATE_INTERVAL = TimeSpan.TicksPerDay * 10;

        /// <summary>
        /// Eight-character markers that open and close a package.
        /// </summary>
        public const string WELNOTIX_PKG_HEADER = "PBPKGHDR";
        public const string WELNOTIX_PKG_TERMINATOR = "PBPKGTRM";

        /// <summary>
        /// A multipart boundary line is -- followed by the boundary text, and lines end in CRLF;
        /// the closing boundary also ends in --.
        /// </summary>
        public const string MIME_BOUNDARY_PREFIX = "--";
        public const string NEW_LINE = "\r\n";
    }

    /// <summary>
    /// Callback signature for a finished login, carrying the user's ID.
    /// </summary>
    public delegate void UserLoginCompletedDelegate(string userID);
}
