/*
 * Puts one piece of content on the clipboard in every format it has and pastes it into the client
 * window with Ctrl+V. The caller's two delegates raise that window and report whether it ended up
 * active.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using MIFInterface;
using SF_Interface;
using SingleFeeder;

namespace SatelliteInterface
{
    /// <summary>
    /// Puts the HTML, the plain text and (for FrameMaker) the MIF on the clipboard, brings the editor to the front and pastes.
    /// </summary>
    public class SatelliteSender
    {
        private const byte KeyV = 0x56;
        private readonly Func<bool> bringClientWindowToTop;
        private readonly Func<bool> checkClientWindow;

        public event EventHandler Sent;

        public SatelliteSender(Func<bool> bringClientWindowToTop, Func<bool> checkClientWindow)
        {
            this.bringClientWindowToTop = bringClientWindowToTop;
            this.checkClientWindow = checkClientWindow;
        }

        public void SendToClient(HtmlFragmentBuilder fragmentBuilder, MIFContainerBase mifContainer)
        {
            var data = new DataObject();
            data.SetData(DataFormats.Html, fragmentBuilder.ClipboardHtml);
            if (fragmentBuilder.PlainText != null)
                data.SetData(DataFormats.UnicodeText, fragmentBuilder.PlainText);
            // The MIF goes on as a stream of UTF-8 bytes under the custom MIF format, and only for
            // paragraphs of a FrameMaker document.
            if (mifContainer != null && mifContainer.HasMIF)
                data.SetData(MIFContainerBase.ClipboardFormat, new MemoryStream(Encoding.UTF8.GetBytes(mifContainer.GetMIF())));
            // Passing true keeps the data on the clipboard after this program exits.
            Clipboard.SetDataObject(data, true);

            bringClientWindowToTop();
            // Only this check decides; on failure the data stays on the clipboard, with no paste
            // and no Sent event.
            if (!checkClientWindow())
            {
                FGMessageBox.Show(SharedTextResources.Satellite_MessageClientWindowNotActive, null, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            NativeMethods.SendCtrlKey(KeyV);
            Sent?.Invoke(this, EventArgs.Empty);
        }
    }
}
