// Stand-in for Xam.Plugins.Settings (package not served here): CrossSettings.Current and
// ISettings.GetValueOrDefault/AddOrUpdateValue for int, string and bool, the called members only.
// Values are kept in <DeviceOutput.DataDir>/settings.json, read at first use.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        int GetValueOrDefault(string key, int defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();

        private class SettingsImplementation : ISettings
        {
            private Dictionary<string, JsonElement> m_values;
            private readonly object m_lock = new object();

            /// <summary>
            /// Values live in one JSON file under the device data folder, which is rewritten whole
            /// on every set, unlike the plugin, which keeps them in the platform's own preferences
            /// store (SharedPreferences on Android).
            /// </summary>
            private string FilePath => Path.Combine(StandIn.DeviceOutput.DataDir, "settings.json");

            private Dictionary<string, JsonElement> Values
            {
                get
                {
                    if (m_values == null)
                    {
                        m_values = File.Exists(FilePath)
                            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                            : new Dictionary<string, JsonElement>();
                    }
                    return m_values;
                }
            }

            private T Get<T>(string key, T defaultValue)
            {
                lock (m_lock)
                {
                    return Values.TryGetValue(key, out JsonElement value) ? value.Deserialize<T>() : defaultValue;
                }
            }

            private bool Set<T>(string key, T value)
            {
                lock (m_lock)
                {
                    Values[key] = JsonSerializer.SerializeToElement(value);
                    Directory.CreateDirectory(StandIn.DeviceOutput.DataDir);
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
                    return true;
                }
            }

            public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);
            public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);
            public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);
            public bool AddOrUpdateValue(string key, int value) => Set(key, value);
            public bool AddOrUpdateValue(string key, string value) => Set(key, value);
            public bool AddOrUpdateValue(string key, bool value) => Set(key, value);
        }
    }
}
