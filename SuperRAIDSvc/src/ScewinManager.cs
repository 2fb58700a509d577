/*
 * Gives the service one access point to a Scewin built with true, handing out the object held by
 * Singleton<ScewinManager> through Instance.
 */
using SuperRAID.Common;
using SuperRAID.Log;
using SuperRAID.Utilities;

namespace SuperRAIDSvc
{
    class ScewinManager
    {
        private ScewinManager()
        {
            Scewin = new SuperRAID.Common.Scewin(true);
        }
        public static ScewinManager Instance
        {
            get
            {
                return Singleton<ScewinManager>.Instance;
            }
        }
        public Scewin Scewin;
    }
}
