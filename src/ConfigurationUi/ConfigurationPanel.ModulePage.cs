/*
 * Lays out the settings page for the selected module tab and provides the helpers that read, stage
 * and gate single values in a per-tab draft. EditModule shows a fallback card when the module has
 * no exchange. Otherwise it creates or reuses a draft stored under Key, starts its read once, and
 * draws notices, warnings and one field per descriptor, moving the shared _rows counter down by
 * RowStep. Fields read through Value and write through Set, and Enabled decides whether a field
 * can be edited. Descriptor ids starting with "cfg:" address the flat Cfg dictionary; all other
 * ids address YAML paths.
 */
using System;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using Branomex.Shared.ConfigurationUi;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : IDisposable
    {
        private void EditModule()
        {
            // Both notices are cleared on every draw so that only the current draft's warnings can
            // fill them again in the warning loop below.
            _basementsNotice = _playerFiltersNotice = null;
            ModuleEndpoint module = _modules[_tab];
            if (module.Exchange == null)
            {
                RectTransform panel = Card("Configuration unavailable", 16f, 16f, 645f, 230f);
                Heading(panel, UiText.Format("{0} configuration", UiText.Get(module.Name)), 20f, 14f, 605f, 36f, 23f);
                Label(panel, module.Unavailable, 20f, 58f, 605f, 75f, 17f);
                Label(panel, UiText.Get("Install a compatible module version to edit these settings. The panel cannot open settings that the module does not expose."), 20f, 145f, 605f, 64f, 16f);
                SupportCard(681f, 16f, 316f);
                // Math.Max only ever grows the scroll extent, so a taller extent from an earlier
                // draw is kept while the fallback card still gets at least 348.
                _contentExtent = Math.Max(_contentExtent, 348f);
                // Resetting the row counter makes the next layout start from the top.
                _rows = 0;
                return;
            }
            // A draft is created once per Key, and its read starts only on that first visit; later
            // redraws reuse the stored draft, so staged values stay in _drafts.
            if (!_drafts.TryGetValue(Key, out var draft))
            {
                draft = new Draft { Module = module, Scope = _scope };
                _drafts.Add(Key, draft);
                BeginRead(draft, "Read");
            }
            if (_tab == "QuickTeleport") foreach (var warning in ModuleDiscovery.QuickTeleportWarnings()) WarningRow(ModuleDiscovery.FormatWarning(warning));
            // While a read request is pending, only the loading row is drawn and the method
            // returns early, leaving fields for a later redraw.
            if (draft.Request != null) { TextRow("Loading saved settings…"); return; }
            if (!draft.Loaded) { TextRow(draft.Error); return; }
            if (!draft.View.CanEdit) TextRow(UiText.Format("View only: {0}", UiText.Get(draft.View.ReadOnlyReason)));
            // Each Compare button takes the current row index and then advances it, with a 2
            // offset in compact mode and 8 otherwise.
            if (draft.OwnerRead?.Decision == DraftOwnerReadDecision.ExternalChange)
            {
                WarningRow(UiText.Get("Current settings changed while this draft was closed. Your draft is kept until you compare changes."));
                Button(_content, UiText.Get("Compare changes"), 16f, _rows++ * RowStep + (_compact ? 2 : 8), 360f, () => CompareOwnerChanges(draft));
            }
            else if (draft.OwnerRead?.Decision == DraftOwnerReadDecision.ReadFailed)
            {
                WarningRow(UiText.Get("Could not check current settings after reopening. Your draft is safe; compare changes before saving."));
                Button(_content, UiText.Get("Compare changes"), 16f, _rows++ * RowStep + (_compact ? 2 : 8), 360f, () => CompareOwnerChanges(draft));
            }
            foreach (var warning in draft.View.CompatibilityWarnings) WarningRow(ModuleDiscovery.FormatWarning(warning));
            foreach (var item in draft.View.Warnings)
            {
                var notice = ModuleNotices.Classify(item);
                // Basement and player-filter notices are not drawn as rows; only the first of each
                // kind is kept, stripped, and the player-filter text later becomes a hover tip on
                // the creature tabs.
                if (notice == ModuleNoticeKind.Basements) { if (_basementsNotice == null) _basementsNotice = ModuleNotices.Strip(item); }
                else if (notice == ModuleNoticeKind.PlayerFilters) { if (_playerFiltersNotice == null) _playerFiltersNotice = ModuleNotices.Strip(item); }
            }
            // The enemy server status entry is left out here because it is parsed separately for
            // the Enemies page; informational notices are also skipped.
            foreach (var warning in draft.View.Warnings.Where(w => !w.StartsWith("TE_ENEMY_SERVER_SETTINGS|", StringComparison.Ordinal) && !ModuleNotices.IsInformational(w))) WarningRow(UiText.Get("Warning") + ": " + UiText.Get(ModuleNotices.Strip(warning)), false);
            if (_tab == "QuickTeleport" && _scope == "Player") QuickTeleportRiskWarningRows(QuickTeleportRiskWarnings.Select(draft.Candidate.Cfg));
            var group = "";
            var pageOffset = 0;
            // Sort keys put General first on Server scope, Diagnostics last, and everything else
            // between; within server General, Enable Mod and Enable Quick Teleport come first and
            // Force Server Config second. OrderBy is stable, so ties keep descriptor order; a
            // Player-scope General row gets key 1 like any other group.
            var rows = draft.View.Descriptors.OrderBy(row => _scope == "Server" && string.Equals(row.Group, "General", StringComparison.OrdinalIgnoreCase) ? 0 : string.Equals(row.Group, "Diagnostics", StringComparison.OrdinalIgnoreCase) ? 2 : 1).ThenBy(row => _scope == "Server" && string.Equals(row.Group, "General", StringComparison.OrdinalIgnoreCase) ? row.StableId.Equals("cfg:General/Enable Mod", StringComparison.OrdinalIgnoreCase) || row.StableId.Equals("cfg:General/Enable Quick Teleport", StringComparison.OrdinalIgnoreCase) ? 0 : row.StableId.Equals("cfg:General/Force Server Config", StringComparison.OrdinalIgnoreCase) ? 1 : 2 : 0);
            if (_tab == "Creatures")
            {
                // On the Player Enemies page the two allies-mode hotkeys are hidden, both from
                // General and from the page rows below.
                var generalRows = rows.Where(row => string.Equals(row.Group, "General", StringComparison.OrdinalIgnoreCase) && !(_scope == "Player" && _creaturePage == "Enemies" && (row.StableId.Equals("cfg:Controls/Previous Allies Mode Hotkey", StringComparison.OrdinalIgnoreCase) || row.StableId.Equals("cfg:Controls/Next Allies Mode Hotkey", StringComparison.OrdinalIgnoreCase)))).ToArray();
                foreach (var row in generalRows)
                {
                    // cfg rows use their group as the heading, and YAML ids drop their last dot
                    // segment, so "a.b.c" becomes "a / b". A heading is emitted only when it
                    // differs from the previous row's.
                    var section = row.StableId.StartsWith("cfg:", StringComparison.Ordinal) ? row.Group : string.Join(" / ", row.StableId.Split(new[] { '.' }).Reverse().Skip(1).Reverse());
                    if (section != group)
                    {
                        GroupRow(section);
                        group = section;
                    }
                    DrawField(draft, row);
                }
                // Page rows exclude General and Diagnostics. Allies, Allies Display and Mounts
                // appear only on the Allies page, Enemies and Enemies Display only on the Enemies
                // page, and any other group appears on both.
                var pageRows = rows.Where(row => !string.Equals(row.Group, "General", StringComparison.OrdinalIgnoreCase) && !string.Equals(row.Group, "Diagnostics", StringComparison.OrdinalIgnoreCase) && !(_scope == "Player" && _creaturePage == "Enemies" && (row.StableId.Equals("cfg:Controls/Previous Allies Mode Hotkey", StringComparison.OrdinalIgnoreCase) || row.StableId.Equals("cfg:Controls/Next Allies Mode Hotkey", StringComparison.OrdinalIgnoreCase))) && (!(row.Group == "Allies" || row.Group == "Allies Display" || row.Group == "Mounts") || _creaturePage == "Allies") && (!(row.Group == "Enemies" || row.Group == "Enemies Display") || _creaturePage == "Enemies")).ToArray();
                // The background starts 51 below the tab row and is placed with zero height for
                // now; it is resized after the page rows are drawn.
                var tabPage = _rows * RowStep;
                var tabY = tabPage + 51;
                var tabBody = Box(_content, "Creature tab page", new Color(0.025f, 0.02f, 0.015f, 0.88f));
                Place(tabBody, 4f, tabY, 1092f, 0f);
                // Turning off raycasts keeps the background boxes from catching clicks meant for
                // the controls drawn over them.
                tabBody.GetComponent<Image>().raycastTarget = false;
                var tabLine = Box(_content, "Creature tab page edge", new Color(0.72f, 0.51f, 0.22f, 0.7f));
                Place(tabLine, 4f, tabY, 2f, 0f);
                tabLine.GetComponent<Image>().raycastTarget = false;
                _rows++;
                // Switching pages cancels any running hotkey capture before flagging the redraw.
                var allies = Button(_content, "Allies", 20f, tabPage + 9, 220f, () => { CancelHotkeyCapture(); _creaturePage = "Allies"; _redraw = true; }, true, _creaturePage == "Allies", true, true);
                var enemies = Button(_content, "Enemies", 240f, tabPage + 9, 220f, () => { CancelHotkeyCapture(); _creaturePage = "Enemies"; _redraw = true; }, true, _creaturePage == "Enemies", true, true);
                if (_playerFiltersNotice != null) foreach (var tab in new[] { allies, enemies }) AddHoverTip(tab.gameObject, (RectTransform)tab.transform, UiText.Get("Player filters"), UiText.Get(_playerFiltersNotice), 420f, true);
                var localY = _compact ? -1 : 10;
                // pageOffset shifts every later row: non-compact gives 59 - 10 - RowStep = 49 -
                // RowStep, and compact gives 60 - RowStep.
                pageOffset = 59 - localY - RowStep;
                if (_scope == "Player" && _creaturePage == "Enemies")
                {
                    var behaviorStatus = draft.View.Warnings.FirstOrDefault(w => w.StartsWith("TE_ENEMY_SERVER_SETTINGS|", StringComparison.Ordinal));
                    // Parses the status entry by skipping its prefix and splitting each later part
                    // on its first '=', so "Portals=True" maps Portals to True and parts without
                    // '=' are dropped. With no status entry the dictionary is empty and every
                    // lookup reports "Unknown".
                    var settings = (behaviorStatus ?? string.Empty).Split('|').Skip(1).Select(part => part.Split(new[] { '=' }, 2)).Where(parts => parts.Length == 2).ToDictionary(parts => parts[0], parts => parts[1], StringComparer.Ordinal);
                    string get(string key) { return !settings.TryGetValue(key, out var value) ? "Unknown" : value; }
                    // True and False become Enabled and Disabled; any other value passes through
                    // unchanged.
                    string transition(string key) { return get(key) == "True" ? "Enabled" : get(key) == "False" ? "Disabled" : get(key); }
                    string enabled = get("Enabled") == "True" ? "Enabled" : get("Enabled") == "False" ? "Disabled" : get("Enabled");
                    string behavior;
                    int behaviorRows;
                    if (get("Mode") == "TakeThemWithYou")
                    {
                        behavior = UiText.Format("{0}\nEnemy transport: {1}", UiText.Get("Take Them With You"), UiText.Get(enabled));
                        behaviorRows = 1;
                        // The per-route lines are added only when transport is enabled, which
                        // raises the block to two rows.
                        if (get("Enabled") == "True") { behavior += UiText.Format("\n- Portals: {0}\n- Dungeons: {1}\n- Basements: {2}", UiText.Get(transition("Portals")), UiText.Get(transition("Dungeons")), UiText.Get(transition("Basements"))); behaviorRows = 2; }
                    }
                    else if (get("Mode") == "VikingsDontRun") { behavior = UiText.Format("{0}\nNearby enemies block portal use when this behavior is enabled.", UiText.Get("Vikings Don't Run")); behaviorRows = 1; }
                    else { behavior = UiText.Format("{0}\nThe current server rule could not be read.", UiText.Get("Unknown")); behaviorRows = 1; }
                    // The heading and the Server button share this row index, and TextBlockRow
                    // then draws the behavior text under the same offset.
                    var behaviorRow = _rows++ * RowStep + pageOffset;
                    Heading(_content, "Server Portal Behavior", 16f, behaviorRow + 13 + ControlDy, 680f, 48f, 24f);
                    Button(_content, "View Server Settings", ControlX, behaviorRow + 16 + ControlDy, ControlW, () => Scope("Server"));
                    TextBlockRow(behavior, behaviorRows, pageOffset);
                }
                group = "";
                foreach (var row in pageRows)
                {
                    var section = row.StableId.StartsWith("cfg:", StringComparison.Ordinal) ? row.Group : string.Join(" / ", row.StableId.Split(new[] { '.' }).Reverse().Skip(1).Reverse());
                    if (section != group)
                    {
                        GroupRow(section, pageOffset);
                        group = section;
                    }
                    DrawField(draft, row, pageOffset);
                }
                // The height runs from the body top to the end of the last drawn row, so the
                // background covers the status block and every page row.
                var tabBodyHeight = _rows * RowStep + pageOffset - tabY;
                Place(tabBody, 4f, tabY, 1092f, tabBodyHeight);
                Place(tabLine, 4f, tabY, 2f, tabBodyHeight);
                // Diagnostics are drawn after the resize and fall outside the tab background.
                var diagnostics = rows.Where(row => string.Equals(row.Group, "Diagnostics", StringComparison.OrdinalIgnoreCase)).ToArray();
                if (diagnostics.Length > 0)
                {
                    GroupRow("Diagnostics", pageOffset);
                    foreach (var row in diagnostics) DrawField(draft, row, pageOffset);
                }
            }
            else foreach (var row in rows)
            {
                var section = row.StableId.StartsWith("cfg:", StringComparison.Ordinal) ? row.Group : string.Join(" / ", row.StableId.Split(new[] { '.' }).Reverse().Skip(1).Reverse());
                if (section != group)
                {
                    GroupRow(section);
                    group = section;
                }
                DrawField(draft, row);
            }
            if (draft.View.CanEdit)
            {
                // On the Creatures tab the reset row follows the page offset plus 8 so that it
                // clears the tab background.
                var resetOffset = _tab == "Creatures" ? pageOffset + 8 : 0;
                ResetRow(UiText.Get("Reset section help"), Defaults, resetOffset);
                // The row counter is reset only here, after a reset row is drawn for an editable
                // draft.
                _rows = 0;
            }
        }

        /// <summary>
        /// In compact mode the row draws into the tip container returned by BeginRowTip and shows
        /// the help only as a tip; _content is restored afterwards so that later rows draw into the
        /// page again.
        /// </summary>
        private void ResetRow(string help, Action action, int offset = 0)
        {
            GroupRow("Reset", offset);
            var y = _rows++ * RowStep + offset;
            var owner = _content;
            if (_compact) _content = BeginRowTip(y, UiText.Get("Reset defaults"), help);
            Ellipsize(Label(_content, "Reset defaults", 16f, _compact ? y + 8 : y + 2, NameW, 30f, 20f));
            if (!_compact) Label(_content, help, 16f, y + 33, NameW, 38f, 15f, false);
            Button(_content, "Reset defaults", ControlX, y + 16 + ControlDy, ControlW, action);
            _content = owner;
            // The extent grows to the bottom of this row plus a 12 margin.
            _contentExtent = Math.Max(_contentExtent, y + RowStep + 12);
        }

        /// <summary>
        /// The reset applies at once through _setLocalSetting rather than being staged in a draft,
        /// and only settings whose default is a float are touched.
        /// </summary>
        private void ResetPortalSettings()
        {
            ConfirmModal("Reset portal settings?", "Restores this client's portal and dungeon settings to their defaults. This applies immediately.", 60, 16, ("Reset settings", delegate
            {
                CloseModal();
                foreach (var setting in _portalSettings) if (setting.DefaultValue is float value) _setLocalSetting(setting, value);
                _redraw = true;
            }), ("Cancel", CloseModal));
        }

        /// <summary>
        /// "cfg:" is 4 characters, so "cfg:General/Enable Mod" reads the Cfg key "General/Enable
        /// Mod".
        /// </summary>
        private string Value(Draft draft, ConfigurationDescriptor row) { return row.StableId.StartsWith("cfg:", StringComparison.Ordinal) ? draft.Candidate.Cfg[row.StableId.Substring(4)] : ConfigurationFields.Get(draft.Candidate.Yaml, row.StableId); }
        /// <summary>
        /// The message, dirty flags and footer update run only when staging succeeds; any exception
        /// leaves the draft as it was and shows a format message instead.
        /// </summary>
        private void Set(Draft draft, ConfigurationDescriptor row, string value) { try { if (row.StableId.StartsWith("cfg:", StringComparison.Ordinal)) draft.Candidate.Cfg[row.StableId.Substring(4)] = value; else draft.Candidate.Yaml = ConfigurationFields.Set(draft.Candidate.Yaml, row.StableId, value); _message = "Draft updated. Save to apply."; _indicatorsDirty = true; _contentRedraw = true; UpdateFooterState(); } catch { _message = "This value could not be staged. Check its format."; } }
        /// <summary>
        /// The reason starts as the descriptor's own DisabledReason, and checks run in order:
        /// descriptor flag, then view editability, then, for YAML fields only, the module switch
        /// and parent Enabled flags.
        /// </summary>
        private bool Enabled(Draft d, ConfigurationDescriptor row, out string reason)
        {
            reason = row.DisabledReason;
            if (!row.Enabled) return false;
            if (!d.View.CanEdit) { reason = d.View.ReadOnlyReason; return false; }
            if (!row.StableId.StartsWith("cfg:", StringComparison.Ordinal))
            {
                if (d.Candidate.Cfg.TryGetValue("General/Enable Mod", out var enabled) && !bool.Parse(enabled)) { reason = "The module is disabled. Your values are retained."; return false; }
                var parts = row.StableId.Split('.');
                // For id "a.b.c" this checks "a.Enabled" and then "a.b.Enabled". A field whose own
                // id is one of these skips itself, and a missing or unreadable sibling is ignored
                // by the empty catch, so it never disables the field.
                for (int i = 1; i < parts.Length; i++)
                {
                    var sibling = string.Join(".", parts.Take(i)) + ".Enabled";
                    if (sibling == row.StableId) continue;
                    try { if (!ModuleConfigProtocolV1.DeserializePayload<bool>(ConfigurationFields.Get(d.Candidate.Yaml, sibling))) { reason = UiText.Format("Disabled by {0}. Your saved value is retained.", sibling); return false; } }
                    catch { }
                }
            }
            return true;
        }
    }
}
