/*
 * Makes sure a current copy of a picture sits in the shared picture directory and renders it as an
 * img tag. The static delegates must be set through SetDatabaseDelegates before any instance is
 * built. The constructor looks up the picture of a set for a language, along with its size,
 * extension and CRC32. It rewrites the file only when the registered CRC32 differs or the file is
 * gone, and registers the CRC32 after a non-empty write. ToHtml points at that file; ToText adds
 * nothing to the plain text.
 */
using System;
using System.IO;
using SingleFeeder;

namespace SF_Interface
{
    /// <summary>
    /// The picture of a set in a language, written into the shared picture directory (only when the file registered there
    /// does not have the picture's CRC32) and rendered as an &lt;img&gt; that points at it.
    /// </summary>
    public abstract class SFImageBase : HtmlElement
    {
        public delegate string GetSharedPictureDirectoryDelegate();
        public delegate string GetPictureFileCrc32Delegate(string fileName);
        public delegate bool RegisterPictureFileDelegate(string fileName, string crc32);
        public delegate string GetPictureNameByPictureSetDelegate(int pictureSetId);
        public delegate int GetPictureIdDelegate(int pictureSetId, string shortLang);
        public delegate bool GetPictureFormatDataDelegate(int pictureId, out bool unsupported, out int width, out int height, out string extension, out string crc32);
        public delegate void GetOriginalPictureDataIntoStreamDelegate(int pictureId, bool fallback, Stream stream);
        public delegate Guid GetDatabaseIdDelegate(bool queryAnyway);

        /// <summary>
        /// Null until SetDatabaseDelegates runs, so building an instance before then fails with a
        /// NullReferenceException.
        /// </summary>
        private static GetSharedPictureDirectoryDelegate getSharedPictureDirectory;
        private static GetPictureFileCrc32Delegate getPictureFileCrc32;
        private static RegisterPictureFileDelegate registerPictureFile;
        private static GetPictureNameByPictureSetDelegate getPictureNameByPictureSet;
        private static GetPictureIdDelegate getPictureId;
        private static GetPictureFormatDataDelegate getPictureFormatData;
        private static GetOriginalPictureDataIntoStreamDelegate getOriginalPictureData;

        private readonly string fileName;
        private readonly string filePath;
        private readonly int width;
        private readonly int height;

        /// <summary>
        /// getDatabaseId is taken as SingleFeeder hands it; the shared picture directory is already the database's own.
        /// </summary>
        public static void SetDatabaseDelegates(GetSharedPictureDirectoryDelegate getSharedPictureDirectory,
            GetPictureFileCrc32Delegate getPictureFileCrc32, RegisterPictureFileDelegate registerPictureFile,
            GetPictureNameByPictureSetDelegate getPictureNameByPictureSet, GetPictureIdDelegate getPictureId,
            GetPictureFormatDataDelegate getPictureFormatData, GetOriginalPictureDataIntoStreamDelegate getOriginalPictureData,
            GetDatabaseIdDelegate getDatabaseId)
        {
            SFImageBase.getSharedPictureDirectory = getSharedPictureDirectory;
            SFImageBase.getPictureFileCrc32 = getPictureFileCrc32;
            SFImageBase.registerPictureFile = registerPictureFile;
            SFImageBase.getPictureNameByPictureSet = getPictureNameByPictureSet;
            SFImageBase.getPictureId = getPictureId;
            SFImageBase.getPictureFormatData = getPictureFormatData;
            SFImageBase.getOriginalPictureData = getOriginalPictureData;
        }

        /// <exception cref="ArgumentException">The picture is missing or its format unsupported; the message is for the user.</exception>
        protected SFImageBase(int pictureSetId, string languageShort)
        {
            // A pictureId of zero or less counts as no picture for that language; the || below
            // stops before format data are asked for.
            int pictureId = getPictureId(pictureSetId, languageShort);
            bool unsupported;
            string extension, crc32;
            if (pictureId <= 0 || !getPictureFormatData(pictureId, out unsupported, out width, out height, out extension, out crc32))
                throw new ArgumentException(string.Format(SharedTextResources.SFImage_PictureMissing, languageShort));
            if (unsupported)
                throw new ArgumentException(string.Format(SharedTextResources.SFImage_PictureUnsupported, extension));

            // The name depends only on the set and the extension. Example: a set named Pump with
            // extension png gives Pump.png for every language, so switching to a language whose
            // picture has another CRC32 rewrites that same file.
            fileName = getPictureNameByPictureSet(pictureSetId) + "." + extension;
            filePath = Path.Combine(getSharedPictureDirectory(), fileName);
            // A lookup that returns null for an unregistered file, or any CRC32 mismatch, forces a
            // write; a match still writes when the file was removed from the directory.
            if (getPictureFileCrc32(fileName) != crc32 || !File.Exists(filePath))
            {
                // FileMode.Create truncates an existing file, so a shorter picture never leaves
                // old bytes behind it.
                using (var file = new FileStream(filePath, FileMode.Create))
                {
                    getOriginalPictureData(pictureId, true, file);
                }
                // The using has closed the file, so its length is final; zero bytes means no data
                // came back, and the file is deleted unregistered so the next attempt writes
                // again.
                if (new FileInfo(filePath).Length == 0)
                {
                    File.Delete(filePath);
                    throw new ArgumentException(string.Format(SharedTextResources.SFImage_PictureMissing, languageShort));
                }
                // Registering only after a non-empty write lets later instances for the same file
                // skip the copy.
                registerPictureFile(fileName, crc32);
            }
        }

        public override string ToHtml()
        {
            return string.Format("<img src=\"{0}\" width=\"{1}\" height=\"{2}\" alt=\"{3}\">",
                Encode(new Uri(filePath).AbsoluteUri), width, height, Encode(fileName));
        }

        public override string ToText()
        {
            return string.Empty;
        }
    }
}
