// Stand-in for the mod loader's hotkey setting type and .cfg value converter (BepInEx.Configuration); not the real loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>A main key plus held modifiers; the text form is "LeftShift + UpArrow" (modifiers first, main key last).</summary>
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = (modifiers ?? Array.Empty<KeyCode>()).Where(key => key != KeyCode.None && key != mainKey)
                .Distinct().ToArray();
        }

        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Array.Empty<KeyCode>();

        /// <summary>True on the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() =>
            MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public string Serialize() =>
            MainKey == KeyCode.None ? "None" : string.Join(" + ", Modifiers.Append(MainKey));

        /// <summary>Parses the text form; throws ArgumentException for an unknown key name.</summary>
        public static KeyboardShortcut Deserialize(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Trim().Equals("None", StringComparison.OrdinalIgnoreCase)) return Empty;
            KeyCode[] keys = text.Split('+').Select(part => (KeyCode)Enum.Parse(typeof(KeyCode), part.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }

        public override string ToString() => Serialize();
        public bool Equals(KeyboardShortcut other) => MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
        public override bool Equals(object obj) => obj is KeyboardShortcut other && Equals(other);
        public override int GetHashCode() => Modifiers.Aggregate((int)MainKey, (hash, key) => hash * 31 + (int)key);
    }

    /// <summary>Turns setting values into their .cfg text and back (invariant culture).</summary>
    public static class TomlTypeConverter
    {
        /// <summary>
        /// Only string, bool, float and KeyboardShortcut are accepted here, unlike the loader's
        /// converter, which also handles types such as int, double and enums.
        /// </summary>
        public static bool CanConvert(Type type) =>
            type == typeof(string) || type == typeof(bool) || type == typeof(float) || type == typeof(KeyboardShortcut);

        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(string)) return Escape((string)value ?? "");
            if (valueType == typeof(bool)) return (bool)value ? "true" : "false";
            if (valueType == typeof(KeyboardShortcut)) return ((KeyboardShortcut)value).Serialize();
            if (value is IFormattable formattable) return formattable.ToString(null, CultureInfo.InvariantCulture);
            throw new InvalidOperationException("No .cfg converter for " + valueType);
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(string)) return Unescape(value ?? "");
            if (valueType == typeof(bool)) return bool.Parse(value.Trim());
            if (valueType == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(value);
            if (valueType == typeof(float)) return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            throw new InvalidOperationException("No .cfg converter for " + valueType);
        }

        private static string Escape(string text) =>
            text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");

        private static string Unescape(string text)
        {
            var result = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i + 1 == text.Length) { result.Append(text[i]); continue; }
                char next = text[++i];
                result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
            }

            return result.ToString();
        }
    }
}
