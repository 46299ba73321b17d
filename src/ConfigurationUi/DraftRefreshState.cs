/*
 * Decides how a fresh read of the owner's settings meets a local draft, returning the baseline,
 * candidate and revision to keep together with the owner snapshot. Unloaded or clean drafts adopt
 * the owner outright. Dirty drafts keep their edits and are flagged as ExternalChange when the
 * owner's value or revision moved, and AcceptOwner later rebases such a draft onto that snapshot.
 */
using System;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed class DraftOwnerReadResult<T> where T : class
    {
        public DraftOwnerReadDecision Decision { get; }
        public T Baseline { get; }
        public T Candidate { get; }
        public string Revision { get; }
        public T Owner { get; }
        public string OwnerRevision { get; }

        public DraftOwnerReadResult(DraftOwnerReadDecision decision, T baseline, T candidate, string revision, T owner, string ownerRevision)
        {
            Decision = decision;
            Baseline = baseline;
            Candidate = candidate;
            Revision = revision;
            Owner = owner;
            OwnerRevision = ownerRevision;
        }

        public DraftOwnerReadResult<T> AcceptOwner(T currentCandidate)
        {
            if (Owner == null)
            {
                throw new InvalidOperationException("No owner snapshot is available.");
            }
            // Rebasing keeps the caller's edits as the candidate but makes the owner snapshot both
            // baseline and revision, so the next comparison against the same owner yields
            // Preserve.
            return new DraftOwnerReadResult<T>(DraftOwnerReadDecision.Preserve, Owner, currentCandidate, OwnerRevision, Owner, OwnerRevision);
        }
    }

    internal static class DraftRefreshState
    {
        public static DraftOwnerReadResult<T> Apply<T>(bool loaded, bool dirty, bool succeeded, T baseline, T candidate, string revision, T owner, string ownerRevision, Func<T, T, bool> equals) where T : class
        {
            if (!succeeded || owner == null)
            {
                // A failed read leaves the draft untouched and records no owner, so calling
                // AcceptOwner on this result throws.
                return new DraftOwnerReadResult<T>(DraftOwnerReadDecision.ReadFailed, baseline, candidate, revision, null, "");
            }

            if (!loaded || !dirty)
            {
                return new DraftOwnerReadResult<T>(DraftOwnerReadDecision.Adopt, owner, owner, ownerRevision, owner, ownerRevision);
            }

            // Either a different value or a different revision counts as an external change; only
            // a match on both preserves the edits without a block.
            DraftOwnerReadDecision decision = !equals(baseline, owner) || !string.Equals(revision, ownerRevision, StringComparison.Ordinal)
                ? DraftOwnerReadDecision.ExternalChange
                : DraftOwnerReadDecision.Preserve;
            return new DraftOwnerReadResult<T>(decision, baseline, candidate, revision, owner, ownerRevision);
        }

        public static bool BlocksSave(DraftOwnerReadDecision decision)
        {
            return decision == DraftOwnerReadDecision.ExternalChange || decision == DraftOwnerReadDecision.ReadFailed;
        }
    }
}
