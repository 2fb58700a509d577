// Stand-in for the Windows service control manager. "scm start SERVICE.exe" starts the service through its own
// Main (taking the services from Mono's ServiceBase.RunService hook, as mono-service does), calls OnStart, then
// delivers each control code to OnCustomCommand, and OnStop on stop. From another shell, "scm control CODE"
// sends a code (128-255) and waits until the service has handled it, and "scm stop" stops the service. Codes
// travel through scm.control beside scm.exe.
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace Stubs
{
    internal static class Scm
    {
        static readonly string ControlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scm.control");
        static readonly string AckFile = ControlFile + ".done";
        static ServiceBase[] _Services;

        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "start":
                    return Start(args[1]);
                case "control":
                    return Send(int.Parse(args[1]).ToString());
                case "stop":
                    return Send("stop");
                default:
                    Console.Error.WriteLine("usage: scm start SERVICE.exe | scm control CODE | scm stop");
                    return 2;
            }
        }

        static int Start(string serviceFile)
        {
            File.WriteAllText(ControlFile, "");
            File.WriteAllText(AckFile, "0");
            Assembly service = Assembly.LoadFrom(Path.GetFullPath(serviceFile));
            Directory.SetCurrentDirectory(Path.GetDirectoryName(service.Location));

            FieldInfo hook = typeof(ServiceBase).GetField("RunService", BindingFlags.NonPublic | BindingFlags.Static);
            hook.SetValue(null, Delegate.CreateDelegate(hook.FieldType, typeof(Scm).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static)));
            service.EntryPoint.Invoke(null, new object[] { new string[0] });
            if (_Services == null)
            {
                Console.Error.WriteLine("scm: the service did not call ServiceBase.Run");
                return 1;
            }

            foreach (ServiceBase s in _Services)
            {
                Invoke(s, "OnStart", new object[] { new string[0] });
                Console.WriteLine("scm: {0} started", s.ServiceName);
            }

            // Each line of the control file is one request; the ack file counts those handled.
            for (int handled = 0; ; Thread.Sleep(200))
            {
                string[] lines = File.ReadAllLines(ControlFile);
                for (; handled < lines.Length; handled++)
                {
                    if (lines[handled] == "stop")
                    {
                        foreach (ServiceBase s in _Services)
                            Invoke(s, "OnStop", new object[0]);
                        Console.WriteLine("scm: stopped");
                        Acknowledge(handled + 1);
                        return 0;
                    }
                    int code = int.Parse(lines[handled]);
                    if (code >= 128 && code <= 255)
                    {
                        foreach (ServiceBase s in _Services)
                            Invoke(s, "OnCustomCommand", new object[] { code });
                        Console.WriteLine("scm: control {0} handled", code);
                    }
                    Acknowledge(handled + 1);
                }
            }
        }

        /// <summary>
        /// Writes the count aside and renames it over the ack file, so a client never reads it half-written.
        /// </summary>
        static void Acknowledge(int handled)
        {
            File.WriteAllText(AckFile + ".new", handled.ToString());
            File.Replace(AckFile + ".new", AckFile, null);
        }

        static void Run(ServiceBase[] services)
        {
            _Services = services;
        }

        static void Invoke(ServiceBase service, string method, object[] args)
        {
            typeof(ServiceBase).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        static int Send(string request)
        {
            if (!File.Exists(ControlFile))
            {
                Console.Error.WriteLine("scm: the service is not running");
                return 1;
            }
            File.AppendAllText(ControlFile, request + "\n");
            int count = File.ReadAllLines(ControlFile).Length;
            while (int.Parse(File.ReadAllText(AckFile)) < count)
                Thread.Sleep(200);
            return 0;
        }
    }
}
