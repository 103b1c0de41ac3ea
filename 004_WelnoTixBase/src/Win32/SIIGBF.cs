namespace WelnoTix.Base.Win32
{
    /// <summary>
    /// Describes the thumbnail retrieval options
    /// </summary>
    [System.Flags]
    public enum SIIGBF : int
    {
        
        /// <summary>
        /// Resizes the image returned, as needed, to maintain its original aspect ratio. By default, the shell item is resized to fit in a square bounding box of the specified size. (SIIGBF_RESIZETOFIT)
        /// </summary>
        SIIGBF_RESIZETOFIT = 0x00,
       
        /// <summary>
        /// If the retrieval of an image otherwise fails, allows the image to be stretched to the required size for the returned image. (SIIGBF_BIGGERSIZEOK)
        /// </summary>
        SIIGBF_BIGGERSIZEOK = 0x01,
       
        /// <summary>
        /// If the shell item is not a memory-based object, such as a file system object but not a video playing in a window, returns the file's thumbnail, not a frame shot of the item. This can save excessive paging and CPU time. This flag provides a preview of the item. (SIIGBF_MEMORYONLY)
        /// </summary>
        SIIGBF_MEMORYONLY = 0x02,
       
        /// <summary>
        /// Retrieves only the icon, not the thumbnail. This helps provide retrieval performance. (SIIGBF_ICONONLY)
        /// </summary>
        SIIGBF_ICONONLY = 0x04,
       
        /// <summary>
        /// If the thumbnail or icon does not exist in the cache, return an error from GetImage. This retrieves an image if it exists in the system image cache, and avoids any computation. (SIIGBF_THUMBNAILONLY)
        /// </summary>
        SIIGBF_THUMBNAILONLY = 0x08,
       
        /// <summary>
        /// Does not create a thumbnail on-the-fly if one does not exist in the cache. This avoids any computation and only retrieves the thumbnail or icon from the system image cache. (SIIGBF_INCACHEONLY)
        /// </summary>
        SIIGBF_INCACHEONLY = 0x10,
    }
}
