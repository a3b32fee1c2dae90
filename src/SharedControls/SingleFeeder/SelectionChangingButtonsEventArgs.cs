using System;

namespace SingleFeeder
{
    /// <summary>
    /// Asks, on a selection change, whether the two send buttons are enabled.
    /// </summary>
    public class SelectionChangingButtonsEventArgs : EventArgs
    {
        public bool EnableButton1 { get; set; }
        public bool EnableButton2 { get; set; }
    }
}
