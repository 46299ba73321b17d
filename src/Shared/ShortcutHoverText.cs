using System;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace Branomex.Shared.Unity;

public static class ShortcutHoverText
{
    /// <summary>
    /// The shortcut as words for a hint, modifiers first: "Left Shift + Up Arrow". Each key name
    /// goes through localize; an unbound shortcut reads "None".
    /// </summary>
    public static string Format(KeyboardShortcut shortcut, Func<string, string> localize)
    {
        if (shortcut.MainKey == KeyCode.None) return localize("None");
        return string.Join(" + ", shortcut.Modifiers.Append(shortcut.MainKey).Select(key => localize(Words(key.ToString()))));
    }

    /// <summary>
    /// Splits a key name where a capital follows a small letter: "LeftShift" becomes "Left Shift".
    /// </summary>
    private static string Words(string name)
    {
        var text = new StringBuilder();
        for (int i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1])) text.Append(' ');
            text.Append(name[i]);
        }
        return text.ToString();
    }
}
