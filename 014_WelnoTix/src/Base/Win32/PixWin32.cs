/*
 * Declares Windows shell interop: flag enums whose values mirror native constants, and one
 * P/Invoke entry point that creates a shell item from a path.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Interop;

namespace WelnoTix.Base.Win32
{
    /// <summary>
    /// Distinct bits meant to be OR-ed, e.g. REPLACE_EXISTING | WRITE_THROUGH = 0x09.
    /// </summary>
    public enum MoveFileFlags : uint
    {
        MOVEFILE_REPLACE_EXISTING = 0x00000001,
        MOVEFILE_COPY_ALLOWED = 0x00000002,
        MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
        MOVEFILE_WRITE_THROUGH = 0x00000008,
        MOVEFILE_CREATE_HARDLINK = 0x00000010,
        MOVEFILE_FAIL_IF_NOT_TRACKABLE = 0x00000020,
    }

    /// <summary>
    /// The set of possible options to use when retrieving the HBITMAP / HICON for a Shell Item.
    /// </summary>
    [System.Flags]
    public enum SIIGBF
    {
        /// <summary>
        /// Zero is the value when no other bit is set, so HasFlag(SIIGBF_RESIZETOFIT) is true for
        /// every value.
        /// </summary>
        SIIGBF_RESIZETOFIT = 0x00,
        SIIGBF_BIGGERSIZEOK = 0x01,
        SIIGBF_MEMORYONLY = 0x02,
        SIIGBF_ICONONLY = 0x04,
        SIIGBF_THUMBNAILONLY = 0x08,
        SIIGBF_INCACHEONLY = 0x10,
    }


    /// <summary>
    /// With PreserveSig false, a failing HRESULT is thrown as an exception instead of returned.
    /// IidParameterIndex 2 makes the returned interface the one named by riid.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static class UnsafeNativeMethods
    {
        // https://msdn.microsoft.com/en-us/library/windows/desktop/bb762118
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        public static extern void SHCreateItemFromParsingName(
            [In][MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            [In] IntPtr pbc,
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItem ppv);

    }
}
