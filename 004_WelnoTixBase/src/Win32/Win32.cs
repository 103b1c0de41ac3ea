using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WelnoTix.Base.Win32
{
    /// <summary>
    /// Windows API calls used by the main window (monitor work area, glass frame, cursor), the
    /// editor (delayed file moves) and the updater (closing the running app).
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Message numbers as defined by the Windows API.
        /// </summary>
        public const int WM_GETMINMAXINFO = 0x0024;
        public const int WM_NCHITTEST = 0x0084;
        public const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Marshalled in field order, so the order must match the native struct, with ptReserved
        /// first.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        /// <summary>
        /// A class, not a struct, so GetMonitorInfo fills this instance in place. GetMonitorInfo
        /// fails unless cbSize holds the struct size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        /// <summary>
        /// The native order is left, right, top, bottom; swapping fields would move the glass to
        /// the wrong edges.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error give the reason when this returns false.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        /// <summary>
        /// With PreserveSig off, a failing HRESULT becomes an exception and the native out
        /// parameter becomes the return value.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        /// <summary>
        /// Throws DllNotFoundException where dwmapi.dll does not exist, so callers on such systems
        /// need a guard.
        /// </summary>
        public static bool IsGlassEnabled
        {
            get { return DwmIsCompositionEnabled(); }
        }

        /// <summary>
        /// Extends the glass frame into the window by the given margins, in pixels.
        /// </summary>
        public static void ExtendGlass(Window window, Thickness margin)
        {
            // The handle is zero until the window's source exists, and then the next line fails;
            // call this once the window has a handle.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Without a transparent background WPF paints over the extended frame and the glass
            // shows black.
            HwndSource.FromHwnd(hwnd).CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;
            MARGINS margins = new MARGINS();
            // The casts drop fractions, so a margin of 2.7 becomes 2 pixels.
            margins.cxLeftWidth = (int)margin.Left;
            margins.cxRightWidth = (int)margin.Right;
            margins.cyTopHeight = (int)margin.Top;
            margins.cyBottomHeight = (int)margin.Bottom;
            DwmExtendFrameIntoClientArea(hwnd, ref margins);
        }
    }
}
