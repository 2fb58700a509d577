namespace SuperRAID.Common
{
    /// <summary>
    /// Where ProcessChecker looks for other copies; it looks on this machine whichever is given.
    /// </summary>
    public enum ProcessCheckRange
    {
        Session,
        Machine,
    }
}
