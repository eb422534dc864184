// Stand-in for BepInEx 5's config library, not the library itself, written from what PitSave calls:
// a file of [section] and "key = value" lines, read whole into orphans on creation; entries bound by
// definition take their saved text from the orphans; every change is saved.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        /// <summary>
        /// Section and key are stored without any check here, unlike BepInEx, whose
        /// ConfigDefinition throws on characters such as '=', '[', ']' or a line break.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public override bool Equals(object obj) { return obj is ConfigDefinition d && d.Section == Section && d.Key == Key; }
        public override int GetHashCode() { return (Section + "\n" + Key).GetHashCode(); }
        public override string ToString() { return Section + "." + Key; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    // Acceptable values are written into the file as a comment above the entry.
    public abstract class AcceptableValueBase
    {
        public abstract string ToDescriptionString();

        protected static string Text(object value) { return Convert.ToString(value, CultureInfo.InvariantCulture); }
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override string ToDescriptionString() { return "# Acceptable value range: From " + Text(MinValue) + " to " + Text(MaxValue); }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }

        public T[] AcceptableValues { get; }

        public override string ToDescriptionString() { return "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(v => Text(v))); }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }

        /// <summary>
        /// A bool comes out as True or False here, because this uses Convert.ToString, unlike
        /// BepInEx, whose converter writes it in lower case.
        /// </summary>
        public string GetSerializedValue() { return Convert.ToString(BoxedValue, CultureInfo.InvariantCulture); }

        // Parses bool, float (invariant culture) and string text; bad text throws FormatException.
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, description)
        {
            _value = defaultValue;
        }

        public event EventHandler SettingChanged;

        // A new value raises SettingChanged, then the file is saved.
        public T Value
        {
            get => _value;
            set
            {
                // A value outside the description's acceptable range or list is stored as given
                // here, unlike BepInEx, which clamps it before comparing.
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue => Value;

        public override void SetSerializedValue(string value)
        {
            Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigFile
    {
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Read();
        }

        public string ConfigFilePath { get; }
        protected Dictionary<ConfigDefinition, ConfigEntryBase> Entries { get; } = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Saved text that no bound entry has claimed; written back on every save.
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigEntryBase this[string section, string key] => Entries[new ConfigDefinition(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        // An entry already bound under the definition is returned as it is; a new one takes the text
        // saved under it, when it parses, and the file is saved.
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription)
        {
            if (Entries.TryGetValue(configDefinition, out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            Entries[configDefinition] = entry;
            if (OrphanedEntries.TryGetValue(configDefinition, out string saved))
            {
                OrphanedEntries.Remove(configDefinition);
                try { entry.SetSerializedValue(saved); }
                catch (FormatException) { }
            }
            Save();
            return entry;
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#"))
                    OrphanedEntries[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        // Every entry and every orphan, by section, each entry under its description and acceptable
        // values as comments.
        public void Save()
        {
            // Only the description, the acceptable values and the key line are written for each
            // entry here, unlike BepInEx, which also writes a header and each setting's type and
            // default value.
            var lines = new List<string>();
            IEnumerable<string> sections = Entries.Keys.Concat(OrphanedEntries.Keys)
                .Select(d => d.Section).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                lines.Add("[" + section + "]");
                foreach (ConfigEntryBase e in Entries.Values.Where(e => e.Definition.Section == section))
                {
                    lines.Add("");
                    if (e.Description != null) lines.Add("## " + e.Description.Description);
                    if (e.Description?.AcceptableValues != null) lines.Add(e.Description.AcceptableValues.ToDescriptionString());
                    lines.Add(e.Definition.Key + " = " + e.GetSerializedValue());
                }
                foreach (KeyValuePair<ConfigDefinition, string> o in OrphanedEntries.Where(o => o.Key.Section == section))
                {
                    lines.Add("");
                    lines.Add(o.Key.Key + " = " + o.Value);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
