// Stand-in for UnityEngine's Application (Unity can't be had here): plain settings the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string productName { get; set; } = "Draw Shape";
        public static string version { get; set; } = "1.0";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only logs the URL in this stub, whereas Unity hands it to the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[OpenURL] " + url);
    }
}
