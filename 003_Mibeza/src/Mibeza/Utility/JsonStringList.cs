/*
 * A string list that can fill itself from a JSON file. The path constructor starts a coroutine
 * through Runnable that waits a frame and loads the text. It then replaces the contents with the
 * deserialized list and raises onLoaded. Until then the list is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json;

namespace Mibeza.Utility
{
    public class JsonStringList : List<string>
    {
        public UnityEvent onLoaded = new UnityEvent();

        public JsonStringList()
        {
            
        }

        public JsonStringList(string jsonPath)
        {
            if (jsonPath != null)
            {
                Runnable.Run(LoadFromJson(jsonPath));
            }
        }

        IEnumerator LoadFromJson(string jsonPath)
        {
            // Waiting a frame means listeners added to onLoaded right after construction are
            // already attached when the callback runs.
            yield return null;
            yield return TextUtils.LoadText(jsonPath, (result) => 
            {
                JsonStringList ret = JsonConvert.DeserializeObject<JsonStringList>(result);
                Clear();
                AddRange(ret);
                onLoaded?.Invoke();
            });
        }
    }
}
