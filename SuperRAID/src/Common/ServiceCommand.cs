namespace SuperRAID.Common
{
    /// <summary>
    /// Custom commands for SuperRAIDSvc. The service control manager passes on only codes from
    /// 128 to 255.
    /// </summary>
    public enum ServiceCommand
    {
        RSTEnable = 128,
        RSTDriver,
        RSTShrink,
        RAIDEnable,
        RAIDDisable,
        ISRTEnable,
        ISRTDisable,
        DeleteBIOSStatus,
        DeleteShrinkIni,
        CheckSystemIntegrity,
        SataModeWrite,
        SataModeClear,
        ScewinFlush,
        ISCTEnable,
        ISCTGuiEnable,
        ISCTDriver,
        SRTEnable,
        SRTGuiEnable,
        SRTDriver,
        X79Enable,
        X79GuiEnable,
        X79Driver,
        BootStart,
        FreeHDDSpace,
        RunOnceSetupRST,
        CheckSSD,
    }
}
