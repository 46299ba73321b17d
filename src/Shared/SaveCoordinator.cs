using System;
using System.Collections.Generic;
using System.Linq;

namespace Branomex.Shared.ConfigurationUi;

/// <summary>
/// The steps of one save, shown to the user by name. Preflight, Applying and Reconciling are the
/// pending states.
/// </summary>
public enum SaveState
{
    Idle,
    Preflight,
    Applying,
    Completed,
    PartialFailure,
    Failed,
    PreflightFailed,
    NeedsReconciliation,
    Reconciling,
    Reconciled,
    ReconciledFailure
}

/// <summary>
/// A draft to be saved: its module, scope, the revision it was based on, a fresh request id and
/// the serialized ModuleConfigurationCandidate.
/// </summary>
public sealed class PendingCandidate
{
    public string ModuleGuid { get; set; } = "";
    public string Scope { get; set; } = "";
    public string Revision { get; set; } = "";
    public string RequestId { get; set; } = "";
    public string Payload { get; set; } = "";
}

/// <summary>
/// Status is "Pending" (sent, or no clear answer yet), "Applied", "NotAttempted", "Failed", or the
/// module's own refusal ("Invalid", "Denied", "Conflict", "UnknownRequest", "Busy"). Revision is
/// the module's new revision once applied.
/// </summary>
public sealed class ModuleApplyResult
{
    public string ModuleGuid { get; set; } = "";
    public string Status { get; set; } = "Pending";
    public string Revision { get; set; } = "";
    public string Message { get; set; } = "";
}

public sealed class SaveResult
{
    public SaveState State { get; internal set; } = SaveState.Idle;
    public List<ModuleApplyResult> Modules { get; } = new List<ModuleApplyResult>();
}

