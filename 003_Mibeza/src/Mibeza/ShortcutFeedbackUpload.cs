/*
 * Data shapes for a ticket-tracker API: a story payload with name, epic, project, description and
 * attached file IDs, a file upload carrying the file as a string, and a response holding the new
 * file's integer id.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Mibeza
{
    [System.Serializable]
    public struct ShortcutFeedbackUpload
    {
        public string name;
        public string epic_id;
        public string project_id;
        public string description;
        public int[] file_ids;
        /// <summary>
        /// The endpoint is a static field, so it isn't part of the serialized payload.
        /// </summary>
        [NonSerialized]
        public static string APICALL = "https://api.app.shortcut.com/api/v3/stories";
    }

    public struct ShortcutImageUpload
    {
        public string file;
        [NonSerialized]
        public static string APICALL = "https://api.app.shortcut.com/api/v3/files";
    }

    [System.Serializable]
    public class ShortcutImageUploadResponse
    {
        /// <summary>
        /// Same int type as the entries of file_ids in the story payload.
        /// </summary>
        public int id;
    }
}
