/*
 * Provides the satellite's database access as one lazily created singleton that holds a single
 * MySQL connection built from application settings. The DB getter wires up the specialised command
 * objects and a MySqlWrapper, which gets OpenConnection and ResetConnection as callbacks. Queries
 * flow from ExecuteReader or ExecuteScalar through the wrapper, and the ExecuteSql overloads drain
 * readers into arrays or lists. The domain getters build SQL text, escape setting-based language
 * codes with EscapeSqlValue, and fold the rows into dictionaries keyed by span, translation set,
 * paragraph or document id. Many interface members throw NotSupportedException, so this connector
 * serves reads plus a narrow set of non-query calls. Obtain the instance through DB, because only
 * that getter fills the command objects and the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using SharedFunctions;
using SingleFeeder;
using SingleFeederSatellite.Properties;

namespace SingleFeederSatellite
{
	/// <summary>
	/// Implements IDatabaseConnector for the satellite. Pictures, categories, documents, languages
	/// and statistics are delegated to the specialised command objects held below.
	/// </summary>
	public class SingleFeederDB : IDatabaseConnector
	{
        private const string ErrReaderOpen = "There is already an open DataReader associated with this Connection which must be closed first.";
        private const string ErrFatal = "Fatal error encountered during command execution.";

        private const int SleepAndRetryTime = 10;

        private const int ErrReaderOpenTries = 999;
        private const int ErrFatalRetries = 3;

		/// <summary>
		/// The one shared connection. OpenConnection reuses it while the settings-derived
		/// connection string is unchanged and the connection is not Closed, and replaces it
		/// otherwise.
		/// </summary>
		private DbConnection dbConnection = null;
        /// <summary>
        /// Set only in the DB getter. Every reader, scalar and non-query call passes through it, so
        /// an instance not obtained from DB has no working query path.
        /// </summary>
        private MySqlWrapper dbWrapper;

	    /// <summary>
	    /// Cached database id. Guid.Empty means "not loaded yet", and OpenConnection resets it on
	    /// every new connection so GetDatabaseId queries the newly connected database again.
	    /// </summary>
	    private Guid _databaseId;
	    private string _baseLanguageShort;
		private string _baseLanguageLong;

		//specialised commands
		private PictureCommands pic;
		private CategoryCommands cat;
		private OtherSharedCommands otherCmd;
		private DOCXCommandsShared docxShared;
		private FrameMakerCommands mif;
		private LanguageCommandsShared lang;
		private StatisticCommandsShared stat;

		/// <summary>
		/// Rebuilt from Settings on every read, so changed settings take effect on the next
		/// OpenConnection. The database name is included only while useDatabase is true, and is an
		/// empty string otherwise.
		/// </summary>
		private string ConnectionString
		{
			get
			{
				return MySqlWrapper.BuildConnectionString(
					Settings.Default.DbServer,
					Settings.Default.DbPort,
					Settings.Default.DbUser,
					Settings.Default.DbPass,
					useDatabase ? Settings.Default.DbName : string.Empty
				);
			}
		}

		int commandTimeout = 240;
		/// <summary>
		/// Connection string of the current connection. OpenConnection compares against it to
		/// detect changed settings, and it is updated only after a successful Open.
		/// </summary>
		string oldConnectionString = "";

		#region singleton
		private static SingleFeederDB _db = null;
		/// <summary>
		/// Lazily creates the instance on first access. Each command object receives the new
		/// instance before the wrapper is assigned, so their constructors run while dbWrapper is
		/// still null.
		/// </summary>
		public static SingleFeederDB DB
		{
			get
			{
                if (_db == null)
                {
                    _db = new SingleFeederDB();
                    _db.pic = new PictureCommands(_db);
                    _db.cat = new CategoryCommands(_db);
					_db.otherCmd = new OtherSharedCommands(_db);
					_db.docxShared= new DOCXCommandsShared(_db);
					_db.mif= new FrameMakerCommands(_db);
					_db.lang = new LanguageCommandsShared(_db);
					_db.stat = new StatisticCommandsShared(_db);
                    // The wrapper calls back into these two private methods to obtain an open
                    // connection or to force a fresh one.
                    _db.dbWrapper = new MySqlWrapper(_db.OpenConnection, _db.ResetConnection);
                }

                return _db;
            }
        }
		#endregion

		/// <summary>
		/// Written only by OpenConnection: true after an open connection was returned, false after
		/// a failed or unusable one.
		/// </summary>
		private bool connectionIsValid= false;
		public bool ConnectionIsValid
		{
			get { return this.connectionIsValid; }
			private set { this.connectionIsValid = value; }
		}

        bool useDatabase = true;

		/// <summary>
		/// checks if database and server are available
		/// </summary>
		public bool TestConnection(out bool serverConnected)
		{
			bool dbConnected = false;
			serverConnected = false;
			int dbVersion = 0;

			if (!string.IsNullOrEmpty(Settings.Default.DbServer))
			{
				OtherSharedCommands.TryConnectDatabase(Settings.Default.DbServer, Settings.Default.DbPort, Settings.Default.DbUser, Settings.Default.DbPass,
					Settings.Default.DbName, out serverConnected, out dbConnected, out dbVersion, false);
			}

			// Checked again here because the block above skipped the connection attempt. In that
			// case serverConnected stays false, and without this branch the "can't connect server"
			// message would be shown instead.
			if (string.IsNullOrEmpty(Settings.Default.DbServer))
			{
				FGMessageBox.Show(string.Format(SharedTextResources.Satellite_MessageNoConnectionParams, Settings.Default.DbServer),
						null, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
			else if (!serverConnected)
			{
				FGMessageBox.Show(string.Format(SharedTextResources.Satellite_MessageCantConnectServer, Settings.Default.DbServer),
						null, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
			else if (!dbConnected)
			{
				FGMessageBox.Show(string.Format(SharedTextResources.Satellite_MessageCantConnectDatabase, Settings.Default.DbName),
						null, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
			else if (dbVersion <= 0)
			{
				FGMessageBox.Show(string.Format(SharedTextResources.Satellite_MessageInvalidDatabase, Settings.Default.DbName),
						null, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
			else if (dbVersion < 100101)
			{
				FGMessageBox.Show(string.Format(SharedTextResources.Satellite_MessageOutdatedDatabase, Settings.Default.DbName),
						null, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}

			return serverConnected && dbConnected && dbVersion >= 100101;
		}

		#region connect/reset
		/// <summary>
		/// Closes only an Open connection. Broken, Connecting or other states are left untouched.
		/// </summary>
		private void CloseConnection()
		{
			if (dbConnection != null && dbConnection.State == System.Data.ConnectionState.Open)
			{
				dbConnection.Close();
			}
		}
		
		/// <summary>
		/// Returns 1 with the shared connection when usable, and -1 otherwise; connection is always
		/// set to the current dbConnection field, even on failure. A new connection is created when
		/// none exists, the settings changed, or the old one is Closed.
		/// </summary>
		private int OpenConnection(out DbConnection connection)
		{
			string connectionString = this.ConnectionString;
			if ((dbConnection == null)
			   || (connectionString != oldConnectionString)
			   || (dbConnection.State == System.Data.ConnectionState.Closed))
			{
				try
				{
					// Cleared before connecting so a later GetDatabaseId reloads the id from the
					// database actually opened.
					this._databaseId = Guid.Empty;
					dbConnection = MySqlWrapper.CreateConnection(connectionString);
					dbConnection.Open();
					ConnectionIsValid = true;
					// Recorded only after Open succeeded. A failed attempt therefore keeps the old
					// string, and the next call tries again.
					oldConnectionString = connectionString;
					connection = dbConnection;
					return 1;
				}
				catch (Exception e)
				{
					// Open failures are not thrown. The user sees the exception text in a message
					// box, and the caller gets -1.
					MessageBox.Show(SharedTextResources.SFSatelliteSingleFeederDB_msgCheckDatabaseSettings + e.Message,
					 SharedTextResources.SFSatelliteSingleFeederDB_msgCheckDatabaseSettings_Title, MessageBoxButton.OK, MessageBoxImage.Error);
					ConnectionIsValid = false;
					connection = dbConnection;
				    return -1;
				}
			}
			else
			{
				// This branch is reached only with an existing connection, an unchanged string and
				// a state other than Closed, so Open means reuse.
				if (dbConnection != null && dbConnection.State == System.Data.ConnectionState.Open)
				{
					ConnectionIsValid = true;
					connection = dbConnection;
					return 1;
				}
				else
				{
					// Busy or broken states throw instead of returning -1, so callers see which
					// state blocked reuse.
					if (dbConnection.State == System.Data.ConnectionState.Broken)
						throw (new Exception("OpenConnection(): Connection is Broken"));

					if (dbConnection.State == System.Data.ConnectionState.Connecting)
						throw (new Exception("OpenConnection(): Connection is Connecting"));

					if (dbConnection.State == System.Data.ConnectionState.Executing) // there is an open DataReader associated with this Connection which must be closed first.
						throw (new Exception("OpenConnection(): Connection is Executing"));

					if (dbConnection.State == System.Data.ConnectionState.Fetching)
						throw (new Exception("OpenConnection(): Connection is Fetching"));

					ConnectionIsValid = false;
					connection = dbConnection;
				    return -1;
				}
			}
		}

		/// <summary>
		/// Closing first makes the state Closed, which drives OpenConnection into its rebuild
		/// branch and so yields a newly created connection.
		/// </summary>
		private int ResetConnection(out DbConnection connection)
		{
            CloseConnection();
            return OpenConnection(out connection);
		}
		#endregion



		#region SpecialisedCommands
		/// <summary>
		/// Static helper that needs no instance or connection of this class. It forwards the given
		/// credentials unchanged.
		/// </summary>
		public static bool GetDatabaseList(string dbServer, string dbPort, string dbUser, String dbPassword, bool showMessage, out List<DatabaseInfo> databases)
		{
			return OtherSharedCommands.GetDatabaseListForConnection(dbServer, dbPort, dbUser, dbPassword, showMessage, out databases);
		}

        public List<Dictionary<Enum, object>> GetAllNodeDetails(Type type, string table)
        {
            throw new NotSupportedException();
        }

        public List<Dictionary<Enum, object>> GetAllNodes<T>(Array columns, string table, String whereGroupOrderClause)
        {
            throw new NotSupportedException();
        }
        #endregion

		#region SQL Commands

		#region SELECT
		/// <summary>
		/// Reads only the first row. With no rows, values becomes null and 0 is returned; any
		/// further rows are ignored.
		/// </summary>
		public int ExecuteSql(String sql, out object[] values)
		{
			using (DataReaderWrapper reader = this.ExecuteReader(sql))
			{
				if (reader.Read())
				{
					values = new object[reader.FieldCount];
					reader.GetValues(values);
					return 1;
				}

				values = null;
				return 0;
			}
		}

        /// <summary>
        /// Returns 0 with result -1 when there is no row, the index is past the last column, or the
        /// value is not boxed as int (for example DBNull or a long). For example, values {5L} at
        /// index 0 gives -1.
        /// </summary>
        public int ExecuteSql(String sql, int returnNum, out int result)
        {
            object[] values;
            this.ExecuteSql(sql, out values);

            if (values == null || values.Length <= returnNum || !(values[returnNum] is int))
            {
                result = -1;
                return 0;
            }

            result = (int) values[returnNum];
            return 1;

        }
        
        public int ExecuteSql(String sql, int returnNum, out String result)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Appends to the caller's list, which must already exist, without clearing it. NULL cells
        /// are skipped, and the method returns 1 whenever the reader completes.
        /// </summary>
        public int ExecuteSql(String sql, int returnNum, ref List<int> result)
        {
            using (DataReaderWrapper reader = this.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    if (!reader.IsDBNull(returnNum))
                        result.Add(reader.GetInt32(returnNum));
                }
            }

            return 1;
        }

        public int ExecuteSql(String sql, int[] returnNums, ref List<String> result)
        {
            throw new NotSupportedException();
        }

        public int ExecuteSql(String sql, int[] returnNums, ref Dictionary<String, Object> result)
        {
            throw new NotSupportedException();
        }

		/// <summary>
		/// String counterpart of the int list overload: it appends non-NULL cells of one column and
		/// leaves earlier list content in place.
		/// </summary>
		public int ExecuteSql(String sql, int returnNum, ref List<String> result)
		{
			using (DataReaderWrapper reader = this.ExecuteReader(sql))
			{
				while (reader.Read())
				{
					if (!reader.IsDBNull(returnNum))
						result.Add(reader.GetString(returnNum));
				}
			}
			return 1;
		}

		public int ExecuteSql(String sql, int returnNum, out MemoryStream result)
		{
		    throw new NotSupportedException();
        }

        public int ExecuteSql(String sql, DbParameter parameter, int returnNum, ref List<int> result)
        {
            throw new NotSupportedException();
        }

        public int ExecuteSql(String sql, DbParameter parameter, int returnNum, out int result)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns every row as its own object array. With no rows the list is empty but not null.
        /// </summary>
        public int ExecuteSql(String sql, out List<object[]> values)
		{
			values = new List<object[]>();
			using (DataReaderWrapper reader = this.ExecuteReader(sql))
			{
				while (reader.Read())
				{
					object[] value = new object[reader.FieldCount];
					reader.GetValues(value);
					values.Add(value);
				}
			}
			return 1;
		}
		#endregion

		public int ExecuteSql(string sql)
		{
		    throw new NotSupportedException();
        }

		#region UPDATE
		/// <summary>
		/// The inserted id filled in by the wrapper is discarded; only the affected-row count
		/// reaches the caller.
		/// </summary>
		public bool ExecuteNonQuery(String command, ref int result)
        {
            long insertedId = 0;
            return dbWrapper.ExecuteNonQueryWithParams(command, null, ref result, ref insertedId);
        }

        public bool ExecuteNonQuery(string command, ref long insertedId)
        {
            throw new NotSupportedException();
        }

        public bool ExecuteNonQuery(string command, ref int result, ref long insertedId)
        {
            throw new NotSupportedException();
        }

        public int ExecuteNonQueryFormat(string sql, string caller, byte[] data, params object[] values)
        {
            throw new NotSupportedException();
        }

        public bool ExecuteNonQueryWithParam(string command, DbParameter param, ref long insertedId)
        {
            throw new NotSupportedException();
        }

        public bool ExecuteNonQueryWithParam(string command, DbParameter param, ref int result, ref long insertedId)
        {
            throw new NotSupportedException();
        }

        public bool ExecuteNonQueryWithParam(string command, DbParameter param, ref int result)
        {
            throw new NotSupportedException();
        }

        public bool ExecuteNonQueryWithParams(string command, DbParameter[] @params, ref long insertedId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Same as the four-argument overload, with the inserted id dropped.
        /// </summary>
        public bool ExecuteNonQueryWithParams(string command, DbParameter[] @params, ref int result)
        {
            long insertedId = 0;
            return this.ExecuteNonQueryWithParams(command, @params, ref result, ref insertedId);
        }

        public bool ExecuteNonQueryWithParams(string command, DbParameter[] @params, ref int result, ref long insertedId)
        {
            return dbWrapper.ExecuteNonQueryWithParams(command, @params, ref result, ref insertedId);
        }
        #endregion

		#region READ
		/// <summary>
		/// Every read in this class funnels through ExecuteReaderWithParams, so connection handling
		/// stays in the wrapper.
		/// </summary>
		public DataReaderWrapper ExecuteReader(String command)
		{
			return this.ExecuteReaderWithParams(command, null);
		}

		/// <summary>
		/// Wraps the single parameter in a one-element array.
		/// </summary>
		public DataReaderWrapper ExecuteReaderWithParam(string command, DbParameter param)
        {
            return this.ExecuteReaderWithParams(command, new DbParameter[]{param});
        }

		public DataReaderWrapper ExecuteReaderWithParams(string command, DbParameter[] @params)
        {
            return this.dbWrapper.ExecuteReaderWithParams(command, @params);
        }

        public object ExecuteScalar(String command, DbParameter[] @params = null)
        {
            return this.dbWrapper.ExecuteScalar(command, @params);
        }

        /// <summary>
        /// The values are substituted into the SQL text by String.Format, not bound as parameters.
        /// A call such as ExecuteScalar(sql, someInt) binds to this overload because an int is not
        /// a DbParameter array.
        /// </summary>
        public object ExecuteScalar(String commandFormat, params Object[] values)
        {
            return this.ExecuteScalar(String.Format(commandFormat, values), null);
        }
        #endregion

        #region Nullables
        public DbParameter GetNullableAsParameter<T>(T? nullable, string parameterName)
            where T : struct
        {
            throw new NotSupportedException();
        }
        #endregion
		#endregion

        /// <summary>
        /// Doubles backslashes first and single quotes second, so the backslashes added for quotes
        /// are never doubled again. For example, it's\a becomes it''s\\a, and null stays null. Used
        /// for values placed inside single-quoted SQL literals.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #region Get
        /// <summary>
        /// Loads through otherCmd only when nothing is cached or queryAnyway is set. The same call
        /// also fills both base language fields, so they depend on this method having run.
        /// </summary>
        public Guid GetDatabaseId(bool queryAnyway = false)
	    {
	        if (_databaseId == Guid.Empty ||
                queryAnyway)
	        {
				this.otherCmd.GetFromSettings(out _databaseId, out _baseLanguageShort, out _baseLanguageLong);
	        }
	        return _databaseId;
	    }

		/// <summary>
		/// Returns the cached value without querying, so it is null until GetDatabaseId has loaded
		/// the settings.
		/// </summary>
		public string GetBaseLanguageShort()
	    {
	        return _baseLanguageShort;
	    }

	    /// <summary>
	    /// all bool true strings
	    /// </summary>
	    public void GetAllSentences(
			out Dictionary<int, string> spans,
			out Dictionary<int, HashSet<int>> translationSetIds,
			out Dictionary<int, HashSet<int>> statusIds,
			out Dictionary<int, int> spanIdsOutputLanguage,
			out Dictionary<int, string> spansOutputLanguage
			)
        {
            // All outputs are created fresh, so callers get empty dictionaries rather than null
            // when nothing matches.
            spans = new Dictionary<int, string>();
            translationSetIds = new Dictionary<int, HashSet<int>>();
            statusIds = new Dictionary<int, HashSet<int>>();
			spanIdsOutputLanguage = new Dictionary<int, int>();
			spansOutputLanguage = new Dictionary<int, string>();

			// Collects spans having at least one row with the showInSatellite flag set. Spans
			// missing from this set are pruned after the read loop.
			HashSet<int> spansUpdate = new HashSet<int>();

            StringBuilder sql = new StringBuilder();
			string searchLang= Settings.Default.SearchLanguage;

            // Fixes columns 0 to 4. Columns 5 and 6 exist only when the output language differs
            // from the search language, and later code reads them by index.
            sql.Append(@"SELECT DISTINCT sp.id_span, sp.span, sts.translation_id, st.id_status, st.showInSatellite");


			string outputLang = Settings.Default.OutputLanguage;
            // Side effect on a static flag of SearchResult. Other code reads it to know whether
            // output-language texts were fetched.
            SearchResult.OtherOutputLanguage = (searchLang != outputLang);
            if(SearchResult.OtherOutputLanguage)
            {
                sql.Append(", spx.id_span, spx.span");
            }

            // Restricts source spans to the search language. One row comes per span, translation
            // set and status combination, and DISTINCT removes exact duplicates.
            sql.AppendFormat(@"
                                FROM
                                tbl_span sp
                                INNER JOIN
                                tbl_style_set sts
                                ON sp.languages_short_id = '{0}'
                                AND sp.id_span = sts.span_id
                                INNER JOIN
                                tbl_translation_set_has_tbl_status tsst
                                ON sts.translation_id = tsst.translation_id
                                INNER JOIN
                                tbl_status st
                                ON id_status = status_id", EscapeSqlValue(searchLang));

			if(SearchResult.OtherOutputLanguage)
            {
                // The outer join keeps source rows with no span in the output language, so columns
                // 5 and 6 can be NULL.
                sql.AppendFormat(@"
								LEFT OUTER JOIN
								(
									tbl_span spx
									INNER JOIN
									tbl_style_set stsx
									ON spx.languages_short_id = '{0}'
									AND spx.id_span = stsx.span_id
								)
								ON sts.translation_id = stsx.translation_id", EscapeSqlValue(outputLang));
            }

            using (DataReaderWrapper reader = this.ExecuteReader(sql.ToString()))
            {
                while (reader.Read())
                {
                    // Several rows share a span id; only the first text is stored, since Add would
                    // throw on a duplicate key.
                    int id_span = reader.GetInt32(0);
                    if(!spans.ContainsKey(id_span))
                    {
                        spans.Add(id_span,
                            reader.GetString(1)
                            );
                    }

                    // The flag column is read as a signed byte, and only the value 1 marks the row
                    // as deliverable.
                    bool isDelivery = (reader.GetSByte(4) == 1);

                    if(isDelivery && !spansUpdate.Contains(id_span))
                    {
                        spansUpdate.Add(id_span);
                    }

                    // Statuses are collected from every row, flagged or not. The final pruning
                    // removes spans that never had a flagged row.
                    statusIds.AddSingle(id_span, 
                        reader.GetInt32(3)
                    );

                    if(isDelivery)
                    {
                        // Translation sets come only from flagged rows, so this dictionary never
                        // holds a span that the pruning step removes.
                        translationSetIds.AddSingle(id_span,
                            reader.GetInt32(2)
                        );
                   }

                    if (SearchResult.OtherOutputLanguage && isDelivery && !reader.IsDBNull(5))
                    {
						// The first output-language span per source span wins. Texts are keyed by
						// that other span id, so a lookup goes span id, then
						// spanIdsOutputLanguage, then spansOutputLanguage.
						if (!spanIdsOutputLanguage.ContainsKey(id_span))
                        {
                            var otherId = reader.GetInt32(5);
							spanIdsOutputLanguage[id_span] = otherId;
							spansOutputLanguage[otherId] = reader.GetString(6);
						}
                    }
                }
            }

			// ToList materialises the keys first, because Except enumerates spans.Keys lazily and
			// removing entries during that enumeration would throw.
			foreach (int key in spans.Keys.Except(spansUpdate).ToList())
			{
				spans.Remove(key);
				statusIds.Remove(key);
			}
        }

        /// <summary>
        /// Returns one row per translation set, style name and numbered-heading flag. Only
        /// paragraphs of documents with DOCX clipboard HTML or FrameMaker clipboard XML are
        /// included, and max() picks one value for each non-grouped column.
        /// </summary>
        public List<object[]> GetAllParagraphStyles()
        {
            List<object[]> values;

            this.ExecuteSql(
                @"SELECT translation_id, max(p.paraunique) paraunique, StyleName, max(LatentStyleName) LatentStyleName, max(DisplayStyleName) DisplayStyleName, max(id_docx_document) id_docx_document, max(id_framemaker_document) id_framemaker_document, IsNumberedHeading
                            FROM
                            tbl_paragraph p
                            INNER JOIN
                            tbl_paragraph_has_tbl_translation_set pt
                            ON p.paraunique = pt.paraunique
                            AND
                                (LatentStyleName IS NOT NULL
                                OR StyleName IS NOT NULL)
                            INNER JOIN
                            tbl_document_has_tbl_paragraph dp
                            ON dp.paraunique = p.paraunique
                            LEFT OUTER JOIN
                            tbl_docx_document docx
                            ON docx.document_id = dp.document_id
                            LEFT OUTER JOIN
                            tbl_framemaker_document mif
                            ON mif.document_id = dp.document_id
                            
							WHERE docx.ClipboardHTML IS NOT NULL OR mif.mif_clipboard_xml IS NOT NULL

                            GROUP BY translation_id, StyleName, isNumberedHeading;
                            ", out values
                );

            return values;
        }
	
        /// <summary>
        /// returns translationId/style data for all allowed styles
        /// </summary>
        public List<object[]> GetSupportedSpanStyles(List<int> translationSetIds=null)
		{
		    List<object[]> values;

            // Spans are filtered by the output language. The WHERE clause is added only for a
            // non-empty list, so null or empty means all translation sets. For example, [3, 7]
            // gives WHERE id_translation IN (3,7). Grouping by id_style yields each style once.
            this.ExecuteSql(
                string.Format(@"
                            SELECT id_translation,
                            FormatStartIndex, FormatLength,
                            StyleName, FieldCode, FieldValue,
                            max(id_docx_document) id_docx_document
                            FROM
                            tbl_span
                            INNER JOIN
                            tbl_style_set
                            ON languages_short_id = '{0}'
                            AND id_span = span_id
                            INNER JOIN
                            tbl_style
                            ON id_style_set = style_set_id
                            AND (StyleName IS NOT NULL
	                            OR FieldCode IS NOT NULL)
                            INNER JOIN
                            tbl_translation_set
                            ON id_translation = translation_id
                            INNER JOIN
                            tbl_paragraph_has_tbl_translation_set pt
                            ON
                            id_translation = pt.translation_id
                            INNER JOIN
                            tbl_document_has_tbl_paragraph dp
                            ON dp.paraunique = pt.paraunique
                            INNER JOIN
                            tbl_docx_document docx
                            ON docx.document_id = dp.document_id
                            {1}
							GROUP BY id_style
                            ", EscapeSqlValue(Settings.Default.OutputLanguage), 
                            (translationSetIds==null || translationSetIds.Count==0) ? 
                            string.Empty: 
							string.Format("WHERE id_translation IN ({0})", String.Join(",",translationSetIds.ToArray()))),
                   out values
                );

            return values;
        }

        /// <summary>
        /// With an empty span array no query runs and all five dictionaries are returned empty.
        /// Otherwise one row comes per span and document pair, and document-level data is stored
        /// once per document id.
        /// </summary>
        public void GetDocumentsForSpans(int[] spanIds, out Dictionary<int, HashSet<int>> documentIds, out Dictionary<int, DocumentTree> documentTrees, out Dictionary<int, String> documentNames,
				out Dictionary<int, int> frameMakerDocumentIds, out Dictionary<int, int> docxDocumentIds)
        {
            documentIds = new Dictionary<int, HashSet<int>>();
            documentTrees = new Dictionary<int, DocumentTree>();
            documentNames = new Dictionary<int, String>();
			docxDocumentIds = new Dictionary<int, int>();
			frameMakerDocumentIds = new Dictionary<int, int>();

			if (spanIds.Length > 0)
			{
				using (DataReaderWrapper reader = this.ExecuteReader(string.Format(@"SELECT DISTINCT sts.span_id, id_document, doc.tree, doc.`name`, id_framemaker_document, id_docx_document
                                FROM
                                tbl_document doc
                                LEFT OUTER JOIN
                                tbl_framemaker_document fm
                                ON
                                fm.document_id = id_document
                                LEFT OUTER JOIN
                                tbl_docx_document docx
                                ON docx.document_id = id_document
								INNER JOIN
                                view_tbl_document_has_tbl_translation_set docts
                                ON docts.document_id = id_document
                                INNER JOIN
                                tbl_translation_set
                                ON docts.translation_id = id_translation
                                INNER JOIN
                                tbl_style_set sts
                                ON sts.translation_id = id_translation
                                AND sts.span_id IN ({0})
                                ",
					(string.Join(",", spanIds)))))
				{
					while (reader.Read())
					{
						int span_id = reader.GetInt32(0);
						int document_id = reader.GetInt32(1);
						documentIds.AddSingle(span_id, reader.GetInt32(1));
						// A document can arrive once per span. The guard on documentNames keeps
						// the Add calls below from throwing on a duplicate key.
						if (!documentNames.ContainsKey(document_id))
						{
							// The stored tree integer is cast straight to DocumentTree without a
							// range check.
							documentTrees.Add(document_id, (DocumentTree) reader.GetInt32(2));
							documentNames.Add(document_id, reader.GetString(3));
							if (!reader.IsDBNull(4))
							{
								frameMakerDocumentIds.Add(document_id, reader.GetInt32(4));
							}
							if (!reader.IsDBNull(5))
							{
								docxDocumentIds.Add(document_id, reader.GetInt32(5));
							}
						}
					}
				}
			}
        }

	    public void GetSpansAndParagraphsOfDocument(int docId, String langShort,
			out Dictionary<String, List<int>> paragraphsAndTranslationSets, 
			out Dictionary<String, String> paragraphStyleNames, 
			out Dictionary<String, String> paragraphLatentStyleNames, 
			out Dictionary<String, String> paragraphDisplayStyleNames, 
			out HashSet<String> numberedHeadings,
            out Dictionary<int, int> spanIds, out Dictionary<int, String> spanTexts)
	    {
            // Paragraph dictionaries are keyed by paraunique. spanIds maps translation set id to
            // span id, and spanTexts maps span id to text.
            paragraphsAndTranslationSets = new Dictionary<string, List<int>>();
            paragraphStyleNames = new Dictionary<string, string>();
			paragraphLatentStyleNames = new Dictionary<string, string>();
			paragraphDisplayStyleNames = new Dictionary<string, string>();
			numberedHeadings = new HashSet<string>();
            spanIds = new Dictionary<int, int>();
            spanTexts = new Dictionary<int, string>();
        
            List<object[]> values;
            
            // Ordering by paragraph number and then position keeps each paragraph's
            // translation-set list in document order. The outer join yields NULL span columns
            // where no span exists in langShort.
            this.ExecuteSql(
                string.Format(@"SELECT p.paraunique, id_translation, StyleName, LatentStyleName, DisplayStyleName, IsNumberedHeading, id_span, span, dp.paranum, pt.pos
FROM
tbl_document_has_tbl_paragraph dp
INNER JOIN
tbl_paragraph p
ON document_id = {0}
AND p.paraunique = dp.paraunique
INNER JOIN
tbl_paragraph_has_tbl_translation_set pt
ON p.paraunique = pt.paraunique
INNER JOIN
tbl_translation_set
ON id_translation = pt.translation_id
LEFT OUTER JOIN
(
tbl_style_set sts
INNER JOIN
tbl_span
ON id_span = span_id
AND languages_short_id = '{1}'
)
ON id_translation = sts.translation_id
ORDER BY dp.paranum, pt.pos",
                docId, EscapeSqlValue(langShort)),
                out values);

		// Style data for a paragraph is taken from its first row only; later rows of the same
		// paragraph just add translation sets.
		foreach(var value in values)
	    {
                String paraunique = value[0] as String;
                Int32 translationSetId = (Int32) value[1];

		// The as-cast gives null when the outer join found no span in the requested language.
		int? spanId = value[6] as int?;

                if(!paragraphsAndTranslationSets.ContainsKey(paraunique))
                {
                    paragraphsAndTranslationSets.Add(
                        paraunique, new List<int>()
                    );

				if (value[2] is String)
				{
					paragraphStyleNames.Add(paraunique, value[2] as String);
				}
				if (value[3] is String)
				{
					paragraphLatentStyleNames.Add(paraunique, value[3] as String);
				}
				if (value[4] is String)
				{
					paragraphDisplayStyleNames.Add(paraunique, value[4] as String);
				}
				// The numbered-heading column counts only when it arrives as a signed byte equal
				// to 1.
				if (value[5] is SByte && (sbyte)value[5] == 1)
				{
					numberedHeadings.Add(paraunique);
				}
                }

                // Each row appends its translation set, keeping the ORDER BY sequence.
                paragraphsAndTranslationSets[paraunique].Add(translationSetId);

			    if (spanId != null)
                {
                int spanIdReal = (int)spanId;
                // The first span per translation set wins, and each span text is stored once per
                // span id.
                if(!spanIds.ContainsKey(translationSetId))
                {
                    spanIds.Add(translationSetId, spanIdReal);
                }

                if(!spanTexts.ContainsKey(spanIdReal))
		        {
                    spanTexts.Add(spanIdReal, value[7] as string);
		        }
                }

            }
	    }

	    /// <summary>
	    /// On input, filename is the target directory; on success it holds the full path of the
	    /// written file. Null input, or no stored filename, returns false.
	    /// </summary>
	    public bool GetFramemakerOriginalDocument(int framemakerDocumentId, ref string filename)
	    {
			String path = filename;
			if (filename == null)
				return false;

	        // The id is formatted into the SQL. ExecuteScalar returns the first selected column,
	        // which is filename here.
	        filename= this.ExecuteScalar(@"SELECT filename, mif_original FROM tbl_framemaker_document WHERE id_framemaker_document = {0}",
               framemakerDocumentId) as string;

		    if (filename == null)
		    {
			    return false;
		    }

			filename = Path.Combine(path, filename);

            // FileMode.Create creates or truncates the file before any content is fetched, so a
            // false return after this point can leave a file at the path.
            using (FileStream fileStream = new FileStream(filename, FileMode.Create))
            {
                
                // Built per call with the database id, which may trigger a settings query if it is
                // not cached yet.
                LargeFileCommands largeFileCmd = new LargeFileCommands(this, GetDatabaseId());

                bool success = largeFileCmd.GetFramemakerOriginalMIF(framemakerDocumentId, fileStream);
                if (!success)
                    return false;

            }

            return true;
        }

	    /// <summary>
	    /// Uses originalcontent, or falls back to content when that is NULL. A missing row gives an
	    /// empty filename, null content and false, and a non-byte value also yields null content.
	    /// </summary>
	    public bool GetDOCXDocumentOriginalData(int docxDocumentID, out string filename, out Byte[] originalContent)
	    {
            object[] result = new object[3];
            using (DataReaderWrapper reader = this.ExecuteReader("SELECT filename, originalcontent, content FROM tbl_docx_document WHERE id_docx_document = " + docxDocumentID))
            {
                if (reader.Read())
                {
                    reader.GetValues(result);
                    filename = result[0] as string;
                    originalContent = (result[1] is DBNull ? result[2] : result[1]) as Byte[];
                    return true;
                }
            }

	        filename = string.Empty;
	        originalContent = null;
	        return false;
	    }
       
	    #region cat
	    public List<Dictionary<Enum, object>> GetCategoriesFromTree(int treeId)
        {
            return this.cat.GetCategoriesFromTree(treeId);
        }
        #endregion

        #region pic
        public List<Dictionary<Enum, object>> GetAllPictureNodes(string languageShort = null)
        {
            return this.pic.GetAllPictureNodes(languageShort);
        }

        public MemoryStream GetPreviewPictureData(int id)
        {
            return this.pic.GetPreviewPictureData(id);
        }

        public String GetSharedPictureDirectory()
        {
            // Passes the database id so the directory is resolved for the connected database.
            return this.pic.GetSharedPictureDirectory(GetDatabaseId());
        }

        public String GetPictureFileCrc32(string fileName)
        {
            return this.pic.GetPictureFileCrc32(fileName);
        }

        public Boolean RegisterPictureFile(string fileName, String crc32)
        {
            return this.pic.RegisterPictureFile(fileName, crc32);
        }

        public String GetPictureNameByPictureSet(int pictureSetId)
        {
            return this.pic.GetPictureNameByPictureSet(pictureSetId);
        }

        public int GetPictureId(int pictureSetId, String shortLang)
        {
            return this.pic.GetPictureId(pictureSetId, shortLang);
        }

        public bool GetPictureFormatData(int pictureId, out bool unsupported, out int width, out int height, out string extension, out string crc32)
        {
            return this.pic.GetPictureFormatData(pictureId, out unsupported, out width, out height, out extension, out crc32);
        }


        /// <summary>
        /// Writes the picture into the caller's stream. fallback is passed through unchanged.
        /// </summary>
        public void GetOriginalPictureData(int pictureId, bool fallback, Stream stream)
        {
            LargeFileCommands largeFileCmd = new LargeFileCommands(this, GetDatabaseId());
            largeFileCmd.GetOriginalPictureData(pictureId, fallback, stream);
        }
	
        public Dictionary<string, int> GetAllPictureIdsAndCRCs()
        {
            return this.pic.GetAllPictureIdsAndCRCs();
        }

        public Dictionary<int, Dictionary<int, String>> GetAllPictureIdsAndLanguages()
        {
            return this.pic.GetAllPictureIdsAndLanguages();
        }
		#endregion

		/// <summary>
		/// for Autosegment legacy name
		/// manual segmentation
		/// </summary>
		internal List<string> GetAllSeperators(string langshort)
        {
            // Wraps the escaped code so that the single-quoted IN list also matches the 'uni'
            // entry. For example, de becomes IN ('de', 'uni').
            langshort = string.Format("{0}', 'uni", EscapeSqlValue(langshort));

            List<String> result = new List<string>();
            // Appends non-NULL separators from column 0 to the fresh list.
            this.ExecuteSql(string.Format("SELECT seperator FROM tbl_seperator WHERE languages_short_id IN ('{0}');", langshort), 0, ref result);
            return result;
        }

		public String GetDOCXClipboardHTML(int docxDocumentId)
		{
		    return docxShared.GetDOCXClipboardHTML(docxDocumentId);
        }

        public List<String> GetLinkFilenamesOfDOCXDocument(int docxDocumentId)
        {
            return docxShared.GetLinkFilenamesOfDOCXDocument(docxDocumentId);
        }

        public byte[] GetDOCXLinkFileData(int docxDocumentId, String filename)
        {
            return docxShared.GetDOCXLinkFileData(docxDocumentId, filename);
        }

		public bool GetFramemakerDocumentClipboardXml(int framemakerDocumentId, Stream data)
		{
			// Delegates to the FrameMaker commands, which write the clipboard XML into the
			// caller's stream.
			return mif.GetFramemakerDocumentClipboardXml(framemakerDocumentId, data);
		}

        /// <summary>
        /// for reminders, so only languages that are currently available for editing should be returned
        /// </summary>
        public List<LanguageWrapper> GetAllLanguages()
        {
            // Delegated to the language commands, which decide the language list.
            return this.lang.GetAllLanguages();
        }

        #region statistics
        public String GetNumber()
        {
            return stat.GetNumber();
        }

		public String GetINumber()
        {
            return stat.GetINumber();
        }

        /// <summary>
        /// Delegated to the statistic commands; the Boolean result comes from them.
        /// </summary>
        public Boolean UpdateINumber(String number)
        {
            return stat.UpdateINumber(number);
        }
		#endregion

		#region not supported
		/// <summary>
		/// Script and bulk operations are not available here, and each member in this region throws
		/// NotSupportedException.
		/// </summary>
		public void PrepareCommandScript(String commandFormat, params object[] args)
	    {
           throw new NotSupportedException();
	    }

	    public bool RunPreparedCommandScript()
	    {
            throw new NotSupportedException();
        }

        public bool ExecuteScript(String script)
        {
            throw new NotSupportedException();
        }

        public PrepareCommandOption GetPrepareCommandOption(int countTotal, int count, bool withTimestamp = false)
        {
            throw new NotSupportedException();
        }

        public void PrepareBulkInsert(PrepareCommandOption option, string tableName, List<DbParameter> @params)
        {
            throw new NotSupportedException();
        }

        public void PrepareBulkUpdate(PrepareCommandOption option, string tableName, string targetFieldName, object targetFieldValue,
            String outerFilterName, Object outerFilterValue, //the where
            string innerFilterName, object innerFilterValue, //the field in the inner where clause
            PrepareUpdateFilterOption filterOption)
        {
            throw new NotSupportedException();
        }

        public bool ExecuteBulkInsert()
        {
            throw new NotSupportedException();
        }
        #endregion
        #endregion
    }
}
