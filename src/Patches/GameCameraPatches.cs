/*
 * While the mod is enabled and the panel is open, this prefix calls ConfigurationPanel.Capture and
 * returns false, so the body of GameCamera.UpdateMouseCapture is skipped.
 */
using HarmonyLib;
using TeleportEverything.ConfigurationUi;

namespace TeleportEverything.Patches
{
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class GameCameraPatches
    {
        [HarmonyPrefix]
        private static bool Prefix()
        {
            if (!TeleportEverythingPlugin.IsEnabled || !ConfigurationPanel.IsOpen) return true;
            ConfigurationPanel.Capture();
            return false;
        }
    }
}
