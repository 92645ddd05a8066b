// Stands in for the outside servers that the program names in its code: speech by espeak-ng for the screen-reader banks' zips and for Google's text-to-speech.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OutsideServers
{
    internal static class Speech
    {
        /// <summary>
        /// A bank's zip, as the downloads host serves it: each row of the bank's texts
        /// (locale,ID,text after a header line) spoken into {locale}/{ID, '/' as '-'}.wav.
        /// </summary>
        public static byte[] BankZip(string[] rows, out int clips)
        {
            clips = 0;
            using (var zip = new MemoryStream())
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    for (int i = 1; i < rows.Length; i++)
                    {
                        string[] cells = rows[i].Split(',', 3);
                        if (cells.Length < 3)
                        {
                            continue;
                        }
                        byte[] wav = Say(cells[2].Trim().Trim('"'), cells[0].Trim(), false);
                        using (Stream entry = archive.CreateEntry(cells[0].Trim() + "/" + cells[1].Trim().Replace('/', '-') + ".wav").Open())
                        {
                            entry.Write(wav, 0, wav.Length);
                        }
                        clips++;
                    }
                }
                return zip.ToArray();
            }
        }

        /// <summary>
        /// text:synthesize: {input: {text | ssml}, voice: {languageCode}} gives
        /// {audioContent: the WAV file in base64}.
        /// </summary>
        public static byte[] Synthesize(string request, out string note)
        {
            JObject body = JObject.Parse(request);
            string ssml = (string)body["input"]?["ssml"];
            string text = ssml ?? (string)body["input"]?["text"] ?? throw new InvalidDataException("input.text or input.ssml is required");
            string language = (string)body["voice"]?["languageCode"] ?? "en-GB";
            note = language + " \"" + text + "\"";
            byte[] wav = Say(text, language, ssml != null);
            return System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { audioContent = Convert.ToBase64String(wav) }));
        }

        /// <summary>
        /// espeak-ng's WAV of the text in the voice of the language (en-GB, fr-FR...).
        /// </summary>
        private static byte[] Say(string text, string language, bool ssml)
        {
            string wav = Path.Combine(Path.GetTempPath(), "outside-speech-" + Guid.NewGuid().ToString("N") + ".wav");
            var start = new ProcessStartInfo("espeak-ng") { RedirectStandardError = true };
            foreach (string arg in new List<string> { "-v", language.ToLowerInvariant(), "-w", wav })
            {
                start.ArgumentList.Add(arg);
            }
            if (ssml)
            {
                start.ArgumentList.Add("-m");
            }
            start.ArgumentList.Add(text);
            try
            {
                using (Process espeak = Process.Start(start))
                {
                    espeak.WaitForExit();
                }
                return File.ReadAllBytes(wav);
            }
            catch (Win32Exception)
            {
                throw new InvalidDataException("speech needs espeak-ng (Debian package espeak-ng)");
            }
            finally
            {
                File.Delete(wav);
            }
        }
    }
}