/// <summary>
/// Saves a batch of candidates through each module's exchange. Nothing is sent until Tick: every
/// candidate is first checked (Preflight), then applied. A module that answers Pending is polled
/// until it answers or the time-out passes. An exception, a wrong answer or a time-out leaves that
/// module's outcome unclear; the batch then needs reconciliation, which asks each unclear module
/// what became of the original request. A save is never sent twice.
/// </summary>
public sealed class SaveCoordinator
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
    private const string UnclearMessage = "No clear answer from the module. Check the save status.";

    private sealed class Entry
    {
        public PendingCandidate Candidate;
        public ModuleApplyResult Result;
        public bool Waiting, Unclear;
        public DateTime NextPoll, Deadline;
    }

    private readonly Dictionary<string, Func<string, string>> _exchanges;
    private readonly List<Entry> _entries = new List<Entry>();
    private bool _settled;

    public SaveCoordinator(Dictionary<string, Func<string, string>> exchangeByModuleGuid)
    {
        _exchanges = exchangeByModuleGuid;
    }

    public SaveResult CurrentResult { get; private set; } = new SaveResult();

    public bool IsPending => CurrentResult.State == SaveState.Preflight || CurrentResult.State == SaveState.Applying || CurrentResult.State == SaveState.Reconciling;

    public bool RequiresReconciliation => _entries.Any(e => e.Unclear);

    /// <summary>
    /// False, and nothing changes, while a save is pending or unclear, or for an empty batch.
    /// </summary>
    public bool BeginApplyAll(List<PendingCandidate> candidates, DateTime now)
    {
        if (IsPending || RequiresReconciliation || candidates == null || candidates.Count == 0) return false;
        _entries.Clear(); _settled = false;
        CurrentResult = new SaveResult { State = SaveState.Preflight };
        foreach (PendingCandidate candidate in candidates)
        {
            var result = new ModuleApplyResult { ModuleGuid = candidate.ModuleGuid, Revision = candidate.Revision };
            _entries.Add(new Entry { Candidate = candidate, Result = result });
            CurrentResult.Modules.Add(result);
        }
        return true;
    }

    /// <summary>
    /// Asks each unclear module for the status of its original request id. Ignored unless a
    /// reconciliation is needed and nothing is pending.
    /// </summary>
    public void BeginReconciliation(DateTime now)
    {
        if (IsPending || !RequiresReconciliation) return;
        CurrentResult.State = SaveState.Reconciling; _settled = false;
        foreach (Entry entry in _entries.Where(e => e.Unclear))
        {
            entry.Waiting = true; entry.NextPoll = now; entry.Deadline = now + Timeout;
        }
    }

    /// <summary>
    /// Sends what is due. A batch whose answers are all in finishes on the next Tick, so a caller
    /// that checks IsPending after each Tick always sees the save pending once before its result.
    /// </summary>
    public void Tick(DateTime now)
    {
        if (!IsPending) return;
        if (_settled) { Finish(); return; }
        if (CurrentResult.State == SaveState.Preflight)
        {
            if (Preflight())
            {
                CurrentResult.State = SaveState.Applying;
                foreach (Entry entry in _entries)
                {
                    entry.Deadline = now + Timeout;
                    Send(entry, "Apply", now);
                }
            }
        }
        else
        {
            string operation = CurrentResult.State == SaveState.Reconciling ? "Status" : "Poll";
            foreach (Entry entry in _entries.Where(e => e.Waiting && now >= e.NextPoll))
            {
                if (now >= entry.Deadline) MarkUnclear(entry);
                else Send(entry, operation, now);
            }
        }
        _settled = !_entries.Any(e => e.Waiting);
    }

    private void Finish()
    {
        bool unclear = RequiresReconciliation;
        int applied = _entries.Count(e => e.Result.Status == "Applied");
        CurrentResult.State = CurrentResult.State switch
        {
            SaveState.Preflight => SaveState.PreflightFailed,
            SaveState.Reconciling => unclear ? SaveState.ReconciledFailure : SaveState.Reconciled,
            _ => unclear ? SaveState.NeedsReconciliation
                : applied == _entries.Count ? SaveState.Completed
                : applied == 0 ? SaveState.Failed : SaveState.PartialFailure
        };
    }

    /// <summary>
    /// Every candidate needs a known module, a request id, a module of its own in the batch and a
    /// payload that reads as a candidate. One failure stops the whole batch before anything is sent.
    /// </summary>
    private bool Preflight()
    {
        bool ok = true;
        foreach (Entry entry in _entries)
        {
            string problem = "";
            if (!_exchanges.ContainsKey(entry.Candidate.ModuleGuid)) problem = "The module cannot be reached.";
            else if (string.IsNullOrEmpty(entry.Candidate.RequestId)) problem = "The save has no request id.";
            else if (_entries.Count(e => e.Candidate.ModuleGuid == entry.Candidate.ModuleGuid) > 1) problem = "The module appears twice in this save.";
            else
            {
                try { ModuleConfigProtocolV1.DeserializePayload<ModuleConfigurationCandidate>(entry.Candidate.Payload); }
                catch { problem = "The settings could not be read."; }
            }
            if (problem != "") { entry.Result.Status = "Failed"; entry.Result.Message = problem; ok = false; }
        }
        if (!ok)
            foreach (Entry entry in _entries.Where(e => e.Result.Status == "Pending")) entry.Result.Status = "NotAttempted";
        return ok;
    }

    private void Send(Entry entry, string operation, DateTime now)
    {
        var request = new UiConfigRequest
        {
            RequestId = entry.Candidate.RequestId, Operation = operation, Scope = entry.Candidate.Scope,
            Revision = entry.Candidate.Revision, Payload = operation == "Apply" ? entry.Candidate.Payload : ""
        };
        UiConfigResponse response;
        try
        {
            response = ModuleConfigProtocolV1.ReadResponse(_exchanges[entry.Candidate.ModuleGuid](ModuleConfigProtocolV1.WriteRequest(request)));
            if (response.RequestId != request.RequestId) throw new InvalidOperationException("The answer belongs to another request.");
        }
        catch
        {
            MarkUnclear(entry);
            return;
        }
        // An unclear module stays unclear until it gives a final answer.
        entry.Waiting = response.Status == "Pending"; entry.Unclear &= entry.Waiting;
        if (entry.Waiting)
        {
            entry.NextPoll = now + PollInterval;
            entry.Result.Status = "Pending"; entry.Result.Message = "";
        }
        else if (response.Status == "Ok")
        {
            entry.Result.Status = "Applied"; entry.Result.Revision = response.Revision; entry.Result.Message = "";
        }
        else
        {
            entry.Result.Status = response.Status;
            try { entry.Result.Message = ModuleConfigProtocolV1.DeserializePayload<string>(response.Payload) ?? ""; }
            catch { entry.Result.Message = response.Payload ?? ""; }
        }
    }

    private static void MarkUnclear(Entry entry)
    {
        entry.Waiting = false; entry.Unclear = true;
        entry.Result.Status = "Pending"; entry.Result.Message = UnclearMessage;
    }
}
