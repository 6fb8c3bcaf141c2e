// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): the registered defaults, overridden by a JSON file the host names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        readonly string _value;

        internal ConfigValue(string value) { _value = value; }

        public string StringValue => _value ?? "";

        public bool BooleanValue
        {
            get
            {
                switch (StringValue.Trim().ToLowerInvariant())
                {
                    case "1": case "true": case "t": case "yes": case "y": case "on": return true;
                    case "": case "0": case "false": case "f": case "no": case "n": case "off": return false;
                    default: throw new FormatException($"'{_value}' is not a boolean");
                }
            }
        }

        public double DoubleValue => _value == null ? 0 : double.Parse(_value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The "server" is a JSON object file: `RemoteConfigFile` (none: the server has no values). FetchAsync reads it, ActivateFetched
    /// makes the fetched values the active ones; GetValue answers active, else default values.
    /// </summary>
    public static class FirebaseRemoteConfig
    {
        /// <summary>Host setting: path of the JSON object served as remote values.</summary>
        public static string RemoteConfigFile;

        static readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();
        static Dictionary<string, string> _fetched, _active = new Dictionary<string, string>();

        // A boot starts from nothing fetched; the game registers its defaults and fetches again.
        static FirebaseRemoteConfig()
        {
            UnityEngine.Engine.Booting += () => { _defaults.Clear(); _fetched = null; _active = new Dictionary<string, string>(); };
        }

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            _defaults.Clear();
            foreach (var pair in defaults) _defaults[pair.Key] = Text(pair.Value);
        }

        public static ConfigValue GetValue(string key)
        {
            if (_active.TryGetValue(key, out var remote)) return new ConfigValue(remote);
            return new ConfigValue(_defaults.TryGetValue(key, out var value) ? value : null);
        }

        /// <summary>Reads the remote values now; the task is already complete (faulted when the file is unreadable).</summary>
        public static Task FetchAsync()
        {
            var path = RemoteConfigFile;
            var fetched = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    foreach (var pair in JObject.Parse(File.ReadAllText(path))) fetched[pair.Key] = Text(pair.Value);
                }
                catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
                {
                    return Task.FromException(new Exception("Remote config fetch failed: " + e.Message, e));
                }
            }
            _fetched = fetched;
            return Task.CompletedTask;
        }

        /// <summary>True when fetched values were waiting and are now active.</summary>
        public static bool ActivateFetched()
        {
            if (_fetched == null) return false;
            _active = _fetched;
            _fetched = null;
            return true;
        }

        static string Text(object value)
        {
            switch (value)
            {
                case null: return null;
                case JValue jValue: return Text(jValue.Value);
                case JToken token: return token.ToString(Formatting.None);
                case bool b: return b ? "true" : "false";
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
