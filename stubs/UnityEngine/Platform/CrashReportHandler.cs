// Stand-in for UnityEngine.CrashReportHandler (engine stand-in): plain; metadata is kept, nothing is reported.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        static readonly Dictionary<string, string> s_Metadata = new Dictionary<string, string>();

        public static void SetUserMetadata(string key, string value)
        {
            if (value == null)
            {
                s_Metadata.Remove(key);
            }
            else
            {
                s_Metadata[key] = value;
            }
        }
    }
}
