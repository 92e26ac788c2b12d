// Stand-in for BepInEx's configuration: ConfigFile reading and writing BepInEx's INI layout, and its entries.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            // No check is made on the text here. BepInEx's constructor throws for a null section
            // or key, or for one holding characters that would break the file, such as '=' or a
            // newline.
            Section = section;
            Key = key;
        }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
    }

    public class ConfigDescription
    {
        public string Description { get; }

        public ConfigDescription(string description)
        {
            Description = description;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; internal set; }
        public ConfigDefinition Definition { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public Type SettingType { get; internal set; }
        public object DefaultValue { get; internal set; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => ConfigFile.Serialize(BoxedValue);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                // No clamping happens before this comparison. BepInEx's setter first clamps the
                // value to the description's acceptable values, which this ConfigDescription does
                // not carry.
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly List<ConfigDefinition> order = new List<ConfigDefinition>();
        // Values read from the file for entries not bound (yet); used on Bind, kept when saving.
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin owner;

        public string ConfigFilePath { get; }
        public ICollection<ConfigDefinition> Keys => new ReadOnlyCollection<ConfigDefinition>(order);
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigFile(string configPath, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            string section = "";
            foreach (var raw in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : new string[0])
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                orphans[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var old)) return (ConfigEntry<T>)old;
            var value = defaultValue;
            if (orphans.TryGetValue(definition, out var text))
            {
                // An unreadable value in the file leaves the default in place.
                try { value = (T)Parse(text, typeof(T)); }
                catch (Exception) { }
                orphans.Remove(definition);
            }
            var entry = new ConfigEntry<T>(value)
            {
                ConfigFile = this, Definition = definition, SettingType = typeof(T), DefaultValue = defaultValue,
                Description = new ConfigDescription(description)
            };
            entries[definition] = entry;
            order.Add(definition);
            Save();
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            sb.Append($"## Settings file was created by plugin {owner.Name} v{owner.Version}\n");
            sb.Append($"## Plugin GUID: {owner.GUID}\n\n");
            var sections = order.Select(d => d.Section).Concat(orphans.Keys.Select(d => d.Section)).Distinct()
                .OrderBy(s => s, StringComparer.Ordinal);
            foreach (var section in sections)
            {
                sb.Append('[').Append(section).Append("]\n\n");
                foreach (var def in order.Where(d => d.Section == section))
                {
                    var e = entries[def];
                    foreach (var line in e.Description.Description.Split('\n').Where(l => l.Length > 0))
                        sb.Append("## ").Append(line).Append('\n');
                    sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    sb.Append("# Default value: ").Append(Serialize(e.DefaultValue)).Append('\n');
                    sb.Append(def.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                }
                foreach (var kv in orphans.Where(kv => kv.Key.Section == section))
                    sb.Append(kv.Key.Key).Append(" = ").Append(kv.Value).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal static string Serialize(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case string s: return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
                default: return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
        }

        internal static object Parse(string text, Type type)
        {
            if (type == typeof(string))
                return Regex.Replace(text, @"\\([\\nrt])", m => m.Groups[1].Value switch { "n" => "\n", "r" => "\r", "t" => "\t", _ => "\\" });
            if (type == typeof(bool)) return bool.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
