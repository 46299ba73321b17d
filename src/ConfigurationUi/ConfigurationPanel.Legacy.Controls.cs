/*
 * Builds the panel's hand-made uGUI controls (checkbox, slider, single-line text input and
 * vertical scroll view) out of Box, Place, Stretch and Label rectangles, and routes each control's
 * value events to a callback supplied by the caller. The checkbox, slider and input builders keep
 * their root inactive while they add components and styling, then activate it just before
 * returning. Initial values are applied without notification, so building a control never fires
 * its callback. The file also holds per-module draft state: a baseline and an edited candidate,
 * whose serialized payloads decide whether unsaved edits exist.
 */
using System;
using Branomex.Shared.ConfigurationUi;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;

namespace TeleportEverything.ConfigurationUi;

internal sealed partial class ConfigurationPanel : IDisposable
{
    /// <summary>
    /// Returns a toggle whose tick is drawn from two rotated bars; each later change shows or hides
    /// the tick first, then calls action.
    /// </summary>
    private UI.Toggle Checkbox(Transform parent, string text, float x, float y, float w, bool value, Action<bool> action)
    {
        var root = Box(parent, "Checkbox", Color.clear); Place(root, x, y, w, 40); root.gameObject.SetActive(false);
        var toggle = root.gameObject.AddComponent<UI.Toggle>(); root.gameObject.AddComponent<ScrollToSelected>();
        // Making the frame the target graphic means hover and selection tints colour the frame,
        // not the transparent root.
        var frame = Box(root, "Checkbox frame", new Color(.66f, .54f, .34f)); Place(frame, 6, 8, 24, 24); toggle.targetGraphic = frame.GetComponent<Image>();
        // The inset ignores raycasts, so pointer hits fall through to the frame beneath it.
        var inner = Box(frame, "Inset", new Color(.12f, .12f, .10f)); Place(inner, 2, 2, 20, 20); inner.GetComponent<Image>().raycastTarget = false;
        var mark = new GameObject("Checkmark", typeof(RectTransform)); mark.transform.SetParent(inner, false); Stretch((RectTransform)mark.transform);
        // Local helper that adds one bar under the tick, rotated deg around z, shifted x along its
        // anchor and sized w by h.
        void bar(float deg, float x, float w, float h) { var line = new GameObject("Bar", typeof(RectTransform)); line.transform.SetParent(mark.transform, false); line.AddComponent<Image>().color = new Color(1,.76f,.29f); var t=(RectTransform)line.transform; t.localRotation=Quaternion.Euler(0,0,deg); t.anchoredPosition=new Vector2(x,0); t.sizeDelta=new Vector2(w,h); }
        // The short bar (8×7 at -45°) and the longer bar (13×12 at 45°) together form the tick
        // shape.
        bar(-45,4f,8,7); bar(45,9,13,12);
        // The tick is not the toggle's graphic, so its visibility is set here by hand and kept in
        // step by the listener below.
        mark.SetActive(value); toggle.SetIsOnWithoutNotify(value);
        // Selected uses the highlight colour, so keyboard or gamepad focus looks the same as
        // pointer hover.
        var colors = UI.ColorBlock.defaultColorBlock; colors.highlightedColor = new Color(1, .82f, .40f); colors.selectedColor = colors.highlightedColor; toggle.colors = colors;
        // The label starts at x 44, to the right of the 24-wide frame placed at x 6, and fills the
        // rest of the width.
        Label(root, text, 44, 2, w-50, 36, 18).alignment = TMPro.TextAlignmentOptions.Left; toggle.onValueChanged.AddListener(v => { mark.SetActive(v); action(v); }); root.gameObject.SetActive(true); return toggle;
    }
    /// <summary>
    /// Turns interaction off and dims the control to 48% opacity through a CanvasGroup, adding one
    /// only when disabling. Re-enabling sets alpha back to 1 and leaves the group in place.
    /// </summary>
    private static void FieldState(UI.Selectable control, bool enabled)
    {
        control.interactable = enabled; var group = control.GetComponent<CanvasGroup>();
        if (!enabled && group == null) group = control.gameObject.AddComponent<CanvasGroup>(); if (group != null) group.alpha = enabled ? 1 : .48f;
    }
    /// <summary>
    /// Range limits go straight to the Slider, which clamps the value into them. The starting value
    /// is set without notify.
    /// </summary>
    private UI.Slider NumberSlider(Transform parent, float x, float y, float w, float minimum, float maximum, float value, Action<float> action)
    {
        var root = Box(parent, "Slider", Color.clear); Place(root, x, y, w, 38); root.gameObject.SetActive(false);
        var slider = root.gameObject.AddComponent<UI.Slider>();
        root.gameObject.AddComponent<ScrollToSelected>();
        // Track and fill are both inset 10 px on each side and are 10 tall at y 14. The handle
        // area spans the full 38 height, so the 26-tall handle overhangs the track.
        var track = Box(root, "Track", new Color(.09f,.08f,.07f)); Place(track, 10, 14, w-20, 10);
        var fillArea = Box(root, "Fill area", Color.clear); Place(fillArea, 10, 14, w-20, 10); var fill = Box(fillArea, "Fill", new Color(.75f,.56f,.24f)); Stretch(fill); slider.fillRect = fill;
        var handleArea = Box(root, "Handle area", Color.clear); Place(handleArea, 10, 0, w-20, 38); var handle = Box(handleArea, "Handle", new Color(.94f,.79f,.46f)); handle.sizeDelta = new Vector2(20,26); slider.handleRect = handle; slider.targetGraphic = handle.GetComponent<Image>(); slider.minValue = minimum; slider.maxValue = maximum; slider.SetValueWithoutNotify(value); _theme.StyleSlider(slider);
        slider.onValueChanged.AddListener(v => action(v)); root.gameObject.SetActive(true); return slider;
    }
    /// <summary>
    /// Single-line TMP input limited to 4096 characters. When live, commit runs on every edit;
    /// otherwise it runs only when editing ends.
    /// </summary>
    private TMP_InputField InputBox(Transform parent, string value, float x, float y, float w, float h, Action<string> commit, bool live = false, string placeholder = "")
    {
        var root = Box(parent, "Input", new Color(.08f,.08f,.07f)); Place(root, x, y, w, h); root.gameObject.SetActive(false);
        // The RectMask2D viewport clips text to the box, inset 8 px horizontally and 2 px
        // vertically.
        var viewport = new GameObject("Text area", typeof(RectTransform), typeof(RectMask2D)); viewport.transform.SetParent(root, false); var area = (RectTransform)viewport.transform; Stretch(area); area.offsetMin = new Vector2(8,2); area.offsetMax = new Vector2(-8,-2);
        var text = Label(area, "", 0, 0, w-16, h-4, 18, true); Stretch((RectTransform)text.transform); text.color = Color.white; text.alignment = TextAlignmentOptions.Left; ((RectTransform)text.transform).pivot = new Vector2(.5f,.5f);
        // The text is assigned before any listener exists, so the starting value never reaches
        // commit.
        var input = root.gameObject.AddComponent<TMP_InputField>(); input.textViewport = area; input.textComponent = text; input.fontAsset = _font; input.lineType = TMP_InputField.LineType.SingleLine; input.text = value; input.characterLimit = 4096; input.targetGraphic = root.GetComponent<Image>(); input.customCaretColor = true; input.caretColor = new Color(1, .83f, .38f, 1); input.caretWidth = 2; input.caretBlinkRate = .85f; input.selectionColor = new Color(.80f, .59f, .22f, .40f); _theme.StyleInput(input); root.gameObject.AddComponent<ScrollToSelected>();
        // A placeholder is created only for a non-empty hint.
        if (placeholder != "") { var hint = Label(area, placeholder, 0, 0, w-16, h-4, 16, true); Stretch((RectTransform)hint.transform); hint.color = Color.gray; hint.alignment = TextAlignmentOptions.Left; ((RectTransform)hint.transform).pivot = new Vector2(.5f,.5f); input.placeholder = hint; }
        if (live) input.onValueChanged.AddListener(v => commit(v)); else input.onEndEdit.AddListener(v => commit(v));
        root.gameObject.SetActive(true);
        return input;
    }
    /// <summary>
    /// Both frame markers are static, so every panel shares them, and they start at -1, which no
    /// real frame count reaches.
    /// </summary>
    private static int _captureSuppressThroughFrame = -1;
    private static int _closedFrame = -1;
    /// <summary>
    /// Returns the content rect, not the scroll root. It is narrowed by 22 to leave room for the
    /// 18-wide scrollbar, and starts exactly h tall, so nothing scrolls until its height grows.
    /// </summary>
    private RectTransform Scroll(Transform parent, float x, float y, float w, float h)
    {
        var scrollRoot = Box(parent, "Scroll", new Color(0,0,0,0)); Place(scrollRoot, x,y,w,h);
        var rect = scrollRoot.gameObject.AddComponent<ScrollRect>(); rect.horizontal = false; rect.movementType = ScrollRect.MovementType.Clamped; rect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide; rect.scrollSensitivity = 800;
        var viewport = Box(scrollRoot, "Viewport", new Color(0,0,0,0)); Stretch(viewport); viewport.gameObject.AddComponent<RectMask2D>();
        var content = new GameObject("Content", typeof(RectTransform)); content.transform.SetParent(viewport, false); var contentRect = (RectTransform)content.transform; Place(contentRect, 0,0,w-22,h);
        rect.viewport = viewport; rect.content = contentRect;
        var bar = Box(scrollRoot, "Scrollbar", new Color(.07f,.06f,.04f)); Place(bar, w-18,0,18,h); var scrollbar = bar.gameObject.AddComponent<Scrollbar>(); scrollbar.direction = Scrollbar.Direction.BottomToTop; var handle=Box(bar,"Handle",new Color(.6f,.48f,.25f)); Stretch(handle); scrollbar.handleRect=handle; scrollbar.targetGraphic=handle.GetComponent<Image>(); rect.verticalScrollbar=scrollbar; _theme.StyleScrollbar(scrollbar);
        return contentRect;
    }

