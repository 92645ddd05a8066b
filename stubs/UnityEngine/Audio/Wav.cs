// Stand-in helper for the engine's audio decoding (engine stand-in): reads a RIFF WAV (PCM 8/16/24/32-bit or 32-bit float) into an AudioClip.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    internal static class Wav
    {
        public static AudioClip Decode(byte[] bytes, string name)
        {
            if (bytes == null || bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return null;
            }
            int format = 0, channels = 0, rate = 0, bits = 0;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                    if (format == 0xFFFE && size >= 26)
                    {
                        format = BitConverter.ToUInt16(bytes, body + 24);
                    }
                }
                else if (id == "data" && channels > 0 && rate > 0 && bits >= 8)
                {
                    int width = bits / 8;
                    int length = Math.Min(size, bytes.Length - body) / width;
                    float[] data = new float[length - length % channels];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = Read(bytes, body + i * width, width, format == 3);
                    }
                    AudioClip clip = AudioClip.Create(name, data.Length / channels, channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return null;
        }

        public static AudioClip Load(string path)
        {
            return File.Exists(path) ? Decode(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path)) : null;
        }

        static float Read(byte[] b, int at, int width, bool isFloat)
        {
            switch (width)
            {
                case 1:
                    return (b[at] - 128) / 128f;
                case 2:
                    return BitConverter.ToInt16(b, at) / 32768f;
                case 3:
                    return ((b[at] | (b[at + 1] << 8) | ((sbyte)b[at + 2] << 16))) / 8388608f;
                case 4:
                    return isFloat ? BitConverter.ToSingle(b, at) : BitConverter.ToInt32(b, at) / 2147483648f;
                default:
                    return 0f;
            }
        }
    }
}
