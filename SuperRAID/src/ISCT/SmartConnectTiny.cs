/*
 * Does not change settings directly. Each enable step sends the matching command to the
 * SuperRAIDSvc service, and the Scewin argument is ignored.
 */
using System.Management;

using SuperRAID.Common;

namespace SuperRAID.ISCT
{
    public class SmartConnectTiny : SmartConnect
    {
        public override void BiosEnable(Scewin scewin)
        {
            ServiceClient sc = new ServiceClient("SuperRAIDSvc");
            sc.Execute(ServiceCommand.ISCTEnable);
        }

        public override void GuiEnable()
        {
            ServiceClient sc = new ServiceClient("SuperRAIDSvc");
            sc.Execute(ServiceCommand.ISCTGuiEnable);
        }
    }
}
