namespace SuperRAID.Setup
{
    /// <summary>
    /// Bit positions in the setup value.
    /// </summary>
    enum Item
    {
        RAPID_START = 0,
        SMART_ACCELERATION = 1,
        RAPID_START_SHRINK = 8,
        SMART_ANALYZER = 11,
    }
}
