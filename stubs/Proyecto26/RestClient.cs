// Stand-in for Proyecto26's RestClient: real HTTP through the engine stand-in's UnityWebRequest, JSON through JsonUtility, answers as RSG promises.
using System.Collections.Generic;
using System.Text;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        // Serialised with JsonUtility when set; wins over BodyString.
        public object Body { get; set; }
        public string BodyString { get; set; }
        // Sent as is when set; wins over Body and BodyString.
        public byte[] BodyRaw { get; set; }
        // Sent as a form when set; wins over the other bodies.
        public WWWForm FormData { get; set; }
        // Logs failed requests.
        public bool EnableDebug { get; set; }
    }

    public class ResponseHelper
    {
        public ResponseHelper(UnityWebRequest request)
        {
            Request = request;
        }

        public UnityWebRequest Request { get; }
        public string Text => Request.downloadHandler?.text;
    }

    public class RequestException : System.Exception
    {
        /// <summary>
        /// Only the message and the response body are kept here; the HTTP-error flag, network-error
        /// flag and status code are dropped, where the Proyecto26 class keeps them as properties.
        /// </summary>
        public RequestException(string message, bool isHttpError, bool isNetworkError, long statusCode, string response)
            : base(message)
        {
            Response = response;
        }
        // The response body, if any.
        public string Response { get; }
    }

    public static class RestClient
    {
        public static IPromise<ResponseHelper> Get(RequestHelper options)
        {
            return Send(options, "GET");
        }

        public static IPromise<ResponseHelper> Post(RequestHelper options)
        {
            return Send(options, "POST");
        }

        public static IPromise<ResponseHelper> Put(RequestHelper options)
        {
            return Send(options, "PUT");
        }

        public static IPromise<T> Get<T>(RequestHelper options)
        {
            return Get(options).Then(r => JsonUtility.FromJson<T>(r.Text));
        }

        // A top-level JSON array, read through a wrapper object as JsonUtility needs.
        public static IPromise<T[]> GetArray<T>(RequestHelper options)
        {
            return Get(options).Then(r => JsonUtility.FromJson<ArrayWrapper<T>>("{\"Items\":" + r.Text + "}").Items);
        }

        public static IPromise<T> Post<T>(RequestHelper options)
        {
            return Post(options).Then(r => JsonUtility.FromJson<T>(r.Text));
        }

        [System.Serializable]
        private class ArrayWrapper<T>
        {
            public T[] Items;
        }

        private static IPromise<ResponseHelper> Send(RequestHelper options, string method)
        {
            var promise = new Promise<ResponseHelper>();
            var request = new UnityWebRequest(options.Uri, method);
            request.downloadHandler = new DownloadHandlerBuffer();
            if (options.FormData != null)
            {
                request.uploadHandler = new UploadHandlerRaw(options.FormData.data);
                foreach (var header in options.FormData.headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            else
            {
                byte[] body = options.BodyRaw;
                if (body == null)
                {
                    string text = options.Body != null ? JsonUtility.ToJson(options.Body) : options.BodyString;
                    body = string.IsNullOrEmpty(text) ? null : Encoding.UTF8.GetBytes(text);
                }
                if (body != null)
                {
                    request.uploadHandler = new UploadHandlerRaw(body);
                    request.SetRequestHeader("Content-Type", "application/json");
                }
            }
            if (options.Headers != null)
            {
                foreach (var header in options.Headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            request.SendWebRequest().completed += _ =>
            {
                bool network = request.result == UnityWebRequest.Result.ConnectionError;
                bool http = request.responseCode >= 400;
                if (network || http || request.result != UnityWebRequest.Result.Success)
                {
                    string message = request.error ?? "HTTP/1.1 " + request.responseCode;
                    if (options.EnableDebug)
                    {
                        Debug.LogError(method + " " + options.Uri + " failed: " + message);
                    }
                    promise.Reject(new RequestException(message, http, network, request.responseCode, request.downloadHandler?.text));
                }
                else
                {
                    promise.Resolve(new ResponseHelper(request));
                }
            };
            return promise;
        }
    }
}
