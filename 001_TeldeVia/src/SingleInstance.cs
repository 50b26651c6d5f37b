using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace TeldeVia
{
    /// <summary>
    /// Keeps one instance per session. Other programs, and a second start of this one, reach the
    /// running instance with registered window messages broadcast to all top-level windows.
    /// </summary>
    public static class SingleInstance
    {
        private const string ACTIVATE_MSG = "UWM_IRP_ACTIVATE_MSG";
        private const string OPEN_MINI_VIEW_MSG = "UWM_IRP_OPEN_MINI_VIEW_MSG";
        private const int HWND_BROADCAST = 0xFFFF;

        /// <summary>
        /// Asks the running instance to show its main window.
        /// </summary>
        public static readonly int UWM_IRP_ACTIVATE_MSG = (int)RegisterWindowMessage(ACTIVATE_MSG);
        /// <summary>
        /// Asks the running instance to open the mini view.
        /// </summary>
        public static readonly int UWM_IRP_OPEN_MINI_VIEW_MSG = (int)RegisterWindowMessage(OPEN_MINI_VIEW_MSG);

        private static Mutex _mutex;

        /// <summary>
        /// True for the first instance, which then holds the mutex for the whole run.
        /// </summary>
        public static bool Start()
        {
            bool isFirstInstance;
            _mutex = new Mutex(true, "TeldeVia.SingleInstance", out isFirstInstance);
            return isFirstInstance;
        }

        public static void ActivateRunningInstance()
        {
            PostMessage((IntPtr)HWND_BROADCAST, (uint)UWM_IRP_ACTIVATE_MSG, IntPtr.Zero, IntPtr.Zero);
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
