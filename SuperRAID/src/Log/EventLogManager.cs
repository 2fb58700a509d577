/*
 * Gives the program one shared writer to the "RST Log" event log under the "RST Source" source,
 * reached through Singleton. The private constructor registers the source on first use if it is
 * missing, and creating a source needs administrator rights. WriteEntry passes its message as the
 * "{0}" argument, so braces in the message are not read as format items.
 */
using System.Diagnostics;

using SuperRAID.Common;

namespace SuperRAID.Log
{
    public class EventLogManager
    {
        private EventLog _Log;

        public static EventLogManager Instance
        {
            get
            {
                return Singleton<EventLogManager>.Instance;
            }
        }

        private EventLogManager()
        {
            if (!EventLog.SourceExists("RST Source"))
            {
                EventLog.CreateEventSource("RST Source", "RST Log");
            }
            _Log = new EventLog("RST Log", ".", "RST Source");
        }

        public void WriteEntry(string message)
        {
            WriteEntryFormat("{0}", message);
        }

        public void WriteEntryFormat(string format, params object[] args)
        {
            _Log.WriteEntry(string.Format(format, args));
        }
    }
}
