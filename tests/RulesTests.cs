/*
 * Calls the pure rules behind the module pages directly, without the host. It covers when two
 * drafts count as equal, how an owner read decides a draft's fate, how protocol messages and
 * payloads round-trip through text, how a single dotted field is read or set in YAML, and how
 * SaveCoordinator runs a batch. Module builds a fake module exchange that logs each operation and
 * answers by a given rule. Batch makes server-scope candidates, and Run ticks a fake clock in 100
 * ms steps until the save settles, then prints its state and each module's result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branomex.Shared.ConfigurationUi;
using TeleportEverything.ConfigurationUi;
using Xunit;
using P = Branomex.Shared.ConfigurationUi.ModuleConfigProtocolV1;

namespace TeleportEverything.Tests
{
    /// <summary>The rules that the module pages rest on: draft equality, owner reads, the protocol and saving.</summary>
    public sealed class RulesTests
    {
        /// <summary>
        /// Cfg values are equal when they read as the same bool or number, but 1e2 does not count
        /// as 100, and different keys differ. YAML is compared by structure, so quoting, number
        /// form and flow lists don't matter, while key order and unparsable text do.
        /// </summary>
        [Theory]
        [InlineData("True", "true", "", "", true)]
        [InlineData("007.50", "7.5", "", "", true)]
        [InlineData("1e2", "100", "", "", false)]
        [InlineData("x", null, "", "", false)]
        [InlineData("x", "x", "a: 1.50\nb: x", "a: '1.5'\nb: \"x\"", true)]
        [InlineData("x", "x", "a: [1, 2]", "a:\n- 1\n- 2", true)]
        [InlineData("x", "x", "a: 1\nb: 2", "b: 2\na: 1", false)]
        [InlineData("x", "x", "a: [1", "a: 1", false)]
        public void DraftEqualityIgnoresTextFormOnly(string leftCfg, string rightCfg, string leftYaml, string rightYaml, bool equal)
        {
            // A null cfg gives the draft a different key, so the two drafts differ by key rather
            // than by value.
            ModuleConfigurationCandidate Make(string cfg, string yaml) => new ModuleConfigurationCandidate
            {
                Cfg = cfg == null ? new Dictionary<string, string> { ["Other/Key"] = "x" } : new Dictionary<string, string> { ["General/Key"] = cfg },
                Yaml = yaml
            };
            Assert.Equal(equal, DraftEquality.Equivalent(Make(leftCfg, leftYaml), Make(rightCfg, rightYaml)));
        }

        /// <summary>
        /// A failed read blocks saving, and a clean draft adopts the owner's settings. A dirty
        /// draft is kept only when both the owner's settings and revision match the baseline;
        /// otherwise it is an outside change.
        /// </summary>
        [Theory]
        [InlineData(true, true, false, true, true, "ReadFailed")]
        [InlineData(true, false, true, false, false, "Adopt")]
        [InlineData(true, true, true, true, true, "Preserve")]
        [InlineData(true, true, true, false, true, "ExternalChange")]
        [InlineData(true, true, true, true, false, "ExternalChange")]
        public void OwnerReadDecidesWhatHappensToTheDraft(bool loaded, bool dirty, bool succeeded, bool ownerSame, bool revisionSame, string decision)
        {
            var expected = Enum.Parse<DraftOwnerReadDecision>(decision);
            // The baseline is base at r1; the owner read returns base or theirs and r1 or r2.
            var result = DraftRefreshState.Apply(loaded, dirty, succeeded, "base", "mine", "r1", ownerSame ? "base" : "theirs", revisionSame ? "r1" : "r2", string.Equals);
            Assert.Equal(expected, result.Decision);
            Assert.Equal(expected == DraftOwnerReadDecision.ExternalChange || expected == DraftOwnerReadDecision.ReadFailed, DraftRefreshState.BlocksSave(result.Decision));
            // Adopting takes the owner's settings; every other outcome keeps the user's draft.
            Assert.Equal(expected == DraftOwnerReadDecision.Adopt ? "theirs" : "mine", result.Candidate);
            // A failed read cannot be accepted.
            if (expected == DraftOwnerReadDecision.ReadFailed) Assert.Throws<InvalidOperationException>(() => result.AcceptOwner("mine"));
            if (expected != DraftOwnerReadDecision.ExternalChange) return;
            // Keep my draft: rebased onto the owner's settings and revision, no longer blocking.
            var kept = result.AcceptOwner("mine");
            // Accepting keeps the candidate as mine while the baseline and revision move to what
            // the owner returned.
            Assert.Equal((DraftOwnerReadDecision.Preserve, ownerSame ? "base" : "theirs", "mine", revisionSame ? "r1" : "r2"), (kept.Decision, kept.Baseline, kept.Candidate, kept.Revision));
        }

        [Fact]
        public void ProtocolMessagesRoundTripThroughText()
        {
            // The view covers nested YAML, number and enum descriptors, a plain warning and a
            // compatibility warning, so the round trip touches each part.
            var view = new ModuleConfigurationView
            {
                Candidate = new ModuleConfigurationCandidate { Cfg = { ["General/Enable Mod"] = "True", ["Controls/Key"] = "LeftShift + G" }, Yaml = "Allies:\n  Deny:\n  - Wolf\n" },
                Descriptors = { new ConfigurationDescriptor { StableId = "Allies.Range", Kind = "Number", Minimum = 1, Maximum = 100, EffectiveYaml = "30.00\n" }, new ConfigurationDescriptor { StableId = "cfg:A/B", Kind = "Enum", AllowedValues = { "x", "y z" }, Enabled = false } },
                CanEdit = true, Warnings = { "TE_ENEMY_SERVER_SETTINGS|Mode=X|Enabled=True" },
                CompatibilityWarnings = { new CompatibilityWarning { ModName = "Old", DetectedVersion = "1.0", Reason = "Overlaps: rules." } }
            };
            var response = new UiConfigResponse { RequestId = "id1", Status = "Ok", Payload = P.SerializePayload(view), Revision = "r9" };
            var back = P.ReadResponse(P.WriteResponse(response));
            Assert.Equal((response.RequestId, response.Status, response.Revision), (back.RequestId, back.Status, back.Revision));
            // Views are compared by their serialized text.
            Assert.Equal(P.SerializePayload(view), P.SerializePayload(P.DeserializePayload<ModuleConfigurationView>(back.Payload)));
            var request = new UiConfigRequest { RequestId = "id2", Operation = "Apply", Scope = "Server", Revision = "r9", Payload = P.SerializePayload(view.Candidate) };
            // Writing, reading and writing again must give the same text.
            Assert.Equal(P.WriteRequest(request), P.WriteRequest(P.ReadRequest(P.WriteRequest(request))));
            // Empty text, padding, newlines and text that would read as a map, quote, comment or
            // list item all come back as the same string.
            foreach (string text in new[] { "", "True", " padded ", "two\nlines", "a: b", "'quoted'", "#hash", "- dash" })
                Assert.Equal(text, P.DeserializePayload<string>(P.SerializePayload(text)));
            // Empty or null message text is rejected as invalid data.
            Assert.Throws<InvalidDataException>(() => P.ReadRequest(""));
            Assert.Throws<InvalidDataException>(() => P.ReadResponse(null));
        }

        [Fact]
        public void ConfigurationFieldsReadAndWriteOneValueByDottedId()
        {
            // Setting into empty YAML creates the nested maps along the dotted path.
            string yaml = ConfigurationFields.Set("", "Allies.Follow.Range", "12");
            yaml = ConfigurationFields.Set(yaml, "Allies.Enabled", "True");
            // Text that looks like a list, set on a scalar field, stays text.
            yaml = ConfigurationFields.Set(yaml, "Allies.Enabled", "[not, a, list]");
            yaml = ConfigurationFields.Set(yaml, "Allies.Deny", "[]");
            yaml = ConfigurationFields.Set(yaml, "Allies.Deny", P.SerializePayload(new List<string> { "Wolf", "Neck" }));
            // A scalar field keeps typed text as text; a list field takes the text as YAML.
            Assert.Equal("[not, a, list]", P.DeserializePayload<string>(ConfigurationFields.Get(yaml, "Allies.Enabled")));
            Assert.Equal(new[] { "Wolf", "Neck" }, P.DeserializePayload<List<string>>(ConfigurationFields.Get(yaml, "Allies.Deny")));
            Assert.Equal("12", P.DeserializePayload<string>(ConfigurationFields.Get(yaml, "Allies.Follow.Range")));
            Assert.Throws<KeyNotFoundException>(() => ConfigurationFields.Get(yaml, "Allies.Missing"));
            // Setting a path below a scalar field throws.
            Assert.Throws<InvalidDataException>(() => ConfigurationFields.Set(yaml, "Allies.Enabled.Sub", "1"));
        }

        /// <summary>A module's exchange that logs each operation and answers through the given rule.</summary>
        private static Func<string, string> Module(List<string> log, Func<UiConfigRequest, string> status)
            => text =>
            {
                // Each request is read and its operation logged before the rule answers.
                UiConfigRequest request = P.ReadRequest(text);
                log.Add(request.Operation);
                string answer = status(request);
                // "throw" simulates a lost exchange with no answer.
                if (answer == "throw") throw new InvalidOperationException("lost");
                // "wrong id" answers under another request id; every status but Ok carries
                // "<status> message" as its payload, which shows in the results.
                return P.WriteResponse(new UiConfigResponse { RequestId = answer == "wrong id" ? "other" : request.RequestId, Status = answer, Revision = "r2", Payload = answer == "Ok" ? "" : P.SerializePayload(answer + " message") });
            };

        /// <summary>
        /// Each candidate gets a fresh request id and an empty candidate payload.
        /// </summary>
        private static List<PendingCandidate> Batch(params string[] guids)
            => guids.Select(g => new PendingCandidate { ModuleGuid = g, Scope = "Server", Revision = "r1", RequestId = Guid.NewGuid().ToString("N"), Payload = P.SerializePayload(new ModuleConfigurationCandidate()) }).ToList();

        /// <summary>Ticks every 100 ms of the given clock until the save is no longer pending.</summary>
        private static string Run(SaveCoordinator save, ref DateTime now)
        {
            // The 400-step cap limits the loop to 40 s of clock time, so a save that never settles
            // still ends the loop.
            for (int i = 0; save.IsPending && i < 400; i++) { save.Tick(now); now += TimeSpan.FromMilliseconds(100); }
            // Prints the state, then each module's id, status and any message, separated by
            // semicolons.
            return save.CurrentResult.State + ": " + string.Join("; ", save.CurrentResult.Modules.Select(m => m.ModuleGuid + " " + m.Status + (m.Message == "" ? "" : " " + m.Message)));
        }

        [Fact]
        public void SaveReportsEachModulesOutcome()
        {
            var log = new List<string>();
            string b = "Ok", pending = "Pending";
            var save = new SaveCoordinator(new Dictionary<string, Func<string, string>>
            {
                ["a"] = Module(log, r => "Ok"),
                ["b"] = Module(log, r => b),
                ["slow"] = Module(log, r => r.Operation == "Apply" || log.Count(o => o == "Poll") < 2 ? pending : "Ok")
            });
            DateTime now = DateTime.UtcNow;
            // An empty batch starts nothing.
            Assert.False(save.BeginApplyAll(new List<PendingCandidate>(), now));
            Assert.True(save.BeginApplyAll(Batch("a", "b"), now));
            // One tick does not finish the save.
            save.Tick(now);
            Assert.True(save.IsPending);
            Assert.Equal("Completed: a Applied; b Applied", Run(save, ref now));
            Assert.Equal("r2", save.CurrentResult.Modules[0].Revision);
            b = "Invalid";
            save.BeginApplyAll(Batch("a", "b"), now);
            // One of two modules refusing gives a partial failure; when every module refuses, the
            // result is Failed.
            Assert.Equal("PartialFailure: a Applied; b Invalid Invalid message", Run(save, ref now));
            b = "Denied";
            save.BeginApplyAll(Batch("b"), now);
            Assert.Equal("Failed: b Denied Denied message", Run(save, ref now));
            // A module that answers Pending is polled every 250 ms until it answers.
            log.Clear();
            save.BeginApplyAll(Batch("slow"), now);
            Assert.Equal("Completed: slow Applied", Run(save, ref now));
            // One Apply and then two polls reach the answer.
            Assert.Equal(new[] { "Apply", "Poll", "Poll" }, log);
        }

        [Fact]
        public void PreflightStopsTheWholeBatchBeforeAnythingIsSent()
        {
            var log = new List<string>();
            var save = new SaveCoordinator(new Dictionary<string, Func<string, string>> { ["a"] = Module(log, r => "Ok"), ["b"] = Module(log, r => "Ok") });
            // a gets an unreadable payload, b appears twice and gone has no exchange.
            List<PendingCandidate> batch = Batch("a", "b", "b", "gone");
            batch[0].Payload = "[not a candidate";
            DateTime now = DateTime.UtcNow;
            save.BeginApplyAll(batch, now);
            // Every problem is reported in one pass.
            Assert.Equal("PreflightFailed: a Failed The settings could not be read.; b Failed The module appears twice in this save.; b Failed The module appears twice in this save.; gone Failed The module cannot be reached.", Run(save, ref now));
            save.BeginApplyAll(Batch("a", "gone"), now);
            // a has no fault but is not attempted, because another module failed preflight.
            Assert.Equal("PreflightFailed: a NotAttempted; gone Failed The module cannot be reached.", Run(save, ref now));
            // Preflight failures mean no module was ever sent anything.
            Assert.Empty(log);
        }

        [Fact]
        public void UnclearSavesAreReconciledAndNeverSentTwice()
        {
            var log = new List<string>();
            string lost = "throw";
            // silent answers Pending to Apply and Ok to Status, lost throws, and confused answers
            // under a wrong id and then UnknownRequest to Status.
            var save = new SaveCoordinator(new Dictionary<string, Func<string, string>>
            {
                ["silent"] = Module(log, r => r.Operation == "Status" ? "Ok" : "Pending"),
                ["lost"] = Module(log, r => lost),
                ["confused"] = Module(log, r => r.Operation == "Status" ? "UnknownRequest" : "wrong id")
            });
            DateTime now = DateTime.UtcNow;
            save.BeginApplyAll(Batch("silent", "lost", "confused"), now);
            const string unclear = " Pending No clear answer from the module. Check the save status.";
            // All three end unclear.
            Assert.Equal("NeedsReconciliation: silent" + unclear + "; lost" + unclear + "; confused" + unclear, Run(save, ref now));
            // No new save can begin while results still need reconciling.
            Assert.False(save.BeginApplyAll(Batch("silent"), now));
            save.BeginReconciliation(now);
            // Reconciling asks for Status: silent is found Applied, lost still throws, and
            // confused settles as UnknownRequest.
            Assert.Equal("ReconciledFailure: silent Applied; lost" + unclear + "; confused UnknownRequest UnknownRequest message", Run(save, ref now));
            lost = "Ok";
            save.BeginReconciliation(now);
            // A second reconciliation settles lost, and confused keeps its UnknownRequest.
            Assert.Equal("Reconciled: silent Applied; lost Applied; confused UnknownRequest UnknownRequest message", Run(save, ref now));
            // Each module was sent Apply exactly once, and no Apply follows the first Status.
            Assert.Equal(3, log.Count(o => o == "Apply"));
            Assert.DoesNotContain(log.Skip(log.IndexOf("Status")), o => o == "Apply");
        }
    }
}
