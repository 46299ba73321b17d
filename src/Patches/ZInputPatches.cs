/*
 * Input-blocking patches that act only while the mod is enabled. With the configuration panel
 * open, scroll-wheel reads return 0 and the local player's PlayerController.TakeInput returns
 * false. While the panel captures a shortcut, every string-named GetButtonDown returns false, so
 * the pressed key is not also seen as a game button.
 */
using HarmonyLib;
using TeleportEverything.ConfigurationUi;

namespace TeleportEverything.Patches
{
    [HarmonyPatch(typeof(ZInput), "GetMouseScrollWheel")]
    internal static class ZInputPatches
    {
        [HarmonyPrefix]
        private static bool Prefix(ref float __result)
        {
            // A prefix returning false skips the original method, so callers get the forced
            // __result.
            if (!TeleportEverythingPlugin.IsEnabled || !ConfigurationPanel.IsOpen) return true;
            __result = 0f;
            return false;
        }
    }

    [HarmonyPatch(typeof(ZInput), "GetButtonDown", typeof(string))]
    internal static class ZInputButtonDownPatches
    {
        [HarmonyPrefix]
        private static bool Prefix(ref bool __result)
        {
            if (!TeleportEverythingPlugin.IsEnabled || !ConfigurationPanel.IsCapturingShortcut) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(PlayerController), "TakeInput", typeof(bool))]
    internal static class PlayerControllerPatches
    {
        [HarmonyPostfix]
        private static void Postfix(PlayerController __instance, ref bool __result)
        {
            if (TeleportEverythingPlugin.IsEnabled && TeleportEverything.ConfigurationUi.ConfigurationPanel.IsOpen && Player.m_localPlayer != null && __instance.gameObject == Player.m_localPlayer.gameObject)
                __result = false;
        }
    }
}
