// Stands in for the outside servers that the program names in its code: the Shortcut issue tracker, keeping the files and stories it receives.
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OutsideServers
{
    internal sealed class Tracker
    {
        private readonly string folder;
        private readonly object gate = new object();
        private int lastId;

        public Tracker(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            Directory.CreateDirectory(Path.Combine(folder, "stories"));
            lastId = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length;
        }

        /// <summary>
        /// POST files (multipart/form-data): each file part is kept as files/{id}-{name}; the reply
        /// is the array of the new files, [{id, name, size}].
        /// </summary>
        public byte[] StoreFiles(string contentType, byte[] body, out string note)
        {
            string boundary = contentType?.Split("boundary=").Skip(1).FirstOrDefault()?.Trim('"')
                ?? throw new InvalidDataException("multipart/form-data with a boundary is required");
            var files = new JArray();
            string text = Encoding.Latin1.GetString(body);
            foreach (string part in text.Split("--" + boundary).Skip(1))
            {
                int split = part.IndexOf("\r\n\r\n");
                string name = split < 0 ? null : part.Substring(0, split).Split("filename=\"").Skip(1).FirstOrDefault()?.Split('"')[0];
                if (name == null)
                {
                    continue;
                }
                byte[] content = Encoding.Latin1.GetBytes(part.Substring(split + 4, part.Length - split - 6));
                int id = NextId();
                File.WriteAllBytes(Path.Combine(folder, "files", id + "-" + Path.GetFileName(name)), content);
                files.Add(new JObject { ["id"] = id, ["name"] = name, ["size"] = content.Length });
            }
            if (files.Count == 0)
            {
                throw new InvalidDataException("no file in the form");
            }
            note = string.Join(", ", files.Select(f => f["id"] + " " + f["name"] + " (" + f["size"] + " bytes)"));
            return Encoding.UTF8.GetBytes(files.ToString(Formatting.None));
        }

        /// <summary>
        /// POST stories: the story (name, description, file_ids...) is kept as stories/{id}.json;
        /// the reply is the story with its id.
        /// </summary>
        public byte[] StoreStory(string request, out string note)
        {
            JObject story = JObject.Parse(request);
            if (string.IsNullOrEmpty((string)story["name"]))
            {
                throw new InvalidDataException("a story needs a name");
            }
            story["id"] = NextId();
            File.WriteAllText(Path.Combine(folder, "stories", story["id"] + ".json"), story.ToString());
            note = "story " + story["id"] + " \"" + story["name"] + "\" with files " + story["file_ids"]?.ToString(Formatting.None);
            return Encoding.UTF8.GetBytes(story.ToString(Formatting.None));
        }

        private int NextId()
        {
            lock (gate)
            {
                return ++lastId;
            }
        }
    }
}
