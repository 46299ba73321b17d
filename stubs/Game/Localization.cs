// Stand-in for the game's translation table (Valheim: Localization); not the real game.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    /// <summary>The game's table; the host may replace it (for example with another language) or set it to null.</summary>
    public static Localization instance { get; set; } = new Localization("English");

    private static readonly Regex Token = new Regex(@"\$([A-Za-z0-9_]+)");
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private readonly string m_language;

    public Localization(string language)
    {
        m_language = language;
    }

    public string GetSelectedLanguage() => m_language;

    /// <summary>Adds or replaces the text for a key (without the "$").</summary>
    public void AddWord(string key, string text)
    {
        m_translations[key] = text;
    }

    /// <summary>Replaces every "$key" token with its text, or with "[key]" when the table has none.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        return Token.Replace(text, match =>
            m_translations.TryGetValue(match.Groups[1].Value, out string word) ? word : "[" + match.Groups[1].Value + "]");
    }
}
