/*
 * Tests the data layer without a server: the MySQL connection string, the conversion of category
 * rows read through IDatabaseConnector, and the choice of the base language from a list.
 * TableConnector answers reader calls from a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SharedFunctions;
using SingleFeeder;
using Xunit;

namespace SingleFeederSatellite.Tests
{
    public class DataLayerTests
    {
        /// <summary>
        /// Records the command and parameters of the reader call and answers it with the rows of
        /// Table. The other members throw NotSupportedException, so a test fails if the code under
        /// test reaches them.
        /// </summary>
        private class TableConnector : IDatabaseConnector
        {
            public DataTable Table;
            public string Command;
            public DbParameter[] Parameters;

            public DataReaderWrapper ExecuteReaderWithParams(string command, DbParameter[] @params)
            {
                Command = command;
                Parameters = @params;
                return new DataReaderWrapper(new MySqlConnector.MySqlCommand(), Table.CreateDataReader(), () => { });
            }

            public object ExecuteScalar(string command, DbParameter[] @params = null) { throw new NotSupportedException(); }
            public bool ExecuteNonQueryWithParams(string command, DbParameter[] @params, ref int result) { throw new NotSupportedException(); }
            public Guid GetDatabaseId(bool queryAnyway = false) { throw new NotSupportedException(); }
        }

        [Fact]
        public void ConnectionStringNamesTheDatabaseOnlyWhenGiven()
        {
            // An empty database name leaves out the Database part altogether, while a given name
            // and the port are written as passed.
            Assert.DoesNotContain("Database", MySqlWrapper.BuildConnectionString("db.example", "3307", "sf", "secret", string.Empty));
            Assert.Contains("Database=singlefeeder", MySqlWrapper.BuildConnectionString("db.example", "3307", "sf", "secret", "singlefeeder"));
            Assert.Contains("Port=3307", MySqlWrapper.BuildConnectionString("db.example", "3307", "sf", "secret", "singlefeeder"));
        }

        [Fact]
        public void CategoryRowsAreKeyedByColumnWithNullForDbNull()
        {
            var table = new DataTable();
            table.Columns.Add("id_category", typeof(int));
            table.Columns.Add("parent_id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Rows.Add(1, DBNull.Value, "Pumpen");
            table.Rows.Add(2, 1, "Ventile");
            var connector = new TableConnector { Table = table };

            // The tree is passed as the enum's number, 2 for Pictures, and the first parameter is
            // expected to hold it.
            var rows = new CategoryCommands(connector).GetCategoriesFromTree((int)DocumentTree.Pictures);

            Assert.Equal(2, connector.Parameters[0].Value);
            // A DBNull parent_id comes back as plain null, like the null parent of a root row in
            // CategoryHelperTests.
            Assert.Null(rows[0][CategoryColumn.ParentId]);
            Assert.Equal(1, rows[1][CategoryColumn.ParentId]);
            Assert.Equal("Ventile", rows[1][CategoryColumn.Name]);
        }

        [Fact]
        public void BaseLanguageIsTheMarkedOneElseTheFirst()
        {
            var languages = new List<LanguageWrapper> { new LanguageWrapper { LanguageShort = "en" }, new LanguageWrapper { LanguageShort = "de", IsBaseLanguage = true } };
            // The language marked as base wins even when it is listed second. With none marked,
            // the first is taken, and an empty list gives null.
            Assert.Equal("de", languages.GetBaseLanguageShort());
            languages[1].IsBaseLanguage = false;
            Assert.Equal("en", languages.GetBaseLanguageShort());
            Assert.Null(new List<LanguageWrapper>().GetBaseLanguageShort());
        }
    }
}
