namespace Amazifier
{
    /// <summary>
    /// Kinds of undo records; CombineAllUndo has no comment of its own.
    /// </summary>
    public enum ActionType
    {
        WholeImageUndo,   // Undo Whole Image
        RectRegionUndo,   // Undo Rectangular Region
        PixElementUndo,   // Undo PixElement
        PixElementTextUndo,   // Undo PixElement Text editing
        ScribbleUndo,   // Undo Scribble
        CombineAllUndo
    }

    static class Defs
    {
        public const string UPDATER_COMMAND_LINE_UPDATE = @"-update";

        /// <summary>
        /// Worker loop pause between passes, in milliseconds.
        /// </summary>
        public const int APP_WORKER_THREAD_SLEEP_TIME = 1000; //in milliseconds

        public const int DEF_AUTOSCROLL_SPEED = 20; // default scrolling speed
        public const int DEF_AUTOSCROLL_DISPLAY_SPEED = 2; // amazifier scrolling display speed

        /// <summary>
        /// 100 MB, since 1048576 * 100 = 104857600 bytes.
        /// </summary>
        public const long MAX_UNDO_FOLDER_SIZE = 1048576 * 100;

        // main panel animation durations
        public const double PANEL_SHOW_ANIM_DURATION = 0.0;
        public const double PANEL_HIDE_ANIM_DURATION = 0.0;

        /// <summary>
        /// Registry hive used to look up installed .NET Framework setups.
        /// </summary>
        public const string REG_KEY_DOTNET_HIVE = @"Software\Microsoft\NET Framework Setup\NDP";
        public const string REGKEY_INSTALLATION = @"Installation";
        public const string REGVAL_INSTALL_PATH = @"InstallationPath";
        public const string REGVAL_INSTALL_GUID = @"InstallationGuid";
        public const string REGVAL_INSTALL_VERSION = @"InstalledVersion";

        public const string URL_INVITE_FB_FRIENDS_GO_PREMIUM = @"http://www.photofun.example/invite.htm";
    }
}
