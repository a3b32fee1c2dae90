/*
 * Holds a database name, which ToString returns as its display text.
 */
namespace SharedFunctions
{
    public class DatabaseInfo
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
