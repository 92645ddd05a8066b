// Stand-in for UnityEngine.Networking's download/upload/certificate handlers (engine stand-in): they keep the bytes received or sent.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        public string error { get; protected set; }
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData()
        {
            return m_Data;
        }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            // Always decoded as UTF-8 here; Unity takes the charset from the response's
            // Content-Type header when it names one.
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        // Stand-in only: the request hands over the whole body; returns an error text or null.
        internal virtual string Receive(byte[] bytes)
        {
            m_Data = bytes;
            return error;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;

        public DownloadHandlerFile(string path)
        {
            m_Path = path;
        }

        protected override byte[] GetData()
        {
            // Null here, so data and text are null, where Unity throws NotSupportedException for
            // data access on a file handler.
            return null;
        }

        internal override string Receive(byte[] bytes)
        {
            string dir = Path.GetDirectoryName(m_Path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            using (FileStream stream = new FileStream(m_Path, FileMode.Create))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            return base.Receive(null);
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip m_Clip;
        byte[] m_Bytes;

        /// <summary>
        /// url and audioType are ignored here; Unity uses audioType to choose how the received
        /// bytes are decoded.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
        }

        public AudioClip audioClip
        {
            get
            {
                if (m_Clip == null && m_Bytes != null)
                {
                    m_Clip = Wav.Decode(m_Bytes, "") ?? AudioClip.Create("", 0, 1, 44100, false);
                }
                return m_Clip;
            }
        }

        internal override string Receive(byte[] bytes)
        {
            m_Bytes = bytes;
            return base.Receive(bytes);
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class CertificateHandler : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}
