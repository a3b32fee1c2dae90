using System;
using System.IO;

namespace SingleFeeder
{
    public static class TempFileManager
    {
        /// <summary>
        /// A new, empty folder of its own in the temp directory.
        /// </summary>
        public static string GetTempPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "SingleFeeder", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
