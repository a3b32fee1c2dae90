/*
 * Names the five database connection parameters, maps each one to the satellite setting name that
 * stores it, and defines a non-breaking space.
 */
using System.Collections.Generic;

namespace SingleFeeder
{
    public enum DatabaseConnectionParameter
    {
        Server,
        Port,
        User,
        Password,
        Database
    }

    public static class SFConstants
    {
        /// <summary>
        /// U+00A0 looks like a space, but a line may not break at it.
        /// </summary>
        public const string NonBreakingSpace = "\u00A0";

        /// <summary>
        /// The name of the satellite's setting that holds each connection parameter.
        /// </summary>
        public static readonly Dictionary<DatabaseConnectionParameter, string> SatelliteDbConParams = new Dictionary<DatabaseConnectionParameter, string>
        {
            { DatabaseConnectionParameter.Server, "DbServer" },
            { DatabaseConnectionParameter.Port, "DbPort" },
            { DatabaseConnectionParameter.User, "DbUser" },
            { DatabaseConnectionParameter.Password, "DbPass" },
            { DatabaseConnectionParameter.Database, "DbName" }
        };
    }
}
