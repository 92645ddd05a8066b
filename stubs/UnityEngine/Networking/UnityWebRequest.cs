// Stand-in for UnityEngine.Networking's UnityWebRequest (engine stand-in): real HTTP through HttpClient (MIBEZA_HOSTS sends named hosts to other addresses), file:// read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbGET = "GET";

        static readonly HttpClient s_Client = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation m_Operation;
        volatile bool m_Done;
        bool m_Aborted;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        /// <summary>
        /// url, method and the other settable members here can still be changed after
        /// SendWebRequest; Unity throws InvalidOperationException once the request has been sent.
        /// </summary>
        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// Stored but never consulted here, so HttpClient's default certificate validation decides;
        /// Unity hands the server certificate to the handler's ValidateCertificate.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => m_Done;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public void SetRequestHeader(string name, string value)
        {
            m_RequestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            return m_RequestHeaders.TryGetValue(name, out string value) ? value : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            }
            m_Operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(RunAsync);
            return m_Operation;
        }

        public void Abort()
        {
            if (m_Done || m_Aborted)
            {
                return;
            }
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
            if (disposeCertificateHandlerOnDispose)
            {
                certificateHandler?.Dispose();
            }
        }

        async Task RunAsync()
        {
            Result outcome = Result.Success;
            string message = null;
            try
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri target))
                {
                    outcome = Result.ConnectionError;
                    message = "Malformed URL";
                }
                else if (target.IsFile)
                {
                    if (File.Exists(target.LocalPath))
                    {
                        byte[] bytes = File.ReadAllBytes(target.LocalPath);
                        message = downloadHandler?.Receive(bytes);
                    }
                    else
                    {
                        outcome = Result.ConnectionError;
                        message = "Cannot connect to destination host";
                    }
                }
                else
                {
                    target = Redirect(target);
                    using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(m_Cancel.Token))
                    {
                        if (timeout > 0)
                        {
                            linked.CancelAfter(TimeSpan.FromSeconds(timeout));
                        }
                        using (HttpResponseMessage response = await s_Client.SendAsync(BuildMessage(target), linked.Token))
                        {
                            responseCode = (long)response.StatusCode;
                            byte[] bytes = await response.Content.ReadAsByteArrayAsync(linked.Token);
                            message = downloadHandler?.Receive(bytes);
                            if (responseCode >= 400)
                            {
                                outcome = Result.ProtocolError;
                                message = "HTTP/" + response.Version.ToString(2) + " " + responseCode + " " + response.ReasonPhrase;
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                outcome = Result.ConnectionError;
                message = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                outcome = Result.ConnectionError;
                message = e.InnerException is SocketException se && se.SocketErrorCode == SocketError.HostNotFound
                    ? "Cannot resolve destination host"
                    : "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                outcome = Result.ConnectionError;
                message = e.Message;
            }
            if (outcome == Result.Success && message != null)
            {
                outcome = Result.DataProcessingError;
            }
            error = message;
            result = outcome;
            m_Done = true;
            m_Operation.Finish();
        }

        /// <summary>
        /// MIBEZA_HOSTS, "host=address;host=address", sends a request for a named host to the
        /// address instead (its scheme, host and port), with the same path and query: how a run
        /// points the outside servers that the code names at replacements on this machine.
        /// </summary>
        static Uri Redirect(Uri target)
        {
            string address = EngineLoop.Setting("MIBEZA_HOSTS", target.Host, StringComparison.OrdinalIgnoreCase);
            return address == null ? target : new Uri(new Uri(address), target.PathAndQuery);
        }

        HttpRequestMessage BuildMessage(Uri target)
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target);
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            foreach (KeyValuePair<string, string> h in m_RequestHeaders)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                {
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return message;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
        }

        // Stand-in only: the request's task has ended; the operation completes on the next frame of the loop.
        internal void Finish()
        {
            EngineLoop.Post(SetDone);
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }
}
