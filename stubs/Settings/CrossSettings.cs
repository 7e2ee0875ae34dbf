// Stand-in for Xam.Plugins.Settings (package not served here): CrossSettings.Current, a key/value
// store kept in the plain text file FilePath (null: memory only). Each line is
// key<TAB>type<TAB>value, with the type's full name (System.String, System.Boolean, System.Int32,
// System.Double), the value in invariant culture, and \ tab CR LF in keys and values written as
// \\ \t \r \n. The whole file is rewritten on every AddOrUpdateValue. The fileName argument (a
// separate store in the package) is ignored.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly FileSettings settings = new FileSettings();

        public static ISettings Current => settings;

        // Setting it (also to the same path) drops the values in memory and loads the file, if any.
        public static string FilePath
        {
            get => settings.Path;
            set => settings.Load(value);
        }

        sealed class FileSettings : ISettings
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public string Path { get; private set; }

            public void Load(string path)
            {
                lock (values)
                {
                    Path = path;
                    values.Clear();
                    if (path == null || !File.Exists(path))
                        return;
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3)
                            continue;
                        var type = Type.GetType(parts[1], true);
                        values[Unescape(parts[0])] = Convert.ChangeType(Unescape(parts[2]), type, CultureInfo.InvariantCulture);
                    }
                }
            }

            public T GetValueOrDefault<T>(string key, T defaultValue = default(T), string fileName = null)
            {
                lock (values)
                    return values.TryGetValue(key, out var value) ? (T)value : defaultValue;
            }

            // A null value removes the key. Returns whether the stored value changed.
            public bool AddOrUpdateValue<T>(string key, T value, string fileName = null)
            {
                lock (values)
                {
                    values.TryGetValue(key, out var old);
                    if (value == null)
                        values.Remove(key);
                    else
                        values[key] = value;
                    Save();
                    return !Equals(old, value);
                }
            }

            void Save()
            {
                if (Path == null)
                    return;
                var text = new StringBuilder();
                foreach (var pair in values)
                {
                    text.Append(Escape(pair.Key)).Append('\t')
                        .Append(pair.Value.GetType().FullName).Append('\t')
                        .Append(Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
                }
                File.WriteAllText(Path, text.ToString());
            }

            static string Escape(string s)
            {
                return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
            }

            static string Unescape(string s)
            {
                var text = new StringBuilder();
                for (int i = 0; i < s.Length; i++)
                {
                    if (s[i] == '\\' && i + 1 < s.Length)
                    {
                        i++;
                        text.Append(s[i] == 't' ? '\t' : s[i] == 'r' ? '\r' : s[i] == 'n' ? '\n' : s[i]);
                    }
                    else
                    {
                        text.Append(s[i]);
                    }
                }
                return text.ToString();
            }
        }
    }
}
