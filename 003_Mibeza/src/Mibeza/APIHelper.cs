using Newtonsoft.Json;
using Proyecto26;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;


namespace Mibeza
{
    /// <summary>
    /// Async wrappers over RestClient that attach the session headers and return null on a
    /// RequestException or unparseable JSON, instead of throwing.
    /// </summary>
    public static class APIHelper
    {
        /// <summary>
        /// Envelope for responses whose payload sits under a "data" key.
        /// </summary>
        public class APIDataWrapper<T>
        {
            /// <summary>
            /// data will always be present *unless* there is an error response from the API. 
            /// In that exceptional case: check StatusCode, and Text
            /// </summary>
            public T data { get; set; }
        }

        /// <summary>
        /// Envelope for responses whose payload sits under a "msg" key.
        /// </summary>
        public class APIMsgWrapper<T>
        {
            /// <summary>
            /// data will always be present *unless* there is an error response from the API. 
            /// In that exceptional case: check StatusCode, and Text
            /// </summary>
            public T msg { get; set; }
        }


        /// <summary>
        /// Convenience wrapper for attempting JsonConvert.DeserializeObject and handling exceptions (instead of failing.)
        /// If it fails, this logs a warning with the reason why and target object type you were trying to map to.
        /// </summary>
        public static async Task<T> Get<T>(string Uri, NetworkConnections.Service service = NetworkConnections.Service.LMS) where T : class
        {
            // The apikey header always uses the Licensing service key, even when the URL is built
            // for a different service.
            var requestHelper = new RequestHelper
            {
                // Set the URI
                Uri = NetworkConnections.URL(service, Uri),
                Headers = new Dictionary<string, string>
                {
                    { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                    { "sessiontoken", AppSettings.Persistent.deviceSessionToken },
                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION }
                }
            };

            // Only RequestException is caught here; other exception types reach the caller.
            try
            {
                //Converting from Promise to TaskCompletion compatible with async/await
                var tcs = new TaskCompletionSource<ResponseHelper>();

                // The promise callbacks complete the task, so the await below resumes once
                // RestClient settles either way.
                RestClient.Get(requestHelper)
                    .Then(res => tcs.SetResult(res))
                    .Catch(err => tcs.SetException(err));

                // An empty body returns null without any parse attempt.
                var response = await tcs.Task;

                // Check for a valid response object
                if (response == null || string.IsNullOrEmpty(response.Text))
                    return default(T);

                // Try parsing JSON using Newtonsoft
                try
                {
                    // The JSON text "null" also deserialises to null, so a null result does not by
                    // itself mean the request failed.
                    return Newtonsoft.Json.JsonConvert
                           .DeserializeObject<T>(response.Text);
                }
                catch (JsonException)
                {
                    // Handle string response, avoids errors for content processing that won't fit in the data model (e.g. Custom Fields)
                    if (typeof(T) == typeof(string))
                        return response.Text as T;

                    // For any T other than string, bad JSON gives null and logs the raw body, so
                    // callers must null-check the result.
                    Debug.LogWarning($"API Request {Uri} returned data that could not be deserialized to type {typeof(T).Name} : {response.Text}");
                    return default(T);
                }
            }
            catch (RequestException e)
            {
                BSLogger.Log($"API GET Request {Uri} Failed: {e.Message}, {e.Response}", BSLogger.LogClassification.Error);
                return default;
            }
        }

        /// <summary>
        /// Convenience wrapper for attempting JsonConvert.DeserializeObject and handling exceptions (instead of failing.)
        /// If it fails, this logs a warning with the reason why and target object type you were trying to map to.
        /// </summary>
        public static async Task<T> Post<T>(string uri, object body, NetworkConnections.Service service = NetworkConnections.Service.LMS) where T: class
        {
            // Serialised once and sent both as BodyString and as UTF-8 BodyRaw, so both fields
            // carry the same payload.
            var jsonbody = JsonConvert.SerializeObject(body);

            var requestHelper = new RequestHelper
            {
                // Set the URI
                Uri = NetworkConnections.URL(service, uri),
                Headers = new Dictionary<string, string>
                {
                    { "Content-Type", "application/json" },
                    { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                    { "sessiontoken", AppSettings.Persistent.deviceSessionToken },
                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION }
                },
                BodyString = jsonbody,
                BodyRaw = Encoding.UTF8.GetBytes(jsonbody)
            };

            try
            {
                var tcs = new TaskCompletionSource<ResponseHelper>();

                RestClient.Post(requestHelper)
                    .Then(res => tcs.SetResult(res))
                    .Catch(err => tcs.SetException(err));

                var response = await tcs.Task;

                if (response == null || string.IsNullOrEmpty(response.Text))
                    return default(T);

                // Try parsing JSON using Newtonsoft
                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Text);
                }
                catch (JsonException)
                {
                    // A body that is not valid JSON, such as a plain OK, is returned as raw text
                    // when T is string.
                    if (typeof(T) == typeof(string))
                        return response.Text as T;

                    Debug.LogWarning($"API POST {uri} returned data that could not be deserialized to type {typeof(T).Name} : {response.Text}");
                    return default(T);
                }
            }
            catch (RequestException e)
            {
                BSLogger.Log($"API POST {uri} Failed: {e.Message}, {e.Response}", BSLogger.LogClassification.Error);
                return default;
            }           
        }

        /// <summary>
        /// Same headers, body handling and null-on-failure contract as Post, sent as PUT.
        /// </summary>
        public static async Task<T> Put<T>(string uri, object body, NetworkConnections.Service service = NetworkConnections.Service.LMS) where T : class
        {
            var jsonbody = JsonConvert.SerializeObject(body);

            var requestHelper = new RequestHelper
            {
                // Set the URI
                Uri = NetworkConnections.URL(service, uri),
                Headers = new Dictionary<string, string>
                {
                    { "Content-Type", "application/json" },
                    { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                    { "sessiontoken", AppSettings.Persistent.deviceSessionToken },
                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION }
                },
                BodyString = jsonbody,
                BodyRaw = Encoding.UTF8.GetBytes(jsonbody)
            };

            try
            {
                var tcs = new TaskCompletionSource<ResponseHelper>();

                RestClient.Put(requestHelper)
                    .Then(res => tcs.SetResult(res))
                    .Catch(err => tcs.SetException(err));

                var response = await tcs.Task;

                if (response == null || string.IsNullOrEmpty(response.Text))
                    return default(T);

                // Try parsing JSON using Newtonsoft
                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Text);
                }
                catch (JsonException)
                {
                    if (typeof(T) == typeof(string))
                        return response.Text as T;

                    Debug.LogWarning($"API PUT {uri} returned data that could not be deserialized to type {typeof(T).Name} : {response.Text}");
                    return default(T);
                }
            }
            catch (RequestException e)
            {
                BSLogger.Log($"API PUT {uri} Failed: {e.Message}, {e.Response}", BSLogger.LogClassification.Error);
                return default;
            }            
        }
    }
}
