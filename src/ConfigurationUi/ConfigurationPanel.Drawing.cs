/*
 * Builds and rebuilds the configuration window's widget tree on demand. Draw destroys every child
 * of the window and recreates the header, the scope tabs, the module tabs, the body, the page and
 * the footer. RedrawPageSafely rebuilds only the scrolling page and then refreshes the footer
 * buttons. Both paths catch any exception and call Abort, which destroys the canvas, clears the
 * cached widget references and restores the captured cursor state, releasing input. The page
 * builders share the _content target and the _rows counter: each row is placed at _rows * RowStep,
 * and the counter advances by as many slots as the row's text needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : IDisposable
    {
        /// <summary>
        /// Marks the panel faulted and closed, then takes it apart. Each canvas teardown step has
        /// its own empty catch, so one failing step does not stop the steps after it.
        /// </summary>
        public void Abort()
        {
            _faulted = true;
            IsOpen = false;
            _closedFrame = -1;
            HideVanillaTooltip();
            CancelHotkeyCapture();
            if (_canvas != null)
            {
                try
                {
                    // Inputs are retired and any selection inside the canvas is cleared before
                    // destruction, so the EventSystem is not left selecting a GameObject that is
                    // about to be destroyed.
                    RetireInputs(_canvas.transform);
                    EventSystem events = EventSystem.current;
                    GameObject selected = events != null ? events.currentSelectedGameObject : null;
                    if (selected != null && selected.transform.IsChildOf(_canvas.transform)) events.SetSelectedGameObject(null);
                }
                catch { }
                // The canvas is deactivated first because Object.Destroy is deferred to the end of
                // the frame. Hiding it now stops it from drawing or taking input for the rest of
                // this frame.
                try { _canvas.SetActive(false); } catch { }
                try { UnityEngine.Object.Destroy(_canvas); } catch { }
            }
            // Every cached widget reference is nulled and _layoutFrame is reset to -1. Pending
            // redraw requests are dropped, so nothing tries to rebuild onto the destroyed canvas.
            _canvas = null; _window = _body = _content = null; _modal = null; _cancelModal = null; _focusModal = false; _status = null; _windowGroup = _bodyGroup = null; _saveModuleButton = _saveAllButton = null; _saveAllLabel = null; _tabLabels.Clear(); _layoutFrame = -1; _redraw = _contentRedraw = false;
            try { _theme?.Dispose(); } catch { }
            // Cursor lock and visibility are restored only when a previous state was captured. The
            // flag is cleared afterwards so a second Abort does not apply that state again.
            try { if (_hasCursorState) { ZCursor.LockState = _previousLock; if (_previousVisible) ZCursor.Show(); else ZCursor.Hide(); } } catch { }
            _hasCursorState = false;
        }

        /// <summary>
        /// Returns false after aborting and logging the exception. _faulted stays set, so the panel
        /// stays disabled for the rest of the session.
        /// </summary>
        private bool DrawSafely() { try { Draw(); return true; } catch (Exception ex) { Abort(); _log("Configuration UI failed and was disabled for this session; input released. " + ex); return false; } }
        private void Draw()
        {
            // Nothing is built while the panel is closed or before the window exists. The welcome
            // view replaces the whole regular layout.
            if (!IsOpen || _window == null) return;
            if (_welcomeView) { DrawWelcome(); return; }
            // Records whether the canvas exists but is inactive. The value is handed to
            // _focusOnLayoutRefresh once the layout is done.
            bool builtInvisibly = _canvas != null && !_canvas.activeSelf;
            _theme.Panel(_window.GetComponent<Image>());
            // The focused control's name and the page scroll offset are captured here, because
            // every child is destroyed below and both would otherwise be lost.
            string focused = SelectedControlName();
            float preservedScroll = _content != null ? _content.anchoredPosition.y : 0f;
            // Each child is deactivated before Destroy. Since destruction is deferred, the old and
            // new widgets would otherwise both be live for one frame. The tab labels belonged to
            // the destroyed tabs, so the map is cleared.
            foreach (Transform child in _window) { RetireInputs(child); child.gameObject.SetActive(false); UnityEngine.Object.Destroy(child.gameObject); }
            _tabLabels.Clear();
            HideVanillaTooltip();
            HeaderTitle();
            // The Portal tab is player-only, so it gets no scope tabs. Picking Portal also forces
            // _scope to "Player" in the tab click handler.
            if (_tab != "Portal")
            {
                ScopeTab("Player", "My Settings", 24f);
                ScopeTab("Server", "Server Settings", 206f);
            }
            Button(_window, "Close", 1051, 20, 105, RequestClose, true, false, true); Button(_window, "Config", 923, 20, 120, OpenConfigModal, true, false, true);
            // Tabs shrink when there are more than six. With seven tabs at pitch 162, the last
            // starts at 24 + 6 * 162 = 996 and ends at 1152, inside the 1132-wide body that spans
            // 24 to 1156. At pitch 187 it would start at 1146.
            string[] tabs = ModuleTabs; float tabWidth = tabs.Length > 6 ? 156f : 178f; float tabPitch = tabs.Length > 6 ? 162f : 187f; List<Button> tabButtons = new List<Button>();
            for (int i = 0; i < tabs.Length; i++)
            {
                string tab = tabs[i];
                // The delegate captures the loop-local copy tab, so each button selects its own
                // module. A click only sets _redraw, and the rebuild happens later. While Locked,
                // every tab except Portal is disabled.
                Button tabButton = Button(_window, tab, 24f + i * tabPitch, TabTop, tabWidth, delegate { CancelHotkeyCapture(); _tab = tab; if (tab == "Portal") _scope = "Player"; _redraw = true; }, !Locked || tab == "Portal", tab == _tab);
                Place(tabButton.transform as RectTransform, 24f + i * tabPitch, TabTop, tabWidth, TabHeight);
                tabButtons.Add(tabButton);
                // The GameObject is named after the tab so the focus restore at the end of Draw,
                // which matches controls by name, can find it again. The label is inset 10 units
                // on each side.
                tabButton.gameObject.name = tab; _tabLabels[tab] = tabButton.GetComponentInChildren<TMP_Text>(true); Place(_tabLabels[tab].transform as RectTransform, 10, 2, tabWidth - 20, 42);
                _theme.StyleModuleTab(tabButton, tab == _tab);
                if (ModuleHasIssue(tab)) { TMP_Text badge = Label(tabButton.transform, "!", 154, 4, 18, 30, 22, true); badge.alignment = TextAlignmentOptions.Center; badge.fontStyle = FontStyles.Bold; badge.color = new Color(1f, 0.78f, 0.22f); }
            }
            // The body's CanvasGroup makes every page control non-interactable at once while
            // Locked, except on the Portal tab.
            _body = Box(_window, "Body", new Color(0, 0, 0, .22f)); Place(_body, 24, BodyTop, 1132, BodyHeight); _theme.Surface(_body.GetComponent<Image>()); _bodyGroup = _body.gameObject.AddComponent<CanvasGroup>(); _bodyGroup.interactable = _tab == "Portal" || !Locked;
            // The tabs are moved after the body in sibling order so they render over it, because
            // uGUI draws later siblings on top.
            foreach (Button tabButton in tabButtons) tabButton.transform.SetAsLastSibling();
            PageHeader();
            // The scroll viewport starts at y 98, just below the 88-high page header. The
            // preserved offset keeps the page at the same scroll position.
            _content = Scroll(_body, 0, 98, 1132, PageScrollHeight); DrawPageContents(preservedScroll);
            // Only dirty drafts in the current scope are counted. Drafts from the other scope add
            // nothing to the Save All count.
            int changes = _drafts.Values.Count(d => d.Scope == _scope && d.Dirty);
            // Save module is enabled only when the current module has unsaved edits, is editable,
            // has no request in flight and is not blocked.
            bool save = !Locked && Current?.Dirty == true && Current.View.CanEdit && Current.Request == null && !BlocksSave(Current);
            // Cleared so UpdateFooterState ignores buttons from a previous build that this layout
            // does not recreate, such as on the Portal tab.
            _saveModuleButton = _saveAllButton = null; _saveAllLabel = null;
            if (_tab == "Portal")
            {
                // The Portal tab shows a note instead of save buttons, because its settings are
                // written as each slider moves.
                TMP_Text note = Label(_window, "Changes on this tab are saved automatically.", 24f, 766, 1132, 30, 18, true);
                note.alignment = TextAlignmentOptions.Center;
                note.color = _theme.StatusColor(StatusTone.Muted);
            }
            else if (_save.RequiresReconciliation) Button(_window, "Check save status", 220, 760, 740, Reconcile, !_save.IsPending);
            else if (_tab == "Overview")
            {
                // The batch save needs at least one dirty draft in scope, and none of them may be
                // blocked. A single blocked draft disables the whole batch.
                _saveAllButton = Button(_window, UiText.Get("Save all drafts") + " (" + changes + ")", 450, 760, 280, delegate { Save(true); }, !Locked && changes > 0 && !_drafts.Values.Any(d => d.Scope == _scope && d.Dirty && BlocksSave(d)));
                _saveAllLabel = _saveAllButton.GetComponentInChildren<TMP_Text>(true);
                AddActionTip(_saveAllButton, "Save All", "Overview save all help", 432);
            }
            else
            {
                _saveModuleButton = Button(_window, "Save module", 399, 760, 170, delegate { Save(false); }, save);
                AddActionTip(_saveModuleButton, "Save module", "Module save tooltip", 360);
                _saveAllButton = Button(_window, UiText.Get("Save All") + " (" + changes + ")", 581, 760, 200, delegate { Save(true); }, !Locked && changes > 0 && !_drafts.Values.Any(d => d.Scope == _scope && d.Dirty && BlocksSave(d)));
                _saveAllLabel = _saveAllButton.GetComponentInChildren<TMP_Text>(true);
                AddActionTip(_saveAllButton, "Save All", "Overview save all help", 432);
            }
            RefreshDirtyIndicators();
            _layoutFrame = Time.frameCount;
            _focusOnLayoutRefresh = builtInvisibly;
            // While a save is pending, the status line shows the save state instead of _message.
            // On Overview the line sits lower and is shorter.
            _status = Label(_window, _save.IsPending ? UiText.Format("Saving: {0}", UiText.Get(_save.CurrentResult.State.ToString())) : UiText.Get(_message), 24f, _tab == "Overview" ? 824 : 812, 1132, _tab == "Overview" ? 36 : 38, 16, true);
            // Focus is restored only when no modal is open. This search covers active children
            // only, so the old controls deactivated above are skipped, and the control must be
            // interactable.
            if (focused != null && EventSystem.current != null && _modal == null)
            {
                Selectable selectedControl = _window.GetComponentsInChildren<Selectable>().FirstOrDefault(c => c.IsInteractable() && c.gameObject.name == focused);
                if (selectedControl != null) EventSystem.current.SetSelectedGameObject(selectedControl.gameObject);
            }
        }

        /// <summary>
        /// Replaces the window contents with the welcome card. Both buttons set _welcomeDismissed
        /// before Close, and "Don't show again" also calls _hideWelcome. Focus on the next layout
        /// refresh is always requested.
        /// </summary>
        private void DrawWelcome()
        {
            if (_window == null) return;
            foreach (Transform child in _window) { RetireInputs(child); child.gameObject.SetActive(false); UnityEngine.Object.Destroy(child.gameObject); }
            _theme.Panel(_window.GetComponent<Image>());
            Label(_window, "Welcome to TeleportEverything", 30f, 52f, 700f, 54f, 30f, true).alignment = TextAlignmentOptions.Center;
            Label(_window, "Configure your teleport settings while you play. Open Configuration Hotkey is currently set to:", 60f, 132f, 640f, 66f, 18f, true).alignment = TextAlignmentOptions.Center;
            // _welcomeHotkey supplies the hotkey text, shown in yellow below the prompt.
            string hotkey = _welcomeHotkey();
            TMP_Text hotkeyText = Label(_window, hotkey, 60f, 205f, 640f, 44f, 24f, true);
            hotkeyText.alignment = TextAlignmentOptions.Center;
            hotkeyText.color = Color.yellow;
            Label(_window, "You can also open settings from ConfigurationManager. If the hotkey is unbound, use that button to open settings.", 60f, 268f, 640f, 64f, 16f, true).alignment = TextAlignmentOptions.Center;
            Button(_window, "OK", 140f, 350f, 220f, delegate { _welcomeDismissed = true; Close(); }, true);
            Button(_window, "Don't show again", 400f, 350f, 250f, delegate { _welcomeDismissed = true; _hideWelcome(); Close(); }, true);

            _layoutFrame = Time.frameCount;
            _focusOnLayoutRefresh = true;
        }

        /// <summary>
        /// Builds one scope tab. The selected scope's label gets a check mark, and the tab is
        /// disabled while Locked. The GameObject is named "&lt;scope&gt; Settings" so it can be
        /// found by name. Auto-sizing is switched off and 18 pt is set after StyleScopeTab, so that
        /// size is the one that stays.
        /// </summary>
        private void ScopeTab(string scope, string label, float x)
        {
            bool scopeSelected = _scope == scope;
            Button tab = Button(_window, scopeSelected ? UiText.Get(label) + " ✓" : label, x, 20, 176, delegate { Scope(scope); }, !Locked, scopeSelected, !scopeSelected);
            TMP_Text tabText = tab.GetComponentInChildren<TMP_Text>(true);
            tabText.textWrappingMode = TextWrappingModes.NoWrap; tab.gameObject.name = scope + " Settings";
            _theme.StyleScopeTab(tab, scope == "Server", scopeSelected);
            tabText.enableAutoSizing = false; tabText.fontSize = 18;
        }

        /// <summary>
        /// Uses the theme's title style when it has one. Otherwise the Viking font is used if
        /// present, in gold with a dark brown outline. A font whose name contains "norsebold" stays
        /// Normal, and any other font, or none, is made Bold.
        /// </summary>
        private void HeaderTitle()
        {
            TMP_Text title = Heading(_window, "Teleport Everything", 350f, 14f, 480f, 46f, 40f);
            title.textWrappingMode = TextWrappingModes.NoWrap; title.alignment = TextAlignmentOptions.Center;
            if (_theme.HasTitleStyle)
            {
                _theme.StyleTitle(title); title.fontStyle = FontStyles.Normal;
            }
            else
            {
                if (_theme.VikingFont != null) title.font = _theme.VikingFont;
                title.fontStyle = _theme.VikingFont != null && _theme.VikingFont.name.IndexOf("norsebold", StringComparison.OrdinalIgnoreCase) >= 0 ? FontStyles.Normal : FontStyles.Bold;
                title.color = new Color(1f, .72f, .22f, 1f);
                Outline outline = title.gameObject.AddComponent<Outline>();
                outline.effectColor = new Color(.24f, .12f, .045f, 1f); outline.effectDistance = new Vector2(1.7f, -1.7f);
            }
            TMP_Text subtitle = Label(_window, "Configuration Panel", 350f, 60f, 480f, 24f, 18f, true);
            subtitle.alignment = TextAlignmentOptions.Center; subtitle.textWrappingMode = TextWrappingModes.NoWrap; subtitle.enableAutoSizing = true; subtitle.fontSizeMin = 16f; subtitle.fontSizeMax = 18f; subtitle.color = new Color(1f, .72f, .22f, 1f);
        }

        /// <summary>
        /// Clears the old rows and description tips, resets _rows and the extent, then picks a page
        /// builder by tab. QuickTeleport falls back to its informational page when the module is
        /// missing or has no Exchange, and every other tab goes to EditModule.
        /// </summary>
        private void DrawPageContents(float scrollPosition)
        {
            if (_content == null) return;
            foreach (Transform child in _content) { RetireInputs(child); child.gameObject.SetActive(false); UnityEngine.Object.Destroy(child.gameObject); }
            foreach (GameObject descriptionTip in _rowTips) if (descriptionTip != null) UnityEngine.Object.Destroy(descriptionTip);
            _rowTips.Clear();
            _compact = _compactSetting.Value; _rows = 0; _contentExtent = PageScrollHeight;
            RectTransform targetParent = _content;
            // The finally restores _content because builders such as PortalSetting redirect it
            // into a row-tip container. Without it, an exception would leave later rows parented
            // inside that row.
            try { if (_tab == "Portal") PortalSettings(); else if (_tab == "Overview") Overview(); else if (_tab == "Items") Development(); else if (_tab == "QuickTeleport" && (!_modules.ContainsKey(_tab) || _modules[_tab].Exchange == null)) QuickTeleport(); else EditModule(); }
            finally { _content = targetParent; }
            // The content height is the larger of the tracked extent and rows * RowStep + 20. The
            // scroll offset is clamped to between zero and the height minus the viewport. For
            // example, if the rebuilt page is 200 units taller than the viewport, a preserved
            // offset of 350 becomes 200.
            _content.sizeDelta = new Vector2(1100, Math.Max(_contentExtent, _rows * RowStep + 20)); _content.anchoredPosition = new Vector2(0, Mathf.Clamp(scrollPosition, 0, Mathf.Max(0, _content.rect.height - PageScrollHeight)));
        }
        /// <summary>
        /// Builds four client-local settings, indexes 0 to 3 of _portalSettings, each under its own
        /// group heading. Every slider move is written through _setLocalSetting immediately.
        /// </summary>
        private void PortalSettings()
        {
            GroupRow("Portal detection", 0);
            PortalSetting(_portalSettings[0], "Portal Activation Distance", "Sets how far from the portal you can be to activate its target-found signal. Default: 5 m. Range: 0 to 10 m.", 0, 10, .05f, "m");
            GroupRow("Portal sound", 0);
            PortalSetting(_portalSettings[1], "Portal sound volume", "Volume relative to Valheim's original portal sound: 100% is the game default and 0% is muted.", 0, 1, .05f, "%");
            GroupRow("Portal interaction reach", 0);
            PortalSetting(_portalSettings[2], "Increase interaction hover distance by", "Adds the selected amount, up to 2 m, to Valheim's normal portal interaction reach.", 0, 2, .05f, "m");
            GroupRow("Dungeon entrances", 0);
            PortalSetting(_portalSettings[3], "Increase interaction hover distance by", "Adds the selected amount, up to 2 m, to Valheim's normal dungeon entrance interaction reach.", 0, 2, .05f, "m");
            TextBlockRow("These controls affect only this client. Portal and dungeon destinations, teleport timing, and arrival behavior stay unchanged.", 1);
            ResetRow(UiText.Get("Restores this client's portal and dungeon settings to their defaults. This applies immediately."), ResetPortalSettings);
            // Extends the extent to cover the text and reset rows added after the sliders.
            _contentExtent = Math.Max(_contentExtent, _rows * RowStep + 20);
        }

        /// <summary>
        /// Alternates the stripe alpha between 0.12 and 0.18 by row parity.
        /// </summary>
        private static Color RowStripeColor(int row)
        {
            Color stripe = NativeUiTheme.PageDividerColor; stripe.a = row % 2 == 0 ? .12f : .18f; return stripe;
        }
        /// <summary>
        /// In normal mode, the help text is measured with a throwaway label. The row then takes
        /// enough RowStep slots to fit a 33-unit title, the description and 6 units of padding. A
        /// 40-unit description needs 79 units, that is ceil(79 / RowStep) slots, and the extra
        /// slots are added to _rows. Compact mode keeps one slot and moves the help text into a row
        /// tooltip.
        /// </summary>
        private Slider PortalSetting(ConfigEntry<float> entry, string label, string help, float minimum, float maximum, float step, string unit)
        {
            int rowY = _rows++ * RowStep; RectTransform row = Box(_content, "Setting row", RowStripeColor(_rows)); row.GetComponent<Image>().raycastTarget = false;
            int slots = 1; float descriptionHeight = 0;
            if (!_compact)
            {
                TMP_Text descriptionSizer = Label(_content, UiText.Get(help), 16f, rowY, NameW, 38, 15, true); descriptionHeight = Mathf.Max(18f, descriptionSizer.GetPreferredValues(descriptionSizer.text, NameW, float.PositiveInfinity).y); descriptionSizer.gameObject.SetActive(false); UnityEngine.Object.Destroy(descriptionSizer.gameObject);
                slots = Math.Max(1, (int)Math.Ceiling((33f + descriptionHeight + 6f) / RowStep)); _rows += slots - 1;
            }
            // The 2 units subtracted leave a gap between neighbouring stripes.
            int rowHeight = slots * RowStep - 2;
            Place(row, 8f, rowY, 1076f, rowHeight);
            // In normal mode the 42-high value control and the title-plus-description block are
            // each centred vertically within the row.
            int valueY = _compact ? rowY + 3 : rowY + (rowHeight - 42) / 2; int titleY = _compact ? rowY + 9 : rowY + (int)((rowHeight - (31f + descriptionHeight)) / 2f);
            RectTransform withinRow = _content;
            // In compact mode, the label, value and slider are parented to the tooltip container
            // from BeginRowTip. _content is switched back after the slider is built.
            if (_compact) _content = BeginRowTip(rowY, UiText.Get(label), UiText.Get(help));
            Ellipsize(Label(_content, label, 16f, titleY, NameW, 30, 19, true)).alignment = TextAlignmentOptions.MidlineLeft;
            TMP_Text valueText = Label(_content, FormatPortalValue(entry.Value, unit), 955f, valueY + 7, 120, 28, 18, true); valueText.alignment = TextAlignmentOptions.Right; Ellipsize(valueText);
            if (!_compact) Label(_content, help, 16f, titleY + 31, NameW, descriptionHeight + 2f, 15, true);
            Slider settingSlider = null;
            // settingSlider is declared null first so the callback can refer to the slider it
            // belongs to.
            settingSlider = NumberSlider(_content, ControlX, valueY + 2, 303, minimum, maximum, entry.Value, value =>
            {
                // Snaps to the step and clamps to the range. For example, 3.37 with step 0.05
                // gives Round(67.4) = 67, which becomes 3.35.
                float rounded = Mathf.Clamp(Mathf.Round(value / step) * step, minimum, maximum);
                // Writes the snapped value back without notification, so the handle jumps to it
                // without calling this callback again.
                _setLocalSetting(entry, rounded); valueText.text = FormatPortalValue(rounded, unit); if (settingSlider != null && !Mathf.Approximately(settingSlider.value, rounded)) settingSlider.SetValueWithoutNotify(rounded);
            });
            // Named after the config key so the focus restore after a redraw can find this slider
            // by name.
            settingSlider.gameObject.name = entry.Definition.Key;
            _content = withinRow;
            _contentExtent = Math.Max(_contentExtent, rowY + slots * RowStep + 12);
            return settingSlider;
        }

        /// <summary>
        /// Invariant culture keeps "." as the decimal mark. Whole values get no decimals, and
        /// others get exactly two.
        /// </summary>
        private static string FormatNumber(float value, bool whole)
        {
            return value.ToString(whole ? "0" : "0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Snaps, clamps, then formats. For example, 7.3 with step 0.5 gives Round(14.6) = 15,
        /// which becomes 7.5 and is shown as "7.50".
        /// </summary>
        private static string SnapNumber(float value, float step, float minimum, float maximum, bool whole)
        {
            return FormatNumber(Mathf.Clamp(Mathf.Round(value / step) * step, minimum, maximum), whole);
        }

        private static TMP_Text Ellipsize(TMP_Text label) { label.textWrappingMode = TextWrappingModes.NoWrap; label.overflowMode = TextOverflowModes.Ellipsis; return label; }

        /// <summary>
        /// "%" treats the value as a fraction, so 0.85 is shown as "85%". Any other unit gets two
        /// decimals, a space and the unit, so 5 with "m" is shown as "5.00 m".
        /// </summary>
        private static string FormatPortalValue(float value, string unit)
        {
            if (unit == "%") return Mathf.RoundToInt(value * 100f).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
            return value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + unit;
        }

        /// <summary>
        /// Rebuilds only the page and keeps the header, tabs and footer. The footer is then
        /// re-evaluated, and any failure aborts and logs the same way DrawSafely does.
        /// </summary>
        private void RedrawPageSafely()
        {
            try
            {
                if (_content == null) return;
                string focusedBeforeRedraw = SelectedControlName();
                float scrollPosition = _content.anchoredPosition.y;
                DrawPageContents(scrollPosition);
                UpdateFooterState();
                // Restore the control that was selected before the rebuild.
                if (focusedBeforeRedraw != null && EventSystem.current != null)
                {
                    // Unlike Draw, this searches inactive children too and does not require the
                    // control to be interactable. The old page's controls, deactivated but not yet
                    // destroyed, come first under the same names, so the last match is taken.
                    Selectable target = _content.GetComponentsInChildren<Selectable>(true).LastOrDefault(candidate => candidate.gameObject.name == focusedBeforeRedraw);
                    if (target != null) EventSystem.current.SetSelectedGameObject(target.gameObject);
                }
                // Marks this frame as the latest layout.
                _layoutFrame = Time.frameCount;
            }
            catch (Exception ex)
            {
                Abort();
                _log("Configuration UI failed and was disabled for this session; input released. " + ex);
            }
        }

        /// <summary>
        /// Recomputes the same enable rules Draw used for whichever save buttons exist, and
        /// relabels Save All with the current count. The label text must stay the same as Draw's
        /// for each tab.
        /// </summary>
        private void UpdateFooterState()
        {
            int changes = _drafts.Values.Count(d => d.Scope == _scope && d.Dirty);
            if (_saveAllButton != null)
            {
                bool enabled = !Locked && changes > 0 && !_drafts.Values.Any(d => d.Scope == _scope && d.Dirty && BlocksSave(d));
                if (_saveAllLabel != null) _saveAllLabel.text = _tab == "Overview" ? UiText.Get("Save all drafts") + " (" + changes + ")" : UiText.Get("Save All") + " (" + changes + ")";
                RefreshSaveButton(_saveAllButton, enabled);
            }
            if (_saveModuleButton != null)
            {
                bool enabled = !Locked && Current?.Dirty == true && Current.View.CanEdit
                    && Current.Request == null && !BlocksSave(Current);
                RefreshSaveButton(_saveModuleButton, enabled);
            }
        }

        /// <summary>
        /// Restyles the button as a colour-tint selectable. Normal, selected and disabled tints are
        /// white with multiplier 1, so those states show the graphic's own colour. Highlight and
        /// pressed keep the theme hue at full alpha, and a zero fade makes changes instant.
        /// FieldState then applies the enabled state.
        /// </summary>
        private void RefreshSaveButton(Button button, bool enabled)
        {
            _theme.StyleButton(button, false);
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = button.colors;
            colors.normalColor = Color.white;
            colors.selectedColor = Color.white;
            colors.disabledColor = Color.white;
            Color highlighted = colors.highlightedColor; highlighted.a = 1f; colors.highlightedColor = highlighted;
            Color pressed = colors.pressedColor; pressed.a = 1f; colors.pressedColor = pressed;
            colors.colorMultiplier = 1f; colors.fadeDuration = 0f;
            button.colors = colors;
            FieldState(button, enabled);
            // Clears any override sprite, forces the image opaque, and instantly resets the
            // crossfade tint to white so no earlier state's tint remains.
            if (button.targetGraphic is Image graphic)
            {
                graphic.overrideSprite = null;
                Color opaque = graphic.color; opaque.a = 1f; graphic.color = opaque;
                graphic.CrossFadeColor(Color.white, 0f, true, true);
            }
        }

        /// <summary>
        /// Adds an 88-high paper header at the top of the body. It holds a title, an optional
        /// version on the right, and a description chosen by tab, scope and whether QuickTeleport
        /// exposes an Exchange.
        /// </summary>
        private void PageHeader()
        {
            RectTransform header = Box(_body, "Paper page", Color.white); Place(header, 0, 0, 1132, 88);
            _theme.Paper(header.GetComponent<Image>());
            string title = _tab == "Overview" ? "Teleport Everything settings"
                : _tab == "Items" ? UiText.Format("{0} — In development", UiText.Get(_tab))
                : _tab == "Portal" ? UiText.Get("Portal settings")
                : UiText.Format("{0} settings", UiText.Get(_tab));
            Heading(header, title, 20, 15, 1092, 30, 24).alignment = TextAlignmentOptions.Center;
            if (_tab == "Overview")
            {
                TMP_Text version = Label(header, "TeleportEverything 3.0.19", 832, 15, 280, 30, 18, true);
                version.alignment = TextAlignmentOptions.Right; version.color = _theme.StatusColor(StatusTone.Ok);
            }
            else if (_modules.TryGetValue(_tab, out ModuleEndpoint tabModule) && tabModule.Version.Length > 0)
            {
                // Every module name other than QuickTeleport is shown with a "Teleport" prefix.
                string moduleName = tabModule.Name == "QuickTeleport" ? tabModule.Name : "Teleport" + tabModule.Name;
                TMP_Text version = Label(header, moduleName + " " + tabModule.Version, 832, 15, 280, 30, 18, true);
                version.alignment = TextAlignmentOptions.Right; version.color = _theme.StatusColor(StatusTone.Ok);
            }
            _modules.TryGetValue("QuickTeleport", out ModuleEndpoint quickTeleportForDescription);
            bool quickTeleportPanelReady = _tab == "QuickTeleport" && quickTeleportForDescription?.Exchange != null;
            string description = _tab == "Portal" ? "Local only • Changes apply immediately and save automatically to this client."
                : _tab == "Overview" ? "Choose a module to view its settings. Your edits stay as drafts until you save them."
                : _tab == "Items" ? "This module is still in development. Its settings are not available yet."
                : _tab == "QuickTeleport" && quickTeleportPanelReady ? (_scope == "Player" ? UiText.Get("My Settings • Adjust local fade times, loading delays, arrival safety and diagnostics. Save module or Save All to apply.") : UiText.Get("Server Settings • Control QuickTeleport, faster portals and faster dungeons for everyone. Only the host or server admin can save changes."))
                : _tab == "QuickTeleport" ? (quickTeleportForDescription != null && quickTeleportForDescription.Version.Length > 0 ? UiText.Get("QuickTeleport settings are unavailable because the installed version does not expose panel settings. Press F1 with ConfigurationManager installed, or edit elg.QuickTeleport.cfg.") : UiText.Get("QuickTeleport is not installed. Install it to use these settings; once installed, configure through ConfigurationManager or elg.QuickTeleport.cfg unless its panel adapter is available."))
                : _scope == "Player" ? "My Settings • Your choices can only narrow the server's rules. Save module or Save All to keep your changes."
                : "Server Settings • Everyone can view these rules. Only the host or server admin can save them; the module verifies permission.";
            Label(header, description, 20f, 50, 1092, 34, 15, true).alignment = TextAlignmentOptions.Center;
            // Adds a 3-high divider along the top of the body. Raycasts are disabled so it does
            // not catch clicks meant for controls under it.
            RectTransform line = Box(_body, "Page border", NativeUiTheme.PageDividerColor); Place(line, 0, 0, 1132, 3); _theme.TabLine(line.GetComponent<Image>()); line.GetComponent<Image>().raycastTarget = false;
        }

        /// <summary>
        /// Switching scope cancels any hotkey capture, clears the status message and only requests
        /// a redraw, so the rebuild happens on a later update.
        /// </summary>
        private void Scope(string value)
        {
            CancelHotkeyCapture();
            _scope = value; _message = ""; _redraw = true;
        }

        private void TextRow(string text) { FlowLabelRow(text); }

        /// <summary>
        /// Creates a wrapping label at the next row and measures its preferred height at width
        /// 1056. The label is resized to whole slots and _rows advances by that count. A 100-unit
        /// text needs ceil(108 / RowStep) slots.
        /// </summary>
        private TMP_Text FlowLabelRow(string text)
        {
            int rowY = _rows * RowStep + 8;
            TMP_Text label = Label(_content, text, 16f, rowY, 1056, RowStep - 8, 18, true);
            label.lineSpacing = 0f; label.paragraphSpacing = 0f;
            int slots = Math.Max(1, (int)Math.Ceiling((label.GetPreferredValues(label.text, 1056f, float.PositiveInfinity).y + 8f) / RowStep));
            Place(label.rectTransform, 16, rowY, 1056, slots * RowStep - 8);
            _rows += slots;
            return label;
        }
    }
}
