/*
 * Reads a settings map keyed by "Section/Name" paths and returns up to two key-and-message
 * warnings about risky quick-teleport choices. The first warning covers the arrival safety mode
 * and the second covers a zero portal load delay. A missing key adds nothing.
 */
using System.Collections.Generic;
using System.Globalization;

namespace TeleportEverything.ConfigurationUi;
internal static class QuickTeleportRiskWarnings
{
    internal const string TerrainOnly = "Buildings and other objects may appear after arrival.";
    internal const string Immediate = "The destination may not be loaded when you arrive. You could fall through unloaded terrain.";
    internal const string ZeroPortalDelay = "No extra wait after loading. Buildings and objects may still appear late. Set this to 0.5 seconds if that happens.";

    internal static IReadOnlyList<(string Key, string Message)> Select(
        IReadOnlyDictionary<string, string> cfg
    )
    {
        List<(string Key, string Message)> warnings = new(2);
        // The match is exact and case-sensitive, and the two modes exclude each other, so at most
        // one arrival warning is added.
        if (
            cfg.TryGetValue("Safety/Arrival Safety", out string? arrival)
            && arrival == "TerrainOnly"
        )
            warnings.Add(("TerrainOnly", TerrainOnly));
        else if (
            cfg.TryGetValue("Safety/Arrival Safety", out arrival)
            && arrival == "Immediate"
        )
            warnings.Add(("Immediate", Immediate));
        // The delay is parsed with the invariant culture, so "0" or "0.0" warns, but "0,0" fails
        // to parse and gives no warning. NaN and infinity are ruled out before the comparison with
        // zero.
        if (
            cfg.TryGetValue("Portals/Portal Load Safety Delay", out string? delay)
            && double.TryParse(
                delay,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out double seconds
            )
            && !double.IsNaN(seconds)
            && !double.IsInfinity(seconds)
            && seconds == 0
        )
            warnings.Add(("Portal Load Safety Delay", ZeroPortalDelay));
        return warnings;
    }
}
