// Stand-in for the mod loader's configuration files (BepInEx.Configuration); a small .cfg reader/writer, not the real loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Section and key are stored unchecked in this stub; BepInEx's ConfigDefinition throws for
        /// a null section or key and for characters such as '=', '[', ']' or a newline.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) =>
            other != null && string.Equals(Section, other.Section) && string.Equals(Key, other.Key);

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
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
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue is below minValue");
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

        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + TomlTypeConverter.ConvertToString(MinValue, typeof(T)) +
            " to " + TomlTypeConverter.ConvertToString(MaxValue, typeof(T));
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null || acceptableValues.Length == 0) throw new ArgumentException("No acceptable values given");
            AcceptableValues = acceptableValues;
        }

        public virtual T[] AcceptableValues { get; }

        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];
        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));

        public override string ToDescriptionString() =>
            "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => TomlTypeConverter.ConvertToString(x, typeof(T))));
    }

    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            Description = description ?? ConfigDescription.Empty;
            if (Description.AcceptableValues != null && !settingType.IsAssignableFrom(Description.AcceptableValues.ValueType))
                throw new ArgumentException("AcceptableValues are for another type than " + settingType.Name);
            DefaultValue = ClampValue(defaultValue);
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);
        /// <summary>
        /// In this stub a value that does not convert throws, so Host's config command prints it as
        /// a failed command; BepInEx's SetSerializedValue catches the error, logs a warning and
        /// keeps the old value.
        /// </summary>
        public void SetSerializedValue(string value) => BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);

        protected object ClampValue(object value) =>
            Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        /// <summary>The block that Save writes for this entry.</summary>
        internal void WriteDescription(StringBuilder text)
        {
            foreach (string line in Description.Description.Split('\n'))
                if (line.Trim().Length > 0) text.Append("## ").AppendLine(line.TrimEnd('\r'));
            text.Append("# Setting type: ").AppendLine(SettingType.Name);
            text.Append("# Default value: ").AppendLine(TomlTypeConverter.ConvertToString(DefaultValue, SettingType));
            if (Description.AcceptableValues != null)
                text.AppendLine(Description.AcceptableValues.ToDescriptionString());
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = (T)DefaultValue;
        }

        public T Value
        {
            get => _value;
            set
            {
                T clamped = (T)ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(_value, clamped)) return;
                _value = clamped;
                // This stub only saves here; BepInEx's ConfigEntry<T> and ConfigFile also raise
                // SettingChanged events, which this stub does not have.
                ConfigFile.OnSettingChanged();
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
        private readonly BepInPlugin _owner;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        /// <summary>Values read from the file whose keys are not bound yet, kept so Save writes them back.</summary>
        private readonly Dictionary<ConfigDefinition, string> _orphaned = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        /// <summary>When true, every change of a Value writes the file at once.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T))) throw new ArgumentException("Type " + typeof(T) + " has no .cfg converter");
            ConfigEntryBase existing = _entries.FirstOrDefault(entry => entry.Definition.Equals(configDefinition));
            if (existing != null)
                return existing as ConfigEntry<T> ?? throw new InvalidOperationException(
                    $"{configDefinition} is already bound as {existing.SettingType.Name}");

            var created = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            _entries.Add(created);
            if (_orphaned.TryGetValue(configDefinition, out string stored))
            {
                _orphaned.Remove(configDefinition);
                SetQuietly(created, stored);
            }

            if (SaveOnConfigSet) Save();
            return created;
        }

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            entry = _entries.FirstOrDefault(candidate => candidate.Definition.Equals(configDefinition)) as ConfigEntry<T>;
            return entry != null;
        }

        /// <summary>Definitions of the bound entries, in binding order.</summary>
        public ICollection<ConfigDefinition> Keys => _entries.Select(entry => entry.Definition).ToList();

        /// <summary>
        /// A missing key throws InvalidOperationException from First in this stub; BepInEx's
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public ConfigEntryBase this[ConfigDefinition key] => _entries.First(entry => entry.Definition.Equals(key));

        /// <summary>Reads the file again; bound entries take its values, other keys are kept for later binds.</summary>
        public void Reload()
        {
            string section = "";
            _orphaned.Clear();
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int split = line.IndexOf('=');
                if (split < 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, split).Trim());
                string value = line.Substring(split + 1).Trim();
                ConfigEntryBase entry = _entries.FirstOrDefault(candidate => candidate.Definition.Equals(definition));
                if (entry != null) SetQuietly(entry, value);
                else _orphaned[definition] = value;
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (_owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
                text.AppendLine($"## Plugin GUID: {_owner.GUID}");
                text.AppendLine();
            }

            IEnumerable<string> sections = _entries.Select(entry => entry.Definition.Section)
                .Concat(_orphaned.Keys.Select(definition => definition.Section))
                .Distinct().OrderBy(name => name, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.Append('[').Append(section).AppendLine("]");
                text.AppendLine();
                foreach (ConfigEntryBase entry in _entries.Where(entry => entry.Definition.Section == section))
                {
                    entry.WriteDescription(text);
                    text.Append(entry.Definition.Key).Append(" = ").AppendLine(entry.GetSerializedValue());
                    text.AppendLine();
                }

                foreach (var orphan in _orphaned.Where(pair => pair.Key.Section == section))
                {
                    text.Append(orphan.Key.Key).Append(" = ").AppendLine(orphan.Value);
                    text.AppendLine();
                }
            }

            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged()
        {
            if (SaveOnConfigSet) Save();
        }

        /// <summary>Applies a value from the file without saving; a value that does not parse keeps the current one.</summary>
        private void SetQuietly(ConfigEntryBase entry, string value)
        {
            bool save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            try { entry.SetSerializedValue(value); }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is OverflowException)
            {
                System.Console.Out.WriteLine($"[Warning:BepInEx] {ConfigFilePath}: could not read {entry.Definition}: {exception.Message}");
            }
            finally { SaveOnConfigSet = save; }
        }
    }
}
