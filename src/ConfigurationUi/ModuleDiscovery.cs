/*
 * Finds the companion teleport plugins loaded by BepInEx and wraps each in an endpoint the
 * configuration UI can talk to through a string-in, string-out method found by reflection. Every
 * listed module gets an endpoint, installed or not, and its Unavailable text tells why it cannot
 * be configured. The warning methods look up specific other plugin GUIDs that overlap with these
 * modules. HasKnownConflict maps a module name to the matching check, and FormatWarning renders
 * one warning as a translated line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Branomex.Shared.ConfigurationUi;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed class ModuleEndpoint
    {
        /// <summary>
        /// Exchange stays null unless a matching handler method was found, in which case
        /// Unavailable is empty.
        /// </summary>
        public Func<string, string> Exchange;
        public ConfigEntry<bool> EnabledEntry;

        /// <summary>
        /// Null when the plugin is absent or exposes no boolean enable entry, which differs from an
        /// entry set to false.
        /// </summary>
        public bool? IsEnabled => EnabledEntry?.Value;

        public string Guid = "";
        public string Name = "";
        public string Version = "";
        public string Unavailable = "Not installed";
    }

    internal static class ModuleDiscovery
    {
        public static Dictionary<string, ModuleEndpoint> Discover()
        {
            Dictionary<string, ModuleEndpoint> endpoints = new Dictionary<string, ModuleEndpoint>();
            (string Name, string Guid)[] modules =
            {
                ("Creatures", "branomex.TeleportCreatures"),
                ("Carts", "branomex.TeleportCarts"),
                ("Boats", "branomex.TeleportBoats"),
                ("QuickTeleport", "norvedex.QuickTeleport"),
                ("Items", "branomex.TeleportItems")
            };

            foreach (var module in modules)
            {
                ModuleEndpoint endpoint = new ModuleEndpoint { Name = module.Name, Guid = module.Guid };
                // The endpoint is stored before the install check, so a missing plugin still
                // appears with the "Not installed" text and an empty version.
                endpoints[endpoint.Name] = endpoint;

                if (!Chainloader.PluginInfos.TryGetValue(endpoint.Guid, out PluginInfo info))
                {
                    continue;
                }

                endpoint.Version = info.Metadata.Version.ToString();
                endpoint.Unavailable = "Installed; configuration adapter unavailable";
                // QuickTeleport keeps its switch under a different key in the General section than
                // the other modules.
                string enableKey = endpoint.Name == "QuickTeleport" ? "Enable Quick Teleport" : "Enable Mod";
                try
                {
                    if (info.Instance.Config.TryGetEntry(new ConfigDefinition("General", enableKey), out ConfigEntry<bool> enabled))
                    {
                        endpoint.EnabledEntry = enabled;
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading the config leaves the module without an enable
                    // switch instead of aborting discovery of the remaining modules.
                    endpoint.EnabledEntry = null;
                }

                // Items never gets an exchange, so when installed it always reports the adapter as
                // unavailable.
                if (endpoint.Name != "Items")
                {
                    // The handler must be a public instance method named HandleUiConfigRequestV1
                    // taking one string and returning string; any other shape leaves the endpoint
                    // unavailable.
                    MethodInfo method = info.Instance.GetType().GetMethod("HandleUiConfigRequestV1", BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(string) }, null);
                    if (method != null && method.ReturnType == typeof(string))
                    {
                        // The call goes through MethodInfo.Invoke, so an exception thrown inside
                        // the plugin reaches the caller wrapped in a TargetInvocationException.
                        endpoint.Exchange = request => (string)method.Invoke(info.Instance, new object[] { request });
                        endpoint.Unavailable = "";
                    }
                }
            }

            return endpoints;
        }

        public static List<CompatibilityWarning> QuickTeleportWarnings()
        {
            List<CompatibilityWarning> warnings = new List<CompatibilityWarning>();
            // Only GUIDs that are actually loaded produce a warning, and the list is rebuilt on
            // each call.
            foreach (string guid in new[] { "GemHunter1.FastTeleport", "muindor.QuickTeleport" })
            {
                if (Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo info))
                {
                    warnings.Add(new CompatibilityWarning
                    {
                        ModName = info.Metadata.Name,
                        DetectedVersion = info.Metadata.Version.ToString(),
                        Reason = "Competes with QuickTeleport timing and loading.",
                        SuggestedAction = "Remove the overlapping mod or disable its overlapping features, then restart."
                    });
                }
            }
            return warnings;
        }

        public static List<CompatibilityWarning> LegacyTransportWarnings()
        {
            List<CompatibilityWarning> warnings = new List<CompatibilityWarning>();
            foreach (string guid in new[] { "com.kpro.TeleportEverything", "zenox.teleporteverything" })
            {
                if (Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo info))
                {
                    warnings.Add(new CompatibilityWarning
                    {
                        ModName = info.Metadata.Name,
                        DetectedVersion = info.Metadata.Version.ToString(),
                        Reason = "Overlapping transport rules.",
                        SuggestedAction = "Remove it or disable overlapping features, then restart."
                    });
                }
            }
            return warnings;
        }

        public static bool HasKnownConflict(string moduleName)
        {
            switch (moduleName)
            {
                case "QuickTeleport":
                    return QuickTeleportWarnings().Count > 0;
                case "Creatures":
                case "Carts":
                case "Boats":
                    // Creatures, Carts and Boats share the legacy transport check; Items and any
                    // unknown name report no conflict.
                    return LegacyTransportWarnings().Count > 0;
                default:
                    return false;
            }
        }

        public static string FormatWarning(CompatibilityWarning warning)
        {
            // A warning carries only a name and version, so GUIDs are recovered by matching loaded
            // plugins on name, ignoring case, and on exact version text, sorted ordinally so the
            // order does not change between calls.
            string[] guids = Chainloader.PluginInfos
                .Where(pair => string.Equals(pair.Value.Metadata.Name, warning.ModName, StringComparison.OrdinalIgnoreCase)
                               && pair.Value.Metadata.Version.ToString() == warning.DetectedVersion)
                .Select(pair => pair.Key)
                .OrderBy(guid => guid, StringComparer.Ordinal)
                .ToArray();
            string name = warning.ModName + (guids.Length == 0 ? "" : " (" + string.Join(", ", guids) + ")");
            // Trailing colons are trimmed from Severity before translation because ": " is
            // appended here, so "Warning:" and "Warning" both render as "Warning: ".
            return UiText.Get(warning.Severity.TrimEnd(':')) + ": " + name + " " + warning.DetectedVersion + " — " + UiText.Get(warning.Reason) + " " + UiText.Get(warning.SuggestedAction);
        }
    }
}
