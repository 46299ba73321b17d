/*
 * Client-side Harmony patches that change portal and dungeon-entrance behaviour from config
 * values. PortalActivationPatches overrides each TeleportWorld's m_activationRange on Awake and
 * before every UpdatePortal. It keeps the pre-override range per instance so RestoreAll can put it
 * back. PortalHoverPatches and TeleportPatches add a configured bonus to the float returned by
 * GetHoverOffset. PortalSoundPatches records each portal effect's base volume at EffectFade.Awake
 * and rescales its AudioSource volume after every Update. Each patch catches its own exceptions
 * and passes them to TeleportEverythingPlugin.LogPortalFailure, which unpatches that one feature's
 * Harmony instance.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TeleportEverything.Patches
{
    [HarmonyPatch]
    internal static class PortalActivationPatches
    {
        /// <summary>
        /// Per-portal record of the range before the first override and the range this class last
        /// wrote; RestoreAll compares the second with the live value to see whether anything else
        /// has changed it since.
        /// </summary>
        private sealed class ChangedPortal
        {
            internal readonly float OriginalRange;
            internal float AppliedRange;

            internal ChangedPortal(float originalRange, float appliedRange)
            {
                OriginalRange = originalRange;
                AppliedRange = appliedRange;
            }
        }

        /// <summary>
        /// Keyed on the portal without keeping it alive; the ChangedPortals list is what RestoreAll
        /// walks to reach these entries.
        /// </summary>
        private static readonly ConditionalWeakTable<TeleportWorld, ChangedPortal> OriginalRanges =
            new ConditionalWeakTable<TeleportWorld, ChangedPortal>();

        /// <summary>
        /// Weak references to every portal that received an entry in OriginalRanges; dead ones are
        /// pruned whenever a new portal is recorded.
        /// </summary>
        private static readonly List<WeakReference<TeleportWorld>> ChangedPortals =
            new List<WeakReference<TeleportWorld>>();

        /// <summary>
        /// Puts the original range back on each changed portal that is still alive, but only if its
        /// current range still approximately equals AppliedRange; a value written by someone else
        /// is left in place. Entries are removed in every case and the list is cleared, so a later
        /// Apply records the portal's then-current range as the new original.
        /// </summary>
        internal static void RestoreAll()
        {
            foreach (WeakReference<TeleportWorld> reference in ChangedPortals)
            {
                // Skips portals whose reference was collected or that compare equal to null.
                if (!reference.TryGetTarget(out TeleportWorld portal) || portal == null) continue;
                if (OriginalRanges.TryGetValue(portal, out ChangedPortal state) &&
                    Mathf.Approximately(portal.m_activationRange, state.AppliedRange))
                    portal.m_activationRange = state.OriginalRange;
                OriginalRanges.Remove(portal);
            }

            ChangedPortals.Clear();
        }

        /// <summary>
        /// Applies the override as soon as a portal is created.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(TeleportWorld), "Awake")]
        private static void AwakePostfix(TeleportWorld __instance) => Apply(__instance);

        /// <summary>
        /// Runs before every UpdatePortal and last among prefixes, so a config change made since
        /// the last frame is written before the original method runs.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(TeleportWorld), "UpdatePortal")]
        private static void UpdatePortalPrefix(TeleportWorld __instance) => Apply(__instance);

        /// <summary>
        /// Writes the configured radius into the portal's activation range, but only when the mod
        /// is enabled, on a non-dedicated instance, with a local player present.
        /// </summary>
        private static void Apply(TeleportWorld portal)
        {
            try
            {
                if (!TeleportEverythingPlugin.IsEnabled) return;
                if (ZNet.instance == null || ZNet.instance.IsDedicated() || Player.m_localPlayer == null) return;
                float configured = TeleportEverythingPlugin.PortalTargetDetectionRadius.Value;
                // Already at the configured value: nothing is recorded or written, so a portal
                // whose natural range equals the setting never gets an entry.
                if (Mathf.Approximately(portal.m_activationRange, configured)) return;
                // The first override records the range before the change; later ones only update
                // AppliedRange, so OriginalRange stays the pre-override value. Example: original
                // 3, configured 5 gives (3, 5); the setting moves to 8, giving (3, 8); RestoreAll
                // finds 8 and writes 3 back.
                if (!OriginalRanges.TryGetValue(portal, out ChangedPortal state))
                {
                    // Prunes dead references before adding, so the list does not keep growing with
                    // destroyed portals.
                    ChangedPortals.RemoveAll(reference => !reference.TryGetTarget(out TeleportWorld existing) || existing == null);
                    state = new ChangedPortal(portal.m_activationRange, configured);
                    OriginalRanges.Add(portal, state);
                    ChangedPortals.Add(new WeakReference<TeleportWorld>(portal));
                }
                else
                {
                    state.AppliedRange = configured;
                }
                portal.m_activationRange = configured;
            }
            catch (Exception error)
            {
                // Any exception goes to the plugin, which unpatches this feature once and logs the
                // error.
                TeleportEverythingPlugin.LogPortalFailure("activation range", error);
            }
        }
    }

    /// <summary>
    /// Adds the portal interaction bonus (0 to 2 by its config range) to whatever
    /// TeleportWorld.GetHoverOffset returned, e.g. 1.5 + 0.5 = 2.0, on clients with a local player
    /// only.
    /// </summary>
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetHoverOffset))]
    internal static class PortalHoverPatches
    {
        [HarmonyPostfix]
        private static void GetHoverOffsetPostfix(ref float __result)
        {
            try
            {
                if (!TeleportEverythingPlugin.IsEnabled || ZNet.instance == null || ZNet.instance.IsDedicated() || Player.m_localPlayer == null) return;
                __result += TeleportEverythingPlugin.PortalInteractionDistanceBonus.Value;
            }
            catch (Exception error)
            {
                TeleportEverythingPlugin.LogPortalFailure("portal interaction reach", error);
            }
        }
    }

    /// <summary>
    /// Same adjustment for Teleport.GetHoverOffset, using the separate dungeon bonus setting.
    /// </summary>
    [HarmonyPatch(typeof(Teleport), nameof(Teleport.GetHoverOffset))]
    internal static class TeleportPatches
    {
        [HarmonyPostfix]
        private static void GetHoverOffsetPostfix(ref float __result)
        {
            try
            {
                if (!TeleportEverythingPlugin.IsEnabled || ZNet.instance == null || ZNet.instance.IsDedicated() || Player.m_localPlayer == null) return;
                __result += TeleportEverythingPlugin.DungeonInteractionDistanceBonus.Value;
            }
            catch (Exception error)
            {
                TeleportEverythingPlugin.LogPortalFailure("dungeon interaction reach", error);
            }
        }
    }

    /// <summary>
    /// Scales portal effect audio by the Sound Volume setting, relative to the base volume captured
    /// when each effect woke.
    /// </summary>
    [HarmonyPatch]
    internal static class PortalSoundPatches
    {
        private sealed class OriginalVolume
        {
            internal OriginalVolume(float value) { Value = value; }
            internal float Value { get; }
        }

        /// <summary>
        /// Holds m_baseVolume as read in Awake, per effect, so repeated volume writes in Update
        /// never compound on themselves.
        /// </summary>
        private static readonly ConditionalWeakTable<EffectFade, OriginalVolume> OriginalVolumes =
            new ConditionalWeakTable<EffectFade, OriginalVolume>();

        [HarmonyPostfix]
        [HarmonyPatch(typeof(EffectFade), "Awake")]
        private static void AwakePostfix(EffectFade __instance, float ___m_baseVolume)
        {
            try
            {
                if (!IsPortalEffect(__instance)) return;
                // Remove comes before Add because ConditionalWeakTable.Add throws on an existing
                // key; this replaces any earlier record for the same effect.
                OriginalVolumes.Remove(__instance);
                OriginalVolumes.Add(__instance, new OriginalVolume(___m_baseVolume));
            }
            catch (Exception error)
            {
                TeleportEverythingPlugin.LogPortalFailure("portal sound volume", error);
            }
        }

        /// <summary>
        /// Postfix with last priority, so this volume write comes after the original Update and
        /// after other postfixes.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(EffectFade), "Update")]
        private static void UpdatePostfix(EffectFade __instance, AudioSource ___m_audioSource, ref float ___m_intensity)
        {
            try
            {
                if (!TeleportEverythingPlugin.IsEnabled || ZNet.instance == null || ZNet.instance.IsDedicated() || Player.m_localPlayer == null) return;
                if (!IsPortalEffect(__instance)) return;
                if (___m_audioSource == null) return;
                // An effect with no captured base volume is reported as a failure, which unpatches
                // the whole sound feature.
                if (!OriginalVolumes.TryGetValue(__instance, out OriginalVolume original))
                {
                    TeleportEverythingPlugin.LogPortalFailure("portal sound volume", new InvalidOperationException("The original portal sound volume was not captured during EffectFade.Awake."));
                    return;
                }

                float percent = Mathf.Clamp01(TeleportEverythingPlugin.PortalSoundVolume.Value);
                // Volume = base × setting × intensity, with setting and intensity each clamped to
                // 0..1. Example: base 0.8, setting 0.5, intensity 0.6 gives 0.24; intensity 1.4 is
                // treated as 1, giving 0.4.
                float desired = original.Value * percent * Mathf.Clamp01(___m_intensity);
                // Assigns only when the value differs, so a volume that already matches is not
                // written again each frame.
                if (!Mathf.Approximately(___m_audioSource.volume, desired)) ___m_audioSource.volume = desired;
            }
            catch (Exception error)
            {
                TeleportEverythingPlugin.LogPortalFailure("portal sound volume", error);
            }
        }

        /// <summary>
        /// Matches portal effects by game-object name prefix, case-sensitive and ordinal; an effect
        /// under any other name is ignored.
        /// </summary>
        private static bool IsPortalEffect(EffectFade effect)
            => effect != null && effect.name.StartsWith("_target_found_red", StringComparison.Ordinal);
    }
}
