// Stand-in for the sibling module TeleportCarts (branomex.TeleportCarts): its settings and panel answers only; not the real module.
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace SiblingModules;

/// <summary>
/// Binds TeleportCarts' settings through SiblingModule, Server ones first. A blank portal tag is
/// refused on apply, the creature list is kept in the .cfg as YAML, and each Player toggle follows
/// the Server toggle of its id through RestrictedBy.
/// </summary>
[BepInPlugin("branomex.TeleportCarts", "TeleportCarts", "1.6.0")]
public sealed class TeleportCartsPlugin : SiblingModule
{
    protected override string ModuleOffReason => "The cart module is off. Saved preferences are retained.";

    protected override void BindSettings()
    {
        EnableSwitch("cfg:General/Enable Mod", "Enable Mod", "Master switch for TeleportCarts cart transport. [Server synchronized]");
        Toggle("Server", "cfg:General/Force Server Config", "General", "Force Server Config", "When On (default), the server's synchronized TeleportCarts settings are enforced for connected clients. [Server synchronized]", true);
        Toggle("Server", "Carts.Enabled", "Carts", "Allow Cart Transport", "The server-wide setting for cart transport. Player preferences can only restrict it.", true);
        Toggle("Server", "Carts.Portals.Enabled", "Carts", "Allow Cart Transport Through Portals", "Allows carts to travel through portals, subject to world rules.", true);
        Text("Server", "Carts.Portals.Tag", "Carts", "Cart Portal Tag", "Only portals with this tag take carts. Enter * for any portal.", "*");
        Number("Server", "Carts.Search.Distance", "Carts", "Cart Search Distance", "Maximum distance from you to find a cart, from 1 to 100 m.", 10f, 1f, 100f);
        Creatures("Server", "Carts.PulledByCreatures.Allow", "Carts", "Creatures Pulling Carts", "Creatures that may pull a cart through a portal.", "Lox");

        Toggle("Player", "Carts.Enabled", "Carts", "Cart Transport", "Your preference can turn cart transport off, but cannot override the server's rules.", true)
            .RestrictedBy("Carts.Enabled", "Cart transport is off. Saved preferences are retained.");
        Toggle("Player", "Carts.Portals.Enabled", "Carts", "Cart Transport Through Portals", "Your preference for taking carts through portals, subject to server rules.", true)
            .RestrictedBy("Carts.Portals.Enabled", "Portal cart transport is off. Saved preferences are retained.");
        Hotkey("Player", "cfg:Controls/Teleport Nearest Cart Hotkey", "Controls", "Teleport Nearest Cart Hotkey", "Hotkey to teleport the nearest unattached cart when hovering over a portal or dungeon entrance. [Local only]", new KeyboardShortcut(KeyCode.G, KeyCode.LeftShift));
        Toggle("Player", "cfg:General/Enable Cart Teleport Diagnostics", "Diagnostics", "Enable Cart Teleport Diagnostics", "Writes transition capture, landing position, and reattach details to this machine's log.", false);
    }
}
