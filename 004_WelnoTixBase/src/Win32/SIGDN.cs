namespace WelnoTix.Base.Win32
{
    /// <summary>
    /// Specifies the form of display name that is retrieved by IShellItem::GetDisplayName.
    /// </summary>
    public enum SIGDN : uint
    {
        /// <summary>
        /// SIGDN_NORMALDISPLAY
        /// </summary>
        NORMALDISPLAY = 0x00000000,
        
        /// <summary>
        /// SIGDN_PARENTRELATIVEPARSING
        /// </summary>
        PARENTRELATIVEPARSING = 0x80018001,

        /// <summary>
        /// SIGDN_PARENTRELATIVEFORADDRESSBAR
        /// </summary>
        PARENTRELATIVEFORADDRESSBAR = 0x8007c001,

        /// <summary>
        /// SIGDN_DESKTOPABSOLUTEPARSING
        /// </summary>
        DESKTOPABSOLUTEPARSING = 0x80028000,

        /// <summary>
        /// SIGDN_PARENTRELATIVEEDITING
        /// </summary>
        PARENTRELATIVEEDITING = 0x80031001,

        /// <summary>
        /// SIGDN_DESKTOPABSOLUTEEDITING
        /// </summary>
        DESKTOPABSOLUTEEDITING = 0x8004c000,

        /// <summary>
        /// SIGDN_FILESYSPATH
        /// </summary>
        FILESYSPATH = 0x80058000,

        /// <summary>
        /// SIGDN_URL
        /// </summary>
        URL = 0x80068000
    }
}
