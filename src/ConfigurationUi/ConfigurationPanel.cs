/*
 * Builds, runs and tears down an in-game configuration window that edits settings drafts for
 * discovered modules in player and server scopes. OpenView records the cursor state, builds a
 * screen-space overlay canvas and draws either a small welcome view or the full settings window.
 * Tick is meant to be called every frame: it advances outstanding draft reads, drives the save
 * coordinator, rebases drafts when modules report Applied, schedules player-scope rereads after
 * server saves, handles Escape and runs deferred redraws and layout refreshes. Drafts are keyed by
 * tab and scope and outlive the canvas, so unsaved edits survive closing. Close destroys the
 * canvas and restores the cursor state recorded at open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branomex.Shared.ConfigurationUi;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace TeleportEverything.ConfigurationUi
{
    sealed partial class ConfigurationPanel : IDisposable
    {
        /// <summary>
        /// Static so that the static IsCapturingShortcut can read it without a panel instance.
        /// </summary>
        static bool _captureActive;
        const float BodyTop = 142f;
        const float BodyHeight = 611f;
        const float PageScrollHeight = 513f;
        const float TabHeight = 46f;
        const float TabTop = 96f;
        const string Support = "TeleportEverything and every mod in this pack are completely free.\nIf you’d like to support maintenance and speed up development, you can leave an optional tip on Ko-fi.";
        public static bool IsOpen { get; private set; }
        /// <summary>
        /// True only while the panel is open and the selected object carries a TMP input field that
        /// has keyboard focus; RequestClose uses it to drop that focus before closing.
        /// </summary>
        public static bool IsTyping
        {
            get
            {
                if (!IsOpen) return false;
                EventSystem e = EventSystem.current;
                if (e == null || e.currentSelectedGameObject == null) return false;
                TMP_InputField input = e.currentSelectedGameObject.GetComponent<TMP_InputField>();
                return input != null && input.isFocused;
            }
        }

        /// <summary>
        /// Returns null when there is no event system or nothing is selected.
        /// </summary>
        static string SelectedControlName()
        {
            EventSystem e = EventSystem.current;
            return e == null || e.currentSelectedGameObject == null ? null : e.currentSelectedGameObject.name;
        }

        /// <summary>
        /// Keyed by Key, that is "tab/scope" such as "Overview/Player"; entries are kept across
        /// Close and are cleared only in ObserveSession.
        /// </summary>
        readonly Dictionary<string, Draft> _drafts = new Dictionary<string, Draft>();
        readonly Dictionary<string, TMP_Text> _tabLabels = new Dictionary<string, TMP_Text>();
        /// <summary>
        /// -1 means no layout refresh is scheduled; otherwise Tick calls RefreshGeometry on the
        /// first frame after this one.
        /// </summary>
        int _layoutFrame = -1;
        /// <summary>
        /// Candidates submitted in the current save, by module guid; each entry is removed once the
        /// coordinator reports that module as Applied.
        /// </summary>
        readonly Dictionary<string, ModuleConfigurationCandidate> _saving = new Dictionary<string, ModuleConfigurationCandidate>();
        /// <summary>
        /// Module guid to the UTC time at which that module's Player-scope draft should be reread;
        /// filled one second ahead after each server-scope save.
        /// </summary>
        readonly Dictionary<string, DateTime> _pendingPlayerRefresh = new Dictionary<string, DateTime>();
        /// <summary>
        /// Scope of the save in progress, used by Tick to find which draft to rebase when a
        /// module's result arrives.
        /// </summary>
        string _savingScope = "";
        string _tab = "Overview", _scope = "Player", _creaturePage = "Allies", _message = "";
        string _lastThemeSummary = "";
        int _captureStartFrame = -1;
        readonly List<GameObject> _rowTips = new List<GameObject>();
        /// <summary>
        /// Also true on the frame recorded by Close, so the frame in which the panel closed still
        /// counts as blocking the pause menu.
        /// </summary>
        public static bool BlocksPauseMenu { get { return IsOpen || _closedFrame == Time.frameCount; } }
        readonly Dictionary<string, ModuleEndpoint> _modules;
        Button _saveModuleButton, _saveAllButton;
        TMP_Text _saveAllLabel;
        bool _indicatorsDirty;
        bool _focusOnLayoutRefresh;
        SaveCoordinator _save;
        bool _comparing;
        readonly ConfigEntry<float> _scale;
        readonly Action<string> _log;
        readonly Action<string> _logInfo;
        readonly Func<bool> _diagnostics;
        readonly Func<string> _welcomeHotkey;
        readonly Action _hideWelcome;
        readonly ConfigEntry<float>[] _portalSettings;
        readonly Action<ConfigEntry<float>, float> _setLocalSetting;
        GameObject _canvas, _modal;
        RectTransform _window, _body, _content;
        TMP_FontAsset _font;
        NativeUiTheme _theme;
        TMP_Text _status;
        CanvasGroup _bodyGroup, _windowGroup;
        bool _focusModal;
        Action _cancelModal;
        /// <summary>
        /// _redraw asks for a full redraw, _contentRedraw for the current page only; _wasPending
        /// holds last tick's pending state so the end of a save can be detected.
        /// </summary>
        bool _redraw, _contentRedraw, _wasPending, _faulted;
        bool _hasCursorState;
        CursorLockMode _previousLock;
        bool _previousVisible;
        int _rows;
        float _contentExtent;
        ZNet _session;
        bool _welcomeDismissed, _welcomeView;
        bool _missingFontLogged, _invalidFontLogged;
        Draft _capturingDraft;
        ConfigurationDescriptor _capturingRow;
        KeyCode? _pendingModifier;
        readonly ConfigEntry<bool> _compactSetting;
        bool _compact;
        string _basementsNotice, _playerFiltersNotice;
        static (bool Present, bool Active)? _dungeonMods, _pullingMods;
        const int ControlX = 640, ControlW = 435, NameW = 610;
        /// <summary>
        /// Modules are discovered once here; the save coordinator gets only modules that expose an
        /// exchange, keyed by guid, and ToDictionary throws if two share a guid.
        /// </summary>
        public ConfigurationPanel(ConfigEntry<float> scale, ConfigEntry<bool> compact, Action<string> log, Action<string> logInfo, Func<bool> diagnostics, Func<string> welcomeHotkey, Action hideWelcome, ConfigEntry<float>[] portalSettings, Action<ConfigEntry<float>, float> setLocalSetting)
        { _scale = scale; _compactSetting = compact; _compact = compact.Value; _log = log; _logInfo = logInfo; _diagnostics = diagnostics; _welcomeHotkey = welcomeHotkey; _hideWelcome = hideWelcome; _portalSettings = portalSettings; _setLocalSetting = setLocalSetting; _modules = ModuleDiscovery.Discover(); _save = new SaveCoordinator(_modules.Where(m => m.Value.Exchange != null).ToDictionary(m => m.Value.Guid, m => m.Value.Exchange)); }
        /// <summary>
        /// While locked, opening skips rereads, a session change keeps the drafts, and closing
        /// skips the unsaved-changes prompt.
        /// </summary>
        bool Locked { get { return _save.IsPending || _save.RequiresReconciliation; } }
        string Key { get { return _tab + "/" + _scope; } }
        Draft Current { get { Draft d; return _drafts.TryGetValue(Key, out d) ? d : null; } }
        /// <summary>
        /// Deep copy by a serialize and deserialize round trip, so baseline and candidate never
        /// share nested objects.
        /// </summary>
        static T Clone<T>(T obj) { return ModuleConfigProtocolV1.DeserializePayload<T>(ModuleConfigProtocolV1.SerializePayload(obj)); }
        public void Toggle() { if (IsOpen) RequestClose(); else Open(); }
        /// <summary>
        /// Opens the welcome view only when the local player is alive, not teleporting, not on a
        /// dedicated server and no other game window is in the way; returns IsOpen because OpenView
        /// can still give up for lack of a font.
        /// </summary>
        public bool TryShowWelcome(bool enabled)
        {
            Player player = Player.m_localPlayer;
            if (!enabled || _welcomeDismissed || IsOpen || _faulted || player == null || player.IsDead() || player.IsTeleporting() || ZNet.instance == null || ZNet.instance.IsDedicated() || Hud.instance == null || Menu.IsVisible()) return false;
            // A loading screen alpha above 0.001 counts as still visible, as does the intro.
            if (Hud.instance.m_loadingScreen == null ||
                Hud.instance.m_loadingScreen.alpha > 0.001f ||
                Game.instance == null ||
                Game.instance.InIntro(true))
                return false;
            if (InventoryGui.IsVisible() || Minimap.IsOpen() || Console.IsVisible() || TextInput.IsVisible() || StoreGui.IsVisible() || (Chat.instance != null && Chat.instance.IsChatDialogWindowVisible())) return false;
            OpenView(true);
            return IsOpen;
        }
        /// <summary>
        /// The welcome view must be closed first because OpenView does nothing while open;
        /// dismissal is recorded only if the settings view actually opened, and hideWelcome runs
        /// only when coming from welcome via the learned shortcut.
        /// </summary>
        public void OpenSettings(bool learnedShortcut = false)
        {
            bool wasWelcome = _welcomeView && IsOpen;
            if (wasWelcome) { _welcomeDismissed = true; Close(); }
            Open();
            if (IsOpen) _welcomeDismissed = true;
            if (learnedShortcut && wasWelcome && IsOpen) _hideWelcome();
        }
        public void Open() { OpenView(false); }
        void OpenView(bool welcome)
        {
            // Nothing opens after a fault, while already open, without a local player, or on a
            // dedicated server.
            if (_faulted || IsOpen || Player.m_localPlayer == null || ZNet.instance == null || ZNet.instance.IsDedicated()) return;
            // A different ZNet than the last one seen means a new session, so ObserveSession
            // resets state before building.
            if (_session != null && _session != ZNet.instance) ObserveSession(ZNet.instance);
            // Cursor lock and visibility are saved before Capture changes them; Close restores
            // exactly these values.
            _session = ZNet.instance; _previousLock = ZCursor.LockState; _previousVisible = ZCursor.IsVisible; _hasCursorState = true; _theme = NativeUiTheme.Discover(); _font = _theme.Font;
            // Without a font the theme is disposed and opening stops; the message is logged once
            // until a later open finds a font.
            if (_font == null) { _theme.Dispose(); _hasCursorState = false; if (!_missingFontLogged) { _log("Configuration UI font unavailable; wait until the world has loaded."); _missingFontLogged = true; } return; }
            _missingFontLogged = false; if (_theme.InvalidVikingFontFound && !_invalidFontLogged) { _log("Valheim Norse font asset has no usable atlas; using the validated game font."); _invalidFontLogged = true; }
            if (_diagnostics() && _theme.SourceSummary != _lastThemeSummary) { _lastThemeSummary = _theme.SourceSummary; _logInfo("Configuration UI theme sources: " + _lastThemeSummary); }
            // The canvas stays inactive until the first draw succeeds, so a failing draw shows
            // nothing.
            _canvas = new GameObject("TeleportEverything configuration", typeof(RectTransform)); _canvas.SetActive(false);
            _canvas.AddComponent<Canvas>();
            _canvas.AddComponent<CanvasScaler>();
            _canvas.AddComponent<GraphicRaycaster>(); UnityEngine.Object.DontDestroyOnLoad(_canvas);
            // A very high sorting order puts the panel above other overlay canvases; the inventory
            // canvas's sorting layer is reused when it can be found.
            Canvas panelCanvas = _canvas.GetComponent<Canvas>(); panelCanvas.renderMode = RenderMode.ScreenSpaceOverlay; panelCanvas.sortingOrder = 29990;
            Canvas parentCanvas = InventoryGui.instance == null || InventoryGui.instance.m_inventoryRoot == null ? null : InventoryGui.instance.m_inventoryRoot.GetComponentInParent<Canvas>();
            if (parentCanvas != null) panelCanvas.sortingLayerID = parentCanvas.sortingLayerID;
            // Scales from a 1920x1080 reference, weighting width and height equally.
            CanvasScaler scaler = _canvas.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1920, 1080); scaler.matchWidthOrHeight = .5f;
            RectTransform shade = Box(_canvas.transform, "Shade", new Color(0, 0, 0, .42f)); Stretch(shade);
            // The configured scale multiplies the window size, e.g. 1.2 turns the 1180x860
            // settings window into 1416x1032 reference units.
            _window = Box(shade, "Window", new Color(.15f, .13f, .10f, .98f)); _window.anchorMin = _window.anchorMax = new Vector2(.5f, .5f); _window.pivot = new Vector2(.5f, .5f); _window.sizeDelta = welcome ? new Vector2(760, 430) : new Vector2(1180, 860); _window.localScale = Vector3.one * _scale.Value; _theme.Panel(_window.GetComponent<Image>()); _windowGroup = _window.gameObject.AddComponent<CanvasGroup>();
            IsOpen = true; _welcomeView = welcome; _redraw = false;
            // Opening the settings view rereads every loaded idle draft with ReopenRead set, so
            // values changed elsewhere since the last view are picked up.
            if (!welcome && !Locked) foreach (Draft draft in _drafts.Values.Where(d => d.Loaded && d.Request == null)) { draft.ExternalView = null; draft.ReopenRead = true; BeginRead(draft, "Read"); }
            // The canvas is shown and the welcome marked dismissed only when DrawSafely reports
            // success.
            Capture(); if (DrawSafely()) { _canvas.SetActive(true); _welcomeDismissed = true; }
        }
        public void Tick()
        {
            // Session changes are checked even while closed so stale drafts are dropped promptly.
            if (_session != ZNet.instance) ObserveSession(ZNet.instance);
            // A closed panel keeps ticking while reads, a save, player refreshes or a comparison
            // are outstanding.
            if (!IsOpen && !HasClosedWork()) return;
            // Iterates a snapshot of the drafts so the dictionary can change during AdvanceRead.
            foreach (Draft draft in _drafts.Values.ToArray()) if (draft.Request != null) AdvanceRead(draft);
            // The comparison is shown only once every draft has finished its read.
            if (_comparing && _drafts.Values.All(d => d.Request == null)) { _comparing = false; ShowComparison(); }
            _save.Tick(DateTime.UtcNow);
            // For each Applied module with a submitted candidate, the saving scope's draft takes
            // copies of the saved value as both baseline and candidate, so it is no longer dirty,
            // and is then reread.
            foreach (ModuleApplyResult result in _save.CurrentResult.Modules.Where(r => r.Status == "Applied"))
                if (_saving.TryGetValue(result.ModuleGuid, out ModuleConfigurationCandidate value))
                {
                    Draft draft = _drafts.Values.FirstOrDefault(x => x.Module.Guid == result.ModuleGuid && x.Scope == _savingScope);
                    if (draft != null)
                    {
                        draft.Baseline = Clone(value); draft.Candidate = Clone(value); draft.Revision = result.Revision; BeginRead(draft, "Read");
                    }
                    if (_savingScope == "Server") _pendingPlayerRefresh[result.ModuleGuid] = DateTime.UtcNow.AddSeconds(1);
                    _saving.Remove(result.ModuleGuid); _redraw = true;
                }
            // Snapshot because entries are removed inside the loop; a draft still busy with a read
            // is retried on a later tick, and a missing draft just drops its entry.
            foreach (KeyValuePair<string, DateTime> pending in _pendingPlayerRefresh.ToArray())
                if (DateTime.UtcNow >= pending.Value)
                {
                    Draft draft = _drafts.Values.FirstOrDefault(x => x.Module.Guid == pending.Key && x.Scope == "Player");
                    if (draft == null) _pendingPlayerRefresh.Remove(pending.Key);
                    else if (draft.Request == null)
                    {
                        // A draft edited since the server save keeps its edits through the reread.
                        draft.PreserveDraftOnRead = draft.Dirty;
                        BeginRead(draft, "Read"); _pendingPlayerRefresh.Remove(pending.Key);
                    }
                }
            // On the tick a save stops pending, builds a status such as "State: Module Status —
            // message" with one part per module, joined by "; ".
            if (_wasPending && !_save.IsPending) { _message = UiText.Get(_save.CurrentResult.State.ToString()) + ": " + string.Join("; ", _save.CurrentResult.Modules.Select(r => UiText.Get(_modules.Values.First(m => m.Guid == r.ModuleGuid).Name) + " " + UiText.Get(r.Status.ToString()) + (r.Message == "" ? "" : " — " + UiText.Get(r.Message))).ToArray()); _redraw = true; }
            _wasPending = _save.IsPending; if (!IsOpen) return;
            // The panel closes itself if the player disappears, dies or starts teleporting.
            Player p = Player.m_localPlayer; if (p == null || p.IsDead() || p.IsTeleporting()) { Close(); return; }
            // Escape first cancels hotkey capture, then a modal (its cancel action is read before
            // CloseModal runs), and only otherwise requests closing.
            if (Input.GetKeyDown(KeyCode.Escape)) { if (_capturingDraft != null) { CancelHotkeyCapture(); _message = "Hotkey capture cancelled."; _contentRedraw = true; } else if (_modal != null) { Action cancel = _cancelModal; CloseModal(); cancel?.Invoke(); } else RequestClose(); }
            // Escape handling may have closed the panel, so the rest of the tick is skipped then.
            if (!IsOpen) return; ProcessHotkeyCapture(); Capture();
            if (_indicatorsDirty) RefreshDirtyIndicators();
            if (_layoutFrame >= 0 && Time.frameCount > _layoutFrame) RefreshGeometry();
            // Focuses the first interactable control of a new modal once.
            if (_focusModal && _modal != null && EventSystem.current != null) { _focusModal = false; Selectable first = _modal.GetComponentsInChildren<Selectable>().FirstOrDefault(b => b.interactable); if (first != null) EventSystem.current.SetSelectedGameObject(first.gameObject); }
            GameObject selected = EventSystem.current?.currentSelectedGameObject;
            // Dragging a slider with the left mouse button counts as typing, so redraws wait and
            // do not rebuild a control the user is still using.
            bool typing = selected != null && (selected.GetComponent<TMP_InputField>()?.isFocused == true || (selected.GetComponent<Slider>() != null && Input.GetMouseButton(0)));
            if (_status != null)
            {
                _status.text = _save.IsPending ? UiText.Format("Saving: {0}", UiText.Get(_save.CurrentResult.State.ToString())) : UiText.Get(_message);
            }
            // A full redraw clears any pending page redraw; a page redraw also waits until no
            // modal is shown.
            if (_redraw && !typing) { _redraw = false; _contentRedraw = false; DrawSafely(); } else if (_contentRedraw && !typing && _modal == null) { _contentRedraw = false; RedrawPageSafely(); }
        }
        internal bool IsCapturingHotkey { get { return _capturingDraft != null; } }
        internal bool IsWelcomeView { get { return IsOpen && _welcomeView; } }
        /// <summary>
        /// Also reports true on the one frame stored in _captureSuppressThroughFrame, after capture
        /// itself has ended.
        /// </summary>
        internal static bool IsCapturingShortcut { get { return IsOpen && (_captureActive || Time.frameCount == _captureSuppressThroughFrame); } }
        internal bool IsFaulted { get { return _faulted; } }
        bool HasClosedWork() { int reads = 0; foreach (Draft draft in _drafts.Values) if (draft.Request != null) reads++; return ClosedPanelWorkState.NeedsTick(_save.IsPending, _wasPending, reads, _pendingPlayerRefresh.Count, _comparing); }
        /// <summary>
        /// Closes the panel and allows the welcome again; drafts are discarded unless a save is
        /// locked, in which case they are kept so the result can still be reconciled.
        /// </summary>
        void ObserveSession(ZNet session)
        {
            _pendingPlayerRefresh.Clear(); _session = session; Close(); _welcomeDismissed = false;
            if (!Locked) { _drafts.Clear(); }
            else _message = "Server connection changed. Reconcile or compare saved settings before retrying.";
        }
        /// <summary>
        /// Run every open tick so the cursor stays unlocked and visible.
        /// </summary>
        public static void Capture() { if (!IsOpen) return; ZCursor.LockState = CursorLockMode.None; ZCursor.Show(); }
        /// <summary>
        /// When a save is locked the panel closes without asking; otherwise dirty drafts trigger a
        /// choice to keep them or reset each candidate to a copy of its baseline.
        /// </summary>
        void RequestClose()
        {
            CancelHotkeyCapture();
            if (IsTyping) EventSystem.current.SetSelectedGameObject(null);
            if (Locked) { _message = "Save is pending. The result will continue to be checked while the panel is closed."; Close(); return; }
            if (_drafts.Values.Any(d => d.Dirty)) ConfirmModal("Unsaved changes", "You have unsaved changes. Keep them for later or discard them before closing.", 50, 18, ("Keep changes", () => Close()), ("Discard changes", () => { foreach (Draft d in _drafts.Values) d.Candidate = Clone(d.Baseline); Close(); })); else Close();
        }
        /// <summary>
        /// Any exception from the game tooltip is ignored so closing always continues.
        /// </summary>
        static void HideVanillaTooltip() { try { UITooltip.HideTooltip(); } catch { } }
        /// <summary>
        /// Does nothing when already closed, so Dispose and repeated calls are harmless.
        /// </summary>
        void Close()
        {
            if (!IsOpen) return;
            CancelHotkeyCapture();
            _closedFrame = Time.frameCount; HideVanillaTooltip();
            if (_canvas != null)
            {
                // Listeners are removed before deselecting, so end-edit events raised by losing
                // focus do not reach the closing panel.
                RetireInputs(_canvas.transform);
                GameObject selected = EventSystem.current?.currentSelectedGameObject;
                if (selected != null && selected.transform.IsChildOf(_canvas.transform)) EventSystem.current.SetSelectedGameObject(null);
                _canvas.SetActive(false);
            }
            // Clears every canvas reference so later ticks and redraws see a closed panel, then
            // restores the cursor state saved in OpenView.
            IsOpen = false; CloseModal(); if (_canvas != null) UnityEngine.Object.Destroy(_canvas); _canvas = null; _window = _body = _content = null; _status = null; _windowGroup = _bodyGroup = null; _tabLabels.Clear(); _saveModuleButton = _saveAllButton = null; _saveAllLabel = null; _layoutFrame = -1; _redraw = _contentRedraw = false; _focusModal = false; _welcomeView = false; _theme.Dispose(); ZCursor.LockState = _previousLock; if (_previousVisible) ZCursor.Show(); else ZCursor.Hide(); _hasCursorState = false;
        }
        static void RetireInputs(Transform root)
        {
            foreach (TMP_InputField input in root.GetComponentsInChildren<TMP_InputField>(true))
            { input.onEndEdit.RemoveAllListeners(); input.onValueChanged.RemoveAllListeners(); }
        }
        void RefreshGeometry()
        {
            // Clears the schedule first so each request causes a single refresh.
            _layoutFrame = -1; if (!IsOpen || _canvas == null || _window == null) return;
            Canvas.ForceUpdateCanvases(); LayoutRebuilder.ForceRebuildLayoutImmediate(_window);
            bool changed = false;
            // Any label or input whose font has no usable atlas is switched to the theme font
            // before its mesh is rebuilt.
            foreach (TMP_Text label in _canvas.GetComponentsInChildren<TMP_Text>(true))
            { if (!NativeUiTheme.IsUsableFont(label.font)) { label.font = _font; changed = true; } if (NativeUiTheme.IsUsableFont(label.font)) label.ForceMeshUpdate(); }
            foreach (TMP_InputField input in _canvas.GetComponentsInChildren<TMP_InputField>(true))
            {
                if (!NativeUiTheme.IsUsableFont(input.fontAsset)) { input.fontAsset = _font; changed = true; }
                if (input.textComponent != null && !NativeUiTheme.IsUsableFont(input.textComponent.font)) { input.textComponent.font = _font; changed = true; }
                if (NativeUiTheme.IsUsableFont(input.fontAsset)) input.ForceLabelUpdate();
            }
            if (changed && !_invalidFontLogged) { _log("A panel font had no usable atlas; replaced it with the game font."); _invalidFontLogged = true; }
            Canvas.ForceUpdateCanvases();
            // Sets initial focus only when nothing is selected: in the welcome view the first
            // interactable control, otherwise the button named after the scope, e.g. "Player
            // Settings".
            if (_focusOnLayoutRefresh && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null)
            {
                Selectable first = (_modal != null ? _modal : _window.gameObject).GetComponentsInChildren<Selectable>()
                    .FirstOrDefault(b => b.IsInteractable() && (_welcomeView || b.gameObject.name == _scope + " Settings"));
                if (first != null) EventSystem.current.SetSelectedGameObject(first.gameObject);
            }
            _focusOnLayoutRefresh = false;
        }
        /// <summary>
        /// Appends " *" to each tab label whose draft for the current scope is dirty, looking it up
        /// as "Tab/Scope".
        /// </summary>
        void RefreshDirtyIndicators()
        {
            _indicatorsDirty = false;
            foreach (KeyValuePair<string, TMP_Text> e in _tabLabels)
                if (e.Value != null) { Draft d; e.Value.text = UiText.Get(e.Key) + (_drafts.TryGetValue(e.Key + "/" + _scope, out d) && d.Dirty ? " *" : ""); }
        }
        public void Dispose() { Close(); }
    }
}
