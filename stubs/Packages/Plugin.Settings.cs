// Stand-in for the Plugin.Settings package (Xam.Plugins.Settings; not served here): own code written
// from the app's calls, not the vendor's. A real key/value store: one text file per settings file name
// ("key<TAB>value" lines, escaped) in CrossSettings.Folder, which is read on every call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        /// <summary>
        /// Unlike the package's ISettings, this one has no DateTime, Guid or float overloads, so
        /// only these six value types can be read and written here.
        /// </summary>
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);
        decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);
        bool AddOrUpdateValue(string key, decimal value, string fileName = null);

        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        static string folder;

        /// <summary>Where the settings files live. Null sets it back to the default (the user's local app data, "AlteTix").</summary>
        public static string Folder
        {
            get => folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlteTix");
            set => folder = value;
        }

        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>Settings kept in files under a folder (CrossSettings.Folder unless one is given).</summary>
    public class FileSettings : ISettings
    {
        static readonly object Gate = new object();
        readonly string folder;

        public FileSettings(string folder = null) { this.folder = folder; }

        string PathOf(string fileName)
        {
            var name = string.IsNullOrEmpty(fileName) ? "Settings" : Path.GetFileName(fileName);
            return Path.Combine(folder ?? CrossSettings.Folder, name + ".settings");
        }

        Dictionary<string, string> Load(string path)
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(path)) return values;
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var tab = line.IndexOf('\t');
                if (tab >= 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
            }
            return values;
        }

        void Save(string path, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var text = new StringBuilder();
            foreach (var pair in values) text.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
            var temp = path + ".tmp";
            File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
            if (File.Exists(path)) File.Delete(path);
            File.Move(temp, path);
        }

        static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                var c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        string Read(string key, string fileName)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (Gate) return Load(PathOf(fileName)).TryGetValue(key, out var v) ? v : null;
        }

        bool Write(string key, string value, string fileName)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (Gate)
            {
                var path = PathOf(fileName);
                var values = Load(path);
                if (value == null) values.Remove(key); else values[key] = value;
                Save(path, values);
                return true;
            }
        }

        T Parse<T>(string key, string fileName, T defaultValue, Func<string, T> parse)
        {
            var text = Read(key, fileName);
            if (text == null) return defaultValue;
            try { return parse(text); }
            catch (FormatException) { return defaultValue; }
            catch (OverflowException) { return defaultValue; }
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Read(key, fileName) ?? defaultValue;
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Parse(key, fileName, defaultValue, s => int.Parse(s, Inv));
        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => Parse(key, fileName, defaultValue, s => long.Parse(s, Inv));
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Parse(key, fileName, defaultValue, bool.Parse);
        public double GetValueOrDefault(string key, double defaultValue, string fileName = null) => Parse(key, fileName, defaultValue, s => double.Parse(s, NumberStyles.Float, Inv));
        public decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null) => Parse(key, fileName, defaultValue, s => decimal.Parse(s, NumberStyles.Number, Inv));

        /// <summary>A null string removes the key, as a phone's store does.</summary>
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Write(key, value, fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Write(key, value.ToString(Inv), fileName);
        public bool AddOrUpdateValue(string key, long value, string fileName = null) => Write(key, value.ToString(Inv), fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Write(key, value.ToString(Inv), fileName);
        public bool AddOrUpdateValue(string key, double value, string fileName = null) => Write(key, value.ToString("R", Inv), fileName);
        public bool AddOrUpdateValue(string key, decimal value, string fileName = null) => Write(key, value.ToString(Inv), fileName);

        public void Remove(string key, string fileName = null) => Write(key, null, fileName);

        public void Clear(string fileName = null)
        {
            lock (Gate)
            {
                var path = PathOf(fileName);
                if (File.Exists(path)) File.Delete(path);
            }
        }

        public bool Contains(string key, string fileName = null) => Read(key, fileName) != null;
    }
}
