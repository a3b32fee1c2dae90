using System.Collections.Generic;
using SingleFeederSatellite.Properties;

namespace SingleFeederSatellite
{
    /// <summary>
    /// The separators of the search language (and the universal ones) that the search drops.
    /// </summary>
    public static class SeperationTester
    {
        internal static List<string> Seperators { get; set; } = new List<string>();

        public static void Refresh(MainWindow mainWindow)
        {
            if (mainWindow.WorkingConnection)
            {
                Seperators = SingleFeederDB.DB.GetAllSeperators(Settings.Default.SearchLanguage);
            }
        }
    }
}
