/*
 * Wraps the Win32 calls that register a global hotkey, find and raise the foreground window, and
 * synthesize keystrokes; SendCtrlKey sends a Ctrl shortcut to whichever window has the focus.
 */
using System;
using System.Runtime.InteropServices;

namespace SatelliteInterface
{
    internal static class NativeMethods
    {
        internal const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Modifier flags for RegisterHotKey, combined with a bitwise OR.
        /// </summary>
        internal const uint MOD_ALT = 0x1;
        internal const uint MOD_CONTROL = 0x2;
        internal const uint MOD_SHIFT = 0x4;
        private const byte VK_SHIFT = 0x10;
        private const byte VK_CONTROL = 0x11;
        private const byte VK_MENU = 0x12;
        private const uint KEYEVENTF_KEYUP = 0x2;

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        /// <summary>
        /// Releases the modifier keys that the user may still hold for the hotkey, then presses Ctrl with the key.
        /// </summary>
        internal static void SendCtrlKey(byte key)
        {
            // Shift, Alt and Ctrl still held from the hotkey would otherwise combine with the key,
            // giving for example Ctrl+Shift+C instead of Ctrl+C.
            foreach (byte modifier in new[] { VK_SHIFT, VK_MENU, VK_CONTROL })
            {
                keybd_event(modifier, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            }
            // Ctrl goes down before the key and comes up after it, so the target sees one Ctrl+key
            // press.
            keybd_event(VK_CONTROL, 0, 0, UIntPtr.Zero);
            keybd_event(key, 0, 0, UIntPtr.Zero);
            keybd_event(key, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}
