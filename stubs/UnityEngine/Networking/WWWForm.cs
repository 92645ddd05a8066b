// Stand-in for UnityEngine's WWWForm (engine stand-in): builds a real url-encoded or multipart/form-data body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] value, string fileName, string mimeType)> m_Fields = new List<(string, byte[], string, string)>();
        readonly string m_Boundary = "----" + Guid.NewGuid().ToString("N");
        bool m_Multipart;

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" }
        };

        public byte[] data
        {
            get
            {
                MemoryStream body = new MemoryStream();
                if (!m_Multipart)
                {
                    List<string> pairs = new List<string>();
                    foreach (var f in m_Fields)
                    {
                        pairs.Add(Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.value)));
                    }
                    byte[] text = Encoding.UTF8.GetBytes(string.Join("&", pairs));
                    body.Write(text, 0, text.Length);
                    return body.ToArray();
                }
                foreach (var f in m_Fields)
                {
                    string head = "--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\""
                        + (f.fileName != null ? "; filename=\"" + f.fileName + "\"" : "")
                        + "\r\nContent-Type: " + f.mimeType + "\r\n\r\n";
                    Write(body, head);
                    body.Write(f.value, 0, f.value.Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + m_Boundary + "--\r\n");
                return body.ToArray();
            }
        }

        static void Write(Stream stream, string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
