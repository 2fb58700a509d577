/*
 * Holds a Name and an Active string, both settable, with no behavior of its own.
 */
using SuperRAID.Common;
using SuperRAID.Setup;
using SuperRAID.Log;
using SuperRAID.IRST;
using SuperRAID.ISRT;

namespace SuperRAID.Device
{
    public class DisableUsb3xMessage
    {
        public string Name { get; set; }
        public string Active { get; set; }
    }
}
