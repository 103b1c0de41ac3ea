/*
 * Holds constants used only inside this assembly: registry key paths and value names for install,
 * app, UI and service settings, media file extensions and type names, tag prefixes, escaped
 * metadata namespace URIs, and two app.config documents. Names starting with REGKEY name keys and
 * REGVAL name values, but nothing here ties a value to the key it lives under. Because these are
 * const, their text is compiled into every caller.
 */
namespace WelnoTix.Base
{
    internal static class Defs
    {
        internal const string REGKEY_INSTALLATION = "Installation";

        /// <summary>
        /// Registry values are found by their name text, so changing any of these strings, even its
        /// spelling, reads and writes a different value and loses whatever was stored under the old
        /// name.
        /// </summary>
        internal const string REGVAL_INSTALL_PATH = "InstallationPath";
        internal const string REGVAL_INSTALL_GUID = "InstallationGuid";
        internal const string REGVAL_INSTALL_VERSION = "InstalledVersion"; 

        /// <summary>
        /// Sits one level below GlobalDefs.REGHIVE_APP_ROOT; the path names no hive, so the code
        /// that opens it picks HKLM or HKCU.
        /// </summary>
        internal const string REGHIVE_APP_ROOT = @"SOFTWARE\WelnoTix\Amazifier";
        /// <summary>
        /// Same text as GlobalDefs.REGHIVE_APP_ADD_REM_PROGRAMS; Windows lists installed programs
        /// under the Uninstall key, and DisplayVersion is the standard value shown there.
        /// </summary>
        internal const string REGHIVE_APP_ADD_REM_PROGRAMS = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Amazifier";
        internal const string REG_VAL_APP_VERSION = "DisplayVersion";
        /// <summary>
        /// Windows starts each program listed under the Run key at user logon.
        /// </summary>
        internal const string REG_KEY_RUN = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Key where .NET Framework setup records which framework versions are installed.
        /// </summary>
        internal const string REG_KEY_DOTNET_HIVE = @"Software\Microsoft\NET Framework Setup\NDP";

        internal const string REGKEY_APP_CONFIG = "AppConfig";

        internal const string REGVAL_IS_AUTO_UPDATE = "AutoUpdateSet";
        internal const string REGVAL_LAST_UPDATE_DATETIME = "LastUpdateAt";
        internal const string REGVAL_SEND_ERROR = "SendErrors";
        internal const string REGVAL_SENT_ERROR_LOG = "SentErrorLog";
        internal const string REGVAL_AUTO_SYNC_REMOVABLE_DRIVES = "AutoSyncRemovableDrives";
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

        internal const string REGVAL_LAST_ASSET_UPDATE_DATETIME = "LastAssetUpdate";

        internal const string REGVAL_UPDATE_PENDING = "UpdatePending";
        internal const string REGVAL_VERSION_PENDING = "PendingVer";
        internal const string REGVAL_FB_CONNECT_DATA = "ConData_fb";
        internal const string REGVAL_TWITTER_CONNECT_DATA = "ConData_tw";
        /// <summary>
        /// Default of 10, paired by name with REGVAL_MAX_RECENT_FILE_SIZE.
        /// </summary>
        internal const int DEFAULT_MAX_RECENT_FILE_SIZE = 10;

        // connector types
        internal const string REGKEY_CONNECTOR_CLASSES = "CONNECTORS";

        // standard media file type names - used in metadata tagging
        internal const string FILE_EXT_JPEG = ".jpg";
        /// <summary>
        /// Extensions keep the leading dot, as Path.GetExtension returns them; TIFF uses four
        /// letters, so ".tif" does not equal this constant.
        /// </summary>
        internal const string FILE_EXT_TIFF = ".tiff";
        internal const string FILE_EXT_PNG = ".png";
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

        // embedded tags
        internal const string LOC_NAME_TAG_PREFIX = "Location:";
        internal const string OCCASION_TAG_PREFIX = "Occasion:";

        // Name space URIs
        internal const string XMP_NS_SMTP = @"http\:\/\/ns.vendor.example\/photometadata\/1.0\/";
        /// <summary>
        /// Backslashes escape ':' and '/' so each URI can sit inside a metadata query path; strip
        /// them to get a plain URI.
        /// </summary>
        internal const string XMP_NS_MSPhoto_1_2 = @"http\:\/\/ns.microsoft.com\/photo\/1.2\/";

        // Bug mitigation
        internal const string APP_CONFIG_V4 = @"<?xml version=""1.0"" encoding=""utf-8"" ?><configuration><startup><supportedRuntime version=""v4.0"" /><supportedRuntime version=""v2.0.50727"" /></startup><system.net><connectionManagement><add address=""*"" maxconnection=""100"" /></connectionManagement></system.net></configuration>";
        /// <summary>
        /// Both documents allow runtimes v4.0 and v2.0.50727 and differ only in order; the loader
        /// takes the first listed runtime that is installed, so V4 prefers 4.0 and V35 prefers
        /// 2.0.50727, the runtime .NET 3.5 runs on. Each also raises the outgoing connection limit
        /// to 100 for every address ("*").
        /// </summary>
        internal const string APP_CONFIG_V35 = @"<?xml version=""1.0"" encoding=""utf-8"" ?><configuration><startup><supportedRuntime version=""v2.0.50727""/><supportedRuntime version=""v4.0""/></startup><system.net><connectionManagement><add address=""*"" maxconnection=""100""/></connectionManagement></system.net></configuration>";
    }
}
