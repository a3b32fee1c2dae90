/*
 * Holds the satellite's user-facing texts as German constants, with the program name in English.
 * Entries containing {0} are format strings for string.Format with a single argument.
 */
namespace SingleFeeder
{
    /// <summary>
    /// The texts that the satellite shows.
    /// </summary>
    public static class SharedTextResources
    {
        /// <summary>
        /// FGMessageBox uses this as the caption whenever it is given none.
        /// </summary>
        public const string Satellite_ProgramName = "SingleFeeder Satellite";
        public const string Satellite_BaseTitle = "SingleFeeder Satellite - {0}";
        public const string Open = "Öffnen";
        public const string Settings = "Einstellungen";
        public const string Quit = "Beenden";
        public const string ErrorHeader = "Fehler";

        /// <summary>
        /// Tells the user that no connection data is set and asks for the server and database in
        /// the settings.
        /// </summary>
        public const string Satellite_MessageNoConnectionParams = "Es sind keine Verbindungsdaten zur Datenbank eingestellt. Bitte geben Sie Server und Datenbank in den Einstellungen an.";
        /// <summary>
        /// {0} takes the server name. OtherSharedCommands adds a new line and the exception message
        /// after this text.
        /// </summary>
        public const string Satellite_MessageCantConnectServer = "Der Datenbankserver \"{0}\" ist nicht erreichbar.";
        public const string Satellite_MessageCantConnectDatabase = "Die Datenbank \"{0}\" ist nicht erreichbar.";
        /// <summary>
        /// This is for a database that is reachable but is not a SingleFeeder database; {0} takes
        /// its name.
        /// </summary>
        public const string Satellite_MessageInvalidDatabase = "Die Datenbank \"{0}\" ist keine SingleFeeder-Datenbank.";
        /// <summary>
        /// {0} takes the name of a database whose version is too old; the text asks the user to
        /// update it with SingleFeeder.
        /// </summary>
        public const string Satellite_MessageOutdatedDatabase = "Die Datenbank \"{0}\" ist veraltet. Bitte aktualisieren Sie sie mit SingleFeeder.";
        public const string Satellite_MessageErrorFulltextSearchUpdate = "Die Texte konnten nicht aus der Datenbank geladen werden.";
        public const string Satellite_NoResults = "Keine Ergebnisse";
        /// <summary>
        /// The trailing newline puts any text appended to this message on its own line.
        /// </summary>
        public const string SFSatelliteSingleFeederDB_msgCheckDatabaseSettings = "Die Verbindung zur Datenbank ist fehlgeschlagen. Bitte prüfen Sie die Einstellungen.\n";
        public const string SFSatelliteSingleFeederDB_msgCheckDatabaseSettings_Title = "Datenbankverbindung";

        public const string FullTextSearch_btnUpdate = "Wird aktualisiert ...";
        public const string FullTextSearch_btnUpdateToolTip = "Die Texte werden aus der Datenbank geladen.";
        public const string SFSatelliteFullTextSearch_btnUpdate = "Aktualisieren";
        public const string NullReferenceComment = "[keine Übersetzung]";

        /// <summary>
        /// {0} takes the key to press after clicking into the text editor.
        /// </summary>
        public const string SFSatelliteMainWindow_msgClickTextEditor_Format = "Bitte klicken Sie zuerst in den Texteditor und drücken Sie dann {0}.";
        public const string SFSatelliteMainWindow_msgClickTextEditor_Format_Title = "Texteditor";
        public const string SFSatelliteMainWindow_BalloonTip_Format = "Markieren Sie einen Text im Texteditor und drücken Sie {0}.";
        public const string SFSatelliteMainWindow_BalloonTip_Format_Title = "SingleFeeder Satellite ist gestartet";
        /// <summary>
        /// {0} takes the key to press; the hint also says that a double click sends.
        /// </summary>
        public const string SFSatelliteMainWindow_Hint02_Format = "Text im Editor markieren und {0} drücken; Doppelklick sendet.";
        public const string SFSatelliteMainWindow_OpenMIF = "FrameMaker-Dokument öffnen";
        public const string SFSatelliteMainWindow_OpenDocx = "Word-Dokument öffnen";
        public const string SFSatelliteMainWindow_NoPreview = "Keine Vorschau vorhanden.";
        public const string SFSatelliteMainWindow_msgOpeningError = "Das Dokument konnte nicht geöffnet werden.";

        public const string Satellite_MessageClientWindowNotActive = "Der Texteditor konnte nicht aktiviert werden. Der Text liegt in der Zwischenablage.";
        /// <summary>
        /// {0} takes the error text, which starts on the line after the heading.
        /// </summary>
        public const string Satellite_MessageError = "Es ist ein Fehler aufgetreten:\n{0}";
        /// <summary>
        /// {0} takes the language the picture is missing in.
        /// </summary>
        public const string SFImage_PictureMissing = "Das Bild ist in der Sprache \"{0}\" nicht vorhanden.";
        /// <summary>
        /// {0} takes the picture format that cannot be sent.
        /// </summary>
        public const string SFImage_PictureUnsupported = "Das Bildformat \"{0}\" kann nicht gesendet werden.";

        public const string Message_InvalidNumbersAddIn = "Die Lizenz dieser Datenbank ist ungültig.";
        public const string Message_InvalidNumbersAddIn_Header = "Lizenz";
        /// <summary>
        /// NumberWindow shows this when the update callback returns false.
        /// </summary>
        public const string NumberWindow_MessageNotStored = "Die Nummer konnte nicht gespeichert werden.";
        public const string Message_UnknownErrorPleaseInformUs = "Es ist ein unbekannter Fehler aufgetreten. Bitte informieren Sie uns.";
    }
}
