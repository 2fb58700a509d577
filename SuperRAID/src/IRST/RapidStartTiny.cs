/*
 * Replaces three RapidStart steps with custom commands sent to the SuperRAIDSvc service:
 * BiosEnable sends RSTEnable, Shrink sends RSTShrink and Install sends RSTDriver. Each call builds
 * a new ServiceClient, and any exception from the send reaches the caller.
 */
using SuperRAID.Common;

namespace SuperRAID.IRST
{
    /// <summary>
    /// 使用 Small SSD 設定 Rapid Start。
    /// </summary>
    public class RapidStartTiny : RapidStart
    {

        public override void BiosEnable (Scewin scewin)
        {           
            ServiceClient client = new ServiceClient("SuperRAIDSvc");
            client.Execute(ServiceCommand.RSTEnable);
        }

        public override void Shrink ()
        {
            ServiceClient client = new ServiceClient("SuperRAIDSvc");
            client.Execute(ServiceCommand.RSTShrink);
        }

        public override void  Install()
        {
            ServiceClient client = new ServiceClient("SuperRAIDSvc");
            client.Execute(ServiceCommand.RSTDriver);
        }
    }
}
