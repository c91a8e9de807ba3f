// Stand-in for the broker backend (see README "Backend stand-in"): a small working replacement
// for the server the terminal talks to, serving on 127.0.0.1, its state kept in memory.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Backend
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono Backend.exe PORT [CONFIG] [PROGRAM (App.exe or App.dll)]");
                return 2;
            }
            string configPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf");
            string appPath = args.Length > 2 ? args[2] : FindProgram();
            if (appPath == null)
            {
                Console.Error.WriteLine("the built program (bin/Debug/net48/App.exe or App.dll) was not found; build it or name it");
                return 2;
            }
            S.Load(Assembly.LoadFrom(appPath));
            var broker = new Broker(Config.Read(configPath), port, Environment.TickCount);
            broker.Start();
            Console.WriteLine("backend stand-in on http://127.0.0.1:{0}{1} (directory http://127.0.0.1:{0}{2}), strings from {3}", port, HttpServer.ApiPrefix, HttpServer.DirectoryPrefix, appPath);
            // The program reads these variable names from its string table too (ServerLocator, Program.RunSessions).
            Console.WriteLine("directory for the program: {0}=http://127.0.0.1:{1}{2}", S.Of("Tn"), port, HttpServer.DirectoryPrefix);
            Console.WriteLine("or a direct connection: {0}='http://127.0.0.1:{1}{2}|TENANT|EMAIL|PASSWORD|KIND|NAME' (server kinds: {3})",
                S.Of("GetString2030"), port, HttpServer.ApiPrefix, string.Join(", ", broker.Servers()));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>The program's build output, looked for from the current folder and from this program's folder upwards.</summary>
        static string FindProgram()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    foreach (string name in new[] { "App.exe", "App.dll" })
                    {
                        string path = Path.Combine(dir.FullName, "bin", "Debug", "net48", name);
                        if (File.Exists(path) && File.Exists(Path.Combine(dir.FullName, "App.csproj"))) return path;
                    }
            return null;
        }
    }
}