    private static readonly string[] ModuleTabs = { "Overview","Creatures","Carts","Boats","Items","Portal","QuickTeleport" };
    /// <summary>
    /// Per-module editing state: the loaded view, the saved baseline, the edited candidate and any
    /// comparison snapshot.
    /// </summary>
    private sealed class Draft
    {
        public bool Loaded, Poll;
        public ModuleEndpoint Module = new();
        public UiConfigRequest Request; public string Scope="Player"; public DateTime Deadline, NextPoll;
        public string Revision=""; public string Error="";
        public bool CompareRead; public bool PreserveDraftOnRead; public bool ReopenRead; public bool ExternalCompareRead;
        public ModuleConfigurationView View = new();
        public ModuleConfigurationCandidate Baseline = new();
        public ModuleConfigurationCandidate Candidate = new();
        public string ComparedRevision="";
        public ModuleConfigurationView Compared;
        public ModuleConfigurationView ExternalView;
        /// <summary>
        /// Dirty is true only after loading, when the candidate's serialized payload differs from
        /// the baseline's. Setting a value back to its original makes the strings match again, so
        /// the draft reads clean.
        /// </summary>
        public bool Dirty=>Loaded && ModuleConfigProtocolV1.SerializePayload(Candidate)!=ModuleConfigProtocolV1.SerializePayload(Baseline);
        public DraftOwnerReadResult<ModuleConfigurationCandidate> OwnerRead;
    }
}
