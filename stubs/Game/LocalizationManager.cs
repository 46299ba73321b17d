// Stand-in for the translation loader library (LocalizationManager.Localizer) that plugins ship; not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LocalizationManager
{
    public static class Localizer
    {
        /// <summary>
        /// Adds the calling plugin's embedded translations ("*.translations.&lt;Language&gt;.yml";
        /// English first, then the game's language) to Localization.instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load()
        {
            Assembly plugin = Assembly.GetCallingAssembly();
            Localization localization = Localization.instance;
            if (localization == null) return;
            foreach (string language in new[] { "English", localization.GetSelectedLanguage() }.Distinct())
            {
                foreach (string resource in plugin.GetManifestResourceNames())
                {
                    if (!resource.EndsWith(".translations." + language + ".yml", StringComparison.OrdinalIgnoreCase)) continue;
                    using var reader = new StreamReader(plugin.GetManifestResourceStream(resource));
                    string text = reader.ReadToEnd();
                    foreach (var word in ReadYaml(text))
                        localization.AddWord(word.Key, word.Value);
                }
            }
        }

        /// <summary>Reads a flat "key: text" file; quoted texts may use '' or \" inside.</summary>
        private static Dictionary<string, string> ReadYaml(string text)
        {
            // This reader takes only flat key: value lines. The real library parses these files
            // with YamlDotNet, so nested keys, block scalars and other escapes are not handled
            // here.
            var words = new Dictionary<string, string>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                int split = line.IndexOf(':');
                if (line.Length == 0 || line.StartsWith("#") || split <= 0) continue;
                string value = line.Substring(split + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                    value = value.Substring(1, value.Length - 2).Replace("\\\"", "\"").Replace("\\n", "\n");
                else if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                words[line.Substring(0, split).Trim().Trim('"', '\'')] = value;
            }

            return words;
        }
    }
}
