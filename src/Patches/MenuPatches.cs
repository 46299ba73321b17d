/*
 * Returning false skips Menu.Show, which happens only when the mod is enabled and
 * ConfigurationPanel.BlocksPauseMenu is true.
 */
using HarmonyLib;
using TeleportEverything.ConfigurationUi;

namespace TeleportEverything.Patches
{
    [HarmonyPatch(typeof(Menu), "Show")]
    internal static class MenuPatches
    {
        [HarmonyPrefix]
        private static bool Prefix()
        {
            return !TeleportEverythingPlugin.IsEnabled || !ConfigurationPanel.BlocksPauseMenu;
        }
    }
}
