using System.Runtime.InteropServices;

namespace WelnoTix.Base.Win32
{
    /// <summary>
    /// Native SIZE structure: a width and a height in pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int cx;
        public int cy;

        public SIZE(int cx, int cy)
        {
            this.cx = cx;
            this.cy = cy;
        }
    }
}
