// Stands in for the company backend (services Global, Licensing and LMS): the console program.
using System;

namespace Backend
{
    /// <summary>
    /// dotnet run --project stubs/Backend [--port N] [--data folder]; stops on Ctrl+C or SIGTERM.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string data = BackendServer.DefaultDataFolder;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
                {
                    i++;
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("Usage: Backend [--port N] [--data folder]");
                    return 2;
                }
            }
            using (BackendHost host = BackendServer.Start(port, data))
            {
                Console.WriteLine($"Backend stand-in (Global, Licensing, LMS) on {host.Url}, data in {data}; licence checks are always refused.");
                host.WaitForShutdown();
            }
            return 0;
        }
    }
}
