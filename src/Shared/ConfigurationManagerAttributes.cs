using System;
using BepInEx.Configuration;

namespace Branomex.Shared.YamlEditor;

/// <summary>
/// Display hints that a configuration manager reads from a setting's description tags: Order
/// sorts the entry (higher first), CustomDrawer draws it in place of the default control.
/// </summary>
public sealed class ConfigurationManagerAttributes
{
    public int? Order;
    public Action<ConfigEntryBase> CustomDrawer;
}
