// Stands in for the outside servers that the program names in its code: the screen-reader downloads host, Google's text-to-speech and the Shortcut issue tracker; the server and its routes.
using System;
using System.IO;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace OutsideServers
{
    /// <summary>
    /// Starts the server in this process; Program.Main and tests call it. The paths of the three
    /// hosts do not overlap, so one server answers them all:
    /// GET /builds/accessibility/ScreenReader/{bank}.zip, POST /v1/text:synthesize,
    /// POST /api/v3/files and POST /api/v3/stories.
    /// </summary>
    public static class OutsideServer
    {
        private const string BankPath = "/builds/accessibility/ScreenReader/";

        /// <summary>
        /// The app's screen-reader banks (003_Mibeza/src/Startup/ScreenReader).
        /// </summary>
        public static string DefaultBankFolder => Path.Combine(Above("Mibeza.sln"), "003_Mibeza", "src", "Startup", "ScreenReader");

        /// <summary>
        /// What the tracker receives: runtime/ beside the project (ignored by git).
        /// </summary>
        public static string DefaultTrackerFolder => Path.Combine(Above("OutsideServers.csproj"), "runtime");

        /// <summary>
        /// The nearest folder above the program's folder that holds the file.
        /// </summary>
        private static string Above(string file)
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, file)))
                {
                    return dir.FullName;
                }
            }
            return AppContext.BaseDirectory;
        }

        /// <summary>
        /// Listens on localhost at the port (0 picks a free one on 127.0.0.1). The banks' texts are
        /// read from bankFolder; the tracker keeps what it receives in trackerFolder.
        /// </summary>
        public static BackendHost Start(int port, string bankFolder, string trackerFolder)
        {
            var tracker = new Tracker(trackerFolder);
            return BackendServer.Listen(port, context => Serve(context, bankFolder, tracker));
        }

        private static async Task Serve(HttpContext context, string bankFolder, Tracker tracker)
        {
            HttpRequest http = context.Request;
            string path = http.Path.Value;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                await http.Body.CopyToAsync(buffer);
                body = buffer.ToArray();
            }
            int status = 200;
            string type = "application/json";
            byte[] reply;
            string note;
            try
            {
                if (http.Method == "GET" && path.StartsWith(BankPath) && path.EndsWith(".zip"))
                {
                    string bank = Path.GetFileNameWithoutExtension(path.Substring(BankPath.Length));
                    string texts = Path.Combine(bankFolder, bank + ".csv");
                    if (bank.Contains("..") || !File.Exists(texts))
                    {
                        status = 404;
                        reply = new byte[0];
                        note = "no bank " + bank;
                    }
                    else
                    {
                        reply = Speech.BankZip(File.ReadAllLines(texts), out int clips);
                        type = "application/zip";
                        note = clips + " clips";
                    }
                }
                else if (http.Method == "POST" && path == "/v1/text:synthesize")
                {
                    reply = Speech.Synthesize(System.Text.Encoding.UTF8.GetString(body), out note);
                }
                else if (http.Method == "POST" && path == "/api/v3/files")
                {
                    reply = tracker.StoreFiles(http.ContentType, body, out note);
                    status = 201;
                }
                else if (http.Method == "POST" && path == "/api/v3/stories")
                {
                    reply = tracker.StoreStory(System.Text.Encoding.UTF8.GetString(body), out note);
                    status = 201;
                }
                else
                {
                    status = 404;
                    reply = Error("No such endpoint: " + http.Method + " " + path);
                    note = null;
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidDataException)
            {
                status = 400;
                reply = Error(e.Message);
                note = e.Message;
            }
            Console.WriteLine($"{http.Method} {http.Host}{path}{http.QueryString} {status}{(note == null ? "" : " " + note)}");
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            await context.Response.Body.WriteAsync(reply);
        }

        private static byte[] Error(string message)
        {
            return System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { error = new { code = 400, message } }));
        }
    }
}
