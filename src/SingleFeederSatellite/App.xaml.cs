using System.Windows;

namespace SingleFeederSatellite
{
    /// <summary>
    /// A tray program: the main window is created hidden; the hotkey or the tray icon shows it.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// When true, the window keeps its position instead of the one stored in the settings.
        /// </summary>
        public static bool DoNotRestorePosition;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow = new MainWindow();
        }
    }
}
