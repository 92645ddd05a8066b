/*
 * Builds full paths by joining a file name onto Unity's StreamingAssets folder or its persistent
 * data folder.
 */
using UnityEngine;

namespace Mibeza.Utility
{
    public class PathUtils
    {
        public static string PathForFileInStreamingAssets(string filename)
        {
            return System.IO.Path.Combine(Application.streamingAssetsPath, filename);
        }

        /// <summary>
        /// Under Path.Combine's rules, a rooted filename replaces the base folder instead of being
        /// appended to it.
        /// </summary>
        public static string PathForFileInCache(string filename)
        {
            return System.IO.Path.Combine(Application.persistentDataPath, filename);
        }
    }
}
