// Stand-in for UnityEngine's RemoteSettings, the remote config service (Unity can't be had here).
// The "service" is the flat JSON object in persistentDataPath/RemoteSettings.json, read on the first
// Get and again on ForceUpdate, which then raises Updated.
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();
        public static event UpdatedEventHandler Updated;
        static JObject values;

        static RemoteSettings()
        {
            EngineHost.OnReset += () => { values = null; Updated = null; };
        }

        static JObject Values => values ?? (values = Fetch());

        static JObject Fetch()
        {
            string path = Path.Combine(Application.persistentDataPath, "RemoteSettings.json");
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JToken v) ? (int)v : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out JToken v) ? (string)v : defaultValue;

        public static void ForceUpdate()
        {
            values = Fetch();
            Updated?.Invoke();
        }
    }
}
