/*
 * Postfix on Character.TakeInput that forces the result to false for the local player while the
 * mod is enabled and the configuration panel is open; other characters keep the game's result.
 */
using HarmonyLib;
using UnityEngine;

namespace TeleportEverything.Patches
{
    [HarmonyPatch(typeof(Character), "TakeInput")]
    internal static class CharacterPatches
    {
        [HarmonyPostfix]
        private static void Postfix(Character __instance, ref bool __result)
        {
            if (TeleportEverythingPlugin.IsEnabled && TeleportEverything.ConfigurationUi.ConfigurationPanel.IsOpen && __instance == Player.m_localPlayer)
            {
                __result = false;
            }
        }
    }
}
