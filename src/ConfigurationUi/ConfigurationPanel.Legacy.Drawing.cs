/*
 * Builds the panel's visible pages out of Unity UI objects: the fixed chrome (title, Close and
 * Refresh buttons, scope tabs, module tabs, save row and status line), the welcome screen, and the
 * scrolling body of each page. Each draw destroys the old children and rebuilds them from the
 * panel's shared fields (_tab, _scope, _drafts, _modules, _rows, _contentExtent, Locked), carrying
 * over the scroll position and the focused control by its GameObject name. Page content is laid
 * out in rows 76 units tall: each row helper advances _rows, and DrawPageContents sizes the scroll
 * area from the final count. RedrawPageSafely rebuilds only the page body and footer state, while
 * Draw rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Branomex.Shared.ConfigurationUi;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : IDisposable
    {
        /// <summary>
        /// Full rebuild of the open panel. Focus name and scroll offset are read before the old
        /// children are destroyed, because they can't be read back afterwards.
        /// </summary>
        private void Draw()
        {
            if (!IsOpen || _window == null) return;
            if (_welcomeView) { DrawWelcome(); return; }
            // True when the canvas exists but is hidden; it is later stored in
            // _focusOnLayoutRefresh.
            bool rebuild = _canvas != null && !_canvas.activeSelf;
            _theme.ScopePanel(_window.GetComponent<Image>(), _scope == "Server");
            string focused = SelectedControlName();
            float contentScroll = _content != null ? _content.anchoredPosition.y : 0f;
            // Object.Destroy only takes effect at the end of the frame, so each child is also
            // deactivated at once. This hides it now, and it also keeps the parameterless
            // GetComponentsInChildren used for focus restore at the end from matching an old
            // control that has the same name.
            foreach (Transform child in _window) { RetireInputs(child); child.gameObject.SetActive(false); UnityEngine.Object.Destroy(child.gameObject); }
            _tabLabels.Clear();
            HeaderTitle();
            Button(_window, "Close", 1050, 20, 105, RequestClose, true, false, true);
            // The empty label gets its icon from RefreshIcon below. The button can only be used
            // off the Portal tab, when the panel is not Locked and the current draft has no
            // request in flight.
            Button refreshButton = Button(_window, "", 984, 20, 52, Refresh,
                _tab != "Portal" && !Locked && Current?.Request == null,
                false, true);
            refreshButton.gameObject.name = "Refresh";
            if (_tab == "Portal") refreshButton.gameObject.SetActive(false);
            RefreshIcon(refreshButton.transform);
            // Portal settings are always local, so scope tabs stay hidden.
            if (_tab != "Portal")
            {
                ScopeTab("Player", "My Settings", 24);
                ScopeTab("Server", "Server Settings", 188);
            }

            // Use shorter tab pills when many modules are visible.
            string[] visibleTabs = ModuleTabs;
            // With more than six tabs, a stride of 162 keeps the row inside the body: seven tabs
            // put the last one at 24 + 6·162 = 996, ending at 1152, inside the body's right edge
            // at 1156. With six tabs, 24 + 5·187 + 178 = 1137.
            float tabWidth = visibleTabs.Length > 6 ? 156 : 178;
            float tabStride = visibleTabs.Length > 6 ? 162 : 187;
            for (int moduleTabIndex = 0; moduleTabIndex < visibleTabs.Length; moduleTabIndex++)
            {
                string tab = visibleTabs[moduleTabIndex];
                // Choosing Portal forces the Player scope, since portal settings have no server
                // side. Portal stays clickable while Locked, so local settings can still be
                // reached.
                Button b = Button(_window, tab, 24 + moduleTabIndex * tabStride, 120, tabWidth,
                    () => { CancelHotkeyCapture(); _tab = tab; if (tab == "Portal") _scope = "Player"; _redraw = true; },
                    !Locked || tab == "Portal", tab == _tab, true);
                // The selected tab spans 119 to 173 and unselected ones span 125 to 167. Only the
                // active tab reaches past the body's top at 172, which is where PageHeader draws
                // its connector.
                Place((RectTransform)b.transform, 24 + moduleTabIndex * tabStride, tab == _tab ? 119 : 125, tabWidth, tab == _tab ? 54 : 42);
                b.gameObject.name = tab;
                // Tab labels are kept by tab name so other code can update them without
                // rebuilding.
                _tabLabels[tab] = b.GetComponentInChildren<TMP_Text>(true);
                _theme.StyleModuleTab(b, tab == _tab);
                if (ModuleHasIssue(tab))
                {
                    // The marker sits at x 154 inside the tab, which is near the right end of both
                    // tab widths.
                    var warning = Label(b.transform, "!", 154, 4, 18, 30, 22, true);
                    warning.alignment = TextAlignmentOptions.Center; warning.fontStyle = FontStyles.Bold; warning.color = new Color(1f, .78f, .22f);
                }
            }
            // One persistent page keeps the title and controls beside the
            // settings they explain instead of repeating a second fixed header.
            _body = Box(_window, "Body", new Color(0, 0, 0, .22f)); Place(_body, 24, 172, 1132, 581);
            // The Body CanvasGroup turns off every control on the page when Locked, except on
            // Portal, whose settings are local.
            _theme.ScopeSurface(_body.GetComponent<Image>(), _scope == "Server");
            _bodyGroup = _body.gameObject.AddComponent<CanvasGroup>(); _bodyGroup.interactable = _tab == "Portal" || !Locked;
            PageHeader();
            // Fixed page, scrolling contents. Long modules no longer make the
            // whole configuration panel grow past the viewport, and navigation
            // below the settings stays visible. Overview owns its own unlabeled
            // summary list; module rows keep their compact per-row labels.
            _content = Scroll(_body, 0, 98, 1132, PageScrollHeight);
            // The page body starts 98 units below the body's top, just under the 88-unit paper
            // header.
            DrawPageContents(contentScroll);

            // Only dirty drafts in the shown scope count, so switching between Player and Server
            // changes the Save All number.
            int draftCount = _drafts.Values.Count(d => d.Scope == _scope && d.Dirty);
            bool canSaveModule = !Locked && Current?.Dirty == true && Current.View.CanEdit && Current.Request == null &&
                                 !BlocksSave(Current);
            // These are reset on every draw, so UpdateFooterState does nothing for buttons the
            // current tab doesn't create: Portal has none, and the reconciliation state has no
            // save buttons.
            _saveModuleButton = _saveAllButton = null; _saveAllLabel = null;
            if (_tab != "Portal")
            {
                // While a save result is unknown, one "Check save status" button replaces both
                // save buttons. It is usable only once the save is no longer pending.
                if (_save.RequiresReconciliation)
                    Button(_window, "Check save status", 220, 760, 740, Reconcile, !_save.IsPending, false, true);
                else if (_tab == "Overview")
                {
                    // The Overview is a library-wide summary. Present Save All
                    // as the clear parent of the former summary rows whilst
                    // keeping the existing action and draft count unchanged.
                    _saveAllButton = Button(_window, UiText.Get("Save all drafts") + " (" + draftCount + ")", 450, 760, 280,
                        () => Save(true), !Locked && draftCount > 0 && !_drafts.Values.Any(d => d.Scope == _scope && d.Dirty && BlocksSave(d)), false, true);
                    // The label is kept so UpdateFooterState can rewrite the count without
                    // rebuilding the button.
                    _saveAllLabel = _saveAllButton.GetComponentInChildren<TMP_Text>(true);
                    AddActionTip(_saveAllButton, "Save All", "Overview save all help", 432);
                }
                else
                {
                    // Save module needs the same conditions that UpdateFooterState checks again
                    // later. The two must stay in step, or the button state will change after a
                    // page-only redraw.
                    _saveModuleButton = Button(_window, "Save module", 399, 760, 170, () => Save(false),
                        canSaveModule, false, true);
                    AddActionTip(_saveModuleButton, "Save module", "Module save tooltip", 360);
                    // A single dirty draft in this scope that BlocksSave disables Save All as a
                    // whole, not just that draft.
                    _saveAllButton = Button(_window, UiText.Get("Save All") + " (" + draftCount + ")", 581, 760, 200, () => Save(true),
                        !Locked && draftCount > 0 && !_drafts.Values.Any(d => d.Scope == _scope && d.Dirty && BlocksSave(d)), false, true);
                    _saveAllLabel = _saveAllButton.GetComponentInChildren<TMP_Text>(true);
                    AddActionTip(_saveAllButton, "Save All", "Overview save all help", 432);
                }
            }
            // The refresh tooltip starts at a fixed size and is resized below to fit its wrapped
            // text.
            RectTransform refreshTip = Box(_window, "Refresh tip", new Color(.015f, .015f, .015f, .91f));
            Place(refreshTip, 834, 67, 320, 80);
            TMP_Text title = Heading(refreshTip, "Refresh saved settings", 12, 8, 296, 22, 17);
            title.color = new Color(.98f, .96f, .90f);
            TMP_Text refreshText = Label(refreshTip, "Reads this page's saved settings. If its draft changed, confirm before replacing it. Nothing is saved.",
                12, 33, 296, 90, 14, true);
            refreshText.color = new Color(.94f, .92f, .87f);
            // Measured at the 296-unit text width with unlimited height and never less than 20.
            // For example, a preferred height of 54 gives a 56-unit text box and a 99-unit tip (54
            // + 45).
            float refreshTextHeight = Mathf.Max(20f, refreshText.GetPreferredValues(refreshText.text, 296f, float.PositiveInfinity).y);
            Place(refreshText.rectTransform, 12, 33, 296, refreshTextHeight + 2);
            Place(refreshTip, 834, 67, 320, refreshTextHeight + 45);
            // Raycasts are turned off on the tip's Images so that, once shown, they don't take
            // pointer events meant for the controls beneath.
            foreach (Image graphic in refreshTip.GetComponentsInChildren<Image>()) graphic.raycastTarget = false;
            // The tip starts hidden; ControlTip on the Refresh button is given it as Target.
            refreshTip.gameObject.SetActive(false);
            refreshButton.gameObject.AddComponent<ControlTip>().Target = refreshTip.gameObject;
            RefreshDirtyIndicators();
            // The frame number is kept for later layout work. Focus is requested after layout only
            // when the canvas was hidden before this draw.
            _layoutFrame = UnityEngine.Time.frameCount; _focusOnLayoutRefresh = rebuild;
            // Keep feedback in the command row, but away from the controls:
            // no anchored block can cover Save All/Close or push a module away.
            _status = Label(_window, _save.IsPending ? UiText.Format("Saving: {0}", UiText.Get(_save.CurrentResult.State.ToString()))
                : UiText.Get(_message), 24, _tab == "Overview" ? 824 : 812, 1132, _tab == "Overview" ? 36 : 38, 16, true);
            // Focus is not restored while a modal is open, so the modal keeps the selection. Only
            // active, interactable controls with the remembered name qualify.
            if (focused != null && EventSystem.current != null && _modal == null)
            {
                Selectable restored = _window.GetComponentsInChildren<Selectable>().FirstOrDefault(b => b.IsInteractable() && b.gameObject.name == focused);
                if (restored != null) EventSystem.current.SetSelectedGameObject(restored.gameObject);
            }
        }
        /// <summary>
        /// The welcome screen takes the whole window in place of the normal chrome and never uses
        /// the server scope styling.
        /// </summary>
        private void DrawWelcome()
        {
            if (_window == null) return;
            foreach (Transform child in _window) { RetireInputs(child); child.gameObject.SetActive(false); UnityEngine.Object.Destroy(child.gameObject); }
            _theme.ScopePanel(_window.GetComponent<Image>(), false);
            Label(_window, "Welcome to TeleportEverything", 30, 52, 700, 54, 30, true).alignment = TextAlignmentOptions.Center;
            Label(_window, "Configure your teleport settings while you play. Open Configuration Hotkey is currently set to:", 60, 132, 640, 66, 18, true).alignment = TextAlignmentOptions.Center;
            // The hotkey text comes from a delegate, so it shows the binding at draw time.
            string hotkey = _welcomeHotkey();
            TMP_Text hotkeyText = Label(_window, hotkey, 60, 205, 640, 44, 24, true); hotkeyText.alignment = TextAlignmentOptions.Center; hotkeyText.color = Color.yellow;
            Label(_window, "You can also open settings from ConfigurationManager. If the hotkey is unbound, use that button to open settings.", 60, 268, 640, 64, 16, true).alignment = TextAlignmentOptions.Center;
            // Both buttons set _welcomeDismissed before closing; only "Don't show again" also
            // calls _hideWelcome.
            Button(_window, "OK", 140, 350, 220, () => { _welcomeDismissed = true; Close(); }, true, false, true);
            Button(_window, "Don't show again", 400, 350, 250, () => { _welcomeDismissed = true; _hideWelcome(); Close(); }, true, false, true);
            // Always asks for focus after layout, so keyboard or controller users land on a
            // welcome button.
            _layoutFrame = Time.frameCount; _focusOnLayoutRefresh = true;
        }
        /// <summary>
        /// Draws one of the two scope tabs at x 24 and 188. At width 160 they leave a 4-unit gap.
        /// </summary>
        private void ScopeTab(string scope, string label, float x)
        {
            // A selected tab is drawn with a tick, and only an unselected tab is passed true as
            // the last Button argument.
            bool selected = _scope == scope;
            // Keep both tabs the same size, position, and colours regardless of
            // which scope is showing. Only the selected tab carries the marker
            // and raised/focus treatment.
            Button button = Button(_window, selected ? UiText.Get(label) + " ✓" : label, x, 23, 160, () => Scope(scope), !Locked,
                selected, !selected);
            Place((RectTransform)button.transform, x, 23, 160, 60);
            // The label is inset 10 units on each side and 11 from the top inside the 160×60 tab.
            Place((RectTransform)button.GetComponentInChildren<TMP_Text>(true).transform, 10, 11, 140, 38);
            // Names such as "Player Settings" let focus be restored to the same tab after a
            // rebuild.
            button.gameObject.name = scope + " Settings";
            _theme.StyleScopeTab(button, scope == "Server", selected);
        }
        private void HeaderTitle()
        {
            // Put the addon title on the fixed chrome above the tabs, so it
            // appears once on every page without competing with local content.
            TMP_Text title = Heading(_window, "Teleport Everything", 350, 26, 480, 52, 40);
            title.textWrappingMode = TextWrappingModes.NoWrap;
            if (_theme.VikingFont != null) title.font = _theme.VikingFont;
            // When the theme font's name contains "norsebold" the style stays Normal, so an
            // already bold face isn't made bold again. Otherwise Bold is used.
            title.alignment = TextAlignmentOptions.Center; title.fontStyle = _theme.VikingFont != null && _theme.VikingFont.name.IndexOf("norsebold", StringComparison.OrdinalIgnoreCase) >= 0 ? FontStyles.Normal : FontStyles.Bold;
            title.color = new Color(1f, .72f, .22f, 1f);
            Outline titleOutline = title.gameObject.AddComponent<Outline>();
            titleOutline.effectColor = new Color(.24f, .12f, .045f, 1f);
            // An offset of 1.7 right and 1.7 down gives the title a dark drop edge.
            titleOutline.effectDistance = new Vector2(1.7f, -1.7f);
            TMP_Text subtitle = Label(_window, "Configuration Panel", 350, 80, 480, 26, 18, true);
            // Auto-sizing between 16 and 18 keeps the subtitle on one line when the text needs
            // more than 480 units at size 18.
            subtitle.alignment = TextAlignmentOptions.Center; subtitle.textWrappingMode = TextWrappingModes.NoWrap; subtitle.enableAutoSizing = true; subtitle.fontSizeMin = 16; subtitle.fontSizeMax = 18;
            subtitle.color = new Color(1f, .72f, .22f, 1f);
        }
        /// <summary>
        /// Rebuilds only the scrolling page. It resets the row counter and extent, picks a page
        /// builder by tab, then sizes the content and puts the saved scroll back.
        /// </summary>
        private void DrawPageContents(float scrollPosition)
        {
            if (_content == null) return;
            foreach (Transform child in _content) { RetireInputs(child); child.gameObject.SetActive(false); UnityEngine.Object.Destroy(child.gameObject); }
            _rows = 0;
            _contentExtent = PageScrollHeight;
            // QuickTeleport falls back to its own page when the module isn't registered or has no
            // Exchange. When it has one, it is edited like any other module.
            if (_tab == "Portal") PortalSettings();
            else if (_tab == "Overview") Overview();
            else if (_tab == "Items") Development();
            else if (_tab == "QuickTeleport" && (!_modules.TryGetValue(_tab, out ModuleEndpoint quickTeleportModule) || quickTeleportModule.Exchange == null)) QuickTeleport();
            else EditModule();
            // Height is the larger of the builder's extent and the row total. For example, 9 rows
            // give 9·76 + 20 = 704.
            _content.sizeDelta = new Vector2(1100f, Math.Max(_contentExtent, _rows * 76 + 20));
            // The saved offset is clamped between 0 and the overflow, so a shorter new page
            // doesn't stay scrolled past its end.
            _content.anchoredPosition = new Vector2(0, Mathf.Clamp(scrollPosition, 0, Mathf.Max(0, _content.rect.height - PageScrollHeight)));
        }

        /// <summary>
        /// Each entry of _portalSettings, by index 0 to 3, gets a heading row and a slider row,
        /// followed by a one-row note: nine rows in all.
        /// </summary>
        private void PortalSettings()
        {
            GroupRow("Portal detection");
            PortalSetting(_portalSettings[0], "Portal Activation Distance",
                "Sets how far from the portal you can be to activate its target-found signal. Default: 5 m. Range: 0 to 10 m.",
                0f, 10f, .25f, "m");

            GroupRow("Portal sound");
            PortalSetting(_portalSettings[1], "Portal sound volume",
                "Volume relative to Valheim's original portal sound: 100% is the game default and 0% is muted.",
                0f, 1f, .05f, "%");

            GroupRow("Portal interaction reach");
            PortalSetting(_portalSettings[2], "Increase interaction hover distance by",
                "Adds the selected amount, up to 2 m, to Valheim's normal portal interaction reach.",
                0f, 2f, .05f, "m");

            GroupRow("Dungeon entrances");
            PortalSetting(_portalSettings[3], "Increase interaction hover distance by",
                "Adds the selected amount, up to 2 m, to Valheim's normal dungeon entrance interaction reach.",
                0f, 2f, .05f, "m");

            TextBlockRow("These controls affect only this client. Portal and dungeon destinations, teleport timing, " +
                "and arrival behavior stay unchanged.", 1);
            // This covers the text block, which advances _rows but doesn't itself raise
            // _contentExtent.
            _contentExtent = Math.Max(_contentExtent, _rows * 76 + 20);
        }

        /// <summary>
        /// Draws one local slider row. Changes are written straight through _setLocalSetting with
        /// no draft, which is why the Portal tab has no save buttons.
        /// </summary>
        private Slider PortalSetting(ConfigEntry<float> entry, string label, string help,
            float minimum, float maximum, float step, string unit)
        {
            // Post-increment: this row's top uses the count before it is advanced.
            int y = (_rows++) * 76;
            Label(_content, label, 16, y + 2, 680, 28, 19, true);
            TMP_Text valueText = Label(_content, FormatPortalValue(entry.Value, unit), 840, y + 2, 232, 28, 18, true);
            valueText.alignment = TextAlignmentOptions.Right;
            Label(_content, help, 16, y + 33, 690, 38, 15, true);

            // The slider is declared first so the callback can refer to it. The null check covers
            // a callback run before NumberSlider returns.
            Slider slider = null;
            slider = NumberSlider(_content, 725, y + 16, 350, minimum, maximum, entry.Value, value =>
            {
                // Snaps to the step and keeps the range. For example, 3.37 with step .25 gives
                // 3.37 / .25 = 13.48, which rounds to 13, so the value is 3.25.
                float quantised = Mathf.Clamp(Mathf.Round(value / step) * step, minimum, maximum);
                _setLocalSetting(entry, quantised);
                valueText.text = FormatPortalValue(quantised, unit);
                // SetValueWithoutNotify moves the handle onto the snapped value without running
                // this callback again.
                if (slider != null && !Mathf.Approximately(slider.value, quantised)) slider.SetValueWithoutNotify(quantised);
            });
            // Named by the config key so focus restore can find this slider after a redraw.
            slider.gameObject.name = entry.Definition.Key;
            _contentExtent = Math.Max(_contentExtent, y + 76 + 12);
            return slider;
        }

        /// <summary>
        /// InvariantCulture keeps a dot as the decimal mark whatever the system locale.
        /// </summary>
        private static string FormatPortalValue(float value, string unit)
        {
            // Percent values are stored as fractions: 0.35 shows as "35%". Other units use two
            // decimals, for example "5.00 m".
            if (unit == "%") return (Mathf.RoundToInt(value * 100f)).ToString(CultureInfo.InvariantCulture) + "%";
            return value.ToString("0.00", CultureInfo.InvariantCulture) + " " + unit;
        }
        /// <summary>
        /// Any exception while rebuilding calls Abort and logs the error, so a broken page doesn't
        /// leave input captured.
        /// </summary>
        private void RedrawPageSafely()
        {
            try
            {
                if (_content == null) return;
                // Local options must not rebuild the fixed title/tabs/footer.
                // Only this page changes, and its scroll view is recreated once;
                // the existing focused control is then restored without Toggle.
                string focused = SelectedControlName();
                float contentScroll = _content.anchoredPosition.y;
                DrawPageContents(contentScroll);
                // Draft counts and save rules may have changed on the page, so the footer buttons
                // are refreshed in place.
                UpdateFooterState();
                // This search includes inactive objects, unlike the one in Draw.
                if (focused != null && EventSystem.current != null)
                    if (_content.GetComponentsInChildren<Selectable>(true).FirstOrDefault(c => c.gameObject.name == focused) is { } restored)
                        EventSystem.current.SetSelectedGameObject(restored.gameObject);
                _layoutFrame = Time.frameCount;
            }
            catch (Exception ex) { Abort(); _log("Configuration UI failed and was disabled for this session; input released. " + ex); }
        }

        /// <summary>
        /// Repeats Draw's enable rules and count labels for buttons that still exist, without
        /// recreating them.
        /// </summary>
        private void UpdateFooterState()
        {
            int draftCount = _drafts.Values.Count(d => d.Scope == _scope && d.Dirty);
            if (_saveAllButton != null)
            {
                bool enabled = !Locked && draftCount > 0 && !_drafts.Values.Any(d => d.Scope == _scope && d.Dirty && BlocksSave(d));
                // The label text depends on the tab, in the same way Draw chose it.
                if (_saveAllLabel != null) _saveAllLabel.text = _tab == "Overview"
                    ? UiText.Get("Save all drafts") + " (" + draftCount + ")" : UiText.Get("Save All") + " (" + draftCount + ")";
                RefreshSaveButton(_saveAllButton, enabled);
            }
            if (_saveModuleButton != null)
            {
                bool canSaveModule = !Locked && Current?.Dirty == true && Current.View.CanEdit && Current.Request == null &&
                                     !BlocksSave(Current);
                RefreshSaveButton(_saveModuleButton, canSaveModule);
            }
        }

        /// <summary>
        /// Restyles a save button so its look doesn't depend on whether drafts exist. Normal,
        /// selected and disabled tints are all white, and only the count and interactability
        /// change.
        /// </summary>
        private void RefreshSaveButton(Button button, bool enabled)
        {
            _theme.StyleButton(button, false);
            // Drafts must not make the command colour meaningful. Keep save
            // colour identical whether changed, unchanged, or temporarily
            // disabled; only the label count and the button remain to notify.
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = button.colors;
            colors.normalColor = Color.white; colors.selectedColor = Color.white; colors.disabledColor = Color.white;
            // Highlight and pressed colours keep their hue but are made fully opaque.
            Color highlighted = colors.highlightedColor; highlighted.a = 1f; colors.highlightedColor = highlighted;
            Color pressed = colors.pressedColor; pressed.a = 1f; colors.pressedColor = pressed;
            // A zero fade makes the tint change at once.
            colors.colorMultiplier = 1f; colors.fadeDuration = 0f; button.colors = colors;
            FieldState(button, enabled);
            if (button.targetGraphic is Image targetImage)
            {
                targetImage.overrideSprite = null;
                Color imageColour = targetImage.color; imageColour.a = 1f; targetImage.color = imageColour;
                // CrossFadeColor to white over zero time, with the time scale ignored, clears any
                // tint the Selectable had already started.
                targetImage.CrossFadeColor(Color.white, 0f, true, true);
            }
        }

        /// <summary>
        /// Draws the 88-unit paper header: the title, a version label, a help line chosen by tab,
        /// scope and module state, the top border and the active tab's connector.
        /// </summary>
        private void PageHeader()
        {
            RectTransform header = Box(_body, "Paper page", Color.white); Place(header, 0, 0, 1132, 88);
            _theme.Paper(header.GetComponent<Image>());
            string title = _tab == "Overview" ? "Teleport Everything settings" :
                _tab == "Items" ? UiText.Format("{0} — In development", UiText.Get(_tab)) :
                _tab == "Portal" ? UiText.Get("Portal settings") : UiText.Format("{0} settings", UiText.Get(_tab));
            Heading(header, title, 20, 15, 1092, 30).alignment = TextAlignmentOptions.Center;
            if (_tab == "Overview")
            {
                // Overview shows the addon's own version.
                TMP_Text version = Label(header, "TeleportEverything 3.0.11", 832, 15, 280, 30, 18, true);
                version.alignment = TextAlignmentOptions.Right; version.color = new Color(.22f, .45f, .2f);
            }
            else if (_modules.TryGetValue(_tab, out ModuleEndpoint selectedModule) && selectedModule.Version.Length > 0)
            {
                // Modules other than QuickTeleport get "Teleport" put before their name. For
                // example, a module named X shows "TeleportX" followed by its version.
                string moduleName = selectedModule.Name == "QuickTeleport" ? selectedModule.Name : "Teleport" + selectedModule.Name;
                TMP_Text version = Label(header, moduleName + " " + selectedModule.Version, 832, 15, 280, 30, 18, true);
                version.alignment = TextAlignmentOptions.Right; version.color = new Color(.22f, .45f, .2f);
            }
            // The lookup result is used only to pick the QuickTeleport help text. It is null when
            // the module isn't registered.
            _modules.TryGetValue("QuickTeleport", out ModuleEndpoint quickModule);
            bool quickModuleAvailable = _tab == "QuickTeleport" && quickModule?.Exchange != null;
            // QuickTeleport has three texts: scope-specific help when an Exchange exists,
            // "unavailable" when it is installed with a version but no Exchange, and "not
            // installed" otherwise.
            string help = _tab == "Portal" ? "Local only • Changes apply immediately and save automatically to this client." :
                          _tab == "Overview" ? "Choose a module to view its settings. Your edits stay as drafts until you save them." :
                          _tab == "Items" ? "This module is still in development. Its settings are not available yet." :
                          _tab == "QuickTeleport" && quickModuleAvailable ? _scope == "Player" ? UiText.Get("My Settings • Adjust local fade times, loading delays, arrival safety and diagnostics. Save module or Save All to apply.") : UiText.Get("Server Settings • Control QuickTeleport, faster portals and faster dungeons for everyone. Only the host or server admin can save changes.") :
                          _tab == "QuickTeleport" ? quickModule != null && quickModule.Version.Length > 0 ? UiText.Get("QuickTeleport settings are unavailable because the installed version does not expose panel settings. Press F1 with ConfigurationManager installed, or edit norvedex.QuickTeleport.cfg.") : UiText.Get("QuickTeleport is not installed. Install it to use these settings; once installed, configure through ConfigurationManager or norvedex.QuickTeleport.cfg unless its panel adapter is available.") :
                          _scope == "Player" ? "My Settings • Your choices can only narrow the server's rules. Save module or Save All to keep your changes." :
                          "Server Settings • Everyone can view these rules. Only the host or server admin can save them; the module verifies permission.";
            Label(header, help, 20, 50, 1092, 34, 15, true).alignment = TextAlignmentOptions.Center;
            RectTransform rule = Box(_body, "Page border", new Color(.62f, .44f, .19f)); Place(rule, 0, 0, 1132, 2); rule.GetComponent<Image>().raycastTarget = false;

            // A subtle connector passes beneath the active pill and makes the
            // tab that belongs to this page unmistakable.
            int moduleTabIndex = System.Array.IndexOf(ModuleTabs, _tab);
            // The connector is 4 units narrower than its tab and offset by 2, so it is centred
            // under it. The body starts at 24, as the tabs do, so these body-relative x values
            // line up.
            float tabStride = ModuleTabs.Length > 6 ? 162 : 187;
            float tabWidth = ModuleTabs.Length > 6 ? 152f : 174f;
            RectTransform connection = Box(_body, "Active tab connection", new Color(.9f, .79f, .56f));
            // If _tab is not in ModuleTabs, IndexOf gives -1 and x becomes 2 minus the stride.
            Place(connection, moduleTabIndex * tabStride + 2, -1, tabWidth, 4);
            connection.GetComponent<Image>().raycastTarget = false;
        }

        /// <summary>
        /// Switching scope drops the status message and any hotkey capture, then asks for a full
        /// redraw.
        /// </summary>
        private void Scope(string value)
        {
            CancelHotkeyCapture();
            _scope = value;
            _message = ""; _redraw = true;
        }

        private void TextRow(string text)
        {
            Label(_content, text, 16, _rows++ * 76 + 8, 1056, 68, 18, true);
        }

        /// <summary>
        /// Takes a given number of rows. For example, 2 rows give a label 2·76 - 8 = 144 tall.
        /// </summary>
        private void TextBlockRow(string text, int rows, int offset = 0)
        {
            int y = _rows * 76 + offset;
            Label(_content, text, 16, y + 4, 1056, rows * 76 - 8, 16, true);
            _rows += rows;
        }

        private void WarningRow(string text, bool conflict)
        {
            // Conflicts are red-orange; other warnings are amber.
            Label(_content, text, 16, _rows++ * 76 + 8, 1056, 68, 18, true).color = conflict ? new Color(1, .48f, .4f) : new Color(1, .78f, .25f);
        }
        /// <summary>
        /// Lays out variable-height risk warnings and then advances _rows by the whole rows they
        /// cover, so rows added later start below them.
        /// </summary>
        private void QuickTeleportRiskWarningRows(IReadOnlyList<(string Title, string Problem)> warnings)
        {
            if (warnings.Count == 0) return;

            // Give each risk room for a reason that does not clip. Account for
            // the complete block before deciding how many cards to scroll.
            float blockY = _rows * 76 + 8;
            // Each label is measured after its text is set: ForceMeshUpdate makes preferredHeight
            // reflect the wrapped text at width 1056.
            float y = blockY;
            foreach ((string title, string problem) in warnings)
            {
                TMP_Text label = Label(_content, UiText.Get(title) + ": " + UiText.Get(problem), 16, y, 1056, 200, 18, true);
                label.color = new Color(1, .78f, .25f); label.ForceMeshUpdate();
                float height = Math.Max(36, label.preferredHeight + 8);
                Place(label.transform as RectTransform, 16, y, 1056, height);
                y += height + 4;
            }
            // Heights of 36 and 60 give y = blockY + 104. Without the last gap that is 100, and
            // ceil(100 / 76) = 2 rows.
            float blockBottom = y - blockY - 4;
            _rows += Math.Max(1, (int)Math.Ceiling(blockBottom / 76f));
        }

        /// <summary>
        /// Shows the warning marker only for registered modules with a version, and only when there
        /// is a known conflict or one of its drafts has an error. For a loaded draft, compatibility
        /// warnings or a warning containing "migrat" (any case) also count.
        /// </summary>
        private bool ModuleHasIssue(string tab) =>
            _modules.TryGetValue(tab, out ModuleEndpoint module) && module.Version.Length > 0 &&
            (ModuleDiscovery.HasKnownConflict(tab) || _drafts.Values.Any(d => d.Module.Name == tab && (d.Error.Length > 0 ||
                (d.Loaded && (d.View.CompatibilityWarnings.Count > 0 || d.View.Warnings.Any(w => w.IndexOf("migrat", StringComparison.OrdinalIgnoreCase) >= 0))))));

        private TMP_Text Heading(Transform parent, string text, float x, float y, float w, float h, float size = 24)
        {
            // On paper, headings get dark ink; elsewhere they keep the colour set by StyleLabel.
            TMP_Text t = Label(parent, text, x, y, w, h, size, true); _theme.StyleLabel(t, true);
            // Fonts and positions stay shared and configuration-free; Paper is
            // the only colour swap, applied only to headings that ARE on paper
            // (modal headers sit on dark chrome). Recomputed per label so each
            // rebuild keeps amber or ink as it is re-created.
            if (_theme.IsPaper(parent)) t.color = new Color(.26f, .17f, .08f);
            return t;
        }
        private void GroupRow(string title, int offset = 0)
        {
            int y = (_rows++) * 76 + offset;
            // Each " / " part is localised on its own and joined again. For example, "A / B"
            // becomes Get("A") + " / " + Get("B").
            string localised = string.Join(" / ", title.Split(new[] { " / " }, StringSplitOptions.None).Select(UiText.Get));
            Heading(_content, localised, 16, y + 10, 1056, 36, 24);
            // The divider sits 55 below the row top, under the 36-unit heading.
            RectTransform divider = Box(_content, "Section divider", new Color(.72f, .51f, .22f, .7f)); Place(divider, 16, y + 55, 1056, 1);
        }

        /// <summary>
        /// Makes a paper panel inside the scroll content. It doesn't advance _rows or
        /// _contentExtent, so callers must reserve the space.
        /// </summary>
        private RectTransform Card(string name, float x, float y, float w, float h)
        {
            RectTransform r = Box(_content, "Paper " + name, Color.white); Place(r, x, y, w, h);
            _theme.Paper(r.GetComponent<Image>());
            return r;
        }
    }
}
