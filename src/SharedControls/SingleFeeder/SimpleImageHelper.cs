/*
 * Turns the preview bytes that a caller's delegate returns for an id into a frozen WPF bitmap, or
 * gives null when there are none.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SingleFeeder
{
    public class SimpleImageHelper
    {
        /// <summary>
        /// The preview picture of the id, null when it has none.
        /// </summary>
        public ImageSource GetPreviewImage(int id, Func<int, MemoryStream> getPreviewData)
        {
            using (MemoryStream data = getPreviewData(id))
            {
                if (data == null)
                    return null;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the using block can dispose the
                // stream before the image is displayed.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = data;
                image.EndInit();
                // Freezing makes the bitmap read-only, so it can be used from threads other than
                // the one that created it.
                image.Freeze();
                return image;
            }
        }
    }
}
