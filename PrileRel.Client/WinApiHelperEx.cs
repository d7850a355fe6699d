/*
 * Stops a WPF window from being moved by hooking its Win32 message loop and swallowing the system
 * move command.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace PrileRel.Client
{
    public static class WinApiHelperEx
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE = 0xF010;

        // keeps the till's window from being moved
        public static void AddHookToWindow(Window window)
        {
            // The window needs its Win32 handle already, from SourceInitialized on; before that
            // Handle is zero.
            HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The system uses the low four bits of wParam, so they are masked off: a title-bar
            // drag arrives as 0xF012 and masks to SC_MOVE.
            if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_MOVE)
            {
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
