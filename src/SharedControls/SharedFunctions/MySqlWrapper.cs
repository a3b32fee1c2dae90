/*
 * Runs every SQL statement, under one lock, on a connection that the owner's open and reset
 * delegates hand out. Run builds the command and executes it. When the first attempt finds the
 * connection lost, Run asks reset for a connection and tries a second and last time.
 * ExecuteReaderWithParams holds the lock beyond Run, until the returned DataReaderWrapper is
 * disposed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using MySqlConnector;

namespace SharedFunctions
{
    /// <summary>
    /// Runs the commands on the one connection that the owner opens and resets.
    /// One command (or open reader) at a time uses the connection; a lost connection is reset and the command tried once more.
    /// </summary>
    public class MySqlWrapper
    {
        /// <summary>
        /// Returns a negative number when no connection could be given, and Run then throws.
        /// </summary>
        public delegate int ConnectionDelegate(out DbConnection connection);

        private readonly ConnectionDelegate open;
        private readonly ConnectionDelegate reset;
        private readonly object connectionLock = new object();

        public MySqlWrapper(ConnectionDelegate open, ConnectionDelegate reset)
        {
            this.open = open;
            this.reset = reset;
        }

        public static string BuildConnectionString(string server, string port, string user, string password, string database)
        {
            // ConnectionTimeout is given in seconds.
            var builder = new MySqlConnectionStringBuilder
            {
                Server = server,
                UserID = user,
                Password = password,
                ConnectionTimeout = 10
            };
            // An empty port or database leaves the builder's default; a port that is not a number
            // makes uint.Parse throw.
            if (!string.IsNullOrEmpty(port))
                builder.Port = uint.Parse(port);
            if (!string.IsNullOrEmpty(database))
                builder.Database = database;
            return builder.ConnectionString;
        }

        public static DbConnection CreateConnection(string connectionString)
        {
            return new MySqlConnection(connectionString);
        }

        public bool ExecuteNonQueryWithParams(string command, DbParameter[] @params, ref int result, ref long insertedId)
        {
            // Filled inside the callback, because the command is disposed before Run returns.
            long lastInsertedId = 0;
            result = Run(command, @params, cmd =>
            {
                using (cmd)
                {
                    int rows = cmd.ExecuteNonQuery();
                    lastInsertedId = ((MySqlCommand)cmd).LastInsertedId;
                    return rows;
                }
            });
            insertedId = lastInsertedId;
            // False only when the count came back negative; other failures come out of Run as
            // exceptions.
            return result >= 0;
        }

        public object ExecuteScalar(string command, DbParameter[] @params)
        {
            return Run(command, @params, cmd =>
            {
                using (cmd)
                    return cmd.ExecuteScalar();
            });
        }

        /// <summary>
        /// The connection stays taken until the returned reader is disposed.
        /// </summary>
        public DataReaderWrapper ExecuteReaderWithParams(string command, DbParameter[] @params)
        {
            // The lock is entered here as well as inside Run. Monitor is reentrant, so once Run
            // leaves its lock this thread still holds it once, and the wrapper's Dispose releases
            // it; the reader must therefore be disposed on the thread that opened it.
            Monitor.Enter(connectionLock);
            try
            {
                return Run(command, @params, cmd => new DataReaderWrapper(cmd, cmd.ExecuteReader(), () => Monitor.Exit(connectionLock)));
            }
            catch
            {
                // Run failed, so no wrapper exists to release the lock.
                Monitor.Exit(connectionLock);
                throw;
            }
        }

        private T Run<T>(string command, DbParameter[] @params, Func<DbCommand, T> execute)
        {
            lock (connectionLock)
            {
                for (int attempt = 0; ; attempt++)
                {
                    DbConnection connection;
                    int opened;
                    try
                    {
                        // The first attempt opens and the second resets; if open throws, the loop
                        // goes straight to reset, while an exception from reset propagates.
                        opened = attempt == 0 ? open(out connection) : reset(out connection);
                    }
                    catch (Exception) when (attempt == 0)
                    {
                        continue;
                    }
                    if (opened < 0)
                        throw new InvalidOperationException("No connection to the database.");

                    DbCommand cmd = connection.CreateCommand();
                    cmd.CommandText = command;
                    if (@params != null)
                        cmd.Parameters.AddRange(@params);
                    try
                    {
                        return execute(cmd);
                    }
                    catch (Exception ex) when (attempt == 0 && IsConnectionLost(ex, connection))
                    {
                        // Detaches the parameters from the discarded command before the retry adds
                        // them to a new one.
                        cmd.Parameters.Clear();
                        cmd.Dispose();
                    }
                    catch
                    {
                        cmd.Dispose();
                        throw;
                    }
                }
            }
        }

        private static bool IsConnectionLost(Exception ex, DbConnection connection)
        {
            // Example: a dropped link leaves State not Open, and a refused host raises
            // UnableToConnectToHost; any other error is rethrown at once.
            return connection.State != ConnectionState.Open
                || (ex is MySqlException && ((MySqlException)ex).ErrorCode == MySqlErrorCode.UnableToConnectToHost);
        }
    }
}
