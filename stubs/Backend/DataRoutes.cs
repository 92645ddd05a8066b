// Stands in for the company backend (services Global, Licensing and LMS): the data endpoints (profiles, sessions, events, logs, documents, courses, customisations, files).
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    internal static class DataRoutes
    {
        private static string Now => DateTime.UtcNow.ToString("o");

        /// <summary>
        /// What POST stored, with the snapshots of the user's sessions as the sessions list; an
        /// unknown user gets the same shape, empty.
        /// </summary>
        public static Reply GetProfile(Store store, string user)
        {
            JObject stored = store.Load("profiles", user) ?? new JObject();
            var sessions = store.All("sessions")
                .Where(s => (string)s["user"] == user && s["snapshot"]?.Type == JTokenType.String)
                .OrderBy(s => (string)s["updated"])
                .Select(s => s["snapshot"]);
            return Reply.Json(new JObject
            {
                ["avatar"] = stored["avatar"] ?? "",
                ["displayName"] = stored["displayName"] ?? "",
                ["sessions"] = new JArray(sessions),
                ["completedOnboarding"] = stored["completedOnboarding"] ?? false,
                ["agreements"] = stored["agreements"] ?? new JArray()
            });
        }

        /// <summary>
        /// The program sends sessions as null (or []), so sessions are left to the session states.
        /// </summary>
        public static Reply PostProfile(Store store, string user, JObject body)
        {
            JObject stored = store.Load("profiles", user) ?? new JObject();
            foreach (string key in new[] { "avatar", "displayName", "completedOnboarding", "agreements" })
            {
                if (body[key] != null)
                {
                    stored[key] = body[key];
                }
            }
            stored["updated"] = Now;
            store.Save("profiles", user, stored);
            return Reply.Json(new JObject());
        }

        public static Reply SendMessage(Store store, string user, JObject body)
        {
            store.Append("messages", new JObject { ["user"] = user, ["type"] = body["type"], ["time"] = Now });
            return Reply.Json(new JObject { ["type"] = body["type"] });
        }

        public static Reply AppLogout(Store store, string user)
        {
            JObject stored = store.Load("profiles", user) ?? new JObject();
            stored["lastLogout"] = Now;
            store.Save("profiles", user, stored);
            return Reply.Json(new JObject());
        }

        /// <summary>
        /// The files of data/documents as UserDocument[], each url served by GET documents/{id}/file.
        /// </summary>
        public static Reply Documents(Store store, string baseUrl)
        {
            string folder = Path.Combine(store.Data, "documents");
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            var documents = files.Select(Path.GetFileName).Where(n => !n.StartsWith(".")).OrderBy(n => n).Select(name => new JObject
            {
                ["id"] = name,
                ["name"] = name,
                ["created"] = File.GetLastWriteTimeUtc(Path.Combine(folder, name)).ToString("o"),
                ["userID"] = "",
                ["type"] = Path.GetExtension(name).TrimStart('.'),
                ["url"] = baseUrl + "/documents/" + Uri.EscapeDataString(name) + "/file"
            });
            return Reply.Json(new JArray(documents));
        }

        public static Reply DocumentFile(Store store, string id)
        {
            string file = Path.Combine(store.Data, "documents", Path.GetFileName(id));
            if (!File.Exists(file))
            {
                return Reply.Error(404, "NOT_FOUND", "No such document: " + id);
            }
            string type = file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "application/octet-stream";
            return new Reply { Body = File.ReadAllBytes(file), Type = type };
        }

        public static Reply Log(Store store, JObject body)
        {
            string id = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff");
            body["received"] = Now;
            store.Save("logs", id, body);
            return Reply.Json(new JObject { ["message"] = "log stored", ["id"] = id });
        }

        public static Reply StartSession(Store store, JObject body)
        {
            string id = Guid.NewGuid().ToString("N");
            body["sessionID"] = id;
            body["created"] = body["updated"] = Now;
            store.Save("sessions", id, body);
            return Reply.Json(new JObject { ["sessionID"] = id });
        }

        public static Reply SessionState(Store store, string id, JObject body)
        {
            JObject session = store.Load("sessions", id);
            if (session == null)
            {
                return Reply.Error(404, "UNKNOWN_SESSION", "No session '" + id + "' was started.");
            }
            session["snapshot"] = body["snapshot"];
            session["updated"] = Now;
            store.Save("sessions", id, session);
            return Reply.Json(new JObject { ["message"] = "state stored" });
        }

        public static Reply Events(Store store, JObject body)
        {
            JObject[] events = (body["events"] as JArray ?? new JArray()).OfType<JObject>().ToArray();
            foreach (JObject e in events)
            {
                e["sessionID"] = body["sessionID"];
                e["deviceType"] = body["deviceType"];
                store.Append("events", e);
            }
            Reply reply = Reply.Json(new JObject { ["message"] = events.Length + " events stored" });
            reply.Note = "verbs: " + string.Join(", ", events.Select(e => (string)e["verb"]));
            return reply;
        }

        /// <summary>
        /// data/assignments.json: a class's assignments, or (classId null) the self-serve courses,
        /// those with no class.
        /// </summary>
        public static Reply Assignments(Store store, string classId)
        {
            var all = store.ReadData("assignments.json").OfType<JObject>();
            var chosen = all.Where(a => ((string)a["class"] ?? "") == (classId ?? ""));
            return Reply.Json(new JObject { ["data"] = new JArray(chosen) });
        }

        /// <summary>
        /// The digests of data/customisations.json whose content is the one asked for.
        /// </summary>
        public static Reply Customisations(Store store, string content)
        {
            var digests = store.ReadData("customisations.json").OfType<JObject>()
                .Where(c => content == null || (string)c["content"] == content)
                .Select(c => new JObject
                {
                    ["id"] = c["id"],
                    ["title"] = c["title"],
                    ["description"] = c["description"],
                    ["createdBy"] = c["createdBy"],
                    ["visibility"] = c["visibility"],
                    ["minimumAppBundleVersion"] = c["minimumAppBundleVersion"] ?? 0
                });
            return Reply.Json(new JObject { ["data"] = new JArray(digests) });
        }

        /// <summary>
        /// The customisation's "app" values under msg, with its id, description and its title in
        /// the language asked for.
        /// </summary>
        public static Reply CustomisationApp(Store store, string id, string lang)
        {
            JObject entry = FindCustomisation(store, id);
            if (entry == null)
            {
                return Reply.Error(404, "NOT_FOUND", "No such customisation: " + id);
            }
            var msg = (JObject)(entry["app"] ?? new JObject()).DeepClone();
            msg["id"] = id;
            msg["title"] = Localised(entry["title"], lang);
            msg["description"] = entry["description"];
            return Reply.Json(new JObject { ["msg"] = msg });
        }

        public static JObject FindCustomisation(Store store, string id)
        {
            return store.ReadData("customisations.json").OfType<JObject>().FirstOrDefault(c => (string)c["id"] == id);
        }

        public static string Localised(JToken text, string lang)
        {
            if (text is JObject byLanguage)
            {
                JToken chosen = byLanguage[lang ?? "en"] ?? byLanguage["en"] ?? byLanguage.Properties().FirstOrDefault()?.Value;
                return (string)chosen ?? "";
            }
            return (string)text ?? "";
        }

        /// <summary>
        /// path is "spreadsheetId,sheetName": the sheet's CSV from data/files/{sheetName}.csv.
        /// </summary>
        public static Reply Sheet(Store store, JObject body)
        {
            if ((string)body["type"] != "spreadsheet")
            {
                return Reply.Error(400, "UNSUPPORTED_TYPE", "Only spreadsheet files are served.");
            }
            string sheet = ((string)body["path"] ?? "").Split(',').Last().Trim();
            string file = Path.Combine(store.Data, "files", Store.Safe(sheet) + ".csv");
            if (!File.Exists(file))
            {
                return Reply.Error(404, "NOT_FOUND", "No such sheet: " + sheet);
            }
            return Reply.Json(new JObject { ["data"] = File.ReadAllText(file) });
        }
    }
}
