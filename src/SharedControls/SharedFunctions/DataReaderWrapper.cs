/*
 * Wraps a command and its open reader together with a release callback, so that disposing one
 * object closes both and frees the connection.
 */
using System;
using System.Data.Common;

namespace SharedFunctions
{
    /// <summary>
    /// A data reader that holds its connection for itself until it is disposed.
    /// </summary>
    public class DataReaderWrapper : IDisposable
    {
        private readonly DbCommand command;
        private readonly DbDataReader reader;
        /// <summary>
        /// Set to null once it has been called, which makes a second Dispose do nothing.
        /// </summary>
        private Action release;

        internal DataReaderWrapper(DbCommand command, DbDataReader reader, Action release)
        {
            this.command = command;
            this.reader = reader;
            this.release = release;
        }

        public int FieldCount { get { return reader.FieldCount; } }

        public bool Read()
        {
            return reader.Read();
        }

        public int GetValues(object[] values)
        {
            return reader.GetValues(values);
        }

        public bool IsDBNull(int ordinal)
        {
            return reader.IsDBNull(ordinal);
        }

        public int GetInt32(int ordinal)
        {
            // Convert.ToInt32 accepts any numeric type the provider returns, such as a 64-bit
            // value, and throws if the value does not fit in an int.
            return Convert.ToInt32(reader.GetValue(ordinal));
        }

        public string GetString(int ordinal)
        {
            return reader.GetString(ordinal);
        }

        public sbyte GetSByte(int ordinal)
        {
            return Convert.ToSByte(reader.GetValue(ordinal));
        }

        public void Dispose()
        {
            if (release == null)
                return;
            try
            {
                // The reader is closed before its command; release runs in the finally block, so
                // the connection is freed even if either Dispose throws.
                reader.Dispose();
                command.Dispose();
            }
            finally
            {
                release();
                release = null;
            }
        }
    }
}
