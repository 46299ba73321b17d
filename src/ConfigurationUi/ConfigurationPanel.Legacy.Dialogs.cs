/*
 * Builds the panel's modal dialogs and the small UI widgets they are made of. The reload, reset,
 * save, reconciliation and comparison dialogs act on the Draft objects in _drafts, filtered by
 * scope or by the current draft. They start reads through BeginRead and saves through _save. Only
 * one modal exists at a time: Modal closes any earlier one and disables the main window group, and
 * CloseModal destroys it and re-enables the window. Picker dialogs (Choose, PickList, Rules)
 * redraw by closing and rebuilding themselves. The widget helpers anchor each element top-left,
 * with y measured downward from the parent's top edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BepInEx.Configuration;
using Branomex.Shared.ConfigurationUi;
using Branomex.Shared.Unity;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : IDisposable
    {
        /// <summary>
        /// Reloads saved values into the current draft, or into every Global draft on the Overview
        /// tab. It asks first only when a draft would be discarded.
        /// </summary>
        private void Refresh()
        {
            if (Locked) return;
            // With no current draft and the tab "Overview", every draft whose Scope is "Global" is
            // a target. With no current draft on any other tab the array is empty, so reload only
            // closes the modal and redraws.
            Draft[] targets = Current != null ? new[] { Current } : _tab == "Overview" ? _drafts.Values.Where(d => d.Scope == "Global").ToArray() : Array.Empty<Draft>();
            // A target with a non-null Request blocks the whole reload and only sets a message, so
            // a second read is never started on top of one in progress.
            if (targets.Any(d => d.Request != null)) { _message = "Settings are still loading."; return; }
            Action reload = () => { CloseModal(); foreach (Draft d in targets) BeginRead(d, "Read"); _redraw = true; };
            // Confirmation is needed only if at least one target is dirty, because reloading
            // replaces its draft. When all targets are clean they reload at once.
            if (targets.Any(d => d.Dirty))
            {
                var modal = Modal("Reload saved settings?", width: 520, height: 220, titleInset: 28, titleTop: 20);
                Label(modal, "Reloading replaces this scope's drafts with saved values. Nothing is saved by this action. Other scopes keep their drafts.", 28, 66, 464, 60, 16, true);
                Button(modal, "Reload and replace drafts", 28, 140, 220, reload);
                Button(modal, "Cancel", 272, 140, 220, CloseModal);
                return;
            }
            reload();
        }
        /// <summary>
        /// Always confirms before resetting. Current is checked when Reset is clicked, not when the
        /// dialog opens, and a "Defaults" read is started only if a draft is still selected then.
        /// </summary>
        private void Defaults()
        {
            var modal = Modal("Reset this module's draft?", width: 520, height: 220, titleInset: 28, titleTop: 20);
            Label(modal, UiText.Get("Resetting replaces this module's draft in the current scope, including both Creatures pages. It does not save. Choose Save module or Save All to apply the defaults."), 28, 66, 464, 60, 16, true);
            Button(modal, "Reset draft", 28, 140, 220, () => { CloseModal(); if (Current != null) BeginRead(Current, "Defaults"); _redraw = true; });
            Button(modal, "Cancel", 272, 140, 220, CloseModal);
        }
        /// <summary>
        /// Offers two ways to settle an unclear save: ask the save coordinator to check the
        /// original request, or re-read the saved settings for a manual comparison.
        /// </summary>
        private void Reconcile()
        {
            var modal = Modal("Check whether settings were saved", width: 710);
            Label(modal, UiText.Get("The save result is unclear. First check whether the original save reached the server. If it cannot be confirmed, compare saved settings with your draft before trying again. The panel never repeats an uncertain save automatically."), 20, 60, 650, 90, 18, true);
            Button(modal, "Check original save", 20, 175, 300, () => { CloseModal(); _save.BeginReconciliation(DateTime.UtcNow); });
            // Uses the same filter as ShowComparison (current scope, module guid present in
            // _saving), so the drafts re-read here are the ones it later lists. Compared is
            // cleared first so stale results cannot count as complete.
            Button(modal, "Read and compare", 350, 175, 300, () => { CloseModal(); _comparing = true; foreach (Draft d in _drafts.Values.Where(d => d.Scope == _scope && _saving.ContainsKey(d.Module.Guid))) { d.Compared = null; d.CompareRead = true; BeginRead(d, "Read"); } });
        }
        /// <summary>
        /// Lists each draft from the pending save against its freshly read saved copy. Confirming
        /// is allowed only when every comparison finished.
        /// </summary>
        private void ShowComparison()
        {
            // When the panel is closed only a message is left, and no modal is built.
            if (!IsOpen) { _message = "Comparison is ready. Reopen the panel and select Check save status to compare again."; return; }
            var targets = _drafts.Values.Where(d => d.Scope == _scope && _saving.ContainsKey(d.Module.Guid)).ToList();
            var modal = Modal("Compare saved settings with your draft");
            var content = Scroll(modal, 20, 60, 660, 440);
            int y = 0;
            // Example: two targets with one still lacking Compared gives false, and so does an
            // empty target list. The confirm button stays disabled in both cases.
            bool complete = targets.Count > 0 && targets.All(d => d.Compared != null);
            foreach (Draft d in targets)
            {
                // Drafts match when their serialized payload strings are equal, so the whole
                // candidate is compared in serialized form.
                bool same = d.Compared != null && ModuleConfigProtocolV1.SerializePayload(d.Candidate) == ModuleConfigProtocolV1.SerializePayload(d.Compared.Candidate);
                Label(content, UiText.Format(d.Compared == null ? "{0}: could not read saved settings" : same ? "{0}: saved settings match this draft" : "{0}: saved settings differ; this draft will be kept", UiText.Get(d.Module.Name)), 5, y, 625, 50, 18, true); y += 55;
                if (d.Compared == null) continue;
                foreach (ConfigurationDescriptor descriptor in d.Compared.Descriptors)
                {
                    try
                    {
                        // Ids starting with "cfg:" are read from the Cfg dictionary with that
                        // prefix removed, so "cfg:Controls/X" looks up "Controls/X". Other ids are
                        // read from the Yaml text. The raw saved value is compared with the draft
                        // value, and trimming is applied only for display.
                        string saved = descriptor.StableId.StartsWith("cfg:") ? d.Compared.Candidate.Cfg[descriptor.StableId.Substring(4)] : ConfigurationFields.Get(d.Compared.Candidate.Yaml, descriptor.StableId), local = Value(d, descriptor);
                        // Only differing fields get a row, 55 px apart, showing the stable id,
                        // then the saved value, then the draft value.
                        if (saved != local) { Label(content, UiText.Format("{0} | saved: {1} | draft: {2}", descriptor.StableId, saved.Trim(), local.Trim()), 5, y, 625, 50, 14); y += 55; }
                    }
                    catch { complete = false; }
                }
            }
            // Scroll content is at least as tall as the 440 px viewport and grows with the rows
            // written above.
            content.sizeDelta = new Vector2(640, Math.Max(440, y));
            Button(modal, "Confirm comparison and keep drafts", 20, 555, 650, () =>
            {
                // Adopts the saved read as View and as a cloned Baseline, with its revision, and
                // leaves Candidate untouched. The user's edits survive while the baseline now
                // reflects what is stored.
                foreach (Draft d in targets) { d.View = d.Compared; d.Baseline = Clone(d.Compared.Candidate); d.Revision = d.ComparedRevision; }
                // The uncertain save is dropped rather than resent. _saving is emptied and a new
                // SaveCoordinator is built from every module that has a non-null Exchange.
                _saving.Clear(); _save = new SaveCoordinator(_modules.Values.Where(m => m.Exchange != null).ToDictionary(m => m.Guid, m => m.Exchange)); CloseModal(); _message = "Comparison complete. Drafts that differ from saved settings are kept; nothing was retried.";
                _redraw = true;
            }, enabled: complete);
        }
        /// <summary>
        /// Saves either every dirty draft in the current scope (all) or only the current draft if
        /// it is dirty. Any blocking draft stops the whole save before anything is recorded.
        /// </summary>
        private void Save(bool all)
        {
            if (Locked) return;
            // ReferenceEquals picks out the Current instance itself. If Current is clean the list
            // is empty and nothing is sent.
            List<Draft> dirty = (all ? _drafts.Values.Where(d => d.Scope == _scope && d.Dirty) : _drafts.Values.Where(d => ReferenceEquals(d, Current) && d.Dirty)).ToList();
            if (dirty.Any(BlocksSave)) { _message = UiText.Get("Compare changes before saving this draft."); _redraw = true; return; }
            if (dirty.Any(d => d.Request != null || !d.View.CanEdit)) { _message = "A dirty tab is loading or read-only. No settings were saved."; _redraw = true; return; }
            try
            {
                // _saving holds snapshots keyed by module guid, and _savingScope holds the scope.
                // Reconcile and ShowComparison find the saved drafts through these two fields.
                _saving.Clear(); _savingScope = _scope;
                foreach (Draft d in dirty) _saving.Add(d.Module.Guid, Clone(d.Candidate));
                // Each candidate gets a new 32-hex-digit request id. The modal is closed and a
                // redraw requested only when BeginApplyAll returns true.
                if (_save.BeginApplyAll(dirty.Select(d => new PendingCandidate { ModuleGuid = d.Module.Guid, Scope = d.Scope, Revision = d.Revision, RequestId = Guid.NewGuid().ToString("N"), Payload = ModuleConfigProtocolV1.SerializePayload(d.Candidate) }).ToList(), DateTime.UtcNow)) { CloseModal(); _redraw = true; }
            }
            catch { _saving.Clear(); _savingScope = ""; _message = "The draft is too large or has an unsupported value. Nothing was saved."; _redraw = true; }
        }
        /// <summary>
        /// Shows a scrolling list of option buttons. Picking one closes the dialog and passes the
        /// option to set, and Cancel calls cancel if one was given.
        /// </summary>
        private void Choose(string title, IEnumerable<string> options, Action<string> set, Action cancel = null, string selected = null)
        {
            var modal = Modal(title, width: 710);
            // Assigned after Modal, because the CloseModal call inside Modal resets _cancelModal
            // to null.
            _cancelModal = cancel;
            int top = 62, height = 470;
            // The hotkey hint moves the list down 40 px and shortens it from 470 to 430 px, so its
            // bottom edge stays at 532 px either way.
            if (title == "Ally Transport Mode")
            {
                Label(modal, UiText.Format("You can also change this in game with Previous: {0} or Next: {1}.", CurrentShortcut("Controls/Previous Allies Mode Hotkey"), CurrentShortcut("Controls/Next Allies Mode Hotkey")), 20, 52, 660, 42, 15, true);
                top = 102; height = 430;
            }
            var list = Scroll(modal, 20, top, 660, height);
            int y = 0;
            foreach (string item in options)
            {
                // Options are shown as given, without localization. An option is highlighted only
                // on an exact, case-sensitive match with selected.
                Button(list, item, 4, y, 625, () => { CloseModal(); set(item); }, selected: item == selected, localize: false);
                y += 50;
            }
            // A y of 0 after the loop means options was empty.
            if (y == 0) Label(list, UiText.Get("No choices are available for this setting."), 8, 8, 615, 48, 16, true);
            list.sizeDelta = new Vector2(640, Math.Max(height, y));
            Button(modal, "Cancel", 20, 575, 650, () => { CloseModal(); if (cancel != null) cancel(); });
        }
        /// <summary>
        /// Reads the hotkey from the current draft's Baseline (the last loaded values), not from
        /// the draft being edited. With no current draft or no such key it reports "Unbound".
        /// </summary>
        private string CurrentShortcut(string key)
        {
            string value = null;
            return Current?.Baseline.Cfg.TryGetValue(key, out value) == true ? ShortcutLabel(value) : UiText.Get("Unbound");
        }
        /// <summary>
        /// Blank text or "None" in any case reads as "Unbound". Other text is parsed as a BepInEx
        /// KeyboardShortcut and formatted, using the game's localization when an instance exists.
        /// If parsing throws ArgumentException or FormatException, the raw text is shown.
        /// </summary>
        private static string ShortcutLabel(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Equals("None", StringComparison.OrdinalIgnoreCase)) return UiText.Get("Unbound");
            try { return ShortcutHoverText.Format((KeyboardShortcut)TomlTypeConverter.ConvertToValue(value, typeof(KeyboardShortcut)), text => Localization.instance == null ? text : Localization.instance.Localize(text)); }
            catch (ArgumentException) { return value; }
            catch (FormatException) { return value; }
        }
        /// <summary>
        /// Edits a copy of selected, so the caller's list changes only through done. A null
        /// selected means inherit.
        /// </summary>
        private void PickList(string title, List<string> selected, List<string> catalog, bool nullable, Action<List<string>> done, Action cancel = null)
        {
            var values = selected == null ? new List<string>() : new List<string>(selected);
            bool inherit = selected == null;
            string search = "";
            Toggle inheritControl = null;
            // Maps the internal title to a display title. Titles not listed are shown unchanged.
            string creatureSetTitle = title == "Allow" ? "Allowed creatures" : title == "Deny" ? "Blocked creatures" : title == "Source tags" ? "Portal tags" : title == "Source prefabs" ? "Portal types" : title;
            bool allies = title == "Allowed Allies";
            int listHeight = allies ? 275 : 345;
            var modal = Modal(creatureSetTitle, width: 710);
            _cancelModal = cancel;
            var list = Scroll(modal, 20, 185, 660, listHeight);
            var count = Label(modal, "", 20, 156, 650, 26, 15, true);
            // refresh is declared before it is assigned so that the lambda can call itself after
            // each change.
            Action refresh = () => { };
            refresh = () =>
            {
                // inheritControl is assigned further down but before the first refresh call, so it
                // is set by then for nullable lists.
                if (nullable) { inheritControl.SetIsOnWithoutNotify(inherit); }
                string query = search.Trim();
                IEnumerable<string> visible = catalog;
                // Example without a query: an inheriting list shows the whole catalog, and an
                // explicit list shows only the first 150 entries. The picks are added by the union
                // below.
                if (query.Length > 0) { visible = visible.Where(value => value.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0); }
                else visible = inherit ? catalog : catalog.Take(150);
                RectTransform content = Page(list);
                int y = 0; int shown = 0;
                // The union with values keeps custom picks visible even when they are outside the
                // catalog slice. Portal lists ("Source ...") show the picks plus 80 more, and
                // other lists stop at 200.
                foreach (string value in visible.Union(values, StringComparer.OrdinalIgnoreCase).Where(value => ((inheritControl == null && !inherit) || nullable || values.Contains(value, StringComparer.OrdinalIgnoreCase)) && (query.Length == 0 || value.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)).Take(title.StartsWith("Source ") ? values.Count + 80 : 200))
                {
                    string item = value;
                    // Toggling an item clears inherit, because any explicit choice replaces the
                    // inherited list. Added items are kept sorted, and removal matches, without
                    // regard to case.
                    Button(content, item + (values.Contains(item, StringComparer.OrdinalIgnoreCase) ? " ✓" : ""), 4, y, 600, () => { values = values.Contains(item, StringComparer.OrdinalIgnoreCase) ? values.Where(picked => !string.Equals(picked, item, StringComparison.OrdinalIgnoreCase)).ToList() : values.Append(item).OrderBy(picked => picked, StringComparer.OrdinalIgnoreCase).ToList(); inherit = false; refresh(); }); y += 50; shown++;
                }
                // With nothing shown, the message depends on whether search text exists and on
                // whether this is a portal list.
                if (shown == 0) Label(content, search.Trim().Length > 0 ? UiText.Get("No matching prefabs") : title.StartsWith("Source ") ? UiText.Get("No portal links found") : UiText.Get("Search creature prefabs or add a custom pattern"), 8, 8, 620, 36);
                // Counts the explicit picks, including custom patterns.
                count.text = string.Format(UiText.Get("{0} selected"), values.Count);
            };
            // Only nullable lists get the inherit checkbox. Turning inherit on empties the
            // explicit selection, and Done returns null rather than the old picks.
            if (nullable) inheritControl = Checkbox(modal, UiText.Get(title == "Allow" ? "Use base creature rules" : title == "Source tags" ? "Any portal tag" : "Any portal prefab"), 20, 57, 620, inherit, value => { inherit = value; if (value) values.Clear(); refresh(); });
            else inherit = false;
            // The callback only stores the text. The list is filtered again on the next refresh
            // call.
            InputBox(modal, "", 20, 110, 450, 42, value => search = value, true, "Search prefabs or add a custom pattern");
            // Adds the trimmed search text as an entry, kept in case-insensitive order, and ends
            // inheritance. Empty text is ignored.
            Button(modal, "Add search text", 485, 110, 195, () => { string added = search.Trim(); if (added.Length > 0) { values = values.Append(added).OrderBy(value => value, StringComparer.OrdinalIgnoreCase).ToList(); inherit = false; refresh(); } });
            string instruction = title == "Allowed Allies" || title == "Allowed Enemies" ? UiText.Get("Custom IDs and * / ? patterns are kept. An empty allowed list transports no creatures.") : title == "Allow" ? UiText.Get("Custom IDs and * / ? patterns are kept. No selected creatures pass this rule. Use the inherited Allow list to follow the base creature rules.") : title == "Source tags" ? UiText.Get("Choose one or more portal link tags. Leave all unchecked to match any tag.") : title == "Source prefabs" ? UiText.Get("Custom prefab IDs and * / ? patterns are kept. Leave all unchecked to match any portal prefab.") : UiText.Get("Custom IDs and * / ? patterns are kept. Denied creatures stay blocked when this rule matches.");
            Label(modal, instruction, 20, allies ? 466 : 535, 650, 42, 15, true);
            if (allies) Label(modal, UiText.Get("Allowed Allies only controls which tamed allies can travel. It does not make creatures tameable. To tame more vanilla creatures, install a taming mod."), 20, 514, 650, 60, 15, true);
            // Returns null while inheriting, so the caller can tell "inherit" apart from an empty
            // explicit list.
            Button(modal, "Done", 20, 580, 300, () => { CloseModal(); done(inherit ? null : values); });
            Button(modal, "Cancel", 350, 580, 300, () => { CloseModal(); cancel?.Invoke(); });
            refresh();
        }
        /// <summary>
        /// Edits a clone of source one rule per page, and only Done hands the edited list back.
        /// show rebuilds the whole page after each change.
        /// </summary>
        private void Rules(List<PortalRuleDraft> source, List<string> prefabs, Action<List<PortalRuleDraft>> done)
        {
            List<PortalRuleDraft> rules = Clone(source); int index = 0; bool invalid = false;
            ZNetScene scene = ZNetScene.instance;
            // Portal prefabs are the scene prefabs that carry a TeleportWorld component,
            // deduplicated and sorted without regard to case. With no scene loaded the list is
            // empty.
            List<string> portalPrefabs = scene == null ? new List<string>() : scene.m_prefabs.Where(prefab => prefab != null && prefab.GetComponent<TeleportWorld>() != null).Select(prefab => prefab.name).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
            Action show = null;
            show = () =>
            {
                // With no rules the title reads "1 of 1" (index 0 + 1, and Math.Max(1, 0)), and
                // rule is null.
                CloseModal(); var modal = Modal(UiText.Get("PortalRules=" + (index + 1) + " of " + Math.Max(1, rules.Count))); PortalRuleDraft rule = rules.Count == 0 ? null : rules[index]; var content = Scroll(modal, 20, 60, 660, 270);
                // Passing show as the cancel action returns to this rule page when the colour
                // picker is cancelled. A null colour is shown and preselected as "Any".
                Button(modal, "Brightness: " + (rule?.Color ?? "Any"), 20, 120, 650, () => Choose(UiText.Get("Brightness"), new[] { "Any", "Blue", "Yellow", "Green", "White" }, value => { rule.Color = value; CloseModal(); show(); }, show, rule.Color ?? "Any"));
                // Tag on keeps any existing tag or starts an empty one, and off sets it to null.
                // The text box writes only while Tag is non-null.
                ToggleCopy(modal, "Portal has a required tag", 270, rule?.Tag != null, value => { rule.Tag = value ? (rule.Tag ?? "") : null; CloseModal(); show(); }); InputBox(modal, "Required portal tag", 340, rule?.Tag ?? "", value => { if (rule.Tag != null) rule.Tag = value; });
                // Null Prefabs means no type restriction. The picker is non-nullable and gets a
                // copy of the catalog, so Done always gives back a list.
                ToggleCopy(modal, "Restrict portal type", 410, rule?.Prefabs != null, value => { rule.Prefabs = value ? (rule.Prefabs ?? new List<string>()) : null; CloseModal(); show(); }); Button(modal, string.Format("{0} selected", rule?.Prefabs?.Count ?? 0), 20, 480, 650, () => { CloseModal(); PickList("Source prefabs", rule.Prefabs, new List<string>(portalPrefabs), false, value => { rule.Prefabs = value; show(); }, show); });
                // Stealth is stored as true or null, never false, so an unchecked box leaves the
                // rule unconstrained.
                Label(modal, UiText.Get("Blue = one Flametal ingot. Yellow = 35–50 m. Green = over 50 m."), 20, 560, 560, 40, 16, true); Toggle(modal, "Stealth portal only", 610, rule?.Stealth == true, value => { rule.Stealth = value ? true : (bool?)null; CloseModal(); show(); });
                // Previous and Next are disabled at either end. Add rule above inserts at index,
                // so the new empty rule becomes the page shown.
                Button(modal, "Previous", 20, 610, 215, () => { CloseModal(); if (index > 0) index--; show(); }, index > 0); Button(modal, "Next", 248, 610, 215, () => { CloseModal(); if (index + 1 < rules.Count) index++; show(); }, index + 1 < rules.Count); Button(modal, "Add rule above", 475, 610, 195, () => { CloseModal(); rules.Insert(index, new PortalRuleDraft()); show(); });
                // After a delete the index is clamped to the last rule, or to 0 when none remain.
                // Cancel reports null instead of a list.
                Button(modal, "Delete this portal rule", 20, 668, 300, () => { CloseModal(); if (rules.Count > 0) rules.RemoveAt(index); if (index >= rules.Count) index = Math.Max(0, rules.Count - 1); show(); }, rules.Count > 0); Button(modal, "Done", 350, 668, 160, () => { CloseModal(); done(rules); }); Button(modal, "Cancel", 540, 668, 130, () => { CloseModal(); done(null); });
                // The scroll area is created but kept hidden.
                content.gameObject.SetActive(false);
            };
            show();
        }
        /// <summary>
        /// Opens a fresh modal: ends any hotkey capture, closes the previous modal, then adds a
        /// full-screen shade with a centred, scaled panel above the main window.
        /// </summary>
        private RectTransform Modal(string title, float width = 710f, float height = 650f, float titleInset = 20f, float titleTop = 12f)
        {
            // An active hotkey capture is cancelled and a content redraw is flagged, so the
            // capture cannot continue behind the modal.
            if (IsCapturingHotkey) { CancelHotkeyCapture(); _contentRedraw = true; }
            CloseModal();
            _modal = Box(_canvas.transform, "Modal shade", new Color(0f, 0f, 0f, 0.7f)).gameObject;
            Stretch((RectTransform)_modal.transform);
            RectTransform panel = Box(_modal.transform, "Modal", new Color(0.12f, 0.11f, 0.09f));
            panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
            panel.pivot = new Vector2(0.5f, 0.5f);
            panel.sizeDelta = new Vector2(width, height);
            panel.localScale = Vector3.one * _scale.Value;
            _theme.Panel(panel.GetComponent<Image>());
            // Making the main window non-interactable leaves the modal as the only place that
            // takes input until CloseModal restores it.
            if (_windowGroup != null) _windowGroup.interactable = false;
            _focusModal = true;
            // The title width leaves the inset on both sides. For example, 710 - 2 × 20 = 670 px.
            Label(panel, title, titleInset, titleTop, width - titleInset * 2f, 36f, 25f, true);
            return panel;
        }
        /// <summary>
        /// Calling this with no modal open only resets the cancel action and re-enables the window.
        /// </summary>
        private void CloseModal()
        {
            // Inputs are retired and the object deactivated before Destroy, because Unity destroys
            // objects only at the end of the frame and the modal would otherwise stay active until
            // then.
            if (_modal != null) { RetireInputs(_modal.transform); _modal.SetActive(false); UnityEngine.Object.Destroy(_modal); }
            _modal = null; _cancelModal = null; if (_windowGroup != null) _windowGroup.interactable = true;
        }
        /// <summary>
        /// Opens only absolute http or https addresses. Anything else is ignored without a message.
        /// </summary>
        private static void OpenLink(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)) Application.OpenURL(uri.AbsoluteUri);
        }
        private void RefreshIcon(Transform parent)
        {
            // The 32 × 32 icon ignores raycasts, so clicks reach the parent.
            RectTransform icon = Box(parent, "Refresh icon", new Color(0.96f, 0.81f, 0.43f)); Place(icon, 10, 5, 32, 32);
            Image glyph = icon.GetComponent<Image>();
            glyph.sprite = _theme.RefreshIcon;
            glyph.type = Image.Type.Simple;
            glyph.preserveAspect = true;
            glyph.raycastTarget = false;
        }
        /// <summary>
        /// SetParent with false keeps local layout values instead of world position.
        /// </summary>
        private RectTransform Box(Transform parent, string name, Color color) { var go = new GameObject(name, typeof(RectTransform), typeof(Image)); go.transform.SetParent(parent, false); go.GetComponent<Image>().color = color; return (RectTransform)go.transform; }
        /// <summary>
        /// Anchors and pivot are at the top-left, and y is negated. For example, Place(r, 20, 60,
        /// w, h) puts the element 20 px right of and 60 px below the parent's top-left corner.
        /// </summary>
        private static void Place(RectTransform r, float x, float y, float w, float h) { r.anchorMin = r.anchorMax = new Vector2(0, 1); r.pivot = new Vector2(0, 1); r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h); }
        private static void Stretch(RectTransform r) { r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.offsetMin = r.offsetMax = Vector2.zero; }
        /// <summary>
        /// The label is kept inactive until its font, text and style are set. Rich text is off, so
        /// markup characters show literally, and paper-styled parents override the colour after
        /// theme styling.
        /// </summary>
        private TMP_Text Label(Transform parent, string text, float x, float y, float w, float h, float size = 18, bool localize = true) { var go = new GameObject("Label", typeof(RectTransform)); go.SetActive(false); go.transform.SetParent(parent, false); Place((RectTransform)go.transform, x, y, w, h); var l = go.AddComponent<TextMeshProUGUI>(); l.font = _font; l.text = localize ? UiText.Get(text) : text; l.fontSize = size; l.color = new Color(0.91f, 0.84f, 0.64f); l.textWrappingMode = TextWrappingModes.Normal; l.richText = false; l.raycastTarget = false; _theme.StyleLabel(l, false); if (_theme.IsPaper(parent)) l.color = new Color(0.28f, 0.22f, 0.14f); go.SetActive(true); return l; }
        private Button Button(Transform parent, string text, float x, float y, float w, Action action, bool enabled = true, bool selected = false, bool localize = true)
        {
            var r = Box(parent, "Button", new Color(0.30f, 0.25f, 0.16f)); Place(r, x, y, w, 42);
            var b = r.gameObject.AddComponent<Button>();
            // Bullet and check marks are stripped from the object name, so it stays the same
            // whether or not an item is marked as selected.
            r.gameObject.name = text.Replace("• ", "").Replace(" ✓", "");
            r.gameObject.AddComponent<ScrollToSelected>();
            b.interactable = enabled; b.onClick.AddListener(() => action());
            float labelX = 10f, labelWidth = w - 20f;
            // One specific button text gets a 26 × 26 icon from the theme, but only when the theme
            // supplies that sprite.
            if (text == "Optional Ko-fi tip" && _theme.KofiIcon != null)
            {
                RectTransform icon = Box(r, "Ko-fi icon", Color.clear);
                Place(icon, 12f, 8f, 26f, 26f);
                Image image = icon.GetComponent<Image>();
                image.sprite = _theme.KofiIcon;
                image.color = Color.white;
                image.type = Image.Type.Simple;
                image.preserveAspect = true;
                image.raycastTarget = false;
            }
            Label(r, text, labelX, 2, labelWidth, 38, 18, localize).alignment = TextAlignmentOptions.Center;
            _theme.StyleButton(b, selected);
            FieldState(b, enabled);
            return b;
        }
        /// <summary>
        /// Picker labels are not localized. The label is narrowed by 48 px to leave room at the
        /// right for two 8 × 2 bars rotated by -40° and +40°.
        /// </summary>
        private Button PickerButton(Transform parent, string text, float x, float y, float w, Action action, bool enabled = true)
        {
            Button b = Button(parent, text, x, y, w, action, enabled, false, false);
            void Chevron(float angle, float left, float top)
            {
                RectTransform bar = Box(b.transform, "Picker arrow", new Color(0.93f, 0.81f, 0.51f));
                Place(bar, left, top, 8f, 2f);
                bar.localRotation = Quaternion.Euler(0f, 0f, angle);
                bar.GetComponent<Image>().raycastTarget = false;
            }
            Place((RectTransform)b.GetComponentInChildren<TMP_Text>(true).transform, 10f, 2f, w - 48f, 38f);
            Chevron(-40f, w - 30f, 17f);
            Chevron(40f, w - 24f, 22f);
            return b;
        }
        private void InlineChoices(Transform parent, string stableId, IReadOnlyList<string> options, string selected, float x, float y, float width, Action<string> choose, bool enabled)
        {
            // The width is shared equally after 8 px gaps. For example, 300 px with 3 options
            // gives (300 - 16) / 3 ≈ 94.7 px per button.
            float itemWidth = (width - 8f * (options.Count - 1)) / options.Count;
            for (int index = 0; index < options.Count; index++)
            {
                string option = options[index];
                bool active = string.Equals(option, selected, StringComparison.OrdinalIgnoreCase);
                Button item = Button(parent, option, x + index * (itemWidth + 8f), y, itemWidth, delegate { choose(option); }, enabled, active);
                // Re-placed at 46 px high, taller than the 42 px Button default, and the label is
                // re-fitted to match.
                Place((RectTransform)item.transform, x + index * (itemWidth + 8f), y, itemWidth, 46f);
                TMP_Text label = item.GetComponentInChildren<TMP_Text>(true);
                if (label != null) Place((RectTransform)label.transform, 10f, 4f, itemWidth - 20f, 38f);
                if (active) _theme.StyleTab(item, true); else _theme.StyleButton(item, false);
                // Names each item stableId/option, which stays unique per option within a setting.
                item.gameObject.name = stableId + "/" + option;
            }
        }
        /// <summary>
        /// Gives display text for the Enemies.Mode values and for ids ending in ".Water". Every
        /// other value passes through unchanged before being localized.
        /// </summary>
        private static string ChoiceLabel(string stableId, string value)
        {
            string display = stableId == "Enemies.Mode" && value == "TakeThemWithYou" ? "Take Them With You"
                : stableId == "Enemies.Mode" && value == "VikingsDontRun" ? "Vikings Don't Run"
                : stableId.EndsWith(".Water", StringComparison.Ordinal) && value == "Avoid" ? "Avoid Water"
                : stableId.EndsWith(".Water", StringComparison.Ordinal) && value == "Allow" ? "Allow Water"
                : stableId.EndsWith(".Water", StringComparison.Ordinal) && value == "Require" ? "Require Water" : value;
            return UiText.Get(display);
        }
        /// <summary>
        /// Builds a switch that stays inactive until it is styled. The initial value is set without
        /// notifying, so action is not called during construction. The handle sits at x 26 when on
        /// and x 3 when off. A label of "Enabled" or "Disabled" switches its text to match the
        /// state.
        /// </summary>
        private Toggle Toggle(Transform parent, string text, float x, float y, float w, bool value, Action<bool> action) { var root = Box(parent, "Toggle", new Color(0, 0, 0, 0)); Place(root, x, y, w, 40); root.gameObject.SetActive(false); var toggle = root.gameObject.AddComponent<Toggle>(); root.gameObject.AddComponent<ScrollToSelected>(); var track = Box(root, "Track", new Color(0.12f, 0.12f, 0.1f)); Place(track, 4, 8, 48, 24); toggle.targetGraphic = track.GetComponent<Image>(); var on = Box(track, "On", new Color(0.65f, 0.47f, 0.15f)); Stretch(on); on.GetComponent<Image>().raycastTarget = false; toggle.graphic = on.GetComponent<Image>(); var knob = Box(track, "Handle", new Color(0.91f, 0.79f, 0.50f)); Place(knob, value ? 26 : 3, 3, 18, 18); knob.GetComponent<Image>().raycastTarget = false; var state = Label(root, text, 62f, 3, w - 66, 36, 18, true); state.alignment = TextAlignmentOptions.Left; toggle.SetIsOnWithoutNotify(value); _theme.StyleToggle(toggle); toggle.onValueChanged.AddListener(v => { Place(knob, v ? 26 : 3, 3, 18, 18); if (text == "Enabled" || text == "Disabled") state.text = UiText.Get(v ? "Enabled" : "Disabled"); action(v); }); root.gameObject.SetActive(true); return toggle; }
    }
}
