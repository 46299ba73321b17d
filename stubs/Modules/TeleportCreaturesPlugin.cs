// Stand-in for the sibling module TeleportCreatures (branomex.TeleportCreatures): its settings and panel answers only; not the real module.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace SiblingModules;

/// <summary>
/// Binds TeleportCreatures' settings through SiblingModule, Server entries first, and adds panel
/// warnings. Player fields chained with RestrictedBy show as disabled while the named Server toggle
/// is off. When the Player search distance is above the Server one, the panel is given the Server
/// value as the effective value. Portal rules are kept as YAML lists and checked on apply for a
/// name, a priority from 1 to 100 or none, and a tag or type. In either scope the Basements notice
/// appears while no plugin with that GUID is loaded. The Player scope adds a policy note and a
/// pipe-separated line of the current Server enemy values.
/// </summary>
[BepInPlugin("branomex.TeleportCreatures", "TeleportCreatures", "2.4.0")]
public sealed class TeleportCreaturesPlugin : SiblingModule
{
    protected override string ModuleOffReason => "The creature module is off. Saved preferences are retained.";

    protected override void BindSettings()
    {
        EnableSwitch("cfg:General/Enable Mod", "Enable Mod", "Master switch for TeleportCreatures portal transport. [Server synchronized]");
        Toggle("Server", "cfg:General/Force Server Config", "General", "Force Server Config", "When On, the server's synchronized TeleportCreatures settings are enforced for connected clients. [Server synchronized]", true);
        Toggle("Server", "Allies.Enabled", "Allies", "Allow Ally Transport", "The server setting that allows or blocks ally transport.", true);
        Toggle("Server", "Allies.Portals.Enabled", "Allies", "Allow Ally Transport Through Portals", "Controls ally transport through portals.", true);
        Rules("Server", "Allies.Portals.Rules", "Allies", "Ally Portal Rules", "Rules for which allies can use matching portals. Lower priority numbers win; ties follow list order. Add at least one portal tag or type. Set priority from 1 to 100, or leave it blank (100).");
        Toggle("Server", "Allies.Basements.Enabled", "Allies", "Allow Ally Transport Through Basements", "Controls transport when entering or leaving a supported basement.", true);
        Number("Server", "Allies.Search.Distance", "Allies", "Maximum Ally Search Distance", "Server limit for how far from you allies can be found, from 1 to 100 m.", 30f, 1f, 100f);
        Creatures("Server", "Allies.Teleport.Allow", "Allies", "Allowed Allies", "Choose matching creature prefabs. Use all or * for all. A creature on the blocked list cannot be transported, even if it matches this list.", "*");
        Creatures("Server", "Allies.Teleport.Deny", "Allies", "Blocked Allies", "Matching creatures are never transported, even if they also match the allowed list.");
        Choice("Server", "Allies.Placement.Water", "Allies", "Water Policy for Allies", "Choose whether landing spots may be in water, must be in water, or avoid water.", "Avoid", "Avoid", "Allow", "Require");
        Toggle("Server", "Enemies.Enabled", "Enemies", "Allow Enemy Transport", "Controls whether the server transports eligible enemies.", true);
        Choice("Server", "Enemies.Mode", "Enemies", "Enemy Portal Behavior", "Take Them With You brings nearby enemies along; Vikings Don't Run blocks portals while enemies are near.", "VikingsDontRun", "VikingsDontRun", "TakeThemWithYou");
        Toggle("Server", "Enemies.Portals.Enabled", "Enemies", "Allow Enemy Transport Through Portals", "Controls enemy transport through portals.", true);
        Rules("Server", "Enemies.Portals.Rules", "Enemies", "Enemy Portal Rules", "Rules for which enemies can follow through matching portals. Lower priority numbers win.");
        Toggle("Server", "Enemies.Dungeons.Enabled", "Enemies", "Allow Enemy Transport Through Dungeons", "Controls transport through dungeon entrances and exits.", false);
        Toggle("Server", "Enemies.Basements.Enabled", "Enemies", "Allow Enemy Transport Through Basements", "Controls transport when entering or leaving a supported basement.", false);

        Toggle("Player", "Allies.Enabled", "Allies", "Transport Allies", "Your preference for taking allies along, subject to server rules.", true)
            .RestrictedBy("Allies.Enabled", "Ally transport is off. Saved preferences are retained.");
        Choice("Player", "Allies.Mode", "Allies", "Ally Transport Mode", "Which tamed creatures travel with you.", "AllTamed", "AllTamed", "OnlyFollow", "OnlyNamed", "AllTamedExceptNamed", "None")
            .RestrictedBy("Allies.Enabled", "Ally transport is off. Saved preferences are retained.");
        Toggle("Player", "Allies.Portals.Enabled", "Allies", "Transport Allies Through Portals", "Your preference for taking allies through portals, subject to server rules.", true)
            .RestrictedBy("Allies.Portals.Enabled", "Portal ally transport is off. Saved preferences are retained.");
        Toggle("Player", "Allies.Basements.Enabled", "Allies", "Transport Allies Through Basements", "Your preference for taking allies through supported basements, subject to server rules.", true)
            .RestrictedBy("Allies.Basements.Enabled", "Basement ally transport is off. Saved preferences are retained.");
        Number("Player", "Allies.Search.Distance", "Allies", "Ally Search Distance", "How far from you to look for allies, up to the server's maximum, from 1 to 100 m.", 20f, 1f, 100f)
            .LimitedBy("Allies.Search.Distance");
        Creatures("Player", "Allies.Teleport.Deny", "Allies", "Blocked Allies", "Matching creatures are never transported, even if they also match the allowed list.");
        Choice("Player", "cfg:General/Portal Message Mode", "Allies Display", "Portal Message Mode", "Shows a local live count of eligible allies while you stand in an active portal. No messages hides it.", "Top left", "No messages", "Top left", "Top center", "Center");
        Choice("Player", "cfg:General/Transport Message Mode", "Enemies Display", "Transport Message Mode", "Local-only layout for the live enemy preview and completion message. Top left places the preview below the allies counter; the completion result uses the Valheim queue.", "Top left", "No messages", "Top left", "Top center", "Center");
        Hotkey("Player", "cfg:Controls/Previous Allies Mode Hotkey", "Controls", "Previous Allies Mode Hotkey", "Hotkey to cycle to the previous allies mode. [Local only]", new KeyboardShortcut(KeyCode.LeftArrow, KeyCode.LeftControl));
        Hotkey("Player", "cfg:Controls/Next Allies Mode Hotkey", "Controls", "Next Allies Mode Hotkey", "Hotkey to cycle to the next allies mode. [Local only]", new KeyboardShortcut(KeyCode.RightArrow, KeyCode.LeftControl));
        Toggle("Player", "cfg:General/Enable Creature Teleport Diagnostics", "Diagnostics", "Enable Creature Teleport Diagnostics", "Writes capture, arrival, and per-animal placement details to this machine's log.", false);
        Toggle("Player", "cfg:General/Log Skipped Animals", "Diagnostics", "Log Skipped Animals", "When diagnostics are enabled, writes an individual reason for each animal not transported.", false);
    }

    /// <summary>
    /// The Basements notice while that mod is missing; on the Player side also the note on player
    /// filters and the server's enemy rule as "TE_ENEMY_SERVER_SETTINGS|Key=Value|…".
    /// </summary>
    protected override IEnumerable<string> Warnings(string scope)
    {
        if (!Chainloader.PluginInfos.ContainsKey("com.samplemaker.Basement"))
            yield return "Basements is not installed. Basement preferences are retained for future use.";
        if (scope != "Player") yield break;
        yield return "Player filters only restrict server policy. Placement and enemy transport remain server-owned; Deny wins.";
        yield return "TE_ENEMY_SERVER_SETTINGS|Mode=" + ServerValue("Enemies.Mode") + "|Enabled=" + ServerValue("Enemies.Enabled")
            + "|Portals=" + ServerValue("Enemies.Portals.Enabled") + "|Dungeons=" + ServerValue("Enemies.Dungeons.Enabled")
            + "|Basements=" + ServerValue("Enemies.Basements.Enabled");
    }
}
