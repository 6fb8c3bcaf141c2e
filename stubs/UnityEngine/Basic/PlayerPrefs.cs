// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in memory and saved to one JSON file the host names.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        static string _path;

        // Called at boot: forgets every value, then reads the JSON object at `path` if the file exists.
        public static void LoadFile(string path)
        {
            _path = path;
            _values.Clear();
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            foreach (JProperty p in JObject.Parse(File.ReadAllText(path)).Properties())
            {
                switch (p.Value.Type)
                {
                    case JTokenType.Integer: _values[p.Name] = (int)p.Value; break;
                    case JTokenType.Float: _values[p.Name] = (float)p.Value; break;
                    case JTokenType.String: _values[p.Name] = (string)p.Value; break;
                }
            }
        }

        public static void Save()
        {
            if (string.IsNullOrEmpty(_path)) return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(_path, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }

        public static bool HasKey(string key) => _values.ContainsKey(key);
        public static void DeleteKey(string key) => _values.Remove(key);

        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => _values[key] = value;
        public static void SetString(string key, string value) => _values[key] = value ?? "";
    }
}
