// Stand-in for BepInEx.Configuration: ConfigFile (the .cfg text), entries, descriptions, value ranges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// This stub does not check the names. BepInEx throws an ArgumentException for a null
        /// section or key, for characters such as =, [, ], quotes, tabs or newlines, and for
        /// leading or trailing spaces.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? throw new ArgumentNullException(nameof(description));
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; }
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue.CompareTo(maxValue) >= 0) throw new ArgumentException("minValue has to be lower than maxValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString()
        {
            return string.Format(CultureInfo.InvariantCulture, "# Acceptable value range: From {0} to {1}", MinValue, MaxValue);
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }

        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = configDescription ?? ConfigDescription.Empty;
            if (Description.AcceptableValues != null && !settingType.IsAssignableFrom(Description.AcceptableValues.ValueType))
                throw new ArgumentException("AcceptableValues has a different type than the setting (" + settingType.Name + ")");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        // An unreadable value is ignored (the entry keeps its value), with BepInEx's warning.
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);
            }
            catch (Exception e)
            {
                Logging.Logger.Internal.LogWarning("Config value of setting \"" + Definition + "\" could not be parsed and will be ignored. Reason: " + e.Message + "; Value: " + value);
            }
        }

        protected T ClampValue<T>(T value)
        {
            return Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        }

        protected void OnSettingChanged(object sender)
        {
            ConfigFile.OnSettingChanged(sender, this);
        }

        internal void WriteDescription(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(Description.Description))
                sb.Append("## ").Append(Description.Description.Replace("\n", "\n## ")).Append('\n');
            sb.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            sb.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(DefaultValue, SettingType)).Append('\n');
            if (Description.AcceptableValues != null)
                sb.Append(Description.AcceptableValues.ToDescriptionString()).Append('\n');
            else if (SettingType.IsEnum)
                sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(SettingType))).Append('\n');
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            typedValue = ClampValue(defaultValue);
            configFile.SettingChanged += (sender, args) =>
            {
                if (args.ChangedSetting == this) SettingChanged?.Invoke(sender, args);
            };
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => typedValue;
            set
            {
                value = ClampValue(value);
                if (Equals(typedValue, value)) return;
                typedValue = value;
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    // The value text of a .cfg line, as BepInEx writes and reads it.
    internal static class TomlTypeConverter
    {
        internal static string ConvertToString(object value, Type type)
        {
            // Strings are written as they stand here, while BepInEx escapes backslashes, quotes,
            // tabs, newlines and similar characters. A string with a line break therefore cannot
            // survive a save and reload in this stub.
            if (type == typeof(string)) return (string)value;
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type == typeof(Color)) return ColorUtility.ToHtmlStringRGBA((Color)value);
            if (type.IsEnum) return value.ToString();
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object ConvertToValue(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(Color))
            {
                if (!ColorUtility.TryParseHtmlString("#" + text.Trim('#', ' '), out Color c))
                    throw new FormatException("Invalid color string, expected hex #RRGGBBAA");
                return c;
            }
            if (type.IsEnum) return Enum.Parse(type, text, true);
            // Every other type goes through Convert.ChangeType, and Bind accepts any T. BepInEx
            // refuses a type with no registered converter at Bind, with an ArgumentException.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Lines of the file that no bound entry claims (yet); kept when saving.
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin owner;
        private bool quiet;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);

        public bool Remove(ConfigDefinition key)
        {
            orphans.Remove(key);
            return entries.Remove(key);
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.TryGetValue(configDefinition, out ConfigEntryBase existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;
            if (orphans.TryGetValue(configDefinition, out string text))
            {
                quiet = true;
                try { entry.SetSerializedValue(text); }
                finally { quiet = false; }
                orphans.Remove(configDefinition);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description ?? ""));
        }

        // Reads the file: values go to the bound entries, the rest is kept as orphans.
        public void Reload()
        {
            orphans.Clear();
            string section = string.Empty;
            quiet = true;
            try
            {
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                        continue;
                    }
                    string[] split = line.Split(new[] { '=' }, 2);
                    if (split.Length != 2) continue;
                    var definition = new ConfigDefinition(section, split[0].Trim());
                    string value = split[1].Trim();
                    if (entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                    else orphans[definition] = value;
                }
            }
            finally { quiet = false; }
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (owner != null)
            {
                sb.Append("## Settings file was created by plugin ").Append(owner.Name).Append(" v").Append(owner.Version).Append('\n');
                sb.Append("## Plugin GUID: ").Append(owner.GUID).Append("\n\n");
            }
            var all = entries.Select(kv => (def: kv.Key, entry: kv.Value, value: kv.Value.GetSerializedValue()))
                .Concat(orphans.Select(kv => (def: kv.Key, entry: (ConfigEntryBase)null, value: kv.Value)));
            foreach (var section in all.GroupBy(x => x.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(section.Key).Append("]\n");
                foreach (var item in section)
                {
                    sb.Append('\n');
                    item.entry?.WriteDescription(sb);
                    sb.Append(item.def.Key).Append(" = ").Append(item.value).Append('\n');
                }
                sb.Append('\n');
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        internal void OnSettingChanged(object sender, ConfigEntryBase changed)
        {
            if (SettingChanged != null)
            {
                var args = new SettingChangedEventArgs(changed);
                foreach (EventHandler<SettingChangedEventArgs> handler in SettingChanged.GetInvocationList())
                {
                    try { handler(sender, args); }
                    catch (Exception e) { Logging.Logger.Internal.LogError(e); }
                }
            }
            if (SaveOnConfigSet && !quiet) Save();
        }
    }
}
