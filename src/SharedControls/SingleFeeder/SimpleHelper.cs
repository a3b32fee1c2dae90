using System;
using System.IO;

namespace SingleFeeder
{
    public enum UserDirectoryPart
    {
        ApplicationData,
        CompanyDataSubDirectory
    }

    public static class SimpleHelper
    {
        public const string CompanyDataSubDirectory = "SingleFeeder";
        private const string LogFileName = "SingleFeederSatellite.log";

        /// <summary>
        /// The path made of the parts in their order, e.g. the user's application data folder and the company sub folder in it.
        /// </summary>
        public static string GetUserDirectory(params UserDirectoryPart[] parts)
        {
            string path = string.Empty;
            foreach (var part in parts)
            {
                path = Path.Combine(path, part == UserDirectoryPart.ApplicationData
                    ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                    : CompanyDataSubDirectory);
            }
            return path;
        }

        /// <summary>
        /// Writes the exception and the method it came from to the console and the user's log file.
        /// </summary>
        public static void LogExceptionAndMethod(Exception ex)
        {
            string entry = string.Format("{0:u} {1}: {2}", DateTime.Now, ex.TargetSite, ex);
            Console.WriteLine(entry);
            try
            {
                string directory = GetUserDirectory(UserDirectoryPart.ApplicationData, UserDirectoryPart.CompanyDataSubDirectory);
                Directory.CreateDirectory(directory);
                File.AppendAllText(Path.Combine(directory, LogFileName), entry + Environment.NewLine);
            }
            catch (IOException)
            {
                Console.WriteLine("The log file could not be written.");
            }
        }
    }
}
