// Small working replacement for Plugin.Settings (not served): app settings kept in a JSON file that
// survives the process, at the path in the environment variable SETTINGS_FILE, else in the user's
// local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only string values, with no fileName argument; Plugin.Settings also has typed overloads,
    /// Clear and Contains, and lets a call name its settings file.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        private class FileSettings : ISettings
        {
            private static string FilePath => Environment.GetEnvironmentVariable("SETTINGS_FILE") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EnterpriseApplications", "settings.json");

            public string GetValueOrDefault(string key, string defaultValue)
            {
                lock (this)
                {
                    return Load().TryGetValue(key, out var value) ? value : defaultValue;
                }
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                lock (this)
                {
                    var values = Load();
                    var changed = !values.TryGetValue(key, out var old) || old != value;
                    values[key] = value;
                    Save(values);
                    return changed;
                }
            }

            public void Remove(string key)
            {
                lock (this)
                {
                    var values = Load();
                    values.Remove(key);
                    Save(values);
                }
            }

            private static Dictionary<string, string> Load()
            {
                return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            }

            private static void Save(Dictionary<string, string> values)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }
}
