using System;
using System.Runtime.InteropServices;

namespace WelnoTix.Base.Win32
{
    /// <summary>
    /// knows how to get the image associated with this shell item object
    /// </summary>
    [ComImport]
    [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItemImageFactory
    {
        /// <summary>
        /// Method order must match the native interface layout. phbm receives a GDI bitmap handle,
        /// which the caller must release with DeleteObject.
        /// </summary>
        void GetImage([In, MarshalAs(UnmanagedType.Struct)]SIZE size, [In]SIIGBF flags, out IntPtr phbm);
    }

    /// <summary>
    /// represents a single item in the shell namespace.
    /// </summary>
    [ComImport]
    [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItem
    {
        /// <summary>
        /// These methods must stay in this order because COM calls them by vtable slot. Removing or
        /// reordering one calls the wrong native method.
        /// </summary>
        void BindToHandler(IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid bhid, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);
        void GetParent(out IShellItem ppsi);
        /// <summary>
        /// ppszName points to a native string, which the caller must free with CoTaskMemFree.
        /// </summary>
        void GetDisplayName(SIGDN sigdnName, out IntPtr ppszName);
        void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);
        void Compare(IShellItem psi, uint hint, out int piOrder);
    }
}
