// Stand-in for the sibling module QuickTeleport (norvedex.QuickTeleport): its settings and panel answers only; not the real module.
using BepInEx;

namespace SiblingModules;

/// <summary>
/// Binds QuickTeleport's settings through SiblingModule; every id starts with "cfg:", so each is a
/// plain .cfg entry and none is a YAML field.
/// </summary>
[BepInPlugin("norvedex.QuickTeleport", "QuickTeleport", "1.2.0")]
public sealed class QuickTeleportPlugin : SiblingModule
{
    protected override string ModuleOffReason => "QuickTeleport is off. Saved preferences are retained.";

    protected override void BindSettings()
    {
        EnableSwitch("cfg:General/Enable Quick Teleport", "Enable Quick Teleport", "Master switch for all QuickTeleport behavior.");
        Toggle("Server", "cfg:Portals/Enable Faster Portals", "Portals", "Enable Faster Portals", "Shortens portal loading for everyone on the server.", true);

        Choice("Player", "cfg:Safety/Arrival Safety", "Safety", "Arrival Safety", "Choose what must load before arrival: FullWorld, TerrainOnly, or Immediate.", "FullWorld", "FullWorld", "TerrainOnly", "Immediate");
        Number("Player", "cfg:Portals/Portal Load Safety Delay", "Portals", "Portal Load Safety Delay", "Extra time to wait after the destination has loaded before revealing a portal.", 0.5f, 0f, 5f);
        Number("Player", "cfg:Portals/Portal Fade Time", "Portals", "Portal Fade Time", "Seconds used for the portal fade in and fade out.", 1f, 0f, 3f);
        Toggle("Player", "cfg:General/Enable Teleport Diagnostics", "Diagnostics", "Enable Teleport Diagnostics", "Writes one summary for each completed teleport. Intended for troubleshooting only.", false);
    }
}
