// Stand-in for the sibling module TeleportBoats (branomex.TeleportBoats): its settings and panel answers only; not the real module.
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace SiblingModules;

/// <summary>
/// Binds TeleportBoats' settings through SiblingModule, Server ones first. Each Player toggle
/// chained with RestrictedBy shows as disabled, with its reason, while the Server toggle of the
/// same id is off. Both kinds also show as disabled while the enable switch is off.
/// </summary>
[BepInPlugin("branomex.TeleportBoats", "TeleportBoats", "1.3.0")]
public sealed class TeleportBoatsPlugin : SiblingModule
{
    protected override string ModuleOffReason => "The boat module is off. Saved preferences are retained.";

    protected override void BindSettings()
    {
        EnableSwitch("cfg:General/Enable Mod", "Enable Mod", "Master switch for TeleportBoats boat transport. [Server synchronized]");
        Toggle("Server", "cfg:General/Force Server Config", "General", "Force Server Config", "When On, the server's synchronized TeleportBoats settings are enforced for connected clients. [Server synchronized]", true);
        Toggle("Server", "Boats.Enabled", "Boats", "Allow Boat Transport", "The server-wide setting for boat transport. Player preferences can only restrict it.", true);
        Toggle("Server", "Boats.Portals.Enabled", "Boats", "Allow Boat Transport Through Portals", "Allows boats to travel through portals, subject to world rules.", true);
        Number("Server", "Boats.Search.Distance", "Boats", "Boat Search Distance", "Maximum distance from you to find a boat, from 1 to 500 m.", 40f, 1f, 500f);

        Toggle("Player", "Boats.Enabled", "Boats", "Boat Transport", "Your preference can turn boat transport off, but cannot override the server's rules.", true)
            .RestrictedBy("Boats.Enabled", "Boat transport is off. Saved preferences are retained.");
        Toggle("Player", "Boats.Portals.Enabled", "Boats", "Boat Transport Through Portals", "Your preference for taking boats through portals, subject to server rules.", true)
            .RestrictedBy("Boats.Portals.Enabled", "Portal boat transport is off. Saved preferences are retained.");
        Hotkey("Player", "cfg:Controls/Teleport Boat Hotkey", "Controls", "Teleport Boat Hotkey", "Hotkey to teleport the nearest unoccupied boat when hovering over a portal or dungeon entrance with water at the destination. [Local only]", new KeyboardShortcut(KeyCode.B, KeyCode.LeftShift));
        Toggle("Player", "cfg:General/Enable Boat Teleport Diagnostics", "Diagnostics", "Enable Boat Teleport Diagnostics", "Writes transition capture, water, and landing details to this machine's bepinex log.", false);
        Toggle("Player", "cfg:General/Log Boat Teleport Destination", "Diagnostics", "Log Boat Teleport Destination", "Writes one concise line with the boat prefab and landing coordinates when the destination is observed after teleport. [Local only]", false);
    }
}
