// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): ObscuredPrefs, kept in UnityEngine.PlayerPrefs.
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>Typed prefs stored through PlayerPrefs under the same key (long as text, bool as 0/1).</summary>
    public static class ObscuredPrefs
    {
        public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
        public static void Save() => PlayerPrefs.Save();

        /// <summary>
        /// Values are written as plain PlayerPrefs entries under the given key in this stub,
        /// whereas the toolkit's ObscuredPrefs stores them encrypted.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);
        public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);

        public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

        public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);
        public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

        public static long GetLong(string key, long defaultValue = 0)
            => long.TryParse(PlayerPrefs.GetString(key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : defaultValue;
        public static void SetLong(string key, long value) => PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
