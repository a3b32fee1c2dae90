/*
 * Fills the fields from Settings.Default. Choosing a database writes the typed connection into the
 * settings, unsaved, and loads the languages. OK applies everything, saves it, and compares
 * against snapshots taken when the window was built. Closing any other way reloads the saved
 * settings, which discards what the selection handler wrote.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SharedFunctions;
using SingleFeeder;
using SingleFeederSatellite.Properties;

namespace SingleFeederSatellite
{
    /// <summary>
    /// The connection (server, port, user, password, database) and the search and output language. OK saves them and
    /// tells through DatabaseSettingsChanged and LanguageSettingsChanged what changed; Cancel restores the saved ones.
    /// </summary>
    public partial class SatelliteSettings : Window
    {
        /// <summary>
        /// Field initializers run before the constructor body, so both snapshots hold the settings
        /// as they were when the window opened; the password is part of the connection snapshot, so
        /// changing only the password also sets DatabaseSettingsChanged.
        /// </summary>
        private readonly string oldConnection = CurrentConnection();
        private readonly string oldLanguages = Settings.Default.SearchLanguage + "|" + Settings.Default.OutputLanguage;

        /// <param name="serverConnected">When false, the databases and languages are only loaded on request.</param>
        public SatelliteSettings(Window mainWindow, bool serverConnected)
        {
            InitializeComponent();
            // The dialog gets a taskbar entry only when the main window is hidden, so it can still
            // be reached when it is opened from the tray.
            ShowInTaskbar = !mainWindow.IsVisible;
            tbServer.Text = Settings.Default.DbServer;
            tbPort.Text = Settings.Default.DbPort;
            tbUser.Text = Settings.Default.DbUser;
            pbPassword.Password = Settings.Default.DbPass;
            cbDatabase.Text = Settings.Default.DbName;
            if (serverConnected)
            {
                // Loads without a message here; the button passes true instead.
                LoadDatabases(false);
            }
        }

        public bool DatabaseSettingsChanged { get; private set; }
        public bool LanguageSettingsChanged { get; private set; }

        private static string CurrentConnection()
        {
            return string.Join("|", Settings.Default.DbServer, Settings.Default.DbPort, Settings.Default.DbUser, Settings.Default.DbPass, Settings.Default.DbName);
        }

        private void btnLoadDatabases_Click(object sender, RoutedEventArgs e)
        {
            LoadDatabases(true);
        }

        private void LoadDatabases(bool showMessage)
        {
            List<DatabaseInfo> databases;
            // The typed name is saved and written back, because replacing ItemsSource can change
            // the text of the combo box.
            string databaseName = cbDatabase.Text;
            SingleFeederDB.GetDatabaseList(tbServer.Text, tbPort.Text, tbUser.Text, pbPassword.Password, showMessage, out databases);
            cbDatabase.ItemsSource = databases.Select(database => database.Name).ToList();
            cbDatabase.Text = databaseName;
        }

        /// <summary>
        /// Takes the chosen connection into the settings (unsaved) and loads the languages of its database.
        /// </summary>
        private void cbDatabase_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The connection has to be in Settings.Default before the query below, which does not
            // take the typed fields as arguments.
            ApplyConnection();
            List<LanguageWrapper> languages;
            try
            {
                languages = SingleFeederDB.DB.GetAllLanguages();
            }
            catch (Exception ex)
            {
                SimpleHelper.LogExceptionAndMethod(ex);
                // On failure both lists are empty, so no language can be chosen, and OK keeps the
                // saved languages because of its null checks.
                languages = new List<LanguageWrapper>();
            }
            cbSearchLanguage.ItemsSource = cbOutputLanguage.ItemsSource = languages;
            // A saved language that is not in the list leaves that selection null.
            cbSearchLanguage.SelectedValue = Settings.Default.SearchLanguage;
            cbOutputLanguage.SelectedValue = Settings.Default.OutputLanguage;
        }

        private void ApplyConnection()
        {
            Settings.Default.DbServer = tbServer.Text.Trim();
            Settings.Default.DbPort = tbPort.Text.Trim();
            Settings.Default.DbUser = tbUser.Text.Trim();
            // The password is taken as typed and is not trimmed, unlike the other fields.
            Settings.Default.DbPass = pbPassword.Password;
            // The selected item is used first; if none is selected, the typed text is used, so a
            // database name that is not in the list can still be entered.
            Settings.Default.DbName = (cbDatabase.SelectedItem as string ?? cbDatabase.Text).Trim();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnection();
            // Without a selection, the previously saved language is kept.
            if (cbSearchLanguage.SelectedValue != null)
                Settings.Default.SearchLanguage = (string)cbSearchLanguage.SelectedValue;
            if (cbOutputLanguage.SelectedValue != null)
                Settings.Default.OutputLanguage = (string)cbOutputLanguage.SelectedValue;
            Settings.Default.Save();
            // Compared after Save, so both flags describe what is now stored.
            DatabaseSettingsChanged = CurrentConnection() != oldConnection;
            LanguageSettingsChanged = Settings.Default.SearchLanguage + "|" + Settings.Default.OutputLanguage != oldLanguages;
            DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Covers Cancel, the close button and any other close without OK; Reload drops the
            // connection that cbDatabase_SelectionChanged wrote into the settings without saving.
            if (DialogResult != true)
            {
                Settings.Default.Reload();
            }
        }
    }
}
