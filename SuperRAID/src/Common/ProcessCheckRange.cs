namespace SuperRAID.Common
{
    /// <summary>
    /// Where ProcessChecker looks for other copies. No caller names a range; it looks on this machine.
    /// </summary>
    public enum ProcessCheckRange
    {
    }
}
