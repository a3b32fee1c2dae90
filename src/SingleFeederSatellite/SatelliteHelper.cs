using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using SingleFeeder;

namespace SingleFeederSatellite
{
    public static class SatelliteHelper
    {
        /// <summary>
        /// Logs the exception and tells the user (also from a background thread).
        /// </summary>
        public static void LogErrorAndInfoToUser(Exception ex)
        {
            SimpleHelper.LogExceptionAndMethod(ex);
            FGMessageBox.Show(string.Format(SharedTextResources.Satellite_MessageError, ex.Message), SharedTextResources.ErrorHeader,
                MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Writes the document into a temp folder of its own and opens it with its program.
        /// </summary>
        public static void OpenDocumentBytes(byte[] buffer, string fileName)
        {
            string path = Path.Combine(TempFileManager.GetTempPath(), fileName);
            File.WriteAllBytes(path, buffer);
            Process.Start(path);
        }
    }
}
