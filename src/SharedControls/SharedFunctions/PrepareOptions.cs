namespace SharedFunctions
{
    /// <summary>
    /// Named only by SingleFeederDB's members that the satellite does not support.
    /// </summary>
    public class PrepareCommandOption
    {
    }

    /// <summary>
    /// Named only by SingleFeederDB's members that the satellite does not support.
    /// </summary>
    public enum PrepareUpdateFilterOption
    {
    }
}
