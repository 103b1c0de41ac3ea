namespace WelnoTix.Base
{
    /// <summary>
    /// The values are byte-backed and numbered by declaration order from Success = 0. Inserting or
    /// reordering a member shifts every later code, which then no longer matches a server using the
    /// old numbering.
    /// </summary>
    public enum ErrorCodes : byte
    {
        /// <summary>
        /// Executed sucessfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// AssetType not specified.
        /// </summary>
        AssetTypeNotSpecified,

        /// <summary>
        /// AssetGroup not specified.
        /// </summary>
        AssetGroupNotSpecified,

        /// <summary>
        /// AssetGroup not found.
        /// </summary>
        AssetGroupNotFound,

        /// <summary>
        /// AssetType not found.
        /// </summary>
        AssetTypeNotFound,

        /// <summary>
        /// Attempting to create a group that already exists.
        /// </summary>        
        GroupAlreadyExists,

        /// <summary>
        /// Attempting to save an asset with a name that already exists.
        /// </summary>
        AssetNameAlreadyExists,

        /// <summary>
        /// No Asset List found.
        /// </summary>
        AssetListNotFound,

        /// <summary>
        /// No Thumbnail found.
        /// </summary>
        ThumbnailNotFound,

        /// <summary>
        /// No data posted for upload.
        /// </summary>
        NoUploadData,

        /// <summary>
        /// Invalid Asset File Type.
        /// </summary>
        InvalidAssetFileType,

        /// <summary>
        /// This member has no summary but still takes the next sequential value, so it must keep
        /// its position.
        /// </summary>
        AssetFileNotFound,

        /// <summary>
        /// Application name not specified.
        /// </summary>
        AppNameNotSpecified,

        /// <summary>
        /// Requested file not found.
        /// </summary>
        FileNotFound,

        /// <summary>
        /// File extension not specified.
        /// </summary>
        ExtensionNotSpecified,

        /// <summary>
        /// File extension is not valid for the specified asset type.
        /// </summary>
        ExtensionInvalidForAssetType,

        /// <summary>
        /// UserID not specified.
        /// </summary>
        UserIDNotSpecified,

        /// <summary>
        /// UserID is not on file
        /// </summary>
        UserNotFound,

        /// <summary>
        /// Password string does not match password digest on file.
        /// </summary>
        PasswordDoesNotMatch,

        /// <summary>
        /// Generic database error.
        /// </summary>
        DBError,

        /// <summary>
        /// Error during DB connection or transaction.
        /// </summary>
        DBConxError,

        /// <summary>
        /// TrxID Exists.
        /// </summary>
        TrxIDExists,

        /// <summary>
        /// Premium User not found.
        /// </summary>
        PremiumUserNotFound,

        /// <summary>
        /// Premium User found but Subscription Expired.
        /// </summary>
        PremiumSubscriptionExpired,

        /// <summary>
        /// UserID or email could not be found
        /// </summary>
        InvalidUsername,

        /// <summary>
        /// A facebook account with that email id could not be found
        /// or it is not a Premium facebook account
        /// </summary>
        FBUserNotFound,

        /// <summary>
        /// Pinned to 0xFF, the largest byte value, so it stays fixed however many codes are added
        /// above it.
        /// </summary>
        Unknown = 0xFF
    }
}
