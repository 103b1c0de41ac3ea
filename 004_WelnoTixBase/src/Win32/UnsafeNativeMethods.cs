using System;
using System.Runtime.InteropServices;
using System.Security;

namespace WelnoTix.Base.Win32
{
    /// <summary>
    /// This attribute skips the unmanaged-code permission stack walk on every call, so callers of
    /// these methods must make that check themselves.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class UnsafeNativeMethods
    {
        /// <summary>
        /// Creates a Shell item object from a parsing name.
        /// When the function returns, the IShellItem provides access to the item specified by pszPath.
        /// </summary>
        /// <param name="pszPath"></param>
        /// <param name="pbc"></param>
        /// <param name="riid"></param>
        /// <param name="ppv"></param>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        public static extern void SHCreateItemFromParsingName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            [In] IntPtr pbc,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [Out, MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItem ppv);
    }
}
