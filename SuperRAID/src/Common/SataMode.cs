namespace SuperRAID.Common
{
    /// <summary>
    /// The BIOS SATA mode to set: AHCI (Ide) is the mode Rapid Start needs, RAID the one Smart
    /// Response needs.
    /// </summary>
    public enum SataMode
    {
        AHCI = 0,
        Ide = AHCI,
        RAID = 1,
        Raid = RAID,
    }
}
