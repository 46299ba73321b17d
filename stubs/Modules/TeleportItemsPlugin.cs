// Stand-in for the sibling module TeleportItems (branomex.TeleportItems): only its enable switch, as it has no panel settings yet; not the real module.
using BepInEx;
using BepInEx.Configuration;

namespace SiblingModules;

[BepInPlugin("branomex.TeleportItems", "TeleportItems", "0.3.0")]
public sealed class TeleportItemsPlugin : BaseUnityPlugin
{
    private void Awake()
    {
        Config.Bind("General", "Enable Mod", true, "Master switch for TeleportItems item transport.");
    }
}
