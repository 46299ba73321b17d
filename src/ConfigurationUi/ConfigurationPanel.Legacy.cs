/*
 * Builds and runs an in-game settings panel as a runtime overlay canvas, shown either as a small
 * welcome window or as the full settings window, and driven once per frame by Tick. Drafts keyed
 * by tab and scope hold each module's baseline and candidate settings. Tick advances their reads
 * and polls SaveCoordinator; when a module reports Applied, its draft is reset to the saved
 * values. Opening saves the cursor state, and Close or Abort restores it. A network session change
 * closes the panel and drops drafts unless a save still needs reconciliation, and a drawing
 * exception calls Abort, which disables the panel for this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Branomex.Shared.ConfigurationUi;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace TeleportEverything.ConfigurationUi
{
internal sealed partial class ConfigurationPanel : IDisposable {
 private static bool _captureActive;
 private const float PageScrollHeight = 483f;
 private const string Support = "TeleportEverything and every mod in this pack are completely free.\nIf you’d like to support maintenance and speed up development, you can leave an optional tip on Ko-fi.";
 /// <summary>
 /// Filled once in the constructor; Tick looks values up by Guid to name modules in the save
 /// summary.
 /// </summary>
 private readonly Dictionary<string, ModuleEndpoint> _modules;
 private Button _saveModuleButton, _saveAllButton;
 private TMP_Text _saveAllLabel;
 /// <summary>
 /// _indicatorsDirty makes the next Tick relabel tabs; _focusOnLayoutRefresh makes RefreshGeometry
 /// pick an initial selection.
 /// </summary>
 private bool _indicatorsDirty, _focusOnLayoutRefresh;
 private SaveCoordinator _save;
 private bool _comparing;
 /// <summary>
 /// Keys come from Key, e.g. tab "Overview" with scope "Player" gives "Overview/Player".
 /// </summary>
 private readonly Dictionary<string,Draft> _drafts=new Dictionary<string,Draft>();
 /// <summary>
 /// Counted as outstanding work by HasClosedWork and emptied when the session changes.
 /// </summary>
 private readonly HashSet<Draft> _refreshReads=new HashSet<Draft>();
 private readonly ConfigEntry<float> _scale;
 private readonly Action<string> _log;
 private readonly Func<string> _welcomeHotkey;
 private readonly Action _hideWelcome;
 private readonly ConfigEntry<float>[] _portalSettings;
 private readonly Action<ConfigEntry<float>,float> _setLocalSetting;
 private readonly Dictionary<string,TMP_Text> _tabLabels=new Dictionary<string,TMP_Text>();
 private GameObject _canvas,_modal;
 private RectTransform _window,_body,_content;
 private TMP_FontAsset _font; private NativeUiTheme _theme; private TMP_Text _status; private CanvasGroup _bodyGroup,_windowGroup;
 private bool _focusModal; private Action _cancelModal;
 private const string RefreshingSavedSettings="Refreshing saved settings…";
 /// <summary>
 /// -1 means no geometry refresh is scheduled; otherwise RefreshGeometry runs on the first Tick of
 /// a later frame.
 /// </summary>
 private int _layoutFrame=-1;
 /// <summary>
 /// _redraw rebuilds the whole window and _contentRedraw only the page; _wasPending holds the
 /// previous Tick's IsPending so the end of a save is seen exactly once.
 /// </summary>
 private bool _redraw, _contentRedraw, _wasPending, _faulted, _hasCursorState;
 private CursorLockMode _previousLock;
 private bool _previousVisible;
 /// <summary>
 /// Candidates being saved, by module Guid; an entry is removed when its module reports Applied.
 /// </summary>
 private readonly Dictionary<string,ModuleConfigurationCandidate> _saving=new Dictionary<string,ModuleConfigurationCandidate>();
 /// <summary>
 /// Module Guid mapped to the earliest UTC time at which its Player-scope draft is re-read after a
 /// Server save.
 /// </summary>
 private readonly Dictionary<string,DateTime> _pendingPlayerRefresh=new Dictionary<string,DateTime>();
 /// <summary>
 /// Compared with Draft.Scope to find the draft that an Applied result belongs to.
 /// </summary>
 private string _savingScope="";
 private string _tab="Overview", _scope="Player", _creaturePage="Allies", _message="";
 private int _captureStartFrame=-1;
 private int _rows;
 private float _contentExtent;
 private ZNet _session;
 private bool _welcomeDismissed;
 private bool _welcomeView;
 private bool _missingFontLogged;
 private bool _invalidFontLogged;
 /// <summary>
 /// Non-null while a hotkey capture is running; IsCapturingHotkey reads it.
 /// </summary>
 private Draft _capturingDraft;
 private ConfigurationDescriptor _capturingRow;
 private KeyCode? _pendingModifier;
 public static bool IsOpen{get;private set;}
 /// <summary>
 /// True only when the panel is open and the selected object carries a TMP_InputField that has
 /// focus.
 /// </summary>
 public static bool IsTyping {
  get {
   if (!IsOpen) return false;
   EventSystem system=EventSystem.current;
   if (system==null) return false;
   GameObject selected=system.currentSelectedGameObject;
   if (selected==null) return false;
   TMP_InputField input=selected.GetComponent<TMP_InputField>();
   return input!=null && input.isFocused;
  }
 }
 private static string SelectedControlName() {
  EventSystem system=EventSystem.current;
  return system==null || system.currentSelectedGameObject==null ? null : system.currentSelectedGameObject.name;
 }
 /// <summary>
 /// Also true during the frame in which Close ran, so callers checking it later in that frame still
 /// see the panel as blocking.
 /// </summary>
 public static bool BlocksPauseMenu { get { return IsOpen || _closedFrame == Time.frameCount; } }
 internal bool IsCapturingHotkey { get { return _capturingDraft != null; } }
 internal bool IsWelcomeView { get { return IsOpen && _welcomeView; } }
 /// <summary>
 /// Also true during the single frame recorded in _captureSuppressThroughFrame.
 /// </summary>
 internal static bool IsCapturingShortcut { get { return IsOpen && (_captureActive||Time.frameCount==_captureSuppressThroughFrame); } }
 internal bool IsFaulted{get{return _faulted;}}
 /// <summary>
 /// Discovery runs once here; SaveCoordinator receives only the modules whose Exchange is non-null.
 /// </summary>
 public ConfigurationPanel(ConfigEntry<float> scale,Action<string> log,Func<string> welcomeHotkey,Action hideWelcome,ConfigEntry<float>[] portalSettings,Action<ConfigEntry<float>,float> setLocalSetting){
  _scale=scale;_log=log;_welcomeHotkey=welcomeHotkey;_hideWelcome=hideWelcome;_portalSettings=portalSettings;_setLocalSetting=setLocalSetting;
  _modules=ModuleDiscovery.Discover();
  _save=new SaveCoordinator(_modules.Values.Where(m=>m.Exchange!=null).ToDictionary(m=>m.Guid,m=>m.Exchange));
 }
 /// <summary>
 /// While locked, reopening skips re-reads, a session change keeps drafts, and closing happens
 /// without the unsaved-changes prompt.
 /// </summary>
 private bool Locked{get{return _save.IsPending||_save.RequiresReconciliation;}}
 private string Key{get{return _tab+"/"+_scope;}}
 /// <summary>
 /// Null until a draft exists for the current tab and scope.
 /// </summary>
 private Draft Current{get{Draft d;return _drafts.TryGetValue(Key,out d)?d:null;}}
 /// <summary>
 /// Round-trips the object through the protocol's serializer, so baseline and candidate never share
 /// one instance.
 /// </summary>
 private static T Clone<T>(T obj){return ModuleConfigProtocolV1.DeserializePayload<T>(ModuleConfigProtocolV1.SerializePayload(obj));}
 public void Toggle(){if(IsOpen)RequestClose();else Open();}
 /// <summary>
 /// Refuses unless the player is alive and not teleporting, the loading screen has faded to alpha
 /// 0.001 or less, no intro is running and no other game window is open. It returns IsOpen because
 /// OpenView can still fail on a missing font or a drawing error.
 /// </summary>
 public bool TryShowWelcome(bool enabled){
  Player player=Player.m_localPlayer;
  if(!enabled||_welcomeDismissed||IsOpen||_faulted||player==null||player.IsDead()||player.IsTeleporting()||ZNet.instance==null||ZNet.instance.IsDedicated()||Hud.instance==null||Menu.IsVisible())return false;
  if(Hud.instance.m_loadingScreen==null||Hud.instance.m_loadingScreen.alpha>0.001f||Game.instance==null||Game.instance.InIntro(true))return false;
  if(InventoryGui.IsVisible()||Minimap.IsOpen()||Console.IsVisible()||TextInput.IsVisible()||StoreGui.IsVisible()||(Chat.instance!=null&&Chat.instance.IsChatDialogWindowVisible()))return false;
  OpenView(true);
  return IsOpen;
 }
 public void OpenSettings(bool learnedShortcut=false){
  bool welcome=_welcomeView&&IsOpen;
  // OpenView returns early while open, so the welcome window must be closed before the full view
  // can open.
  if(welcome)
  {
   _welcomeDismissed=true;
   Close();
  }
  Open();
  if(IsOpen)_welcomeDismissed=true;
  // The welcome hint is hidden only when the shortcut was used and the switch from welcome to
  // settings succeeded.
  if(learnedShortcut&&welcome&&IsOpen)_hideWelcome();
 }
 public void Open(){OpenView(false);}
 private void OpenView(bool welcome){
  if(_faulted||IsOpen||Player.m_localPlayer==null||ZNet.instance==null||ZNet.instance.IsDedicated())return;
  // A session that changed between opens is reset before the new one is recorded.
  if(_session!=null&&_session!=ZNet.instance)ObserveSession(ZNet.instance);
  _session=ZNet.instance;
  // Saved before anything can fail so Close or Abort can restore the cursor; a missing font clears
  // the flag again.
  _previousLock=ZCursor.LockState;_previousVisible=ZCursor.IsVisible;_hasCursorState=true;
  _theme=NativeUiTheme.Discover(); _font=_theme.Font;
  if(_font==null)
  {
   _theme.Dispose();
   _hasCursorState=false;
   // Logged once; a later successful font lookup re-arms the message.
   if(!_missingFontLogged){_log("Configuration UI font unavailable; wait until the world has loaded.");_missingFontLogged=true;}
   return;
  }
  _missingFontLogged=false;
  if(_theme.InvalidVikingFontFound&&!_invalidFontLogged){_log("Valheim Norse font asset has no usable atlas; using the validated game font.");_invalidFontLogged=true;}
  _canvas=new GameObject("TeleportEverything configuration",typeof(RectTransform));
  // Kept inactive until Draw succeeds, so a failed draw never shows a half-built window.
  _canvas.SetActive(false);
  _canvas.AddComponent<Canvas>();
  _canvas.AddComponent<CanvasScaler>();
  _canvas.AddComponent<GraphicRaycaster>();
  // Survives scene loads; Close and Abort destroy it explicitly.
  UnityEngine.Object.DontDestroyOnLoad(_canvas);
  Canvas canvas=_canvas.GetComponent<Canvas>();
  canvas.renderMode=RenderMode.ScreenSpaceOverlay;
  canvas.sortingOrder=30_000;
  Canvas gameCanvas=InventoryGui.instance!=null&&InventoryGui.instance.m_inventoryRoot!=null?InventoryGui.instance.m_inventoryRoot.GetComponentInParent<Canvas>():null;
  // Takes the inventory canvas's sorting layer when one exists, so sorting order 30000 is compared
  // within that layer.
  if(gameCanvas!=null)canvas.sortingLayerID=gameCanvas.sortingLayerID;
  CanvasScaler scaler=_canvas.GetComponent<CanvasScaler>();
  // Scales against 1920x1080, blending width and height equally; at 3840x2160 the factor is 2
  // before _scale is applied.
  scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;
  scaler.referenceResolution=new Vector2(1920,1080);
  scaler.matchWidthOrHeight=.5f;
  RectTransform shade=Box(_canvas.transform,"Shade",new Color(0,0,0,.42f));
  Stretch(shade);
  _window=Box(shade,"Window",new Color(.15f,.13f,.10f,.98f));
  _window.anchorMin=_window.anchorMax=new Vector2(.5f,.5f);
  _window.pivot=new Vector2(.5f,.5f);
  // Welcome uses 760x430 and the full view 1180x860, both multiplied by the scale setting.
  _window.sizeDelta=welcome?new Vector2(760,430):new Vector2(1180,860);
  _window.localScale=Vector3.one*_scale.Value;
  _theme.Panel(_window.GetComponent<Image>());
  _windowGroup=_window.gameObject.AddComponent<CanvasGroup>();
  IsOpen=true;
  _welcomeView=welcome;
  _redraw=false;
  // On a full, unlocked open, each loaded draft with no read in flight is read again with
  // ExternalView cleared and ReopenRead set.
  if(!welcome&&!Locked)
   foreach(Draft draft in _drafts.Values.Where(d=>d.Loaded&&d.Request==null))
   {
    draft.ExternalView=null;
    draft.ReopenRead=true;
    BeginRead(draft,"Read");
   }
  Capture();
  // On failure Abort has already destroyed the canvas, so it is never activated.
  bool opened=DrawSafely();
  if(opened)
  {
   _canvas.SetActive(true);
   _welcomeDismissed=true;
  }
 }
 public void Tick(){
  // Runs first, even when closed, so stale drafts never survive a session change.
  if(_session!=ZNet.instance)ObserveSession(ZNet.instance);
  // When closed, the rest only runs while reads, saves, refreshes or a comparison are still
  // outstanding.
  if(!IsOpen&&!HasClosedWork())return;
  foreach(Draft draft in _drafts.Values.ToArray())if(draft.Request!=null)AdvanceRead(draft);
  // The comparison is shown only after every draft's read has finished.
  if(_comparing&&_drafts.Values.All(d=>d.Request==null)){_comparing=false;ShowComparison();}
  _save.Tick(DateTime.UtcNow);
  // Each Applied result with a matching _saving entry sets baseline and candidate to copies of
  // what was saved, takes the new revision and starts a fresh read; removing the entry makes this
  // happen once per save.
  foreach(ModuleApplyResult result in _save.CurrentResult.Modules.Where(r=>r.Status=="Applied"))
   if(_saving.TryGetValue(result.ModuleGuid,out ModuleConfigurationCandidate applied))
   {
    Draft draft=_drafts.Values.FirstOrDefault(x=>x.Module.Guid==result.ModuleGuid&&x.Scope==_savingScope);
    if(draft!=null)
    {
     draft.Baseline=Clone(applied);
     draft.Candidate=Clone(applied);
     draft.Revision=result.Revision;
     BeginRead(draft,"Read");
    }
    // After a Server save, the same module's Player draft is re-read one second later.
    if(_savingScope=="Server")_pendingPlayerRefresh[result.ModuleGuid]=DateTime.UtcNow.AddSeconds(1);
    _saving.Remove(result.ModuleGuid);
    _redraw=true;
   }
  foreach(KeyValuePair<string,DateTime> pending in _pendingPlayerRefresh.ToArray())
  {
   // E.g. Applied at 12:00:00.0 gives a read no earlier than 12:00:01.0.
   if(DateTime.UtcNow<pending.Value)
    continue;
   Draft draft=_drafts.Values.FirstOrDefault(x=>x.Module.Guid==pending.Key&&x.Scope=="Player");
   // Without a Player draft the entry is dropped; with a read in flight it is kept and retried
   // next Tick.
   if(draft==null)_pendingPlayerRefresh.Remove(pending.Key);
   else if(draft.Request==null)
   {
    // Unsaved Player edits are kept through this refresh.
    draft.PreserveDraftOnRead=draft.Dirty;
    BeginRead(draft,"Read");
    _pendingPlayerRefresh.Remove(pending.Key);
   }
  }
  if(_wasPending&&!_save.IsPending)
  {
   // Produces "State: Module Status — Message; …", leaving out the dash when Message is empty.
   _message=UiText.Get(_save.CurrentResult.State.ToString())+": "+string.Join("; ",_save.CurrentResult.Modules.Select(r=>UiText.Get(_modules.Values.First(m=>m.Guid==r.ModuleGuid).Name)+" "+UiText.Get(r.Status.ToString())+(r.Message==""?"":" — "+ UiText.Get(r.Message))).ToArray());
   _redraw=true;
  }_wasPending=_save.IsPending;
  // Everything below needs the panel to be open.
  if(!IsOpen)return;
  Player player=Player.m_localPlayer;
  if(player==null||player.IsDead()||player.IsTeleporting()){Close();return;}
  // Escape first cancels a hotkey capture, then a modal, and only then asks to close.
  if(Input.GetKeyDown(KeyCode.Escape))
  {
   if(_capturingDraft!=null){CancelHotkeyCapture();_message="Hotkey capture cancelled.";_contentRedraw=true;}
   else if(_modal!=null){Action cancel=_cancelModal;CloseModal();cancel?.Invoke();}
   else RequestClose();
  }
  // RequestClose may have closed the panel.
  if(!IsOpen)return;
  ProcessHotkeyCapture();
  // Cursor unlock is reasserted on every Tick while open.
  Capture();
  if(_indicatorsDirty)RefreshDirtyIndicators();
  if(_layoutFrame>=0&&Time.frameCount>_layoutFrame)RefreshGeometry();
  if(_focusModal&&_modal!=null&&EventSystem.current!=null)
  {_focusModal=false;Selectable b=_modal.GetComponentsInChildren<Selectable>().FirstOrDefault(x=>x.interactable);if(b!=null)EventSystem.current.SetSelectedGameObject(b.gameObject);}
  GameObject active=EventSystem.current?.currentSelectedGameObject;
  // A focused text field or a slider held with the left mouse delays redraws, so the control being
  // edited is not rebuilt.
  bool activeField=active!=null&&((active.GetComponent<TMP_InputField>()?.isFocused??false)||(active.GetComponent<Slider>()!=null&&Input.GetMouseButton(0)));
  if(_status!=null)_status.text=_save.IsPending?UiText.Format("Saving: {0}",UiText.Get(_save.CurrentResult.State.ToString())):UiText.Get(_message);
  // A full redraw includes the page, so it clears both flags and ends this Tick.
  if(_redraw && !activeField){_redraw=false;_contentRedraw=false;DrawSafely();return;}
  // Page-only redraws also wait while a modal is open.
  if(_contentRedraw && !activeField && _modal==null){_contentRedraw=false;RedrawPageSafely();}
 }
 private bool HasClosedWork(){
  int reads=0;
  foreach(Draft draft in _drafts.Values)
   if(draft.Request!=null)
    reads++;
  // Reads include both in-flight draft requests and entries in _refreshReads.
  return ClosedPanelWorkState.NeedsTick(_save.IsPending,_wasPending,reads+_refreshReads.Count,_pendingPlayerRefresh.Count,_comparing);
 }
 /// <summary>
 /// Clears scheduled refreshes, closes the panel and lets the welcome show again; while locked,
 /// drafts are kept so the save can still be reconciled.
 /// </summary>
 private void ObserveSession(ZNet session){
  _refreshReads.Clear();
  _pendingPlayerRefresh.Clear();
  if(_message==RefreshingSavedSettings)_message="";
  _session=session;
  Close();
  _welcomeDismissed=false;
  if(!Locked)_drafts.Clear();else _message="Server connection changed. Reconcile or compare saved settings before retrying.";
 }
 /// <summary>
 /// Does nothing while closed.
 /// </summary>
 public static void Capture(){if(IsOpen){ZCursor.LockState=CursorLockMode.None;ZCursor.Show();}}
 private void RequestClose(){
  CancelHotkeyCapture();
  if(IsTyping)EventSystem.current.SetSelectedGameObject(null);
  // A pending save closes immediately; HasClosedWork keeps Tick checking its result.
  if(Locked){_message="Save is pending. The result will continue to be checked while the panel is closed.";Close();return;}
  if(_drafts.Values.Any(d=>d.Dirty)){
   RectTransform box=Modal("Unsaved changes",520,220,28,20);
   Label(box,"You have unsaved changes. Keep them for later or discard them before closing.",28,66,464,50,18,true);
   Button(box,"Keep changes",28,140,220,()=>Close(),true,false,true);
   // Discarding resets every draft's candidate to a copy of its baseline.
   Button(box,"Discard changes",272,140,220,()=>{foreach(Draft draft in _drafts.Values) draft.Candidate=Clone(draft.Baseline);Close();},true,false,true);
  }else Close();
 }
 private void Close(){
  // _closedFrame feeds BlocksPauseMenu for the rest of this frame.
  if(!IsOpen)return; CancelHotkeyCapture(); _closedFrame=Time.frameCount;
  if(_canvas!=null)
  {
   // Listeners are removed before deselecting and deactivating, so edit callbacks cannot fire
   // during teardown.
   RetireInputs(_canvas.transform);
   GameObject selected=EventSystem.current?.currentSelectedGameObject;
   if(selected!=null&&selected.transform.IsChildOf(_canvas.transform))EventSystem.current.SetSelectedGameObject(null);
   _canvas.SetActive(false);
  }
  IsOpen=false;CloseModal();if(_canvas!=null)UnityEngine.Object.Destroy(_canvas);_canvas=null;_window=_body=_content=null;_status=null;_windowGroup=_bodyGroup=null;_tabLabels.Clear();_saveModuleButton=_saveAllButton=null;_saveAllLabel=null;_layoutFrame=-1;
  _redraw=_contentRedraw=false;_focusModal=false;_welcomeView=false;
  _theme.Dispose();
  // Restores the lock mode and visibility saved by OpenView.
  ZCursor.LockState=_previousLock;if(_previousVisible)ZCursor.Show();else ZCursor.Hide();_hasCursorState=false;
 }
 private static void RetireInputs(Transform root)
 {
  // The true argument includes inactive fields.
  foreach(TMP_InputField input in root.GetComponentsInChildren<TMP_InputField>(true))
  {
   input.onEndEdit.RemoveAllListeners();
   input.onValueChanged.RemoveAllListeners();
  }
 }
 /// <summary>
 /// Forces layout, swaps any font without a usable atlas for _font, rebuilds text meshes and logs
 /// the first replacement.
 /// </summary>
 private void RefreshGeometry(){
  _layoutFrame=-1;
  if(!IsOpen||_canvas==null||_window==null)return;
  Canvas.ForceUpdateCanvases();LayoutRebuilder.ForceRebuildLayoutImmediate(_window);bool replacedFont=false;
  foreach(TMP_Text text in _canvas.GetComponentsInChildren<TMP_Text>(true))
  {
   if(!NativeUiTheme.IsUsableFont(text.font)){text.font=_font;replacedFont=true;}
   if(NativeUiTheme.IsUsableFont(text.font))text.ForceMeshUpdate();
  }
  foreach(TMP_InputField input in _canvas.GetComponentsInChildren<TMP_InputField>(true))
  {
   if(!NativeUiTheme.IsUsableFont(input.fontAsset)){input.fontAsset=_font;replacedFont=true;}
   if(input.textComponent!=null&&!NativeUiTheme.IsUsableFont(input.textComponent.font)){input.textComponent.font=_font;replacedFont=true;}
   if(NativeUiTheme.IsUsableFont(input.fontAsset))input.ForceLabelUpdate();
  }
  if(replacedFont&&!_invalidFontLogged){_log("A panel font had no usable atlas; replaced it with the game font.");_invalidFontLogged=true;}
  Canvas.ForceUpdateCanvases();
  if(_focusOnLayoutRefresh&&EventSystem.current!=null&&EventSystem.current.currentSelectedGameObject==null){
   // The welcome view takes the first interactable control; the full view takes only the one named
   // after the scope, e.g. "Player Settings".
   Selectable initial=(_modal!=null?_modal:_window.gameObject).GetComponentsInChildren<Selectable>().FirstOrDefault(b=>b.IsInteractable()&&(_welcomeView||b.gameObject.name==_scope+" Settings"));
   if(initial!=null)EventSystem.current.SetSelectedGameObject(initial.gameObject);
  }
  _focusOnLayoutRefresh=false;
 }
 /// <summary>
 /// Appends " *" when the tab's draft for the current scope, e.g. "Overview/Player", is dirty.
 /// </summary>
 private void RefreshDirtyIndicators(){_indicatorsDirty=false;foreach(KeyValuePair<string,TMP_Text> item in _tabLabels){if(item.Value!=null){Draft draft;item.Value.text=UiText.Get(item.Key)+(_drafts.TryGetValue(item.Key+"/"+_scope,out draft)&&draft.Dirty?" *":"");}}}
 public void Dispose(){Close();}
 public void Abort(){
  // _faulted blocks every later open; _closedFrame -1 stops BlocksPauseMenu holding this frame.
  _faulted=true;IsOpen=false;_closedFrame=-1;CancelHotkeyCapture();
  if(_canvas!=null)
  {
   // Each teardown step has its own try, so one failure cannot stop the rest or leave the cursor
   // captured.
   try
   {
    RetireInputs(_canvas.transform);
    EventSystem system=EventSystem.current;
    GameObject selected=system!=null?system.currentSelectedGameObject:null;
    if(selected!=null&&selected.transform.IsChildOf(_canvas.transform))system.SetSelectedGameObject(null);
   }
   catch{}
   try{_canvas.SetActive(false);}catch{}
   try{UnityEngine.Object.Destroy(_canvas);}catch{}
  }
  _canvas=null;_window=_body=_content=null;_modal=null;_cancelModal=null;_focusModal=false;_status=null;_windowGroup=_bodyGroup=null;_saveModuleButton=_saveAllButton=null;_saveAllLabel=null;_tabLabels.Clear();_layoutFrame=-1;_redraw=_contentRedraw=false;
  try{_theme?.Dispose();}catch{}
  try{if(_hasCursorState){ZCursor.LockState=_previousLock;if(_previousVisible)ZCursor.Show();else ZCursor.Hide();}}catch{}
  _hasCursorState=false;
 }
 private bool DrawSafely()
 {
  // Any exception from Draw aborts the panel and is logged with its details; the caller sees
  // false.
  try{Draw();return true;}
  catch(Exception ex){
   Abort();
   _log("Configuration UI failed and was disabled for this session; input released. "+ex);
   return false;
  }
 }
}
}
