using System.Drawing;

namespace SingleFeederSatellite.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The tray icon (Logo.ico is a blank placeholder for the maker's logo).
        /// </summary>
        internal static Icon Logo
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("SingleFeederSatellite.Properties.Logo.ico")); }
        }
    }
}
