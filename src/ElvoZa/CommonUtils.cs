/*
 * JSON helpers over Newtonsoft.Json plus a file URL for streaming assets. SerializeObject extends
 * any object; DeserializeObject returns the type's default for null or empty text instead of
 * parsing it, so callers get null for reference types.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace ElvoZa
{
    public static class CommonUtils
    {
        public static string SerializeObject(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// URL of a file shipped in the streaming assets folder.
        /// </summary>
        public static string GetStreamingAssetPath(string name)
        {
            return "file://" + Path.Combine(Application.streamingAssetsPath, name);
        }
    }
}
