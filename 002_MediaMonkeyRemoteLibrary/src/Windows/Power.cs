/*
 * Wraps Windows power and display controls as static calls: sleep and hibernate go through
 * powrprof, locking through user32, the screen saver and monitor power through a WM_SYSCOMMAND
 * broadcast, and shutdown and restart through shutdown.exe.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MediaMonkey_Remote_Library.Windows
{
    /// <summary>
    /// Puts the computer and its screen to sleep, locks or shuts it down (Windows calls).
    /// </summary>
    public static class Power
    {
        private const int HWND_BROADCAST = 0xFFFF;
        /// <summary>
        /// WM_SYSCOMMAND carries one of the two SC_ codes below in wParam, asking top-level windows
        /// to start the screen saver or change monitor power.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_SCREENSAVE = 0xF140;
        private const int SC_MONITORPOWER = 0xF170;

        [DllImport("powrprof.dll", SetLastError = true)]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool LockWorkStation();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static void Hibernate()
        {
            // The first argument picks hibernate over sleep, and the two false values leave the
            // suspend unforced with wake events enabled.
            SetSuspendState(true, false, false);
        }

        public static void Sleep()
        {
            SetSuspendState(false, false, false);
        }

        /// <summary>
        /// Puts the screen into low power.
        /// </summary>
        public static void BlackScreen()
        {
            MonitorPower(1);
        }

        public static void ScreenSaver()
        {
            SendMessage((IntPtr)HWND_BROADCAST, WM_SYSCOMMAND, (IntPtr)SC_SCREENSAVE, IntPtr.Zero);
        }

        public static void Lock()
        {
            LockWorkStation();
        }

        public static void ScreenOff()
        {
            MonitorPower(2);
        }

        public static void ScreenOn()
        {
            MonitorPower(-1);
        }

        public static void Shutdown()
        {
            // /s shuts down, and /t 0 sets a delay of zero seconds before it starts.
            Process.Start("shutdown.exe", "/s /t 0");
        }

        public static void Restart()
        {
            Process.Start("shutdown.exe", "/r /t 0");
        }

        private static void MonitorPower(int state)
        {
            // For SC_MONITORPOWER the lParam is the state: 1 is low power, 2 is off and -1 is on.
            // HWND_BROADCAST sends the message to every top-level window.
            SendMessage((IntPtr)HWND_BROADCAST, WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER, (IntPtr)state);
        }
    }
}
