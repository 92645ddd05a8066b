using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Mibeza.Utility
{
    public class Serialization
    {
        //Because we're not using the Unity serialization, because Metadata is not compatible, we have to do it with C#
        public static byte[] Serialize(object o)
        {
            // The output stores .NET type names, so Deserialize needs the same types present. o's
            // type must be marked Serializable.
            var stream = new MemoryStream();
            var bFormatter = new BinaryFormatter();
            bFormatter.Serialize(stream, o);
            return stream.ToArray();
        }

        public static object Deserialize(byte[] bytes)
        {
            var stream = new MemoryStream(bytes);
            var bFormatter = new BinaryFormatter();
            stream.Seek(0, SeekOrigin.Begin);
            return bFormatter.Deserialize(stream);
        }
    }
}
