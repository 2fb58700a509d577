/*
 * Replaces each SmartResponse step with a command sent to the SuperRAIDSvc service, so the work
 * runs in that service rather than in this process. BiosEnable ignores its scewin argument.
 */
using SuperRAID.Common;

namespace SuperRAID.ISRT
{
    public class SmartResponseTiny : SmartResponse
    {
        public override void BiosEnable(Scewin scewin)
        {
            ServiceClient client = new ServiceClient("SuperRAIDSvc");
            client.Execute(ServiceCommand.SRTEnable);
        }

        public override void GuiEnable()
        {
            ServiceClient client = new ServiceClient("SuperRAIDSvc");
            client.Execute(ServiceCommand.SRTGuiEnable);
        }

        public override void Install()
        {
            ServiceClient client = new ServiceClient("SuperRAIDSvc");
            client.Execute(ServiceCommand.SRTDriver);
        }
    }
}
