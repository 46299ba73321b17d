/*
 * Compares configuration drafts, decides how a freshly read owner snapshot relates to a draft
 * being edited, and finds sibling plugins through the BepInEx chainloader. DraftEquality treats
 * two candidates as equal when their Cfg maps match key by key with loose scalar comparison and
 * their YAML reduces to the same canonical text. DraftRefreshState.Apply sorts each read into
 * ReadFailed, Adopt, Preserve or ExternalChange. BlocksSave names the outcomes that stop a save,
 * and AcceptOwner rebases a result onto the owner snapshot. ModuleDiscovery builds endpoints for a
 * fixed module list with a reflection-based exchange delegate and reports overlapping plugins as
 * warnings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Branomex.Shared.ConfigurationUi;
using YamlDotNet.RepresentationModel;

namespace TeleportEverything.ConfigurationUi
{
    internal static class DraftEquality
    {
        /// <summary>
        /// With equal counts, finding every left key in right proves both maps hold the same key
        /// set, so one pass over left is enough; YAML is compared only after all Cfg values match.
        /// </summary>
        public static bool Equivalent(ModuleConfigurationCandidate left, ModuleConfigurationCandidate right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (left.Cfg.Count != right.Cfg.Count) return false;
            foreach (var pair in left.Cfg)
                if (!right.Cfg.TryGetValue(pair.Key, out var other) || !ScalarEquals(pair.Value, other)) return false;
            return YamlEquals(left.Yaml, right.Yaml);
        }
        private static bool YamlEquals(string left, string right)
        {
            // Identical text short-circuits; otherwise both sides are parsed into canonical form,
            // and any parse exception makes them unequal.
            if (string.Equals(left, right, StringComparison.Ordinal)) return true;
            try { return String.Equals(Canonical(left), Canonical(right), StringComparison.Ordinal); } catch { return false; }
        }
        private static string Canonical(string yaml)
        {
            // Only the first YAML document counts; a stream with no documents yields an empty
            // string, so two such texts compare equal.
            var stream = new YamlStream(); stream.Load(new StringReader(yaml));
            var text = new StringBuilder(); if (stream.Documents.Count > 0) Append(text, stream.Documents[0].RootNode);
            return text.ToString();
        }
        private static void Append(StringBuilder text, YamlNode node)
        {
            if (node is YamlMappingNode mapping)
            {
                text.Append('{');
                // Entries keep document order and each gets a trailing comma, so mapping key order
                // matters: {a: 1, b: 2} and {b: 2, a: 1} canonicalize differently.
                foreach (var child in mapping.Children) { Append(text, child.Key); text.Append(':'); Append(text, child.Value); text.Append(','); }
                text.Append('}'); return;
            }
            if (node is YamlSequenceNode sequence) { text.Append('['); foreach (var child in sequence.Children) { Append(text, child); text.Append(','); } text.Append(']'); return; }
            // Nodes that are not mappings, sequences or scalars, such as aliases, add nothing to
            // the canonical text.
            if (!(node is YamlScalarNode scalar)) return;
            var value = scalar.Value ?? "";
            // Plain numbers print in round-trip form, so "1.50" and "1.5" both become "1.5". Other
            // scalars are quoted with backslashes and quotes escaped, so a value cannot imitate
            // the structural characters.
            text.Append('"').Append(TryPlainNumber(value, out var number)
                ? number.ToString("R", CultureInfo.InvariantCulture)
                : value.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
        }
        /// <summary>
        /// Accepts only text made of digits, '.', '-' and '+', then lets double.TryParse decide.
        /// The text "1e5" is rejected because of the 'e', and an empty string fails the parse.
        /// </summary>
        private static bool TryPlainNumber(string text, out double number)
        {
            number = 0;
            // The digit count starts at the first nonzero digit. For "007.50", the leading zeros
            // are skipped and 7, 5 and 0 count, giving 3. Zeros after a nonzero digit still count.
            int digits = 0; bool leadingZero = true;
            foreach (char value in text)
            {
                if (value >= '0' && value <= '9')
                {
                    if (value != '0') leadingZero = false;
                    if (!leadingZero) digits++;
                    continue;
                }
                if (value != '.' && value != '-' && value != '+') return false;
            }
            // Capping significant digits at 15 keeps values within double's exact decimal
            // precision, so two different long numbers do not collapse into one value. Character
            // mixes that pass the filter, such as "1-2", still fail the parse.
            return digits <= 15
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
        private static bool ScalarEquals(string left, string right)
        {
            if (string.Equals(left, right, StringComparison.Ordinal)) return true;
            // bool.TryParse ignores case, so "true" and "True" are equal; a boolean and a number
            // never match here.
            if (bool.TryParse(left, out var boolLeft) && bool.TryParse(right, out var boolRight)) return boolLeft == boolRight;
            return TryPlainNumber(left, out var numberLeft) && TryPlainNumber(right, out var numberRight)
                && numberLeft == numberRight;
        }
    }

    /// <summary>
    /// Immutable outcome of one owner read. Baseline and Candidate are the draft's reference and
    /// edited states, and Owner and OwnerRevision are what the read returned.
    /// </summary>
    internal sealed class DraftOwnerReadResult<T> where T : class
    {
        public DraftOwnerReadDecision Decision { get; }
        public T Baseline { get; }
        public T Candidate { get; }
        public string Revision { get; }
        public T Owner { get; }
        public string OwnerRevision { get; }
        public DraftOwnerReadResult(DraftOwnerReadDecision decision,
            T baseline, T candidate, string revision, T owner, string ownerRevision)
        {
            Decision = decision; Baseline = baseline; Candidate = candidate; Revision = revision;
            Owner = owner; OwnerRevision = ownerRevision;
        }
        /// <summary>
        /// Makes the owner snapshot the new baseline and marks the result Preserve so BlocksSave no
        /// longer blocks, keeping the caller's current edits. It throws after a failed read,
        /// because that result carries a null Owner.
        /// </summary>
        public DraftOwnerReadResult<T> AcceptOwner(T currentCandidate)
        {
            if (Owner == null) throw new InvalidOperationException("No owner snapshot is available.");
            return new DraftOwnerReadResult<T>(DraftOwnerReadDecision.Preserve,
                Owner, currentCandidate, OwnerRevision, Owner, OwnerRevision);
        }
    }

    internal static class DraftRefreshState
    {
        public static DraftOwnerReadResult<T> Apply<T>(bool loaded, bool dirty, bool succeeded,
            T baseline, T candidate, string revision, T owner, string ownerRevision,
            Func<T, T, bool> equals) where T : class
        {
            // A failed or empty read leaves the draft untouched and clears the owner side, with
            // the owner revision set to "".
            if (!succeeded || owner == null)
                return new DraftOwnerReadResult<T>(DraftOwnerReadDecision.ReadFailed,
                    baseline, candidate, revision, null, "");
            // With nothing loaded or no unsaved edits, the owner snapshot replaces both baseline
            // and candidate.
            if (!loaded || !dirty)
                return new DraftOwnerReadResult<T>(DraftOwnerReadDecision.Adopt, owner, owner,
                    ownerRevision, owner, ownerRevision);
            // With unsaved edits, the candidate is always kept. Content that differs from the
            // baseline, or any revision mismatch (even "5" against "6" with identical content),
            // counts as ExternalChange.
            return new DraftOwnerReadResult<T>(!equals(baseline, owner)
                    || !string.Equals(revision, ownerRevision, StringComparison.Ordinal)
                ? DraftOwnerReadDecision.ExternalChange : DraftOwnerReadDecision.Preserve,
                baseline, candidate, revision, owner, ownerRevision);
        }
        public static bool BlocksSave(DraftOwnerReadDecision decision)
        {
            return decision == DraftOwnerReadDecision.ExternalChange
                || decision == DraftOwnerReadDecision.ReadFailed;
        }
    }

    /// <summary>
    /// An empty Unavailable means Exchange is wired. IsEnabled is null when no toggle entry was
    /// found.
    /// </summary>
    internal sealed class ModuleEndpoint
    {
        public string Guid = "";
        public string Name = "";
        public string Version = "";
        public string Unavailable = "Not installed";
        public Func<string, string> Exchange;
        public BepInEx.Configuration.ConfigEntry<bool> EnabledEntry;
        public bool? IsEnabled => EnabledEntry?.Value;
    }

    internal static class ModuleDiscovery
    {
        public static Dictionary<string, ModuleEndpoint> Discover()
        {
            var result = new Dictionary<string, ModuleEndpoint>();
            foreach (var candidate in new[] {
                ("Creatures", "branomex.TeleportCreatures"),
                ("Carts", "branomex.TeleportCarts"),
                ("Boats", "branomex.TeleportBoats"),
                ("QuickTeleport", "norvedex.QuickTeleport"),
                ("Items", "branomex.TeleportItems") })
            {
                var endpoint = new ModuleEndpoint { Name = candidate.Item1, Guid = candidate.Item2 };
                // Every listed module is added before the install check, so uninstalled modules
                // still appear with the default "Not installed" text.
                result[endpoint.Name] = endpoint;
                if (!BepInEx.Bootstrap.Chainloader.PluginInfos
                    .TryGetValue(endpoint.Guid, out var info)) continue;
                endpoint.Version = info.Metadata.Version.ToString();
                endpoint.Unavailable = "Installed; configuration adapter unavailable";
                // QuickTeleport uses a different toggle key from the other modules in the General
                // section.
                var label = endpoint.Name == "QuickTeleport" ? "Enable Quick Teleport" : "Enable Mod";
                if (info.Instance.Config.TryGetEntry(
                    new BepInEx.Configuration.ConfigDefinition("General", label),
                    out BepInEx.Configuration.ConfigEntry<bool> toggle))
                    endpoint.EnabledEntry = toggle;
                // Items never gets an exchange delegate, so it keeps the "adapter unavailable"
                // text even when installed.
                if (endpoint.Name == "Items") continue;
                var method = info.Instance.GetType().GetMethod("HandleUiConfigRequestV1",
                    System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.Instance, null,
                    new[] { typeof(string) }, null);
                if (method == null || method.ReturnType != typeof(string)) continue;
                // The delegate captures the plugin instance and invokes the method by reflection
                // on each request.
                endpoint.Exchange = request => (string)method.Invoke(info.Instance, new object[] { request });
                endpoint.Unavailable = "";
            }
            return result;
        }

        public static List<CompatibilityWarning> QuickTeleportWarnings()
        {
            var result = new List<CompatibilityWarning>();
            foreach (var guid in new[] { "GemHunter1.FastTeleport", "muindor.QuickTeleport" })
                if (BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(guid, out var info))
                    result.Add(new CompatibilityWarning
                    {
                        ModName = info.Metadata.Name,
                        DetectedVersion = info.Metadata.Version.ToString(),
                        Reason = "Competes with QuickTeleport timing and loading.",
                        SuggestedAction = "Remove the overlapping mod or disable its overlapping features, then restart."
                    });
            return result;
        }

        public static List<CompatibilityWarning> LegacyTransportWarnings()
        {
            var result = new List<CompatibilityWarning>();
            foreach (var guid in new[] { "com.kpro.TeleportEverything", "zenox.teleporteverything" })
                if (BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(guid, out var info))
                    result.Add(new CompatibilityWarning
                    {
                        ModName = info.Metadata.Name,
                        DetectedVersion = info.Metadata.Version.ToString(),
                        Reason = "Overlapping transport rules.",
                        SuggestedAction = "Remove it or disable overlapping features, then restart."
                    });
            return result;
        }

        /// <summary>
        /// Each call rescans the chainloader for conflicting plugins, with no caching.
        /// </summary>
        public static bool HasKnownConflict(string moduleName)
        {
            switch (moduleName)
            {
                case "QuickTeleport":
                    return QuickTeleportWarnings().Count > 0;
                case "Creatures":
                case "Carts":
                case "Boats":
                    return LegacyTransportWarnings().Count > 0;
                default:
                    return false;
            }
        }

        public static string FormatWarning(CompatibilityWarning warning)
        {
            // Loaded plugins are matched by a case-insensitive name and an exact version string.
            // Their GUIDs are sorted ordinally so that several matches print in a stable order.
            var guids = BepInEx.Bootstrap.Chainloader.PluginInfos
                .Where(pair => string.Equals(pair.Value.Metadata.Name, warning.ModName, StringComparison.OrdinalIgnoreCase)
                    && pair.Value.Metadata.Version.ToString() == warning.DetectedVersion)
                .Select(pair => pair.Key).OrderBy(guid => guid, StringComparer.Ordinal).ToArray();
            var name = warning.ModName + (guids.Length == 0 ? "" : " (" + string.Join(", ", guids) + ")");
            // Trailing colons on the severity are trimmed before localization, because ": " is
            // appended afterwards; "Warning:" is looked up as "Warning".
            return UiText.Get(warning.Severity.TrimEnd(':')) + ": " + name + " " + warning.DetectedVersion + " — "
                + UiText.Get(warning.Reason) + " " + UiText.Get(warning.SuggestedAction);
        }
    }

    internal static class ModuleNotices
    {
        private const string BasementsPrefix = "Basements is not installed.";
        private const string PlayerFiltersPrefix = "Player filters only restrict";

        /// <summary>
        /// A leading "Warning:" is stripped first, then the notice is matched by a case-insensitive
        /// prefix; the Basements check comes first.
        /// </summary>
        public static ModuleNoticeKind Classify(string warning)
        {
            var notice = Strip(warning);
            if (notice.StartsWith(BasementsPrefix, StringComparison.OrdinalIgnoreCase))
                return ModuleNoticeKind.Basements;
            return notice.StartsWith(PlayerFiltersPrefix, StringComparison.OrdinalIgnoreCase)
                ? ModuleNoticeKind.PlayerFilters : ModuleNoticeKind.None;
        }
        public static bool IsInformational(string warning) => Classify(warning) != ModuleNoticeKind.None;
        public static string Strip(string warning)
        {
            // Removes a single case-insensitive "Warning:" prefix and the whitespace after it;
            // other text is returned unchanged.
            return warning.StartsWith("Warning:", StringComparison.OrdinalIgnoreCase)
                ? warning.Substring("Warning:".Length).TrimStart() : warning;
        }
    }
}
