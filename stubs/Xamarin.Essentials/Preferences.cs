// Stand-in for Xamarin.Essentials (throws off a device): Preferences and VersionTracking, kept in
// preferences.json in IXVABEX_DATA_DIR (else LocalApplicationData/Ixvabex).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        /// <summary>
        /// Only the string overload exists here, and each call reads preferences.json from disk.
        /// Xamarin.Essentials offers typed overloads and keeps values in the platform's native
        /// settings store.
        /// </summary>
        public static string Get(string key, string defaultValue)
        {
            var store = PreferencesFile.Load();
            return store.Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            PreferencesFile.Update(store =>
            {
                if (value == null)
                {
                    store.Values.Remove(key);
                }
                else
                {
                    store.Values[key] = value;
                }
            });
        }
    }

    public static class VersionTracking
    {
        // Like the device version, the launch is recorded on first use of the class.
        static VersionTracking()
        {
            var version = AppInfo.VersionString;
            PreferencesFile.Update(store =>
            {
                IsFirstLaunchForCurrentVersion = !store.Versions.Contains(version);
                if (IsFirstLaunchForCurrentVersion)
                {
                    store.Versions.Add(version);
                }
            });
        }

        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        public static void Track()
        {
        }
    }

    internal class PreferencesFile
    {
        private static readonly object _lock = new object();

        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        public List<string> Versions { get; set; } = new List<string>();

        public static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("IXVABEX_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixvabex");
                }
                return Path.Combine(folder, "preferences.json");
            }
        }

        public static PreferencesFile Load()
        {
            lock (_lock)
            {
                var path = FilePath;
                if (!File.Exists(path))
                {
                    return new PreferencesFile();
                }
                var store = JsonSerializer.Deserialize<PreferencesFile>(File.ReadAllText(path)) ?? new PreferencesFile();
                store.Values ??= new Dictionary<string, string>();
                store.Versions ??= new List<string>();
                return store;
            }
        }

        public static void Update(Action<PreferencesFile> change)
        {
            lock (_lock)
            {
                var store = Load();
                change(store);
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
