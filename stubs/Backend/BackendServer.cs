// Stands in for the company backend (services Global, Licensing and LMS): the server, its routes and the licence refusals.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// Starts the server in this process; Program.Main and tests call it.
    /// </summary>
    public static class BackendServer
    {
        /// <summary>
        /// The licence checks of the program. Each one is refused, whatever it carries.
        /// </summary>
        private static readonly string[] LicenceChecks =
        {
            "GET shortCodes/getRegion/*",
            "POST auth/app-login/code",
            "POST auth/app-login/integrator-store",
            "POST users/createGuest",
            "POST devices/provision",
            "GET devices/settings",
            "GET classes/*",
            "POST shortCodes/joinClass",
            "POST users/enrol",
            "POST classes/*/classLearners",
            "GET users/*/sessionConfig",
        };

        // 403 makes RedeemCode and CreateGuestUser report DeviceUnregistered (they look for "403"
        // in the message); "device" in the body makes devices/provision report DeviceUnregistered
        // too. Every other caller treats any failure as a refusal.
        private const string RefusalText = "Licence refused: this stand-in backend registers no device and grants no code, class or session.";

        private static readonly object Gate = new object();

        /// <summary>
        /// The data folder beside the project (stubs/Backend/data), found from the program's folder.
        /// </summary>
        public static string DefaultDataFolder
        {
            get
            {
                for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Backend.csproj")))
                    {
                        return Path.Combine(dir.FullName, "data");
                    }
                }
                return Path.Combine(AppContext.BaseDirectory, "data");
            }
        }

        /// <summary>
        /// Listens on localhost at the port (0 picks a free one on 127.0.0.1). Files written at run
        /// time go to runtimeFolder, by default the data folder's runtime/ (ignored by git).
        /// </summary>
        public static BackendHost Start(int port, string dataFolder, string runtimeFolder = null)
        {
            var store = new Store(dataFolder, runtimeFolder ?? Path.Combine(dataFolder, "runtime"));
            var llm = new Llm(store);
            return Listen(port, context => Serve(context, store, llm));
        }

        /// <summary>
        /// Listens on localhost at the port (0 picks a free one on 127.0.0.1) and answers each
        /// request with serve; the outside servers' replacement listens through it too.
        /// </summary>
        public static BackendHost Listen(int port, RequestDelegate serve)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                if (port == 0)
                {
                    kestrel.Listen(IPAddress.Loopback, 0);
                }
                else
                {
                    kestrel.ListenLocalhost(port);
                }
            });
            WebApplication app = builder.Build();
            app.Run(serve);
            app.StartAsync().GetAwaiter().GetResult();
            return new BackendHost(app);
        }

        private static async Task Serve(HttpContext context, Store store, Llm llm)
        {
            HttpRequest http = context.Request;
            var request = new Request
            {
                Method = http.Method,
                Path = http.Path.Value.Trim('/').Split('/'),
                Query = http.Query,
                BaseUrl = http.Scheme + "://" + http.Host,
                Text = await new StreamReader(http.Body).ReadToEndAsync()
            };
            Reply reply;
            try
            {
                request.Body = request.Text.Trim().Length == 0 ? new JObject() : JObject.Parse(request.Text);
                lock (Gate)
                {
                    reply = Route(request, store, llm);
                }
            }
            catch (Exception e)
            {
                reply = e is JsonException ? Reply.Error(400, "BAD_REQUEST", e.Message) : Reply.Error(500, "SERVER_ERROR", e.Message);
            }
            Console.WriteLine($"{http.Method} {http.Path}{http.QueryString} {reply.Status}{(reply.Note == null ? "" : " " + reply.Note)}");
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.Type;
            await context.Response.Body.WriteAsync(reply.Body);
        }

        private static Reply Route(Request r, Store store, Llm llm)
        {
            if (LicenceChecks.Any(r.Is))
            {
                return Reply.Error(403, "LICENCE_REFUSED", RefusalText);
            }
            string id = r.Segment(1);
            if (r.Is("GET users/*/profile")) return DataRoutes.GetProfile(store, id);
            if (r.Is("POST users/*/profile")) return DataRoutes.PostProfile(store, id, r.Body);
            if (r.Is("POST users/*/send-message")) return DataRoutes.SendMessage(store, id, r.Body);
            if (r.Is("POST users/*/app-logout")) return DataRoutes.AppLogout(store, id);
            if (r.Is("GET documents")) return DataRoutes.Documents(store, r.BaseUrl);
            if (r.Is("GET documents/*/file")) return DataRoutes.DocumentFile(store, id);
            if (r.Is("PUT logs")) return DataRoutes.Log(store, r.Body);
            if (r.Is("POST sessions")) return DataRoutes.StartSession(store, r.Body);
            if (r.Is("POST sessions/*/state")) return DataRoutes.SessionState(store, id, r.Body);
            if (r.Is("POST events")) return DataRoutes.Events(store, r.Body);
            if (r.Is("GET classes/v3/*/assignments")) return DataRoutes.Assignments(store, r.Segment(2));
            if (r.Is("GET courses")) return DataRoutes.Assignments(store, null);
            if (r.Is("GET customisations")) return DataRoutes.Customisations(store, r.Query["content"]);
            if (r.Is("GET customisations/*/app")) return DataRoutes.CustomisationApp(store, id, r.Query["lang"]);
            if (r.Is("POST files")) return DataRoutes.Sheet(store, r.Body);
            if (r.Is("POST submissions")) return Reports.Submit(store, r.Body, r.Query["lang"]);
            if (r.Is("PUT submissions/*")) return Reports.MarkSubmitted(store, id, r.Body, r.Query["submit"]);
            if (r.Is("POST llm/action")) return llm.Action(r.Body);
            if (r.Is("POST llm/feedback")) return llm.Feedback(r.Body);
            if (r.Is("POST llm/chat")) return llm.Chat(null, r.Body);
            if (r.Is("PUT llm/chat/*")) return llm.Chat(r.Segment(2), r.Body);
            if (r.Is("POST llm/conversation")) return llm.StartConversation(r.Body);
            if (r.Is("PUT llm/conversation/*")) return llm.Converse(r.Segment(2), r.Body);
            return Reply.Error(404, "NOT_FOUND", "No such endpoint: " + r.Method + " " + string.Join("/", r.Path));
        }
    }

    /// <summary>
    /// A started server; disposing it stops it.
    /// </summary>
    public sealed class BackendHost : IDisposable
    {
        private readonly WebApplication app;

        internal BackendHost(WebApplication app)
        {
            this.app = app;
            Url = app.Urls.First();
        }

        /// <summary>
        /// The address it listens on, e.g. http://localhost:5080, without a trailing slash.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Blocks until Ctrl+C or SIGTERM stops the server.
        /// </summary>
        public void WaitForShutdown()
        {
            app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    internal sealed class Request
    {
        public string Method;
        public string[] Path;
        public IQueryCollection Query;
        public string BaseUrl;
        public string Text;
        public JObject Body;

        public string Segment(int i)
        {
            return i < Path.Length ? Path[i] : "";
        }

        /// <summary>
        /// Matches "METHOD a/*/b": the same method and segments, "*" standing for any one segment.
        /// </summary>
        public bool Is(string pattern)
        {
            string[] parts = pattern.Split(' ');
            string[] segments = parts[1].Split('/');
            if (parts[0] != Method || segments.Length != Path.Length)
            {
                return false;
            }
            return segments.Zip(Path, (want, have) => want == "*" || want == have).All(x => x);
        }
    }

    internal sealed class Reply
    {
        public int Status = 200;
        public byte[] Body;
        public string Type = "application/json";
        // Added to the request's console line.
        public string Note;

        public static Reply Json(object value, int status = 200)
        {
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)) };
        }

        // Every error carries the LLMError shape, which the LLM callers parse from a failure.
        public static Reply Error(int status, string code, string message)
        {
            return Json(new { error = new { code, msg = message, statusCode = status.ToString() } }, status);
        }
    }
}
