using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperRAID.Tests
{
    /// <summary>
    /// One work folder laid out by stubs/install for the whole run, with its own machine description,
    /// registry and event log; the tests run from it, as the service does. Run the tests through stubs/run.
    /// </summary>
    public class Work : IDisposable
    {
        public static readonly string Repository = FindRepository();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "superraid-tests-" + Guid.NewGuid().ToString("N"));

        public Work()
        {
            ProcessStartInfo install = new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\"", Path.Combine(Repository, "stubs", "install"), Folder));
            install.UseShellExecute = false;
            install.RedirectStandardOutput = true;
            using (Process process = Process.Start(install))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            Environment.SetEnvironmentVariable("SUPERRAID_MACHINE", Path.Combine(Folder, "machine.ini"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "eventlog"));
            Directory.SetCurrentDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(Repository);
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Puts the sample machine back, with each (old, new) text pair replaced, and removes SuperRAID.cfg.
        /// </summary>
        public void Machine(params string[] replacements)
        {
            string text = File.ReadAllText(Path.Combine(Repository, "stubs", "machine.ini"));
            for (int i = 0; i < replacements.Length; i += 2)
            {
                Assert.Contains(replacements[i], text);
                text = text.Replace(replacements[i], replacements[i + 1]);
            }
            File.WriteAllText(Path.Combine(Folder, "machine.ini"), text);
            File.Delete(Path.Combine(Folder, "SuperRAID.cfg"));
        }

        public string MachineText
        {
            get { return File.ReadAllText(Path.Combine(Folder, "machine.ini")); }
        }

        /// <summary>
        /// The current value of a BIOS setting of the machine.
        /// </summary>
        public string Bios(string name)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(Folder, "machine.ini")))
            {
                if (line.StartsWith(name + "="))
                    return line.Split('|')[1];
            }
            return null;
        }

        static string FindRepository()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "SuperRAID.sln")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return folder;
        }
    }

    [CollectionDefinition("Work")]
    public class WorkCollection : ICollectionFixture<Work>
    {
    }
}
