namespace SharedFunctions
{
    /// <summary>
    /// The numbers of the database's licence: the signed number document and the number that the user enters.
    /// </summary>
    public class StatisticCommandsShared
    {
        private readonly IDatabaseConnector db;

        public StatisticCommandsShared(IDatabaseConnector db)
        {
            this.db = db;
        }

        public string GetNumber()
        {
            return db.ScalarString("SELECT value FROM tbl_settings WHERE name = 'Number'");
        }

        public string GetINumber()
        {
            return db.ScalarString("SELECT value FROM tbl_settings WHERE name = 'INumber'");
        }

        public bool UpdateINumber(string number)
        {
            int result = 0;
            return db.ExecuteNonQueryWithParams(
                "INSERT INTO tbl_settings (name, value) VALUES ('INumber', @number) ON DUPLICATE KEY UPDATE value = @number",
                new[] { CommandHelper.Param("@number", number) }, ref result) && result > 0;
        }
    }
}
