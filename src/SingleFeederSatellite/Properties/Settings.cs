/*
 * Gives typed access to user-scoped settings through ApplicationSettingsBase. Each property reads
 * and writes the indexer under its own name, and each default is parsed from the attribute's
 * string into the property's type. Changes stay in memory until Save; Reload discards them, as
 * SatelliteSettings does on Cancel.
 */
using System.Configuration;

namespace SingleFeederSatellite.Properties
{
    /// <summary>
    /// The user's settings (user.config). DbServer is empty at first, so that the first start asks for the connection.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance for use from several threads; every caller shares it
        /// through Default, so edits made in the settings window are seen everywhere before they
        /// are saved.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        /// <summary>
        /// The indexer key must equal the property name, because ApplicationSettingsBase finds the
        /// setting by the name of the property that carries the attribute.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string DbServer { get { return (string)this["DbServer"]; } set { this["DbServer"] = value; } }

        /// <summary>
        /// The port is kept as text, like the other connection values, and is passed on as typed.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3306")]
        public string DbPort { get { return (string)this["DbPort"]; } set { this["DbPort"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DbUser { get { return (string)this["DbUser"]; } set { this["DbUser"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DbPass { get { return (string)this["DbPass"]; } set { this["DbPass"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DbName { get { return (string)this["DbName"]; } set { this["DbName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SearchLanguage { get { return (string)this["SearchLanguage"]; } set { this["SearchLanguage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string OutputLanguage { get { return (string)this["OutputLanguage"]; } set { this["OutputLanguage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired { get { return (bool)this["UpgradeRequired"]; } set { this["UpgradeRequired"] = value; } }

        /// <summary>
        /// The four window values are doubles; their defaults "100", "100", "500" and "600" are
        /// parsed as such.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowLeft { get { return (double)this["WindowLeft"]; } set { this["WindowLeft"] = value; } }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowTop { get { return (double)this["WindowTop"]; } set { this["WindowTop"] = value; } }

        [UserScopedSetting, DefaultSettingValue("500")]
        public double WindowWidth { get { return (double)this["WindowWidth"]; } set { this["WindowWidth"] = value; } }

        [UserScopedSetting, DefaultSettingValue("600")]
        public double WindowHeight { get { return (double)this["WindowHeight"]; } set { this["WindowHeight"] = value; } }

        /// <summary>
        /// The four modifier flags and SelectedFKey are stored separately; with the defaults, only
        /// StrgNeeded is set and the key is "F9".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool StrgNeeded { get { return (bool)this["StrgNeeded"]; } set { this["StrgNeeded"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AltNeeded { get { return (bool)this["AltNeeded"]; } set { this["AltNeeded"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShiftNeeded { get { return (bool)this["ShiftNeeded"]; } set { this["ShiftNeeded"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AltGrNeeded { get { return (bool)this["AltGrNeeded"]; } set { this["AltGrNeeded"] = value; } }

        [UserScopedSetting, DefaultSettingValue("F9")]
        public string SelectedFKey { get { return (string)this["SelectedFKey"]; } set { this["SelectedFKey"] = value; } }
    }
}
