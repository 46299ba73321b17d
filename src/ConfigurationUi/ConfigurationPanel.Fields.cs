/*
 * Draws one settings row per descriptor, picking a control by the row's Kind: a toggle or flip
 * button, inline choices or a dropdown, a creature-list or portal-rules modal, a key-capture pair,
 * or a text box with an optional slider. Each control stages its edit through Set on the draft.
 * Hotkey capture is a small state machine: BeginHotkeyCapture marks the row, ProcessHotkeyCapture
 * is polled once per frame, and StageCapturedShortcut ends the capture before staging. Module
 * reads start in BeginRead and are driven by repeated AdvanceRead calls, which poll while the
 * module answers Pending and then merge the returned view into the draft according to per-draft
 * read flags. When a compare finds outside changes, ShowOwnerComparison lists the differing values
 * and lets the user keep their draft.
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

namespace TeleportEverything.ConfigurationUi;

internal sealed partial class ConfigurationPanel : IDisposable
{
    /// <summary>
    /// Lays out one row at the position given by the _rows counter. In the full layout it advances
    /// _rows by the extra rows a long help text needs, so the next row starts below this one. In
    /// compact layout it temporarily redirects _content into a tip container and restores it at the
    /// end.
    /// </summary>
    private void DrawField(Draft draft, ConfigurationDescriptor row, int offset = 0)
    {
        // The post-increment uses the old row index for placement, so RowStripeColor below sees
        // the incremented count.
        int y = _rows++ * RowStep + offset;
        bool enabled = Enabled(draft, row, out string reason);
        string value = Value(draft, row);
        RectTransform stripe = Box(_content, "Setting row", RowStripeColor(_rows));
        stripe.GetComponent<Image>().raycastTarget = false;
        // Only "cfg:" rows are renamed through WrapperConfigLabel; all other rows keep the
        // descriptor label, and both are translated.
        string displayedLabel = UiText.Get(row.StableId.StartsWith("cfg:", StringComparison.Ordinal) ? WrapperConfigLabel(row.StableId, row.Label) : row.Label);
        // The suffix is added only when the descriptor itself is disabled and the reason carries
        // the server prefix, not when Enabled refused the row for another reason.
        if (!row.Enabled && reason.StartsWith("Disabled by server:", StringComparison.Ordinal))
            displayedLabel += UiText.Get(" (server disabled)");
        // An enabled row shows its help text, and a disabled row shows why it is disabled.
        string displayedReason = enabled ? row.Help : reason;
        if (enabled && row.StableId.Equals("cfg:General/Enable Mod", StringComparison.OrdinalIgnoreCase))
            displayedReason = "Turns this module's transport features on or off. [Server synchronized]";
        else if (enabled && row.StableId.Equals("cfg:General/Enable Quick Teleport", StringComparison.OrdinalIgnoreCase))
            displayedReason = "Turns QuickTeleport on or off for everyone. [Server synchronized]";
        // The fixed prefix is translated as a format and the detail after it is translated on its
        // own, so both parts can be localized.
        displayedReason = displayedReason.StartsWith("Disabled by server: ", StringComparison.Ordinal)
            ? UiText.Format("Disabled by server: {0}", UiText.Get(displayedReason.Substring("Disabled by server: ".Length)))
            : UiText.Get(displayedReason);
        // A non-empty EffectiveYaml means the server limits the value; the decoded limit is placed
        // before the reason.
        if (row.EffectiveYaml != "")
            displayedReason = UiText.Format("Effective server-limited value: {0}. {1}", Scalar(row.EffectiveYaml), displayedReason);
        int reasonRows = 1;
        int indent = 0;
        float singleLineReasonHeight = 0f;
        // Full layout only: a hidden probe label measures the wrapped reason height, and from that
        // the row gets enough stripe rows to hold a 31-unit title, the reason and some padding.
        if (!_compact)
        {
            TMP_Text probe = Label(_content, displayedReason, 16f, y, NameW, 38f, 15f, true);
            singleLineReasonHeight = Mathf.Max(18f, probe.GetPreferredValues(probe.text, NameW, float.PositiveInfinity).y);
            // Destroy is deferred until the end of the frame, so the probe is also deactivated to
            // keep it from being drawn meanwhile.
            probe.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(probe.gameObject);
            // For example, a 40-unit reason gives 33 + 40 + 6 = 79, which spans two rows when
            // RowStep is 60 and one row when it is 80.
            reasonRows = Math.Max(1, (int)Math.Ceiling((33f + singleLineReasonHeight + 6f) / RowStep));
            // _rows has already been advanced once for this row, so only the additional rows are
            // added.
            _rows += reasonRows - 1;
        }
        // Two units are taken off so that neighbouring stripes keep a visible gap.
        int rowHeight = reasonRows * RowStep - 2;
        Place(stripe, 8f, y, 1076f, rowHeight);
        // In full layout the 42-unit control is centred vertically within the whole stripe.
        int controlY = _compact ? y + 3 : y + (rowHeight - 42) / 2;
        // Centres the title plus reason block. For example, a 98-unit row with an 18-unit reason
        // gives (98 - 49) / 2 = 24.5, so the text starts 24 units down.
        float titleOffset = _compact ? 0f : (rowHeight - (31f + singleLineReasonHeight)) / 2f;
        int textY = _compact ? y + 9 : y + (int)titleOffset;
        // Centres the two-line shortcut block, which is 74 units tall, used by the
        // KeyboardShortcut branch.
        if (!_compact) indent = (rowHeight - 74) / 2;
        RectTransform previousContent = _content;
        if (_compact)
        {
            // Every label and control created until the restore at the end of this method goes
            // into this tip container.
            _content = BeginRowTip(y, displayedLabel, displayedReason);
        }
        TMP_Text title = Ellipsize(Label(_content, displayedLabel, 16f, textY, NameW, 30f, 20f, true));
        title.alignment = TextAlignmentOptions.MidlineLeft;
        if (!enabled) title.color = new Color(0.57f, 0.54f, 0.48f);
        if (!_compact)
            Label(_content, displayedReason, 16f, textY + 31, NameW, singleLineReasonHeight + 2f, 15f, true);

        // Force Server Config is drawn as a button that stages the opposite of the current value.
        // Its value is a plain "True"/"False" string that bool.Parse reads directly.
        if (row.Kind == "Toggle" && row.StableId.Equals("cfg:General/Force Server Config", StringComparison.OrdinalIgnoreCase))
        {
            bool yes = bool.Parse(value);
            Button button = Button(_content, yes ? "Enabled" : "Disabled", ControlX, controlY, ControlW, () => Set(draft, row, yes ? "False" : "True"), enabled);
            button.gameObject.name = row.StableId;
            TMP_Text? label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.color = new Color(0.92f, 0.91f, 0.86f);
            FieldState(button, enabled);
        }
        else if (row.Kind == "Toggle")
        {
            // "cfg:" values are raw "True"/"False" strings, while module values are serialized
            // payloads and must be decoded first.
            bool yes = row.StableId.StartsWith("cfg:") ? bool.Parse(value) : ModuleConfigProtocolV1.DeserializePayload<bool>(value);
            Toggle toggle = Toggle(_content, yes ? "Enabled" : "Disabled", ControlX, controlY, ControlW, yes, v => Set(draft, row, v ? "True" : "False"));
            toggle.gameObject.name = row.StableId;
            FieldState(toggle, enabled);
        }
        else if (row.Kind == "Enum")
        {
            // Builds parallel arrays of raw values and display labels, plus a reverse map from
            // label to raw value. Two allowed values with the same label would make ToDictionary
            // throw.
            var allowedValues = row.AllowedValues.ToArray();
            string[] displayOptions = allowedValues.Select(v => ChoiceLabel(row.StableId, v)).ToArray();
            var valuesByDisplay = displayOptions
                .Select((display, index) => (display, value: allowedValues[index]))
                .ToDictionary(x => x.display, x => x.value, StringComparer.Ordinal);

            // The stored value is a serialized payload, so it is decoded before being matched
            // against the labels.
            string selectedValue = Scalar(value);
            string selectedDisplay = ChoiceLabel(row.StableId, selectedValue);
            void SelectDisplay(string display) => Set(draft, row, valuesByDisplay[display]);

            int choiceCount = row.AllowedValues.Count;
            // One to three choices are shown inline; more than three, or none at all, use a
            // dropdown.
            if (choiceCount > 0 && choiceCount <= 3)
                InlineChoices(_content, row.StableId, displayOptions, selectedDisplay, ControlX, controlY, ControlW, SelectDisplay, enabled);
            else
            {
                // FindIndex yields -1 when the current value is not among the allowed values.
                int selected = Array.FindIndex(displayOptions, option => option.Equals(selectedDisplay, StringComparison.Ordinal));
                TMP_Dropdown? dropdown = Dropdown(_content, displayOptions, selected, ControlX, controlY, ControlW, 42f, i => Set(draft, row, allowedValues[i]), enabled);
                // When no dropdown could be created, a picker button opens a modal list with the
                // same labels instead.
                if (dropdown != null) dropdown.gameObject.name = row.StableId;
                else PickerButton(_content, selectedDisplay, ControlX, controlY, ControlW, () => ModalChoice(row.Label, displayOptions, Array.IndexOf(displayOptions, selectedDisplay), SelectDisplay), enabled).gameObject.name = row.StableId;
            }
        }
        else if (row.Kind == "StringList")
        {
            List<string> list = ModuleConfigProtocolV1.DeserializePayload<List<string>>(value);
            // The summary shows the first three names, followed by an ellipsis when there are
            // more. An empty list is worded by whether the id ends in ".Allow".
            string summary = list.Count == 0 ? UiText.Get(row.StableId.EndsWith(".Allow", StringComparison.Ordinal) ? "No creatures allowed" : "No creatures blocked") : string.Join(", ", list.Take(3)) + (list.Count > 3 ? "…" : "");
            // The modal's chosen names are serialized back into a payload before being staged.
            PickerButton(_content, summary, ControlX, controlY, ControlW, () => ModalCreatures(row.Label, list, chosen => Set(draft, row, ModuleConfigProtocolV1.SerializePayload(chosen))), enabled).gameObject.name = row.StableId;
        }
        else if (row.Kind == "PortalRules")
        {
            List<PortalRuleDraft> rules = ModuleConfigProtocolV1.DeserializePayload<List<PortalRuleDraft>>(value);
            // The label shows how many rules the stored payload holds; the modal's result is
            // serialized and staged.
            Button(_content, UiText.Get("Edit portal rules") + $" ({rules.Count})", ControlX, controlY, ControlW, () => ModalPortals(rules, updated => Set(draft, row, ModuleConfigProtocolV1.SerializePayload(updated))), enabled).gameObject.name = row.StableId;
        }
        else if (row.Kind == "KeyboardShortcut")
        {
            // While this exact draft and row are capturing, a prompt replaces the shortcut text.
            string displayShortcut = draft == _capturingDraft && row == _capturingRow ? "Press a key…" : ShortcutLabel(Scalar(value));
            if (_compact) Place(title.rectTransform, 16f, textY, 380f, 30f);
            if (_compact) Ellipsize(Label(_content, displayShortcut, 400f, controlY + 7, 230f, 28f, 17f, true)).alignment = TextAlignmentOptions.Right;
            else Label(_content, displayShortcut, ControlX, y + 2 + indent, ControlW, 28f, 17f, true);
            int actionY = _compact ? controlY : y + 32 + indent;
            // Set key stays disabled while any capture is running, so only one row can listen at a
            // time.
            Button(_content, _capturingDraft == draft && _capturingRow == row ? "Listening…" : "Set key", ControlX, actionY, 100f, () => BeginHotkeyCapture(draft, row), enabled && _capturingDraft == null).gameObject.name = row.StableId + "/SetKey";
            // Clear stages an empty KeyboardShortcut in the TOML text form and is disabled when
            // the value is already "None".
            Button(_content, "Clear", 746, actionY, 80, () => Set(draft, row, BepInEx.Configuration.TomlTypeConverter.ConvertToString(default(BepInEx.Configuration.KeyboardShortcut), typeof(BepInEx.Configuration.KeyboardShortcut))), enabled && Scalar(value) != "None").gameObject.name = row.StableId + "/Clear";
        }
        else
        {
            bool sliderRow = false;
            double rowRawValue = 0;
            float rowStep = 0f, rowMin = 0f, rowMax = 0f;
            bool rowWhole = false;
            // A slider is offered only for Number rows whose bounds are both set, ordered, and
            // within float range, and whose current value parses with the invariant culture to a
            // finite number.
            if (row.Kind == "Number" && row.Minimum != null && row.Maximum != null && row.Maximum > row.Minimum && row.Minimum >= float.MinValue && row.Maximum <= float.MaxValue && double.TryParse(Scalar(value), NumberStyles.Float, CultureInfo.InvariantCulture, out rowRawValue) && !double.IsNaN(rowRawValue) && !double.IsInfinity(rowRawValue))
            {
                sliderRow = true;
                rowMin = (float)row.Minimum.Value; rowMax = (float)row.Maximum.Value;
                rowWhole = false;
                // Since rowWhole is false, the step is 0.01 when the range is narrower than 0.1
                // and 0.05 otherwise; a 0 to 1 range, for example, gets 0.05.
                rowStep = rowWhole ? 1f : rowMax - rowMin < .1f ? .01f : .05f;
            }
            Slider? rowNumberSlider = null;
            TMP_InputField? rowInput = null;
            // "cfg:" rows show their raw text, and module rows show the decoded scalar.
            string rowText = row.StableId.StartsWith("cfg:") ? value : Scalar(value);
            // For slider rows the box starts from the snapped value, so it agrees with the slider
            // position.
            if (sliderRow) rowText = SnapNumber((float)rowRawValue, rowStep, rowMin, rowMax, rowWhole);
            // Typed text is parsed with the invariant culture and snapped to the slider grid
            // before it is stored. Text that is no number is refused, and the redraw shows the
            // draft's value again.
            rowInput = InputBox(_content, rowText, ControlX, controlY, ControlW, 42f, value => { if (!sliderRow) Set(draft, row, value); else if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float typed)) Set(draft, row, SnapNumber(typed, rowStep, rowMin, rowMax, rowWhole)); else { _message = "This value could not be staged. Check its format."; _contentRedraw = true; } });
            rowInput.gameObject.name = row.StableId;
            FieldState(rowInput, enabled);
            if (sliderRow)
            {
                // On slider rows the text box moves to the right of the 300-unit slider.
                if (_compact) Place((RectTransform)rowInput.transform, 950f, controlY, 125f, 42f);
                else Place((RectTransform)rowInput.transform, 950f, controlY - 2, 125f, 46f);
                // last holds the most recently staged snapped value and is shared with the slider
                // callback. For example, 0.37 with a 0.05 step rounds 7.4 to 7 and becomes 0.35.
                float last = Mathf.Clamp(Mathf.Round((float)rowRawValue / rowStep) * rowStep, rowMin, rowMax);
                rowNumberSlider = NumberSlider(_content, ControlX, controlY + 2, 300f, rowMin, rowMax, last, v =>
                {
                    float stepped = Mathf.Clamp(Mathf.Round(v / rowStep) * rowStep, rowMin, rowMax);
                    // Drag events that stay within half a step of the last staged value are
                    // ignored, so the same value is not staged repeatedly.
                    if (Mathf.Abs(stepped - last) < rowStep / 2f) return;
                    last = stepped;
                    string text = SnapNumber(stepped, rowStep, rowMin, rowMax, rowWhole);
                    Set(draft, row, text);
                    // SetTextWithoutNotify keeps the text box's own handler from staging the value
                    // a second time.
                    rowInput.SetTextWithoutNotify(text);
                });
                rowNumberSlider.gameObject.name = row.StableId + "/slider";
                FieldState(rowNumberSlider, enabled);
            }
        }
        // Restores the real content container after compact mode redirected it to the row tip.
        _content = previousContent;
    }
    /// <summary>
    /// Stores the start frame so that the click which began the capture is not read as the new key.
    /// </summary>
    private void BeginHotkeyCapture(Draft draft, ConfigurationDescriptor row)
    {
        _capturingDraft = draft; _capturingRow = row; _captureStartFrame = Time.frameCount; _pendingModifier = null; _captureActive = true;
        _message = "Press a keyboard key. Escape cancels."; _contentRedraw = true;
    }

    /// <summary>
    /// If a capture was running, the current frame is kept in _captureSuppressThroughFrame; all
    /// capture state is then cleared.
    /// </summary>
    private void CancelHotkeyCapture()
    {
        if (_captureActive) _captureSuppressThroughFrame = Time.frameCount;
        _capturingDraft = null; _capturingRow = null; _captureStartFrame = -1;
        _pendingModifier = null; _captureActive = false;
    }

    private void ProcessHotkeyCapture()
    {
        // Does nothing without an active capture row, or on the frame the capture started.
        if (_capturingDraft == null || _capturingRow == null || Time.frameCount <= _captureStartFrame) return;
        // Keeps only KeyCode values above None up to Menu, which leaves out the mouse and joystick
        // codes Unity numbers after Menu.
        var keys = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>()
            .Where(key => key > KeyCode.None && key <= KeyCode.Menu).ToArray();
        KeyCode[] modifiers = { KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand, KeyCode.LeftWindows, KeyCode.RightWindows, KeyCode.AltGr };
        foreach (KeyCode modifier in modifiers)
            if (UnityEngine.Input.GetKeyDown(modifier)) _pendingModifier = modifier;
        foreach (KeyCode key in keys)
        {
            // The first non-modifier pressed this frame becomes the key, and every modifier still
            // held becomes part of the shortcut.
            if (!modifiers.Contains(key) && UnityEngine.Input.GetKeyDown(key))
            {
                StageCapturedShortcut(key, modifiers.Where(UnityEngine.Input.GetKey).ToArray());
                return;
            }
        }
        // When no other key came before the remembered modifier is released, that modifier becomes
        // the key, together with any other modifiers still held.
        if (_pendingModifier.HasValue && UnityEngine.Input.GetKeyUp(_pendingModifier.Value))
            StageCapturedShortcut(_pendingModifier.Value, modifiers.Where(key => key != _pendingModifier.Value && UnityEngine.Input.GetKey(key)).ToArray());
    }
    /// <summary>
    /// Copies the target row before CancelHotkeyCapture clears it, so the capture ends even if
    /// nothing is staged.
    /// </summary>
    private void StageCapturedShortcut(KeyCode key, KeyCode[] modifiers)
    {
        Draft? draft = _capturingDraft; ConfigurationDescriptor? row = _capturingRow;
        CancelHotkeyCapture();
        if (draft == null || row == null) return;
        Set(draft, row, BepInEx.Configuration.TomlTypeConverter.ConvertToString(new BepInEx.Configuration.KeyboardShortcut(key, modifiers), typeof(BepInEx.Configuration.KeyboardShortcut)));
    }

    /// <summary>
    /// Decodes a serialized scalar payload and trims it. If decoding throws, including on a null
    /// result, the raw text is trimmed and returned instead.
    /// </summary>
    private static string Scalar(string yaml)
    {
        try { return ModuleConfigProtocolV1.DeserializePayload<string>(yaml).Trim(); }
        catch { return yaml.Trim(); }
    }

    /// <summary>
    /// Each read gets a fresh request id and a 15-second deadline. A NextPoll of MinValue makes the
    /// next AdvanceRead send at once, and Poll false makes that send use the requested operation.
    /// </summary>
    private void BeginRead(Draft d, string operation)
    {
        d.Request = new UiConfigRequest { RequestId = Guid.NewGuid().ToString("N"), Operation = operation, Scope = d.Scope };
        d.Deadline = DateTime.UtcNow.AddSeconds(15); d.NextPoll = DateTime.MinValue; d.Poll = false;
    }

    /// <summary>
    /// Meant to be called repeatedly while d.Request is set; it returns early until NextPoll has
    /// passed.
    /// </summary>
    private void AdvanceRead(Draft d)
    {
        if (DateTime.UtcNow < d.NextPoll) return;
        UiConfigRequest request = d.Request!;
        string requestedOperation = request.Operation;
        try
        {
            // Works on a clone so that switching to "Poll" leaves the stored request unchanged for
            // later attempts.
            UiConfigRequest attempt = Clone(request);
            if (d.Poll) attempt.Operation = "Poll";
            string responseBytes = d.Module.Exchange(ModuleConfigProtocolV1.WriteRequest(attempt));
            UiConfigResponse response = ModuleConfigProtocolV1.ReadResponse(responseBytes);
            // A response for another request id is thrown as an error and handled by the catch
            // below.
            if (response.RequestId != request.RequestId) throw new InvalidOperationException();
            // Pending before the deadline schedules another poll 250 ms later and leaves every
            // flag in place. Pending after the deadline falls through to the error branch.
            if (response.Status == "Pending" && DateTime.UtcNow < d.Deadline) { d.Poll = true; d.NextPoll = DateTime.UtcNow.AddMilliseconds(250); return; }
            if (response.Status != "Ok")
            {
                d.Error = UiText.Get(response.Status) + ": " + UiText.Get(Scalar(response.Payload));
                _message = d.Error;
                // For reopen and outside-change checks, the failure is still passed through
                // DraftRefreshState, so the draft gets a failed owner-read result.
                if (d.ReopenRead || d.ExternalCompareRead)
                {
                    d.ExternalView = null;
                    d.OwnerRead = DraftRefreshState.Apply(d.Loaded, d.Dirty, succeeded: false, d.Baseline, d.Candidate, d.Revision, null, "", CandidateEquals);
                }
            }
            else if (requestedOperation == "Defaults") { d.Candidate = ModuleConfigProtocolV1.DeserializePayload<ModuleConfigurationCandidate>(response.Payload); _message = "Defaults staged. Save to apply."; }
            else
            {
                ModuleConfigurationView view = ModuleConfigProtocolV1.DeserializePayload<ModuleConfigurationView>(response.Payload);
                // A plain compare read only records the view and its revision and leaves the draft
                // untouched.
                if (d.CompareRead) { d.Compared = view; d.ComparedRevision = response.Revision; }
                else if (d.ExternalCompareRead)
                {
                    var owner = DraftRefreshState.Apply(d.Loaded, d.Dirty, succeeded: true, d.Baseline, d.Candidate, d.Revision, view.Candidate, response.Revision, CandidateEquals);
                    // An outside change keeps the draft as it is and holds the server view for the
                    // comparison dialog.
                    if (owner.Decision == DraftOwnerReadDecision.ExternalChange) { d.OwnerRead = owner; d.ExternalView = view; d.View = view; }
                    else
                    {
                        d.OwnerRead = null; d.ExternalView = null; d.View = view;
                        // Adopt takes the merged baseline, candidate and revision from
                        // DraftRefreshState, as copies.
                        if (owner.Decision == DraftOwnerReadDecision.Adopt)
                        {
                            d.Baseline = Clone(owner.Baseline!); d.Candidate = Clone(owner.Candidate!); d.Revision = owner.Revision;
                        }
                        _message = UiText.Get("Current settings checked. Your draft is kept.");
                    }
                }
                else if (d.ReopenRead)
                {
                    // A reopen read either adopts the merged state or, on an outside change, keeps
                    // the draft and stores the view for review; either way the draft counts as
                    // loaded.
                    var reopened = DraftRefreshState.Apply(d.Loaded, d.Dirty, succeeded: true, d.Baseline, d.Candidate, d.Revision, view.Candidate, response.Revision, CandidateEquals);
                    d.OwnerRead = reopened.Decision == DraftOwnerReadDecision.ExternalChange ? reopened : null;
                    if (reopened.Decision != DraftOwnerReadDecision.ExternalChange) d.ExternalView = null;
                    if (reopened.Decision != DraftOwnerReadDecision.ExternalChange)
                    {
                        d.View = view; d.Baseline = Clone(reopened.Baseline!); d.Candidate = Clone(reopened.Candidate!); d.Revision = reopened.Revision;
                    }
                    else
                    {
                        d.ExternalView = view; d.View = view;
                    }
                    d.Loaded = true;
                }
                else
                {
                    // A loaded draft with edits is reconciled against the new view instead of
                    // being overwritten.
                    if (d.PreserveDraftOnRead && d.Loaded && d.Dirty)
                    {
                        var reconciled = DraftRefreshState.Apply(d.Loaded, true, true, d.Baseline, d.Candidate, d.Revision, view.Candidate, response.Revision, CandidateEquals);
                        d.OwnerRead = reconciled.Decision == DraftOwnerReadDecision.ExternalChange ? reconciled : null;
                        d.ExternalView = reconciled.Decision == DraftOwnerReadDecision.ExternalChange ? view : null;
                        d.View = view;
                        if (reconciled.Decision != DraftOwnerReadDecision.ExternalChange)
                        {
                            d.Baseline = Clone(reconciled.Baseline!); d.Candidate = Clone(reconciled.Candidate!); d.Revision = reconciled.Revision;
                        }
                    }
                    else
                    {
                        // Otherwise the draft is reset to the server's values; the baseline and
                        // the candidate are separate copies, so later edits do not touch the
                        // baseline.
                        d.View = view; d.Baseline = Clone(view.Candidate); d.Candidate = Clone(d.Baseline); d.Revision = response.Revision;
                        d.OwnerRead = null; d.ExternalView = null;
                    }
                    d.Loaded = true;
                }
                d.Error = "";
            }
        }
        catch
        {
            // Any exception counts as a failed read, including a mismatched id, a failed exchange,
            // or a payload that cannot be deserialized.
            d.Error = "Could not load supported configuration. Check that client and server modules have matching versions.";
            _message = d.Error;
            if (d.ReopenRead || d.ExternalCompareRead)
            {
                d.ExternalView = null;
                d.OwnerRead = DraftRefreshState.Apply(d.Loaded, d.Dirty, succeeded: false, d.Baseline, d.Candidate, d.Revision, null, "", CandidateEquals);
            }
        }
        // Evaluated before the flags below are cleared, because the dialog depends on this read
        // having been an outside-change check.
        bool showOwnerComparison = d.ExternalCompareRead && d.OwnerRead?.Decision == DraftOwnerReadDecision.ExternalChange;
        // Every finished read, successful or not, clears all read flags and the request, so the
        // next read starts plain.
        d.CompareRead = false; d.PreserveDraftOnRead = false; d.ReopenRead = false; d.ExternalCompareRead = false; d.Request = null;
        _indicatorsDirty = true; _redraw = true;
        if (showOwnerComparison)
            ShowOwnerComparison(d);
    }

    private static bool CandidateEquals(ModuleConfigurationCandidate left, ModuleConfigurationCandidate right)
        => DraftEquality.Equivalent(left, right);

    /// <summary>
    /// Saving is blocked only while an owner-read result exists and DraftRefreshState says its
    /// decision blocks saving.
    /// </summary>
    private static bool BlocksSave(Draft? draft)
        => draft?.OwnerRead != null && DraftRefreshState.BlocksSave(draft.OwnerRead.Decision);

    private void CompareOwnerChanges(Draft draft)
    {
        // Ignored while the panel is locked or another request on this draft is still in flight.
        if (Locked || draft.Request != null) return;
        draft.ExternalCompareRead = true;
        BeginRead(draft, "Read");
        _message = UiText.Get("Checking current settings…");
        _redraw = true;
    }

    private void ShowOwnerComparison(Draft draft)
    {
        // The dialog needs an open panel, the owner's candidate and the stored outside view;
        // without any of these it does nothing.
        if (!IsOpen || draft.OwnerRead?.Owner == null || draft.ExternalView == null) return;
        RectTransform dialog = Modal(UiText.Get("Review changed settings"), 710f, 650f, 20f, 12f);
        RectTransform content = Scroll(dialog, 20f, 60f, 660f, 440f);
        float contentY = 4f;
        const float rowX = 5f, width = 625f, rowGap = 6f, headerHeight = 50f;
        bool complete = true;
        Label(content, UiText.Get("Review the current settings and your draft. Choose Keep my draft to continue; saving still requires Save module or Save All."), rowX, contentY, width, headerHeight, 15f, true);
        contentY += headerHeight + rowGap;
        // Lists only settings where the baseline, the current owner value or the draft differ. Any
        // descriptor whose lookup throws marks the list as incomplete.
        foreach (var descriptor in draft.ExternalView.Descriptors)
        {
            try
            {
                string before = CandidateValue(draft.Baseline, descriptor);
                string current = CandidateValue(draft.OwnerRead.Owner, descriptor);
                string mine = CandidateValue(draft.Candidate, descriptor);
                // Skipped when all three values are the same.
                if (before == current && mine == current) continue;
                string text = UiText.Format("{0} | before: {1} | current: {2} | draft: {3}", UiText.Get(descriptor.Label), before.Trim(), current.Trim(), mine.Trim());
                TMP_Text row = Label(content, text, rowX, contentY, width, 60f, 14f, true);
                row.ForceMeshUpdate();
                // Each entry is at least 48 units tall; longer text grows the entry to the
                // measured height plus 12.
                float rowHeight = Math.Max(48f, row.preferredHeight + 12f);
                Place(row.rectTransform, rowX, contentY, width, rowHeight);
                contentY += rowHeight + rowGap;
            }
            catch { complete = false; }
        }
        if (!complete)
        {
            const string incompleteMessage = "Some current settings could not be compared. Keep the draft blocked and try Compare changes again.";
            Label(content, UiText.Get(incompleteMessage), rowX, contentY, width, 48f, 15f, true);
            contentY += 48f + rowGap;
        }
        // The scroll content is kept at least as tall as its 440-unit viewport.
        content.sizeDelta = new Vector2(640f, Math.Max(440f, contentY + 10f));
        // Keep my draft is disabled while the comparison is incomplete, so the draft stays
        // blocked.
        Button(dialog, UiText.Get("Keep my draft"), 20f, 555f, 650f, () =>
        {
            // AcceptOwner yields the baseline, candidate and revision to continue from; copies are
            // stored and the owner-read state is cleared, which unblocks saving.
            DraftOwnerReadResult<ModuleConfigurationCandidate> result = draft.OwnerRead!.AcceptOwner(draft.Candidate!);
            draft.View = draft.ExternalView; draft.Baseline = Clone(result.Baseline!); draft.Candidate = Clone(result.Candidate!); draft.Revision = result.Revision;
            draft.OwnerRead = null; draft.ExternalView = null; CloseModal();
            _message = UiText.Get("Current settings reviewed. Your draft is kept; choose Save module or Save All to apply it.");
            _redraw = true;
        }, complete);
    }
    /// <summary>
    /// "cfg:" ids index the Cfg map without their four-character prefix, and other ids are read
    /// from the YAML. A missing key throws, which ShowOwnerComparison counts as incomplete.
    /// </summary>
    private static string CandidateValue(ModuleConfigurationCandidate candidate, ConfigurationDescriptor row)
        => row.StableId.StartsWith("cfg:")
            ? candidate.Cfg[row.StableId.Substring(4)]
            : ConfigurationFields.Get(candidate.Yaml, row.StableId);

    /// <summary>
    /// Gives some "cfg:" settings a friendlier display label and falls back to the descriptor label
    /// for every other id.
    /// </summary>
    private static string WrapperConfigLabel(string stableId, string fallback)
    {
        string id = stableId.Substring("cfg:".Length);
        return id switch
        {
            "General/Force Server Config" => "Enforce Server Settings",
            "General/Enable Creature Teleport Diagnostics" => "Log Creature Transport Details",
            "General/Enable Cart Teleport Diagnostics" => "Log Cart Transport Details",
            "General/Log Skipped Animals" => "Log Skipped Creatures",
            "General/Portal Message Mode" => "Ally Preview Position",
            "General/Transport Message Mode" => "Enemy Preview and Completion Messages",
            "Controls/Previous Allies Mode Hotkey" => "Previous Ally Mode Hotkey",
            "Controls/Next Allies Mode Hotkey" => "Next Ally Mode Hotkey",
            _ => fallback
        };
    }
}
