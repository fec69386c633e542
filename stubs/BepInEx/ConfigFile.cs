// Replaces BepInEx's config file: entries bound by section and key, kept in a plain text file that a
// player can edit. A value stored in the file wins over the default when it parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        // The file is read once here; each Bind then takes its stored value from what was read.
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && eq > 0)
                {
                    stored[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (stored.TryGetValue(section + "\n" + key, out string text))
            {
                try
                {
                    entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    // A value that does not parse leaves the default.
                }
                catch (OverflowException)
                {
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        // Writes every bound entry, sections in name order, entries in the order they were bound.
        private void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> group in entries.GroupBy(e => e.section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase entry in group)
                {
                    text.AppendLine("## " + entry.description);
                    text.AppendLine("# Default value: " + Convert.ToString(entry.BoxedDefault, CultureInfo.InvariantCulture));
                    text.AppendLine(entry.key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture));
                    text.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string section;
        internal string key;
        internal string description;

        internal abstract object BoxedValue { get; }
        internal abstract object BoxedDefault { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, T defaultValue, string description)
        {
            this.section = section;
            this.key = key;
            this.description = description;
            DefaultValue = defaultValue;
            Value = defaultValue;
        }

        public T Value { get; set; }
        public T DefaultValue { get; }

        internal override object BoxedValue => Value;
        internal override object BoxedDefault => DefaultValue;
    }
}
