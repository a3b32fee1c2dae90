/*
 * Checks a MySQL server and a database on it, lists the databases on a server that have a
 * tbl_settings table, and reads the database id and base language from the settings. The two
 * static methods each open their own short-lived connection through MySqlWrapper, without naming a
 * database. They show a message box on failure only when showMessage is set. The instance method
 * uses the IDatabaseConnector given to the constructor. Connection errors go through
 * ShowConnectionError, which puts the server into the satellite's can't-connect text and adds the
 * exception message on a new line.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows;
using SingleFeeder;

namespace SharedFunctions
{
    public class OtherSharedCommands
    {
        private readonly IDatabaseConnector db;

        public OtherSharedCommands(IDatabaseConnector db)
        {
            this.db = db;
        }

        /// <summary>
        /// Tries the server, then the database on it, and reads the database's version (0 when it has none).
        /// </summary>
        public static void TryConnectDatabase(string server, string port, string user, string password, string dbName,
            out bool serverConnected, out bool dbConnected, out int dbVersion, bool showMessage)
        {
            // The out values are set before the try so that each one is defined when an exception
            // jumps to the catch. A failure after Open leaves serverConnected true and dbConnected
            // false, which tells a server failure apart from a database failure.
            serverConnected = dbConnected = false;
            dbVersion = 0;
            try
            {
                // An empty database name opens the connection on the server alone, and
                // ChangeDatabase then picks the database. This lets the two steps report success
                // separately.
                using (DbConnection connection = MySqlWrapper.CreateConnection(MySqlWrapper.BuildConnectionString(server, port, user, password, string.Empty)))
                {
                    connection.Open();
                    serverConnected = true;
                    connection.ChangeDatabase(dbName);
                    dbConnected = true;
                    using (DbCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT value FROM tbl_settings WHERE name = 'Version'";
                        int version;
                        // The scalar is cast with "as string", so a missing row, a non-string
                        // value or non-numeric text leaves dbVersion at 0. For example, "12" gives
                        // 12 and "abc" gives 0.
                        if (int.TryParse(cmd.ExecuteScalar() as string, out version))
                            dbVersion = version;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed either way, so callers learn the outcome only from
                // the three out values.
                if (showMessage)
                    ShowConnectionError(server, ex);
            }
        }

        /// <summary>
        /// The SingleFeeder databases (those with a settings table) on the server.
        /// </summary>
        public static bool GetDatabaseListForConnection(string server, string port, string user, string password, bool showMessage, out List<DatabaseInfo> databases)
        {
            databases = new List<DatabaseInfo>();
            try
            {
                using (DbConnection connection = MySqlWrapper.CreateConnection(MySqlWrapper.BuildConnectionString(server, port, user, password, string.Empty)))
                {
                    connection.Open();
                    using (DbCommand cmd = connection.CreateCommand())
                    {
                        // A schema is listed only when it has a table named tbl_settings, and the
                        // names come back in alphabetical order.
                        cmd.CommandText = "SELECT table_schema FROM information_schema.tables WHERE table_name = 'tbl_settings' ORDER BY table_schema";
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                databases.Add(new DatabaseInfo { Name = reader.GetString(0) });
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (showMessage)
                    ShowConnectionError(server, ex);
                // The list can already hold names read before the exception, so callers should go
                // by the false result.
                return false;
            }
        }

        private static void ShowConnectionError(string server, Exception ex)
        {
            FGMessageBox.Show(string.Format(SharedTextResources.Satellite_MessageCantConnectServer, server) + "\n" + ex.Message,
                null, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The database's id and its base language.
        /// </summary>
        public void GetFromSettings(out Guid databaseId, out string baseLanguageShort, out string baseLanguageLong)
        {
            databaseId = Guid.Empty;
            baseLanguageShort = baseLanguageLong = null;
            // The subquery reads DatabaseId independently of the join. The outer row exists only
            // when a BaseLanguage setting exists, so without that setting all three outputs keep
            // their defaults. The left join keeps the row when the language code is missing from
            // tbl_languages, and column 1 is then null.
            using (DataReaderWrapper reader = db.ExecuteReaderWithParams(
                @"SELECT (SELECT value FROM tbl_settings WHERE name = 'DatabaseId'), l.short_id, l.name
                FROM tbl_settings b
                LEFT OUTER JOIN tbl_languages l ON l.short_id = b.value
                WHERE b.name = 'BaseLanguage'", null))
            {
                if (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                        databaseId = Guid.Parse(reader.GetString(0));
                    if (!reader.IsDBNull(1))
                    {
                        // Column 2 is read without a null check because it comes from the same
                        // tbl_languages row as column 1.
                        baseLanguageShort = reader.GetString(1);
                        baseLanguageLong = reader.GetString(2);
                    }
                }
            }
        }
    }
}
