// Stands in for the outside servers that the program names in its code: the console program.
using System;

namespace OutsideServers
{
    /// <summary>
    /// dotnet run --project stubs/OutsideServers [--port N] [--banks folder]; stops on Ctrl+C or
    /// SIGTERM. The tracker keeps what it receives in runtime/ beside the project.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5081;
            string banks = OutsideServer.DefaultBankFolder;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
                {
                    i++;
                }
                else if (args[i] == "--banks" && i + 1 < args.Length)
                {
                    banks = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("Usage: OutsideServers [--port N] [--banks folder]");
                    return 2;
                }
            }
            string tracker = OutsideServer.DefaultTrackerFolder;
            using (Backend.BackendHost host = OutsideServer.Start(port, banks, tracker))
            {
                Console.WriteLine($"Outside servers stand-in (screen-reader downloads, text-to-speech, issue tracker) on {host.Url}, banks in {banks}, tracker data in {tracker}.");
                host.WaitForShutdown();
            }
            return 0;
        }
    }
}
