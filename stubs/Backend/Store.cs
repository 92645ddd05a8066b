// Stands in for the company backend (services Global, Licensing and LMS): the data folder and the files written at run time.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// Reads the shipped data files and keeps what the program sends as JSON files, one folder
    /// per kind (profiles, sessions, submissions) and one line-per-record file per log.
    /// </summary>
    internal sealed class Store
    {
        public Store(string dataFolder, string runtimeFolder)
        {
            Data = Path.GetFullPath(dataFolder);
            Runtime = Path.GetFullPath(runtimeFolder);
            Directory.CreateDirectory(Runtime);
        }

        public string Data { get; }
        public string Runtime { get; }

        public JToken ReadData(string name)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(Data, name)));
        }

        public JObject Load(string kind, string id)
        {
            string file = FileOf(kind, id);
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        public void Save(string kind, string id, JObject value)
        {
            string file = FileOf(kind, id);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, value.ToString(Formatting.Indented));
        }

        public IEnumerable<JObject> All(string kind)
        {
            string folder = Path.Combine(Runtime, kind);
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<JObject>();
            }
            return Directory.GetFiles(folder, "*.json").OrderBy(f => f).Select(f => JObject.Parse(File.ReadAllText(f)));
        }

        public void Append(string log, JToken record)
        {
            File.AppendAllText(Path.Combine(Runtime, log + ".jsonl"), record.ToString(Formatting.None) + "\n");
        }

        /// <summary>
        /// Ids come from the request path, so only letters, digits, '-' and '_' reach a file name.
        /// </summary>
        public static string Safe(string id)
        {
            string safe = new string((id ?? "").Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_').ToArray());
            return safe.Length == 0 ? "_" : safe;
        }

        private string FileOf(string kind, string id)
        {
            return Path.Combine(Runtime, kind, Safe(id) + ".json");
        }
    }
}
