namespace WelnoTix.Base.Win32
{
    /// <summary>
    /// Flags specifying options for moving files.
    /// </summary>
    public enum MoveFileFlags : uint
    {
        /// <summary>
        /// If a file named lpNewFileName exists, the function replaces its contents with the contents of the lpExistingFileName file, provided that security requirements regarding access control lists (ACLs) are met.
        /// </summary>
        MOVEFILE_REPLACE_EXISTING = 0x00000001,

        /// <summary>
        /// If the file is to be moved to a different volume, the function simulates the move by using the CopyFile and DeleteFile functions.
        /// </summary>
        MOVEFILE_COPY_ALLOWED = 0x00000002,

        /// <summary>
        /// The system does not move the file until the operating system is restarted.The system moves the file immediately after AUTOCHK is executed, but before creating any paging files.Consequently, this parameter enables the function to delete paging files from previous startups.
        /// </summary>
        MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,

        /// <summary>
        /// The function does not return until the file has actually been moved on the disk.
        /// </summary>
        MOVEFILE_WRITE_THROUGH = 0x00000008,

        /// <summary>
        /// Reserved for future use.
        /// </summary>
        MOVEFILE_CREATE_HARDLINK = 0x00000010,

        /// <summary>
        /// The function fails if the source file is a link source, but the file cannot be tracked after the move.This situation can occur if the destination is a volume formatted with the FAT file system.
        /// </summary>
        MOVEFILE_FAIL_IF_NOT_TRACKABLE = 0x00000020,
    }
}
