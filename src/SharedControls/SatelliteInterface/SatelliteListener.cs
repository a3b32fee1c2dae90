/*
 * Registers a global hotkey on a hidden message window and, when it fires, copies the selection
 * out of the window that had the foreground. WndProc routes the hotkey message to OnHotkey, which
 * clears the clipboard, sends Ctrl+C and starts a timer. captureTimer_Tick then reads the
 * clipboard text into CapturedText and raises TextCaptured. Reset clears CapturedText between
 * captures.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using SingleFeeder;

namespace SatelliteInterface
{
    /// <summary>
    /// Listens for the global hotkey. On it, raises HotkeyShowPress, then copies the selection of the editor (the window
    /// that was in the foreground) with Ctrl+C and raises TextCaptured with the CapturedText.
    /// </summary>
    public class SatelliteListener
    {
        /// <summary>
        /// Identifies this listener's hotkey both in RegisterHotKey and in the wParam of WM_HOTKEY.
        /// </summary>
        private const int HotkeyId = 0x5346;
        /// <summary>
        /// The time the editor gets to put its copy on the clipboard before the clipboard is read.
        /// </summary>
        private static readonly TimeSpan CopyDelay = TimeSpan.FromMilliseconds(200);

        private readonly HwndSource messageWindow;
        private readonly DispatcherTimer captureTimer;

        public event EventHandler HotkeyShowPress;
        public event EventHandler TextCaptured;
        public event EventHandler AfterReset;

        /// <param name="altGrNeeded">AltGr is Ctrl + Alt to Windows.</param>
        /// <param name="fKey">The key's name, e.g. F9.</param>
        public SatelliteListener(bool strgNeeded, bool altNeeded, bool shiftNeeded, bool altGrNeeded, string fKey)
        {
            // Example: altGrNeeded alone gives MOD_CONTROL | MOD_ALT = 0x3, the same as strgNeeded
            // together with altNeeded.
            uint modifiers = (strgNeeded || altGrNeeded ? NativeMethods.MOD_CONTROL : 0)
                | (altNeeded || altGrNeeded ? NativeMethods.MOD_ALT : 0)
                | (shiftNeeded ? NativeMethods.MOD_SHIFT : 0);
            // A window with style 0 is never shown; it only gives the hotkey a handle to post
            // WM_HOTKEY to.
            messageWindow = new HwndSource(new HwndSourceParameters("SatelliteListener") { WindowStyle = 0 });
            messageWindow.AddHook(WndProc);
            Keys key;
            // Enum.TryParse maps a name such as F9 to Keys.F9, whose value is the virtual key code
            // RegisterHotKey takes; registration fails, for one, when another program already
            // holds the same combination.
            Unreliable = !Enum.TryParse(fKey, out key)
                || !NativeMethods.RegisterHotKey(messageWindow.Handle, HotkeyId, modifiers, (uint)key);

            captureTimer = new DispatcherTimer { Interval = CopyDelay };
            captureTimer.Tick += captureTimer_Tick;
        }

        /// <summary>
        /// True when the hotkey could not be registered.
        /// </summary>
        public bool Unreliable { get; private set; }

        public string CapturedText { get; private set; }

        public void Reset()
        {
            CapturedText = null;
            AfterReset?.Invoke(this, EventArgs.Empty);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_HOTKEY && wParam.ToInt32() == HotkeyId)
            {
                handled = true;
                try
                {
                    OnHotkey();
                }
                catch (Exception ex)
                {
                    // Exceptions are logged here so that none escapes into the window's message
                    // loop.
                    SimpleHelper.LogExceptionAndMethod(ex);
                }
            }
            return IntPtr.Zero;
        }

        private void OnHotkey()
        {
            // Taken before HotkeyShowPress, because its handlers may bring this program's own
            // window to the front.
            IntPtr editor = NativeMethods.GetForegroundWindow();
            HotkeyShowPress?.Invoke(this, EventArgs.Empty);

            uint processId;
            NativeMethods.GetWindowThreadProcessId(editor, out processId);
            // When the foreground window belongs to this process, there is no external editor to
            // copy from.
            if (processId == Process.GetCurrentProcess().Id)
                return;

            if (NativeMethods.GetForegroundWindow() != editor)
                NativeMethods.SetForegroundWindow(editor);
            // Clearing first ensures the text read on the tick comes from this copy and not from
            // an earlier one.
            System.Windows.Clipboard.Clear();
            NativeMethods.SendCtrlKey((byte)Keys.C);
            captureTimer.Start();
        }

        private void captureTimer_Tick(object sender, EventArgs e)
        {
            // Stopped at once, so each hotkey gives one read; with no text after the delay,
            // CapturedText keeps its old value and no event is raised.
            captureTimer.Stop();
            if (System.Windows.Clipboard.ContainsText())
            {
                CapturedText = System.Windows.Clipboard.GetText();
                TextCaptured?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
