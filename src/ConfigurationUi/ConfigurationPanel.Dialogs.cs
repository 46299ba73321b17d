/*
 * Builds and manages the configuration panel's modal dialogs: layout settings, reset confirmation,
 * save and reconciliation after an unclear save, option and list pickers, and portal rule editing.
 * Modal creates one dialog pane over a dark shade and first closes any open dialog, so at most one
 * dialog exists; CloseModal destroys it and makes the main window interactive again. Dialog
 * buttons usually call CloseModal before running their action, and pickers report their result
 * through callbacks rather than return values. Label, Button, Place and Box are the shared widget
 * helpers, placing children from a top-left origin with y growing downward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Branomex.Shared.ConfigurationUi;
using Branomex.Shared.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : IDisposable
    {
        /// <summary>
        /// Shows a one-row dialog for choosing the compact or expanded layout; nothing changes
        /// until Save is pressed.
        /// </summary>
        private void OpenConfigModal()
        {
            // Deselects the current UI element so a focused text field stops taking keys before
            // the dialog opens.
            if (IsTyping) EventSystem.current.SetSelectedGameObject(null);
    
            // Index 0 is Compact and 1 is Expanded, matching the order of layoutOptions; Save maps
            // index 0 back to compact = true.
            var layout = !_compactSetting.Value ? 1 : 0;
            var layoutOptions = new[] { UiText.Get("Compact"), UiText.Get("Expanded") };


            // Each row pairs a label with a callback that builds its control at the given pane and
            // y offset.
            var rows = new (string, Action<RectTransform, float>)[]
            {
               ("Layout", (pane, y) => Dropdown(pane, layoutOptions, layout, 208f, y, 324f, 42f,
                                      i => layout = i, true))
            };
    
            const float RowHeight = 56f;
            float bottomButtonHeight = 42f;
            float gap = 28f;
            // With one row: 76 + 56 + 20 + 42 + 28 = 222 pixels tall.
            float height = 76f + rows.Length * RowHeight + 20f + bottomButtonHeight + gap;
    
            var dialog = Modal("TeleportEverything settings", 560f, height, 28f, 20f);
    
            for (int i = 0; i < rows.Length; i++)
            {
                float rowY = 76f + i * RowHeight;
                Label(dialog, rows[i].Item1, 28f, rowY + 2f, 172f, 38f, 18f);
                rows[i].Item2(dialog, rowY);
            }
    
            // For a height of 222, buttons sit at y = 222 - 42 - 28 = 152.
            float buttonY = height - bottomButtonHeight - gap;
            float bw = 160f;
            float bgap = 24f;
            // Centers two 160-wide buttons and their 24 gap in 560: (560 - 320 - 24) / 2 = 108.
            float bx = (560f - bw * 2f - bgap) / 2f;
    
            NoWrapLabel(Button(dialog, "Save", bx, buttonY, bw,
                () =>
                {
                   // Writes the setting only on Save and asks for a redraw so the new layout takes
                   // effect.
                   _compactSetting.Value = layout == 0;
                   CloseModal();
                   _redraw = true;
                }));
                NoWrapLabel(Button(dialog, "Cancel", bx + bw + bgap, buttonY, bw,
               CloseModal));
        }
        /// <summary>
        /// Asks for confirmation, then rereads the current draft with the "Defaults" tag; the
        /// Creatures tab gets a longer warning because its draft spans two pages.
        /// </summary>
        private void Defaults() => ConfirmModal("Reset this module's draft?",
            _tab == "Creatures"
                ? "Resetting replaces this module's draft in the current scope, including both Creatures pages. It does not save. Choose Save module or Save All to apply the defaults."
                : "Resetting replaces this module's draft in the current scope. It does not save. Choose Save module or Save All to apply the defaults.",
            60f, 16f, ("Reset draft", () => { CloseModal(); if (Current != null) BeginRead(Current, "Defaults"); _redraw = true; }),
            ("Cancel", CloseModal));

        /// <summary>
        /// Offered when a save's outcome is unclear: either ask the save coordinator to check the
        /// original request, or reread saved settings for comparison.
        /// </summary>
        private void Reconcile()
        {

            var pane = Modal("Check whether settings were saved");
            Label(pane, UiText.Get("The save result is unclear. First check whether the original save reached the server. If it cannot be confirmed, compare saved settings with your draft before trying again. The panel never repeats an uncertain save automatically."), 20f, 60f, 650f, 90f, 18f);
            Button(pane, "Check original save", 20f, 175f, 300f, () => { CloseModal(); _save.BeginReconciliation(DateTime.UtcNow); });
            Button(pane, "Read and compare", 350f, 175f, 300f, () => {
                CloseModal();
                _comparing = true;
                // Only drafts in the current scope that were part of the pending save are reread;
                // clearing Compared marks them as not yet read back.
                foreach (var draft in _drafts.Values.Where(d => d.Scope == _scope && _saving.ContainsKey(d.Module.Guid)))
                {
                    draft.Compared = null;
                    draft.CompareRead = true;
                    BeginRead(draft, "Read");
                }
            });
            // Applied after both buttons exist so their long labels shrink instead of wrapping.
            foreach (var button in pane.GetComponentsInChildren<Button>(true)) NoWrapLabel(button);
        }

        /// <summary>
        /// Lists, for each draft in the pending save, whether its saved settings match, then each
        /// differing field with saved and draft values.
        /// </summary>
        private void ShowComparison()
        {
            // If the panel closed while reads were running, only a message is left for the user.
            if (!IsOpen) { _message = "Comparison is ready. Reopen the panel and select Check save status to compare again."; return; }
            var targets = _drafts.Values.Where(d => d.Scope == _scope && _saving.ContainsKey(d.Module.Guid)).ToList();
            var pane = Modal("Compare saved settings with your draft");
            var page = Scroll(pane, 20f, 60f, 660f, 440f);
            int row = 0;
            // The confirm button is enabled only when there is at least one target and all of them
            // were read back; a failed field lookup below also clears this.
            bool complete = targets.Count > 0 && targets.All(d => d.Compared != null);
            foreach (var draft in targets)
            {
                // Match is decided by comparing the serialized payloads as strings.
                Label(page, UiText.Format(draft.Compared == null
                    ? "{0}: could not read saved settings"
                    : ModuleConfigProtocolV1.SerializePayload(draft.Candidate) == ModuleConfigProtocolV1.SerializePayload(draft.Compared.Candidate)
                        ? "{0}: saved settings match this draft"
                        : "{0}: saved settings differ; this draft will be kept",
                    UiText.Get(draft.Module.Name)), 5f, row++ * 55, 625f, 50f, 18f);
                // StableIds beginning with "cfg:" look up the config dictionary by the rest of the
                // id; other ids are read from the YAML document.
                if (draft.Compared != null) foreach (var descriptor in draft.Compared.Descriptors)
                    try
                    {
                        string saved = descriptor.StableId.StartsWith("cfg:")
                            ? draft.Compared.Candidate.Cfg[descriptor.StableId.Substring(4)]
                            : ConfigurationFields.Get(draft.Compared.Candidate.Yaml, descriptor.StableId);
                        string current = Value(draft, descriptor);
                        if (saved != current) Label(page, UiText.Format("{0} | saved: {1} | draft: {2}", descriptor.StableId, saved.Trim(), current.Trim()), 5f, row++ * 55, 625f, 50f, 14f);
                    }
                    catch { complete = false; }
            }
            // Each row is 55 pixels; the content grows past the 440 viewport only when rows need
            // it, enabling scrolling.
            page.sizeDelta = new Vector2(640f, Math.Max(440, row * 55));
            Button(pane, "Confirm comparison and keep drafts", 20f, 555f, 650f, () => {
                // Adopts the saved state as each draft's view, baseline and revision while leaving
                // the candidate edits in place.
                foreach (var draft in targets) { draft.View = draft.Compared; draft.Baseline = Clone(draft.Compared.Candidate); draft.Revision = draft.ComparedRevision; }
                _saving.Clear();
                // Replaces the coordinator with a fresh one built from modules that have an
                // exchange, dropping any pending uncertain save.
                _save = new SaveCoordinator(_modules.Values.Where(m => m.Exchange != null).ToDictionary(m => m.Guid, m => m.Exchange));
                CloseModal(); _message = "Comparison complete. Drafts that differ from saved settings are kept; nothing was retried."; _redraw = true;
            }, complete);
        }

        /// <summary>
        /// Saves either every dirty draft in the current scope or only the current one, if dirty.
        /// </summary>
        private void Save(bool all)
        {
            // Nothing starts while the panel is locked.
            if (Locked) return;
            var drafts = (all ? _drafts.Values.Where(d => d.Scope == _scope && d.Dirty) : _drafts.Values.Where(d => d == Current && d.Dirty)).ToList();
            // Drafts that need a comparison first, or that are loading or read-only, stop the
            // whole save so none are half-saved.
            if (drafts.Any(BlocksSave)) { _message = UiText.Get("Compare changes before saving this draft."); _redraw = true; return; }
            if (drafts.Any(d => d.Request != null || !d.View.CanEdit)) { _message = "A dirty tab is loading or read-only. No settings were saved."; _redraw = true; return; }
            try
            {
                // Snapshots each candidate into _saving by module GUID; these are the drafts
                // Reconcile and ShowComparison later check.
                _saving.Clear();
                _savingScope = _scope;
                foreach (var draft in drafts)
                    _saving.Add(draft.Module.Guid, Clone(draft.Candidate));
                // Each candidate gets a fresh 32-hex-digit request id; the dialog closes only when
                // the coordinator reports the save began.
                if (_save.BeginApplyAll(drafts.Select(d => new PendingCandidate { ModuleGuid = d.Module.Guid, Scope = d.Scope, Revision = d.Revision, RequestId = Guid.NewGuid().ToString("N"), Payload = ModuleConfigProtocolV1.SerializePayload(d.Candidate) }).ToList(), DateTime.UtcNow)) { CloseModal(); _redraw = true; }
            }
            catch { _saving.Clear(); _savingScope = ""; _message = "The draft is too large or has an unsupported value. Nothing was saved."; _redraw = true; }
        }

        /// <summary>
        /// Shows a scrollable list of options; choosing one closes the dialog and calls set, Cancel
        /// calls cancel.
        /// </summary>
        private void Choose(string title, IEnumerable<string> options, Action<string> set,
                            Action cancel = null, string selected = null)
        {
            var pane = Modal(title);
            // Set after Modal because Modal calls CloseModal, which clears _cancelModal.
            _cancelModal = cancel;
            // Ally transport modes can also be switched with hotkeys, so the window
            // names those keys and pushes the choices down by one line.
            int messageHeight = 0;
            int viewportHeight = 470;
            // The title string decides whether the hotkey hint row appears; the list moves down 40
            // and loses 40 of height to keep the bottom fixed.
            if (title == "Ally Transport Mode")
            {
                Label(pane, UiText.Format("You can also change this in game with Previous: {0} or Next: {1}.", CurrentShortcut("Controls/Previous Allies Mode Hotkey"), CurrentShortcut("Controls/Next Allies Mode Hotkey")), 20f, 52f, 660f, 42f, 15f);
                messageHeight = 40;
                viewportHeight = 430;
            }
            var page = Scroll(pane, 20f, 62f + messageHeight, 660f, viewportHeight);
            int y = 0;
            foreach (string option in options)
            {
                // Each option is a 50-pixel row; the selected one is highlighted, and labels are
                // not localized.
                Button(page, option, 4f, y, 625f, () => { CloseModal(); set(option); }, true, option == selected, false);
                y += 50;
            }
            // An empty option sequence leaves y at 0 and shows a notice instead.
            if (y == 0) Label(page, UiText.Get("No choices are available for this setting."), 8f, 8f, 615f, 48f, 16f);
            page.sizeDelta = new Vector2(640f, Math.Max(viewportHeight, y));
            Button(pane, "Cancel", 20f, 575f, 650f, () => { CloseModal(); cancel?.Invoke(); });
        }

        /// <summary>
        /// Reads the hotkey from the current draft's saved baseline, not its unsaved edits; with no
        /// current draft or no key it reports "Unbound".
        /// </summary>
        private string CurrentShortcut(string key)
        {
            string value = null;
            return Current?.Baseline.Cfg.TryGetValue(key, out value) ?? false
                ? ShortcutLabel(value)
                : UiText.Get("Unbound");
        }

        /// <summary>
        /// Turns a stored shortcut string into readable text; blank or "None" means unbound.
        /// </summary>
        private static string ShortcutLabel(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Equals("None", StringComparison.OrdinalIgnoreCase))
                return UiText.Get("Unbound");
            try
            {
                // Parses with BepInEx's TOML converter and localizes key names only when the
                // game's localization exists.
                var shortcut = (KeyboardShortcut)TomlTypeConverter.ConvertToValue(value, typeof(KeyboardShortcut));
                return ShortcutHoverText.Format(shortcut, text =>
                    Localization.instance == null ? text : Localization.instance.Localize(text));
            }
            catch (ArgumentException) { return value; }
            catch (FormatException) { return value; }
        }

        /// <summary>
        /// Edits a list of IDs or patterns over a searchable catalog; a null list means inherit,
        /// and done receives null in that case.
        /// </summary>
        private void PickList(string title, List<string> selected, List<string> catalog, bool nullable, Action<List<string>> done, Action cancel = null)
        {
            // Works on a copy, so Cancel leaves the caller's list unchanged.
            var values = selected == null ? new List<string>() : new List<string>(selected); bool inherit = selected == null; string search = "";
            // Allowed Allies gets a shorter list to make room for an extra note at the bottom.
            bool allowedAlly = title == "Allowed Allies"; int listHeight = allowedAlly ? 275 : 345;
            // Some internal titles are shown under friendlier names; others are used as given.
            var pane = Modal(title == "Allow" ? "Allowed creatures" : title == "Deny" ? "Blocked creatures" : title == "Source tags" ? "Portal tags" : title == "Source prefabs" ? "Portal types" : title); _cancelModal = cancel;
            // refresh is declared before its real body so the row buttons inside it can call it
            // again.
            var list = Scroll(pane, 20f, 185f, 660f, listHeight); var count = Label(pane, "", 20f, 156f, 650f, 26f, 15f); Action refresh = () => { };

            refresh = () =>
            {
                // Children are detached before Destroy because Unity destroys them only at the end
                // of the frame; the new rows would otherwise sit beside the old ones.
                for (int i = list.childCount - 1; i >= 0; i--) { var child = list.GetChild(i); child.SetParent(null, false); Object.Destroy(child.gameObject); }
                // Rows are the catalog plus any selected values not in it, merged
                // case-insensitively, filtered by search and sorted; e.g. catalog [Boar, Wolf],
                // values [wolf, Troll*], search "o" gives Boar, Troll*, Wolf. Inherit shows no
                // rows.
                var rows = inherit
                    ? new List<string>()
                    : catalog.Union(values, StringComparer.OrdinalIgnoreCase)
                        .Where(id => search.Length == 0 || id.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                        .OrderBy(id => id, StringComparer.OrdinalIgnoreCase).ToList();
                int y = 0;
                foreach (var id in rows)
                {
                    bool pass = values.Contains(id, StringComparer.OrdinalIgnoreCase);
                    // Selected rows get a bullet and check mark; clicking removes every case
                    // variant of the ID or adds it, then rebuilds.
                    NoWrapLabel(Button(list, (pass ? "• " : "") + id + (pass ? " ✓" : ""), 10f, y, 615f, () => { if (pass) values.RemoveAll(value => string.Equals(value, id, StringComparison.OrdinalIgnoreCase)); else values.Add(id); refresh(); }, true, pass, false, true));
                    y += 50;
                }
                list.sizeDelta = new Vector2(640f, Math.Max(listHeight, y));
                count.text = inherit
                    ? UiText.Get(title == "Allow" ? "Base creature rules are used" : title == "Source tags" ? "Any portal tag" : "Any portal prefab")
                    : UiText.Format("{0} selected", values.Count);
            };

            // Non-nullable lists never inherit, even when given null.
            if (nullable) Checkbox(pane, UiText.Get(title == "Allow" ? "Use base creature rules" : title == "Source tags" ? "Any portal tag" : "Any portal prefab"), 20f, 57f, 620f, inherit, v => { inherit = v; refresh(); }); else inherit = false;
            InputBox(pane, "", 20f, 110f, 450f, 42f, v => { search = v; refresh(); }, true, "Search prefabs or add a custom pattern");
            // Adds the trimmed search text to both the catalog (the caller's list) and the
            // selection, skipping case-insensitive duplicates.
            Button(pane, "Add search text", 485f, 110f, 195f, () => { string id = search.Trim(); if (id.Length > 0) { if (!catalog.Contains(id, StringComparer.OrdinalIgnoreCase)) catalog.Add(id); if (!values.Contains(id, StringComparer.OrdinalIgnoreCase)) values.Add(id); } refresh(); }, true, false, true, false);
            string hintText = title == "Allowed Allies" || title == "Allowed Enemies" ? UiText.Get("Custom IDs and * / ? patterns are kept. An empty allowed list transports no creatures.") : title == "Allow" ? UiText.Get("Custom IDs and * / ? patterns are kept. No selected creatures pass this rule. Use the inherited Allow list to follow the base creature rules.") : title == "Source tags" ? UiText.Get("Choose one or more portal link tags. Leave all unchecked to match any tag.") : title == "Source prefabs" ? UiText.Get("Custom prefab IDs and * / ? patterns are kept. Leave all unchecked to match any portal prefab.") : UiText.Get("Custom IDs and * / ? patterns are kept. Denied creatures stay blocked when this rule matches.");
            // The hint moves up for Allowed Allies to leave space for its second note.
            Label(pane, hintText, 20f, allowedAlly ? 466 : 535, 650f, 42f, 15f);
            if (allowedAlly) Label(pane, UiText.Get("Allowed Allies only controls which tamed allies can travel. It does not make creatures tameable. To tame more vanilla creatures, install a taming mod."), 20f, 514f, 650f, 60f, 15f);
            Button(pane, "Done", 20f, 580f, 300f, () => { CloseModal(); done(inherit ? null : values); }, true, false, true, false);
            Button(pane, "Cancel", 350f, 580f, 300f, () => { CloseModal(); cancel?.Invoke(); }, true, false, true, false);
            refresh();
        }

        /// <summary>
        /// Edits portal rules on a clone of source; only Save rules passes the edited list to done.
        /// </summary>
        private void Rules(List<PortalRuleDraft> source, List<string> prefabs, Action<List<PortalRuleDraft>> done)
        {
            var rules = Clone(source); int index = 0;
            // Portal prefabs are those in the scene's prefab list with a TeleportWorld component,
            // deduplicated and sorted case-insensitively; without a scene the list is empty.
            var portalPrefabs = ZNetScene.instance?.m_prefabs.Where(prefab => prefab != null && prefab.GetComponent<TeleportWorld>() != null).Select(prefab => prefab.name)
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList() ?? new List<string>();
            // Rebuilds the whole dialog; Modal replaces the previous one, so every change calls
            // Show again.
            void Show()
            {
                var pane = Modal("Source and target rules");
                var list = Scroll(pane, 20f, 60f, 660f, 440f);
                for (int i = 0; i < rules.Count; i++)
                {
                    // Copies the loop variable so each button's lambda keeps its own row.
                    int row = i;
                    NoWrapLabel(Button(list, rules[row].Id, 4f, row * 50, 625f, () => { index = row; Show(); }, true, row == index, false, true));
                }
                list.sizeDelta = new Vector2(640f, Math.Max(440, rules.Count * 50));
                // False when there are no rules, which disables the buttons that act on the
                // selected rule.
                bool any = index < rules.Count;
                Button(pane, "Add a rule", 20f, 515f, 200f, () => { rules.Add(new PortalRuleDraft()); index = rules.Count - 1; Show(); });
                Button(pane, "Source prefabs", 245f, 515f, 200f, () =>
                {
                    var rule = rules[index];
                    // Scene portals merged with the caller's prefab names; both picker outcomes
                    // return to this dialog through Show.
                    var catalog = portalPrefabs.Union(prefabs ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase).ToList();
                    PickList("Source prefabs", rule.Source.Prefabs, catalog, true, v => { rule.Source.Prefabs = v; Show(); }, Show);
                }, any);
                // Keeps the index inside the shrunk list, or 0 when it is empty.
                Button(pane, "Remove this rule", 470f, 515f, 210f, () => { rules.RemoveAt(index); index = Math.Max(0, Math.Min(index, rules.Count - 1)); Show(); }, any);
                Button(pane, "Save rules", 20f, 575f, 300f, () => { CloseModal(); done(rules); });
                Button(pane, "Cancel", 350f, 575f, 300f, CloseModal);
            }

            Show();
        }

        /// <summary>
        /// Builds a confirmation dialog whose width fits its buttons, clamped between 520 and 1100.
        /// </summary>
        private void ConfirmModal(string title, string body, float bodyHeight, float bodySize, params (string Label, Action Action)[] buttons)
        {
            var widths = new float[buttons.Length];
            float buttonTotal = 24f * (buttons.Length - 1);
            // Each button is its measured label plus 48, at least 160; two short labels give 160 +
            // 160 + 24 = 344, so the width is clamped up to 520.
            for (int i = 0; i < buttons.Length; i++) { widths[i] = Mathf.Max(160f, MeasureButtonLabel(buttons[i].Label) + 48f); buttonTotal += widths[i]; }
            var width = Mathf.Clamp(buttonTotal + 56f, 520f, 1100f);
            // Only when the total is over 1044 (1100 - 56): three 400-wide buttons total 1248,
            // scale = (1044 - 48) / (1248 - 48) = 0.83, so each becomes 332 while the gaps stay
            // 24.
            if (buttonTotal > width - 56f)
            {
                float scale = (width - 56f - 24f * (buttons.Length - 1)) / (buttonTotal - 24f * (buttons.Length - 1));
                for (int i = 0; i < widths.Length; i++) widths[i] *= scale;
                buttonTotal = width - 56f;
            }
            var pane = Modal(title, width, 220f, 28f, 20f);
            Label(pane, body, 28f, 66f, width - 56f, bodyHeight, bodySize);
            // Centers the button row; 344 in 520 starts at x = 88.
            float x = (width - buttonTotal) / 2f;
            for (int i = 0; i < buttons.Length; i++) { NoWrapLabel(Button(pane, buttons[i].Label, x, 140f, widths[i], buttons[i].Action)); x += widths[i] + 24f; }
        }

        /// <summary>
        /// Stops a button label from wrapping and lets it shrink to fit, down to 12 or its own size
        /// if smaller.
        /// </summary>
        private static Button NoWrapLabel(Button button)
        {
            var text = button.GetComponentInChildren<TMP_Text>(true);
            if (text != null)
            {
                text.textWrappingMode = TextWrappingModes.NoWrap;
                // Labels already auto-sizing keep their existing limits.
                if (!text.enableAutoSizing)
                {
                    text.enableAutoSizing = true;
                    text.fontSizeMax = text.fontSize;
                    text.fontSizeMin = Mathf.Min(12f, text.fontSize);
                }
            }
            return button;
        }

        /// <summary>
        /// Measures a label's width by building a temporary button with the same styling, then
        /// discarding it.
        /// </summary>
        private float MeasureButtonLabel(string text)
        {
            var button = Button(_window, text, 0f, 0f, 400f, () => { }, true, false, true, false);
            var label = button.GetComponentInChildren<TMP_Text>(true);
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.enableAutoSizing = false;
            // A wide 10000 limit lets the preferred width reflect the single unwrapped line.
            float preferred = label.GetPreferredValues(label.text, 10000f, 100f).x;
            // Deactivated at once because Destroy only takes effect at the end of the frame.
            button.gameObject.SetActive(false);
            Object.Destroy(button.gameObject);
            return preferred;
        }

        /// <summary>
        /// Opens a new modal and returns its pane for callers to fill.
        /// </summary>
        private RectTransform Modal(string title, float width = 710f, float height = 650f, float titleInset = 20f, float titleTop = 12f)
        {

            // An active hotkey capture is ended first, and the content is flagged to redraw.
            if (IsCapturingHotkey) { CancelHotkeyCapture(); _contentRedraw = true; }
    
    
            CloseModal();
            _modal = Box(_canvas.transform, "Modal shade", new Color(0f, 0f, 0f, .70f)).gameObject;
            Stretch((RectTransform)_modal.transform);
            // The pane is centered on the shade and scaled by the UI scale setting.
            var pane = Box(_modal.transform, "Modal", new Color(.12f, .11f, .09f, 1f));
            pane.anchorMin = pane.anchorMax = pane.pivot = new Vector2(.5f, .5f);
            pane.sizeDelta = new Vector2(width, height); pane.localScale = Vector3.one * _scale.Value;
            _theme.Panel(pane.GetComponent<Image>());
            // Disables the main window so only the dialog takes input until CloseModal.
            if (_windowGroup != null) _windowGroup.interactable = false;
            _focusModal = true;
            Label(pane, title, titleInset, titleTop, width - titleInset * 2f, 36f, 25f);
            return pane;
        }



        /// <summary>
        /// Safe to call with no modal open; it still clears the cancel callback and reenables the
        /// window.
        /// </summary>
        private void CloseModal()
        {
            if (_modal != null)
            {
                // Inputs are retired before the modal is destroyed.
                RetireInputs(_modal.transform);
                _modal.SetActive(false); Object.Destroy(_modal);
            }
            _modal = null;
            _cancelModal = null;
            if (_windowGroup != null) _windowGroup.interactable = true;
        }

        /// <summary>
        /// Opens only absolute http or https addresses; anything else is ignored.
        /// </summary>
        private static void OpenLink(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == "https" || uri.Scheme == "http")) Application.OpenURL(uri.AbsoluteUri);
        }

        private RectTransform Box(Transform parent, string name, Color color)
        {
            var go = new GameObject(name,
                typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            go.GetComponent<Image>().color = color; return (RectTransform)go.transform;
        }

        /// <summary>
        /// Anchors at the parent's top-left and negates y, so callers give y as a distance
        /// downward.
        /// </summary>
        private static void Place(RectTransform r, float x, float y, float w, float h)
        {
            r.anchorMin = r.anchorMax = new Vector2(0, 1); r.pivot = new Vector2(0, 1); r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h);
        }

        private static void Stretch(RectTransform r) { r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.offsetMin = r.offsetMax = Vector2.zero; }

        /// <summary>
        /// Builds the text while inactive and activates it only once font, color and theme are set.
        /// </summary>
        private TMP_Text Label(Transform parent, string text, float x, float y, float w, float h, float size = 18f, bool localize = true)
        {
            var go = new GameObject("Label",
                typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(parent, false); Place((RectTransform)go.transform, x, y, w, h);
            var t = go.AddComponent<TextMeshProUGUI>(); t.font = _font; t.text = localize ? UiText.Get(text) : text; t.fontSize = size;
            t.color = new Color(.91f, .84f, .64f); t.textWrappingMode = TextWrappingModes.Normal; t.richText = false; t.raycastTarget = false;
            _theme.StyleLabel(t, false);
            // Dark text replaces the default light color on light paper backgrounds.
            if (_theme.IsLightPaper(parent)) t.color = new Color(.28f, .22f, .14f);
            go.SetActive(true); return t;
        }

        private Button Button(Transform parent, string text, float x, float y, float w, Action action, bool enabled = true, bool selected = false, bool localize = true, bool forTab = false)
        {
            var box = Box(parent, "Button", new Color(.30f, .25f, .16f)); Place(box, x, y, w, 42f);
            // The object name drops the bullet and check marks PickList adds, so selected rows
            // keep the plain ID.
            var btn = box.gameObject.AddComponent<Button>(); btn.gameObject.name = text.Replace("• ", "").Replace(" ✓", ""); btn.gameObject.AddComponent<ScrollToSelected>(); btn.interactable = enabled;
            btn.onClick.AddListener(() => action());
            float textX = 10f, textWidth = w - 20f;
            // Only this exact label gets the theme icon, and only when the theme has one.
            if (text == "Optional Ko-fi tip" && _theme.KofiIcon != null)
            {
                var icon = Box(box, "Ko-fi icon", Color.clear); Place(icon, 12f, 8f, 26f, 26f);
                var img = icon.GetComponent<Image>();
                img.sprite = _theme.KofiIcon; img.color = Color.white; img.type = Image.Type.Simple; img.preserveAspect = true; img.raycastTarget = false;

            }
            var label = Label(box, text, textX, 2f, textWidth, 38f, 18f, localize); label.alignment = TextAlignmentOptions.Center;
            _theme.StyleButton(btn, selected, forTab);
            FieldState(btn, enabled); return btn;
        }

        /// <summary>
        /// A button with a chevron drawn from two rotated bars at the right; the label is narrowed
        /// by 48 to clear it.
        /// </summary>
        private Button PickerButton(Transform parent, string text, float x, float y, float w, Action action, bool enabled = true)
        {
            var b = Button(parent, text, x, y, w, action, enabled, false, false, false);
            void Chevron(float angle, float left, float top)
            {
                var bar = Box(b.transform, "Picker arrow", new Color(.93f, .81f, .51f));
                Place(bar, left, top, 8f, 2f); bar.localRotation = Quaternion.Euler(0f, 0f, angle);
                bar.GetComponent<Image>().raycastTarget = false;
            }
            Place((RectTransform)b.GetComponentInChildren<TMP_Text>(true).transform, 10f, 2f, w - 48f, 38f);
            Chevron(-40f, w - 30f, 17f); Chevron(40f, w - 24f, 22f);
            return b;
        }

        /// <summary>
        /// Lays out a row of option buttons whose widths follow their labels and together fill the
        /// given width.
        /// </summary>
        private void InlineChoices(Transform parent, string stableId, IReadOnlyList<string> options, string selected, float x, float y, float width, Action<string> choose, bool enabled)
        {
            // Buttons are built at a placeholder width of 100, measured, then placed in the second
            // loop.
            var buttons = new Button[options.Count]; var widths = new float[options.Count]; float total = 8f * (options.Count - 1);
            for (int index = 0; index < options.Count; index++)
            {
                var value = options[index];
                bool buttonSelected = string.Equals(value, selected, StringComparison.OrdinalIgnoreCase);
                buttons[index] = Button(parent, value, x, y, 100f, () => choose(value), enabled, buttonSelected, true, true);
                var label = buttons[index].GetComponentInChildren<TMP_Text>(true);
                // Label width plus 32, at least 90; with no label 70 is assumed.
                widths[index] = Mathf.Max(90f, (label != null ? label.GetPreferredValues(label.text, 10000f, 100f).x : 70f) + 32f);
                total += widths[index];
            }
            // Shrinks widths when they overflow, keeping the 8-pixel gaps; widths 196 and 196 in
            // 300 (total 400) scale by 292 / 392.
            float scale = total > width ? (width - 8f * (options.Count - 1)) / (total - 8f * (options.Count - 1)) : 1f;
            // Spreads leftover space evenly; widths 90 and 90 in 300 (total 188) each gain 56,
            // giving 146 + 8 + 146 = 300.
            float extra = total < width ? (width - total) / options.Count : 0f;
            float buttonX = x;
            for (int index = 0; index < options.Count; index++)
            {
                var value = options[index]; bool buttonSelected = string.Equals(value, selected, StringComparison.OrdinalIgnoreCase);
                var button = buttons[index]; float buttonWidth = widths[index] * scale + extra; Place((RectTransform)button.transform, buttonX, y, buttonWidth, 42f); buttonX += buttonWidth + 8f;
                var buttonLabel = button.GetComponentInChildren<TMP_Text>(true);
                if (buttonLabel != null) { Place((RectTransform)buttonLabel.transform, 8f, 2f, buttonWidth - 16f, 38f); buttonLabel.textWrappingMode = TextWrappingModes.NoWrap; buttonLabel.overflowMode = TextOverflowModes.Ellipsis; }
                // The selected option gets the tab style; names combine the stable id and the
                // value.
                if (buttonSelected) _theme.StyleTab(button, true); else _theme.StyleButton(button, false, true); button.gameObject.name = stableId + "/" + value;
            }
        }
    }
}
