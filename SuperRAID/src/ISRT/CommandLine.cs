using System.Collections;

namespace SuperRAID.ISRT
{
    /// <summary>
    /// A vendor command-line tool whose device list is enumerated; Run passes one command line to
    /// it and returns its output.
    /// </summary>
    public interface CommandLine : IEnumerable
    {
        string Run(string args);

        void Reset();
    }
}
