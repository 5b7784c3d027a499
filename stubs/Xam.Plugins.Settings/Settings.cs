// Stand-in for Xam.Plugins.Settings (not served): ISettings kept as a file of escaped key/value lines in the app's data folder
// (LocalApplicationData/JalvaTro), one file per settings file name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only bool, int and string values can be read and written here, unlike the plugin's
    /// ISettings, which also has typed overloads such as long, double, decimal, Guid and DateTime,
    /// plus Contains and Clear members.
    /// </summary>
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        void Remove(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new FileSettings());
        public static ISettings Current => implementation.Value;
    }

    public class FileSettings : ISettings
    {
        readonly object gate = new object();

        public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "JalvaTro");

        static string FilePath(string fileName) => Path.Combine(DataFolder, (fileName ?? "settings") + ".prefs");

        Dictionary<string, string> Load(string fileName)
        {
            var values = new Dictionary<string, string>();
            var path = FilePath(fileName);
            if (!File.Exists(path))
                return values;
            foreach (var line in File.ReadAllLines(path))
            {
                var split = line.IndexOf('=');
                if (split > 0)
                    values[Uri.UnescapeDataString(line.Substring(0, split))] = Uri.UnescapeDataString(line.Substring(split + 1));
            }
            return values;
        }

        void Save(string fileName, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(DataFolder);
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
            File.WriteAllLines(FilePath(fileName), lines);
        }

        string Get(string key, string fileName)
        {
            lock (gate)
                return Load(fileName).TryGetValue(key, out var value) ? value : null;
        }

        bool Set(string key, string value, string fileName)
        {
            lock (gate)
            {
                var values = Load(fileName);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(fileName, values);
                return true;
            }
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
            => bool.TryParse(Get(key, fileName), out var value) ? value : defaultValue;

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
            => int.TryParse(Get(key, fileName), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
            => Get(key, fileName) ?? defaultValue;

        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString(), fileName);

        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(CultureInfo.InvariantCulture), fileName);

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);

        public void Remove(string key, string fileName = null) => Set(key, null, fileName);
    }
}
