using System;
using System.Runtime.InteropServices;

namespace QuaveRix.Services
{
    public static class NativeCalls
    {
        private const int SwRestore = 9;

        /// <summary>
        /// Restores the window if it is minimized and brings it to the foreground.
        /// </summary>
        public static void ActivateWindow(IntPtr windowHandle)
        {
            if (IsIconic(windowHandle))
            {
                ShowWindow(windowHandle, SwRestore);
            }

            SetForegroundWindow(windowHandle);
        }

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
