/*
 * Declares a P/Invoke binding to user32's GetActiveWindow, which returns the calling thread's
 * active window handle.
 */
using System.Runtime.InteropServices;

namespace QuaveRix.Controls.MessageBoxEx
{
    public static class UnsafeNativeCalls
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern System.IntPtr GetActiveWindow();
    }
}
