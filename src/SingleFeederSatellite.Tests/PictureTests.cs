/*
 * Checks SatelliteImage against in-memory database delegates: a temp folder per test, a dictionary
 * of registered CRCs and a counter of picture writes. The constructor sets the delegates before
 * any image is made. The tests then check the written file, the registered CRC, the HTML and the
 * write count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SF_Interface;
using Xunit;

namespace SingleFeederSatellite.Tests
{
    public class PictureTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own GUID-named folder
        /// and shares no files with the others.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "PictureTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Maps a file name to its CRC, and the lookup delegate returns null for a name that is not
        /// in it.
        /// </summary>
        private readonly Dictionary<string, string> registered = new Dictionary<string, string>();
        private int written;
        private bool unsupported;

        public PictureTests()
        {
            Directory.CreateDirectory(directory);
            // The set name "ventil" plus the extension "png" gives the file name "ventil.png",
            // which the test asserts on.
            SFImageBase.SetDatabaseDelegates(
                () => directory,
                fileName => registered.ContainsKey(fileName) ? registered[fileName] : null,
                (fileName, crc32) => { registered[fileName] = crc32; return true; },
                setId => "ventil",
                (setId, lang) => lang == "en" ? 11 : -1,
                GetPictureFormatData,
                (pictureId, fallback, stream) => { written++; stream.Write(new byte[] { 1, 2, 3 }, 0, 3); },
                queryAnyway => Guid.Empty);
        }

        private bool GetPictureFormatData(int pictureId, out bool isUnsupported, out int width, out int height, out string extension, out string crc32)
        {
            isUnsupported = unsupported;
            width = 20;
            height = 10;
            extension = "png";
            crc32 = "1a2b3c4d";
            return true;
        }

        [Fact]
        public void PictureIsWrittenOnceWhileItsCrcIsRegistered()
        {
            // The second image for the same set and language must not write the file again,
            // because the registered CRC equals the one from GetPictureFormatData.
            var image = new SatelliteImage(1, "en");
            new SatelliteImage(1, "en");

            Assert.Equal(1, written);
            Assert.Equal("1a2b3c4d", registered["ventil.png"]);
            string path = Path.Combine(directory, "ventil.png");
            Assert.Equal(3, new FileInfo(path).Length);
            Assert.Equal("<img src=\"" + new Uri(path).AbsoluteUri + "\" width=\"20\" height=\"10\" alt=\"ventil.png\">", image.ToHtml());

            // A registered CRC that differs from the format data's CRC makes the next image write
            // the file again.
            registered["ventil.png"] = "00000000";
            new SatelliteImage(1, "en");
            Assert.Equal(2, written);
        }

        [Fact]
        public void UnsupportedOrMissingPictureThrowsArgumentException()
        {
            // For "de" the language delegate returns -1, and the unsupported flag is the second
            // case. Neither case may write a picture.
            Assert.Throws<ArgumentException>(() => new SatelliteImage(1, "de"));
            unsupported = true;
            Assert.Throws<ArgumentException>(() => new SatelliteImage(1, "en"));
            Assert.Equal(0, written);
        }
    }
}
