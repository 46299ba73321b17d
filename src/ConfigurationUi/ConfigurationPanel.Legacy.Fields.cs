/*
 * Builds the on-screen row for each setting, decides whether it may be edited, captures keyboard
 * shortcuts across frames, and runs the request and poll cycle that loads a module's settings into
 * a draft. DrawField asks Enabled for the edit state, then picks a control by row.Kind, and every
 * control writes back through Set. Hotkey capture is shared state: BeginHotkeyCapture stores the
 * target draft and row, ProcessHotkeyCapture reads per-frame Unity input, and
 * StageCapturedShortcut clears that state before it writes the shortcut. BeginRead creates a
 * request and AdvanceRead is called repeatedly until it clears d.Request. The read flags on the
 * draft choose how the loaded view is merged, and all of them are reset once the read finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using Branomex.Shared.ConfigurationUi;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : IDisposable
    {
        /// <summary>
        /// Checks run in a fixed order so the first block found supplies the reason. First comes
        /// the row's own flag, then the view's CanEdit, and then, only for module rows (ids without
        /// "cfg:"), the wrapper's "General/Enable Mod" entry and every ancestor ".Enabled" flag.
        /// For the id "A.B.C", the loop checks "A.Enabled" and then "A.B.Enabled".
        /// </summary>
        private bool Enabled(ConfigurationPanel.Draft d, ConfigurationDescriptor row, out string reason)
        {
            // Preset to the row's own reason, so a row that is itself disabled keeps whatever text
            // came with it. On the true path this value is still assigned but DrawField does not
            // show it.
            reason = row.DisabledReason;
            if (!row.Enabled)
            {
                return false;
            }
            if (!d.View.CanEdit)
            {
                reason = d.View.ReadOnlyReason;
                return false;
            }
            if (!row.StableId.StartsWith("cfg:"))
            {
                string value;
                // A missing "General/Enable Mod" entry does not block editing; only a present
                // value that parses as false does.
                if (d.Candidate.Cfg.TryGetValue("General/Enable Mod", out value) && !bool.Parse(value))
                {
                    reason = "The module is disabled. Your values are retained.";
                    return false;
                }
                string[] parts = row.StableId.Split('.');
                // Take(i) with i below parts.Length never yields the full id. The equality check
                // skips a row that is itself the flag: for "A.Enabled" the only candidate is
                // "A.Enabled", so a toggle is never disabled by itself.
                for (int i = 1; i < parts.Length; i++)
                {
                    string enabledId = string.Join(".", parts.Take(i)) + ".Enabled";
                    if (enabledId == row.StableId)
                    {
                        continue;
                    }
                    // Any failure while reading or decoding an ancestor flag is swallowed, and
                    // that ancestor then counts as not disabling the row.
                    try
                    {
                        if (!ModuleConfigProtocolV1.DeserializePayload<bool>(
                            ConfigurationFields.Get(d.Candidate.Yaml, enabledId)))
                        {
                            reason = UiText.Format(
                                "Disabled by {0}. Your saved value is retained.",
                                enabledId);
                            return false;
                        }
                    }
                    catch { }
                }
            }
            return true;
        }

        /// <summary>
        /// Lays out one setting. Each call takes the next row index, and rows sit 76 px apart with
        /// a 74 px surface, which leaves a 2 px gap. With offset 0 the third row (index 2) starts
        /// at y = 152. The label and help use the left column, and the control uses x = 725, width
        /// 350.
        /// </summary>
        private void DrawField(ConfigurationPanel.Draft draft, ConfigurationDescriptor row, int offset = 0)
        {
            // _rows is already incremented when the tint is chosen, so row index 0 sees _rows == 1
            // and gets alpha 0.055, row index 1 gets 0.025, and so on alternately.
            int rowIndex = _rows++;
            int y = rowIndex * 76 + offset;
            bool editable = Enabled(draft, row, out string reason);
            string currentValue = Value(draft, row);
            RectTransform rowSurface = Box(_content, "Setting row",
                new Color(1f, 1f, 1f, _rows % 2 == 0 ? 0.025f : 0.055f));
            Place(rowSurface, 8f, y, 1076f, 74f);
            // The field's own controls remain interactive; the surface is a
            // visual grouping, not another hover target.
            rowSurface.GetComponent<Image>().raycastTarget = false;
            // Wrapper rows ("cfg:") may get a friendlier caption from WrapperConfigLabel before
            // translation; module rows use their own label.
            string label = UiText.Get(row.StableId.StartsWith("cfg:", StringComparison.Ordinal)
                ? WrapperConfigLabel(row.StableId, row.Label)
                : row.Label);
            // The suffix appears only when the row itself is disabled and its reason carries the
            // server prefix, not when a parent flag or a read-only view blocked it.
            if (!row.Enabled && reason.StartsWith("Disabled by server:", StringComparison.Ordinal))
            {
                label += UiText.Get(" (server disabled)");
            }
            TMP_Text title = Label(_content, label, 16f, y + 2, 685f, 30f, 20f, true);
            if (!editable)
            {
                title.color = new Color(0.57f, 0.54f, 0.48f);
            }

            // Editable rows show help text, with fixed wording for two wrapper entries. Rows that
            // cannot be edited show the blocking reason instead.
            string help = editable
                ? (row.StableId.Equals("cfg:General/Enable Mod", StringComparison.OrdinalIgnoreCase)
                    ? "Turns this module's transport features on or off. [Server synchronized]"
                    : row.StableId.Equals("cfg:General/Enable Quick Teleport", StringComparison.OrdinalIgnoreCase)
                        ? "Turns QuickTeleport on or off for everyone. [Server synchronized]"
                        : row.Help)
                : reason;
            // The server prefix is kept as a format string and only the remainder is translated,
            // so "Disabled by server: X" becomes the translated prefix followed by
            // UiText.Get("X").
            help = help.StartsWith("Disabled by server: ", StringComparison.Ordinal)
                ? UiText.Format("Disabled by server: {0}", UiText.Get(help.Substring("Disabled by server: ".Length)))
                : UiText.Get(help);
            if (row.EffectiveYaml != "")
            {
                help = UiText.Format("Effective server-limited value: {0}. {1}", Scalar(row.EffectiveYaml), help);
            }
            Label(_content, help, 16f, y + 33, 690f, 38f, 15f, true);

            // This entry is drawn as a button that flips the value read at draw time and requests
            // a redraw, so the caption is rebuilt from the new value.
            if (row.Kind == "Toggle" && row.StableId.Equals("cfg:General/Force Server Config", StringComparison.OrdinalIgnoreCase))
            {
                bool yes = bool.Parse(currentValue);
                var control = Button(_content, yes ? "Enabled" : "Disabled", 725f, y + 16, 350f, () =>
                {
                    Set(draft, row, (!yes).ToString());
                    _redraw = true;
                }, editable, false, true);
                control.gameObject.name = row.StableId;
                var controlLabel = control.GetComponentInChildren<TMP_Text>(true);
                if (controlLabel != null)
                {
                    controlLabel.color = new Color(0.92f, 0.91f, 0.86f);
                }
                FieldState(control, editable);
            }
            else if (row.Kind == "Toggle")
            {
                // Wrapper values are plain "True"/"False" text parsed with bool.Parse. Module
                // values are payloads decoded with DeserializePayload.
                bool value = row.StableId.StartsWith("cfg:")
                    ? bool.Parse(currentValue)
                    : ModuleConfigProtocolV1.DeserializePayload<bool>(currentValue);
                var control = Toggle(_content, value ? "Enabled" : "Disabled", 725f, y + 16, 350f, value, selected =>
                {
                    Set(draft, row, selected.ToString());
                }); control.gameObject.name = row.StableId; FieldState(control, editable);
            }
            else if (row.Kind == "Enum")
            {
                // Display strings are mapped back to the raw allowed values. ToDictionary throws
                // if two allowed values produce the same display text.
                var displayOptions = row.AllowedValues.Select(v => DisplayChoice(row.StableId, v)).ToArray();
                var valuesByDisplay = displayOptions.Select((display, i) => new { display, value = row.AllowedValues[i] }).ToDictionary(x => x.display, x => x.value, StringComparer.Ordinal);
                Action<string> select = display => { Set(draft, row, valuesByDisplay[display]); };
                string selectedDisplay = ChoiceLabel(row.StableId, Scalar(currentValue));
                Action<string> selectDisplay = display => { selectedDisplay = display; select(display); };
                int count = row.AllowedValues.Count;
                // One to three options are drawn inline. Zero options, or four and more, fall back
                // to the picker button.
                if (count > 0 && count <= 3)
                {
                    InlineChoices(_content, row.StableId, displayOptions, selectedDisplay, 725f, y + 16, 350f, selectDisplay, editable);
                }
                else
                {
                    // The picker marks the option whose raw value equals the value read at draw
                    // time. Choosing one requests a redraw so the button caption follows.
                    var control = PickerButton(_content, selectedDisplay, 725f, y + 16, 350f, () => Choice(row.StableId, displayOptions, display => Scalar(currentValue) == valuesByDisplay[display], display => { select(display); _redraw = true; }), editable);
                    control.gameObject.name = row.StableId;
                }
            }
            else if (row.Kind == "StringList")
            {
                // The summary shows at most three entries. For example ["a","b","c","d"] becomes
                // "a, b, c…". An empty list gets wording chosen by whether the id ends in
                // ".Allow".
                List<string> list = ModuleConfigProtocolV1.DeserializePayload<List<string>>(currentValue);
                string summary = list.Count == 0
                    ? UiText.Get(row.StableId.EndsWith(".Allow", StringComparison.Ordinal)
                        ? "No creatures allowed"
                        : "No creatures blocked")
                    : string.Join(", ", list.Take(3)) + (list.Count > 3 ? "…" : "");
                var control = PickerButton(_content, summary, 725f, y + 16, 350f, () => StringListDialog(draft, row, list), editable);
                control.gameObject.name = row.StableId;
            }
            else if (row.Kind == "PortalRules")
            {
                var rules = ModuleConfigProtocolV1.DeserializePayload<List<PortalRuleDraft>>(currentValue);
                // The button caption shows the number of rules decoded at draw time. That same
                // decoded list is handed to the dialog.
                var control = Button(_content, UiText.Get("Edit portal rules") + " (" + rules.Count + ")", 725f, y + 16, 350f, () => PortalRulesDialog(draft, row, rules), editable, false, true);
                control.gameObject.name = row.StableId;
            }
            else if (row.Kind == "KeyboardShortcut")
            {
                // Only the row being captured shows the prompt. Because "Set key" requires
                // _capturingDraft to be null, starting a capture disables that button on every
                // row, so only one capture can run at a time.
                string displayShortcut = (_capturingDraft == draft && _capturingRow == row)
                    ? "Press a key…"
                    : ShortcutLabel(Scalar(currentValue));
                Label(_content, displayShortcut, 725, y + 2, 350f, 28f, 17f, true);
                var set = Button(_content, (_capturingDraft == draft && _capturingRow == row) ? "Listening…" : "Set key", 725f, y + 32f, 100f,
                    () => BeginHotkeyCapture(draft, row), editable && _capturingDraft == null, false, true);
                set.gameObject.name = row.StableId + "/SetKey";
                // Clear writes the serialized form of a KeyCode.None shortcut. It is disabled when
                // the current value already reads "None".
                var clear = Button(_content, "Clear", 831f, y + 32f, 80f,
                    () => { Set(draft, row, BepInEx.Configuration.TomlTypeConverter.ConvertToString(
                        new BepInEx.Configuration.KeyboardShortcut(KeyCode.None), typeof(BepInEx.Configuration.KeyboardShortcut))); _redraw = true; },
                    editable && Scalar(currentValue) != "None", false, true);
                clear.gameObject.name = row.StableId + "/Clear";
            }
            else
            {
                // Wrapper rows edit the raw text, while module rows show the decoded scalar. Every
                // edit goes straight to Set.
                var input = InputBox(_content, row.StableId.StartsWith("cfg:") ? currentValue : Scalar(currentValue), 725f, y + 16, 350f, 42f,
                    value => Set(draft, row, value));
                input.gameObject.name = row.StableId;
                FieldState(input, editable);
                // A slider is added only for a Number row with both bounds, Maximum above Minimum,
                // bounds that fit in a float (they are cast below), and a current value that
                // parses as a finite invariant-culture number.
                if (row.Kind == "Number" && row.Minimum.HasValue && row.Maximum.HasValue && row.Maximum > row.Minimum
                    && row.Minimum >= float.MinValue && row.Maximum <= float.MaxValue
                    && double.TryParse(Scalar(currentValue), NumberStyles.Float, CultureInfo.InvariantCulture, out double converted) && !double.IsNaN(converted) && !double.IsInfinity(converted))
                {
                    // The text box is moved right to x = 972 and narrowed to 103 px so the 232 px
                    // slider fits at x = 725. The slider writes invariant-culture text, so
                    // decimals never use a locale comma.
                    Place((RectTransform)input.transform, 972f, y + 14, 103f, 46f);
                    var slider = NumberSlider(_content, 725f, y + 18f, 232f, (float)row.Minimum.Value, (float)row.Maximum.Value, (float)converted, newValue => Set(draft, row, newValue.ToString(CultureInfo.InvariantCulture)));
                    slider.gameObject.name = row.StableId + "/slider";
                    FieldState(slider, editable);
                }
            }
        }

        /// <summary>
        /// The start frame is stored so ProcessHotkeyCapture ignores any key already down in the
        /// frame that began the capture.
        /// </summary>
        private void BeginHotkeyCapture(Draft draft, ConfigurationDescriptor row)
        {
            _capturingDraft = draft;
            _capturingRow = row;
            _captureStartFrame = Time.frameCount;
            _pendingModifier = null;
            _captureActive = true;
            _message = "Press a keyboard key. Escape cancels.";
            _contentRedraw = true;
        }

        /// <summary>
        /// The current frame is stored in _captureSuppressThroughFrame only when a capture was
        /// running. Calling this while idle leaves that field unchanged but still resets everything
        /// else.
        /// </summary>
        private void CancelHotkeyCapture()
        {
            if (_captureActive)
            {
                _captureSuppressThroughFrame = Time.frameCount;
            }
            _capturingDraft = null;
            _capturingRow = null;
            _captureStartFrame = -1;
            _pendingModifier = null;
            _captureActive = false;
        }

        /// <summary>
        /// Does nothing until a later frame than the one that started the capture. A non-modifier
        /// key is staged at once with whatever modifiers are held, so holding LeftShift and
        /// pressing F gives F with LeftShift. A modifier pressed and then released with no other
        /// key becomes the key itself, so tapping LeftAlt alone gives LeftAlt.
        /// </summary>
        private void ProcessHotkeyCapture()
        {
            if (_capturingDraft == null || _capturingRow == null || Time.frameCount <= _captureStartFrame)
            {
                return;
            }
            KeyCode[] modifierKeys =
            {
                KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl,
                KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand,
                KeyCode.LeftWindows, KeyCode.RightWindows, KeyCode.AltGr,
            };
            // In Unity's KeyCode enum the mouse and joystick codes come after Menu, so this range
            // keeps keyboard keys only. The array is rebuilt on every call.
            KeyCode[] possibleKeys = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>()
                .Where(key => key > KeyCode.None && key <= KeyCode.Menu).ToArray();
            foreach (KeyCode modifier in modifierKeys)
            {
                // If several modifiers go down in the same frame, the last one in list order
                // becomes the pending one.
                if (Input.GetKeyDown(modifier))
                {
                    _pendingModifier = modifier;
                }
            }
            foreach (KeyCode key in possibleKeys)
            {
                // Modifiers are never staged as the main key here; they reach
                // StageCapturedShortcut only through the release path below.
                if (modifierKeys.Contains(key) || !Input.GetKeyDown(key))
                {
                    continue;
                }
                StageCapturedShortcut(key, modifierKeys.Where(Input.GetKey).ToArray());
                return;
            }
            // Only the release of the most recently pressed modifier counts. The other modifiers
            // still held at that moment become its modifiers.
            if (_pendingModifier.HasValue && Input.GetKeyUp(_pendingModifier.Value))
            {
                StageCapturedShortcut(_pendingModifier.Value, modifierKeys
                    .Where(key => key != _pendingModifier.Value && Input.GetKey(key)).ToArray());
            }
        }

        private void StageCapturedShortcut(KeyCode key, KeyCode[] modifiers)
        {
            // The target is copied before CancelHotkeyCapture nulls the fields. It is then written
            // in BepInEx's own shortcut string form.
            Draft draft = _capturingDraft;
            ConfigurationDescriptor row = _capturingRow;
            CancelHotkeyCapture();
            if (draft != null && row != null)
            {
                Set(draft, row, TomlTypeConverter.ConvertToString(
                    new KeyboardShortcut(key, modifiers), typeof(KeyboardShortcut)));
            }
        }

        /// <summary>
        /// Tries to decode the text as a string payload and trims it. On any failure it returns the
        /// raw text trimmed, so undecodable text still yields something to display or compare.
        /// </summary>
        private static string Scalar(string yaml)
        {
            try { return ModuleConfigProtocolV1.DeserializePayload<string>(yaml).Trim(); }
            catch { return yaml.Trim(); }
        }

        private static string WrapperConfigLabel(string stableId, string fallback)
        {
            // Callers pass only "cfg:" ids, so removing the prefix leaves the wrapper's
            // section/key. Unlisted keys keep the fallback label.
            string key = stableId.Substring("cfg:".Length);
            switch (key)
            {
                case "General/Force Server Config": return "Enforce Server Settings";
                case "General/Enable Creature Teleport Diagnostics": return "Log Creature Transport Details";
                case "General/Enable Cart Teleport Diagnostics": return "Log Cart Transport Details";
                case "General/Log Skipped Animals": return "Log Skipped Creatures";
                case "General/Portal Message Mode": return "Ally Preview Position";
                case "General/Transport Message Mode": return "Enemy Preview and Completion Messages";
                case "Controls/Previous Allies Mode Hotkey": return "Previous Ally Mode Hotkey";
                case "Controls/Next Allies Mode Hotkey": return "Next Ally Mode Hotkey";
                default: return fallback;
            }
        }

        /// <summary>
        /// Each read gets a fresh 32-hex-digit id and a 15-second deadline. NextPoll set to
        /// MinValue lets the next AdvanceRead send at once, and Poll false makes that first
        /// exchange carry the real operation.
        /// </summary>
        private void BeginRead(Draft d, string operation)
        {
            d.Request = new UiConfigRequest
            {
                RequestId = Guid.NewGuid().ToString("N"),
                Operation = operation,
                Scope = d.Scope,
            };
            d.Deadline = DateTime.UtcNow.AddSeconds(15);
            d.NextPoll = DateTime.MinValue; d.Poll = false;
        }

        /// <summary>
        /// Performs at most one exchange per call and waits until NextPoll. While the server
        /// answers Pending before the deadline, it re-asks every 250 ms with the same request id
        /// and operation "Poll". A Pending answer after the deadline falls into the error branch.
        /// Any exception, including a response id that does not match, ends the read with the
        /// version-mismatch message.
        /// </summary>
        private void AdvanceRead(Draft d)
        {
            if (DateTime.UtcNow < d.NextPoll)
            {
                return;
            }
            UiConfigRequest exchangedRequest = d.Request;
            // Read before the send is altered, so the branches below still see "Defaults" or
            // "Read" on poll rounds.
            string exchangedOperation = exchangedRequest.Operation;
            try
            {
                UiConfigRequest send = Clone(exchangedRequest);
                if (d.Poll)
                {
                    send.Operation = "Poll";
                }
                byte[] bytes = d.Module.Exchange(ModuleConfigProtocolV1.WriteRequest(send));
                UiConfigResponse response = ModuleConfigProtocolV1.ReadResponse(bytes);
                if (response.RequestId != exchangedRequest.RequestId)
                {
                    throw new InvalidOperationException();
                }
                // Returning here skips the flag reset at the end, so d.Request stays set and the
                // read remains in progress.
                if (response.Status == "Pending" && DateTime.UtcNow < d.Deadline)
                {
                    d.Poll = true; d.NextPoll = DateTime.UtcNow.AddMilliseconds(250);
                    return;
                }
                if (response.Status != "Ok")
                {
                    d.Error = UiText.Get(response.Status) + ": " + UiText.Get(Scalar(response.Payload));
                    _message = d.Error;
                    // For reopen and external-compare reads, a failure still records a
                    // DraftRefreshState result built without an owner candidate, and the
                    // comparison view is cleared.
                    if (d.ReopenRead || d.ExternalCompareRead)
                    {
                        d.ExternalView = null;
                        d.OwnerRead = DraftRefreshState.Apply(d.Loaded, d.Dirty, false, d.Baseline, d.Candidate,
                            d.Revision, null, "", CandidateEquals);
                    }
                }
                else if (exchangedOperation == "Defaults")
                {
                    // Only the candidate is replaced. Baseline and Revision stay as they were, so
                    // the defaults remain a staged draft until saved.
                    d.Candidate = ModuleConfigProtocolV1.DeserializePayload<ModuleConfigurationCandidate>(response.Payload);
                    _message = "Defaults staged. Save to apply.";
                }
                else
                {
                    var loaded = ModuleConfigProtocolV1.DeserializePayload<ModuleConfigurationView>(response.Payload);
                    // The flags are checked in priority order: CompareRead, then
                    // ExternalCompareRead, then ReopenRead, then an ordinary read. Only one merge
                    // rule applies per read.
                    if (d.CompareRead)
                    {
                        d.Compared = loaded;
                        d.ComparedRevision = response.Revision;
                    }
                    else if (d.ExternalCompareRead)
                    {
                        DraftOwnerReadResult<ModuleConfigurationCandidate> owner = DraftRefreshState.Apply(
                            d.Loaded, d.Dirty, true, d.Baseline, d.Candidate, d.Revision,
                            loaded.Candidate, response.Revision, CandidateEquals);
                        // On an external change, the owner result and the new view are kept for
                        // ShowOwnerComparison and the draft is left alone. Otherwise the draft's
                        // baseline, candidate and revision are replaced only when the decision is
                        // ApplyBaseline.
                        if (owner.Decision == DraftOwnerReadDecision.ExternalChange)
                        {
                            d.OwnerRead = owner;
                            d.ExternalView = loaded;
                            d.View = loaded;
                        }
                        else
                        {
                            d.OwnerRead = null;
                            d.ExternalView = null;
                            d.View = loaded;
                            if (owner.Decision == DraftOwnerReadDecision.ApplyBaseline)
                            {
                                d.Baseline = Clone(owner.Baseline);
                                d.Candidate = Clone(owner.Candidate);
                                d.Revision = owner.Revision;
                            }
                            _message = UiText.Get("Current settings checked. Your draft is kept.");
                        }
                    }
                    else if (d.ReopenRead)
                    {
                        DraftOwnerReadResult<ModuleConfigurationCandidate> owner = DraftRefreshState.Apply(
                            d.Loaded, d.Dirty, true, d.Baseline, d.Candidate, d.Revision,
                            loaded.Candidate, response.Revision, CandidateEquals);
                        d.OwnerRead = owner.Decision == DraftOwnerReadDecision.ExternalChange ? owner : null;
                        // Unlike the compare path, any decision other than ExternalChange takes
                        // baseline, candidate and revision from the owner result. Both outcomes
                        // mark the draft loaded.
                        if (owner.Decision != DraftOwnerReadDecision.ExternalChange)
                        {
                            d.ExternalView = null;
                        }
                        if (owner.Decision != DraftOwnerReadDecision.ExternalChange)
                        {
                            d.View = loaded;
                            d.Baseline = Clone(owner.Baseline);
                            d.Candidate = Clone(owner.Candidate);
                            d.Revision = owner.Revision;
                        }
                        else
                        {
                            d.ExternalView = loaded;
                            d.View = loaded;
                        }
                        d.Loaded = true;
                    }
                    else
                    {
                        // Merging is attempted only when it was asked for and a loaded draft has
                        // edits, with dirty passed as true. Any other read replaces the whole
                        // draft with the server's values and revision.
                        if (d.PreserveDraftOnRead && d.Loaded && d.Dirty)
                        {
                            DraftOwnerReadResult<ModuleConfigurationCandidate> owner = DraftRefreshState.Apply(
                                d.Loaded, true, true, d.Baseline, d.Candidate, d.Revision,
                                loaded.Candidate, response.Revision, CandidateEquals);
                            d.OwnerRead = owner.Decision == DraftOwnerReadDecision.ExternalChange ? owner : null;
                            d.ExternalView = owner.Decision == DraftOwnerReadDecision.ExternalChange ? loaded : null;
                            d.View = loaded;
                            if (owner.Decision != DraftOwnerReadDecision.ExternalChange)
                            {
                                d.Baseline = Clone(owner.Baseline);
                                d.Candidate = Clone(owner.Candidate);
                                d.Revision = owner.Revision;
                            }
                        }
                        else
                        {
                            d.View = loaded;
                            d.Baseline = Clone(loaded.Candidate);
                            d.Candidate = Clone(d.Baseline);
                            d.Revision = response.Revision;
                            d.OwnerRead = null;
                            d.ExternalView = null;
                        }
                        d.Loaded = true;
                    }
                    d.Error = "";
                }
            }
            catch
            {
                d.Error = "Could not load supported configuration. Check that client and server modules have matching versions.";
                _message = d.Error;
                if (d.ReopenRead || d.ExternalCompareRead)
                {
                    d.ExternalView = null;
                    d.OwnerRead = DraftRefreshState.Apply(d.Loaded, d.Dirty, false, d.Baseline, d.Candidate,
                        d.Revision, null, "", CandidateEquals);
                }
            }
            // Computed before the flags are reset, because the reset clears ExternalCompareRead.
            bool showComparison = d.ExternalCompareRead && d.OwnerRead?.Decision
                    == DraftOwnerReadDecision.ExternalChange;
            // Reached after success, an error status or an exception, but never after a Pending
            // return. Clearing d.Request is what lets CompareOwnerChanges start another read.
            d.CompareRead = false;
            d.PreserveDraftOnRead = false;
            d.ReopenRead = false;
            d.ExternalCompareRead = false;
            d.Request = null; _indicatorsDirty = true; _redraw = true;
            // Clear the text the refresh path displayed only when its last
            // masked read finishes; an earlier failure may remain visible.
            if (_refreshReads.Remove(d) && _refreshReads.Count == 0 && _message == RefreshingSavedSettings)
            {
                _message = "";
            }
            // The dialog opens only after the draft's state has been settled.
            if (showComparison)
            {
                ShowOwnerComparison(d);
            }
        }

        /// <summary>
        /// Two candidates count as equal when their serialized payload text matches exactly.
        /// </summary>
        private static bool CandidateEquals(ModuleConfigurationCandidate left, ModuleConfigurationCandidate right)
        {
            return ModuleConfigProtocolV1.SerializePayload(left)
                == ModuleConfigProtocolV1.SerializePayload(right);
        }

        /// <summary>
        /// A missing draft or a draft with no pending owner result never blocks saving.
        /// </summary>
        private static bool BlocksSave(ConfigurationPanel.Draft draft)
        {
            return draft?.OwnerRead != null
                && DraftRefreshState.BlocksSave(draft.OwnerRead.Decision);
        }

        /// <summary>
        /// Ignored while the panel is locked or a read for this draft is still in flight. The flag
        /// set here tells AdvanceRead to run the external-compare merge when the answer arrives.
        /// </summary>
        private void CompareOwnerChanges(ConfigurationPanel.Draft draft)
        {
            if (Locked || draft.Request != null)
            {
                return;
            }
            draft.ExternalCompareRead = true;
            BeginRead(draft, "Read");
            _message = UiText.Get("Checking current settings…");
            _redraw = true;
        }

        /// <summary>
        /// Lists only settings where the baseline differs from the current value or the draft
        /// differs from it. Before 5, current 5, draft 7 is shown; 5, 5, 5 is not. A lookup failure
        /// on any setting marks the review incomplete, which disables Keep my draft.
        /// </summary>
        private void ShowOwnerComparison(ConfigurationPanel.Draft draft)
        {
            if (!IsOpen || draft.OwnerRead?.Owner == null || draft.ExternalView == null)
            {
                return;
            }
            RectTransform body = Modal(UiText.Get("Review changed settings"), 710f, 650f, 20f, 12f);
            RectTransform content = Scroll(body, 20f, 60f, 660f, 440f);
            float y = 4f;
            bool complete = true;
            Label(content, UiText.Get("Review the current settings and your draft. Choose Keep my draft to continue; saving still requires Save module or Save All."), 5f, y, 625f, 50f, 15f, true);
            y += 56f;
            foreach (ConfigurationDescriptor descriptor in draft.ExternalView.Descriptors)
            {
                try
                {
                    string before = CandidateValue(draft.Baseline, descriptor);
                    string current = CandidateValue(draft.OwnerRead.Owner, descriptor);
                    string staged = CandidateValue(draft.Candidate, descriptor);
                    if (before != current || staged != current)
                    {
                        string row = UiText.Format("{0} | before: {1} | current: {2} | draft: {3}",
                            UiText.Get(descriptor.Label), before.Trim(), current.Trim(), staged.Trim());
                        TMP_Text text = Label(content, row, 5f, y, 625f, 60f, 14f, true);
                        // Measure before placing the next card. Fixed rows
                        // overlapped ordinary four-line descriptions.
                        text.ForceMeshUpdate(false, false);
                        // Each card is at least 48 px tall. Text with a preferred height of 60
                        // gets 72 px, and the next card starts 78 px lower.
                        float height = Math.Max(48f, text.preferredHeight + 12f);
                        Place((RectTransform)text.transform, 5f, y, 625f, height);
                        y += height + 6f;
                    }
                }
                catch
                {
                    complete = false;
                }
            }
            if (!complete)
            {
                Label(content, UiText.Get("Some current settings could not be compared. Keep the draft blocked and try Compare changes again."), 5f, y, 625f, 48f, 15f, true);
                y += 54f;
            }
            // The scroll content is never shorter than its 440 px viewport.
            content.sizeDelta = new Vector2(640f, Math.Max(440f, y + 10f));
            Button(body, UiText.Get("Keep my draft"), 20f, 555f, 650f, () =>
            {
                // Accepting keeps the current draft against the owner's values and adopts the
                // newer view. Clearing OwnerRead makes BlocksSave return false again.
                DraftOwnerReadResult<ModuleConfigurationCandidate> accepted
                    = draft.OwnerRead.AcceptOwner(draft.Candidate);
                draft.View = draft.ExternalView;
                draft.Baseline = Clone(accepted.Baseline);
                draft.Candidate = Clone(accepted.Candidate);
                draft.Revision = accepted.Revision;
                draft.OwnerRead = null;
                draft.ExternalView = null;
                CloseModal();
                _message = UiText.Get("Current settings reviewed. Your draft is kept; choose Save module or Save All to apply it.");
                _redraw = true;
            }, complete, false, true);
        }

        private static string CandidateValue(ModuleConfigurationCandidate candidate,
            ConfigurationDescriptor row)
        {
            // Wrapper rows index Cfg by the id minus its four-character "cfg:" prefix, and the
            // indexer throws if that key is absent. ShowOwnerComparison catches the exception and
            // counts it as an incomplete comparison. Module rows are read from the YAML with
            // ConfigurationFields.Get.
            return row.StableId.StartsWith("cfg:")
                ? candidate.Cfg[row.StableId.Substring(4)]
                : ConfigurationFields.Get(candidate.Yaml, row.StableId);
        }
    }
}
