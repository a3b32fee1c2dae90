using System;
using System.Data.Common;

namespace SharedFunctions
{
    /// <summary>
    /// The database access that the command classes run their SQL through.
    /// </summary>
    public interface IDatabaseConnector
    {
        DataReaderWrapper ExecuteReaderWithParams(string command, DbParameter[] @params);

        object ExecuteScalar(String command, DbParameter[] @params = null);

        bool ExecuteNonQueryWithParams(string command, DbParameter[] @params, ref int result);

        Guid GetDatabaseId(bool queryAnyway = false);
    }
}
