/*
 * Helpers shared by the command classes: they build parameters, and their extension methods read
 * rows or a string scalar through an IDatabaseConnector.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using MySqlConnector;

namespace SharedFunctions
{
    internal static class CommandHelper
    {
        internal static DbParameter Param(string name, object value)
        {
            // A null value is sent as SQL NULL.
            return new MySqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// Reads each row into a dictionary keyed by the given columns, in the order of the SELECT; NULL becomes null.
        /// </summary>
        internal static List<Dictionary<Enum, object>> ReadRows(this IDatabaseConnector db, string sql, DbParameter[] @params, params Enum[] columns)
        {
            var rows = new List<Dictionary<Enum, object>>();
            using (DataReaderWrapper reader = db.ExecuteReaderWithParams(sql, @params))
            {
                // One buffer, sized to the field count, is refilled for each row; each row's
                // dictionary copies the values out of it.
                var values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    var row = new Dictionary<Enum, object>();
                    // columns must not outnumber the selected fields, or values[i] is out of
                    // range; any extra fields are ignored.
                    for (int i = 0; i < columns.Length; i++)
                        row[columns[i]] = values[i] is DBNull ? null : values[i];
                    rows.Add(row);
                }
            }
            return rows;
        }

        internal static string ScalarString(this IDatabaseConnector db, string sql, params DbParameter[] @params)
        {
            // No row, NULL, or a value that is not a string all give null.
            return db.ExecuteScalar(sql, @params) as string;
        }
    }
}
