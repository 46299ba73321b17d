/*
 * Builds the panel's input widgets in code: dropdowns, switch-style toggles, checkboxes, number
 * sliders, text inputs and scroll areas, each assembled from the Box, Label, Place and Stretch
 * helpers and styled through _theme. Most builders create their root inactive, attach components
 * and child visuals, seed the starting value without firing events, wire the caller's callback and
 * then activate the root. Toggle and Checkbox share NativeToggleVisual when the theme supplies its
 * own toggle look, and FieldState dims and locks a control without hiding it. The nested Draft
 * class holds one module's loaded and edited configuration, and ModuleTabs lists the panel's tab
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Branomex.Shared.ConfigurationUi;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : System.IDisposable
    {
        /// <summary>
        /// Static, so this value is shared by every ConfigurationPanel instance rather than held
        /// per panel; it starts at -1.
        /// </summary>
        private static int _captureSuppressThroughFrame = -1;
        private static int _closedFrame = -1;

        /// <summary>
        /// Turns a raw choice value into display text and then localizes it. "Enemies.Mode" values
        /// and values of ids ending in ".Water" (ordinal, so case-sensitive) get readable labels;
        /// any other value passes through unchanged. For example, ("Boats.Water", "Allow") becomes
        /// UiText.Get("Allow Water"), while an unlisted value such as "Other" is localized as is.
        /// </summary>
        private static string ChoiceLabel(string stableId, string value)
        {
            return UiText.Get(stableId == "Enemies.Mode" ? value switch
            {
                    "TakeThemWithYou" => "Take Them With You",
                    "VikingsDontRun" => "Vikings Don't Run",
                    _ => value
                } : stableId.EndsWith(".Water", StringComparison.Ordinal) ? value switch
                {
                        "Avoid" => "Avoid Water",
                        "Allow" => "Allow Water",
                        "Require" => "Require Water",
                        _ => value
                    } : value);
        }

        /// <summary>
        /// Builds a TMP_Dropdown with a hand-made template hierarchy: Template, then a masked
        /// Viewport, then Content, then one Item row, plus a scrollbar. Returns null for an empty
        /// option list, so callers must handle a missing control. choose receives the chosen option
        /// index.
        /// </summary>
        private TMP_Dropdown Dropdown(Transform parent, IReadOnlyList<string> options,
            int selected, float x, float y, float w, float h,
            Action<int> choose, bool enabled)
        {
            // An empty list also has to stop here, because the clamp below would get an upper
            // bound of -1.
            if (options.Count == 0) return null;

            RectTransform root = Box(parent, "Dropdown", Color.white);
            Place(root, x, y, w, h);
            // Kept inactive until everything is wired and styled, and activated as the last step.
            root.gameObject.SetActive(false);
            TMP_Dropdown dropdown = root.gameObject.AddComponent<TMP_Dropdown>();
            root.gameObject.AddComponent<ScrollToSelected>();
            dropdown.targetGraphic = root.GetComponent<Image>();

            // The caption is 44 px narrower than the box, which leaves space on the right for the
            // arrow triangles.
            TMP_Text caption = Label(root, "", 12, 0, w - 44, h, 18, false);
            caption.alignment = TextAlignmentOptions.MidlineLeft; Ellipsize(caption);

            // The two rotated triangles form the arrow. They are anchored at the bottom-right
            // corner, 30 and 24 px in from the right edge. cy keeps them at the same offset from
            // the vertical centre: h = 42 gives cy = 0 and heights 17 and 22, and h = 50 gives cy
            // = 4 and heights 21 and 26.
            float cy = (h - 42) / 2f;
            void Triangle(float rotation, float tx, float ty)
            {
                GameObject shape = new GameObject("Triangle", typeof(RectTransform));
                shape.transform.SetParent(root, false);
                RectTransform rect = (RectTransform)shape.transform;
                rect.anchorMin = rect.anchorMax = new Vector2(1, 0);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = new Vector2(tx, ty);
                rect.sizeDelta = new Vector2(10, 7);
                rect.localEulerAngles = new Vector3(0, 0, rotation);
                Image image = shape.AddComponent<Image>();
                image.sprite = UiArt.TriangleSprite; image.type = Image.Type.Simple;
                // raycastTarget is off, so clicks on the arrow reach the dropdown's own image.
                image.color = new Color(0.91f, 0.79f, 0.5f); image.raycastTarget = false;
            }

            Triangle(-40, -30, cy + 17);
            Triangle(40, -24, cy + 22);

            RectTransform template = Box(root, "Template", Color.white);
            // The template is anchored to the bottom edge of the control with its pivot at the
            // top, so the open list hangs just below the control and overlaps it by 2 px.
            template.anchorMin = new Vector2(0, 0); template.anchorMax = new Vector2(1, 0);
            template.pivot = new Vector2(0.5f, 1); template.anchoredPosition = new Vector2(0, 2);
            // The list shows at most six 36 px rows plus 8 px of padding. For example, 3 options
            // give 116 px, and 10 options give 224 px with the remaining rows scrolling.
            template.sizeDelta = new Vector2(0, Mathf.Min(options.Count, 6) * 36 + 8);
            ScrollRect scrollRect = template.gameObject.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            // Each wheel notch scrolls 40 units, which suits the short list.
            scrollRect.scrollSensitivity = 40;
            RectTransform viewport = Box(template, "Viewport", Color.clear);
            Stretch(viewport); viewport.pivot = new Vector2(0, 1);
            viewport.gameObject.AddComponent<RectMask2D>();
            GameObject contentObject = new GameObject("Content", typeof(RectTransform));
            contentObject.transform.SetParent(viewport, false);
            RectTransform content = (RectTransform)contentObject.transform;
            content.anchorMin = new Vector2(0, 1); content.anchorMax = new Vector2(1, 1);
            // Content starts one row tall. TMP_Dropdown copies the Item row for each option and
            // sizes Content to fit them when the list opens.
            content.pivot = new Vector2(0.5f, 1); content.sizeDelta = new Vector2(0, 36);

            RectTransform item = Box(content, "Item", Color.clear);
            item.anchorMin = new Vector2(0, 0.5f); item.anchorMax = new Vector2(1, 0.5f); item.sizeDelta = new Vector2(0, 36);
            RectTransform itemBackground = Box(item, "Item Background", Color.white); Stretch(itemBackground);
            // The check mark is the item toggle's graphic, so only the currently selected option's
            // copy shows it.
            TMP_Text itemMark = Label(item, "✓", 10, 0, 18, 36, 14, false);
            itemMark.alignment = TextAlignmentOptions.Center; itemMark.fontStyle = FontStyles.Bold;
            TMP_Text itemLabel = Label(item, "Option", 32, 0, w - 44, 36, 18, false);
            itemLabel.alignment = TextAlignmentOptions.MidlineLeft;
            Ellipsize(itemLabel);
            Toggle itemToggle = item.gameObject.AddComponent<Toggle>();
            itemToggle.targetGraphic = itemBackground.GetComponent<Image>();
            itemToggle.graphic = itemMark;
            itemToggle.isOn = true;

            // A 14 px scrollbar runs down the right edge of the template at its full height. With
            // AutoHide it appears only when the rows overflow.
            RectTransform scroll = Box(template, "Scrollbar", new Color(0.07f, 0.06f, 0.04f));
            scroll.anchorMin = new Vector2(1, 0); scroll.anchorMax = new Vector2(1, 1);
            scroll.pivot = new Vector2(1, 1); scroll.sizeDelta = new Vector2(14, 0);
            scroll.anchoredPosition = Vector2.zero;
            Scrollbar scrollbar = scroll.gameObject.AddComponent<Scrollbar>();
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            RectTransform thumb = Box(scroll, "Handle", new Color(0.6f, 0.48f, 0.25f));
            Stretch(thumb); scrollbar.handleRect = thumb;
            scrollbar.targetGraphic = thumb.GetComponent<Image>();

            scrollRect.viewport = viewport; scrollRect.content = content; scrollRect.verticalScrollbar = scrollbar;
            dropdown.template = template; dropdown.captionText = caption; dropdown.itemText = itemLabel;
            _theme.StyleDropdown(dropdown, template.GetComponent<Image>(), viewport.GetComponent<Image>(), itemToggle,
                itemBackground.GetComponent<Image>(), itemMark, scrollbar);
            // The template is only a prototype. The dropdown builds visible copies of it when
            // opened, so the template itself stays hidden.
            template.gameObject.SetActive(false);
            dropdown.options = options.Select(option => new TMP_Dropdown.OptionData(option)).ToList();
            // The value is clamped so the dropdown always holds a valid index, and
            // SetValueWithoutNotify keeps choose from firing during construction.
            dropdown.SetValueWithoutNotify(Mathf.Clamp(selected, 0, options.Count - 1));
            dropdown.RefreshShownValue();
            // For an out-of-range selection, such as -1 with four options, the index is stored as
            // 0 but the caption is blanked so no option looks chosen.
            if (selected < 0 || selected >= options.Count) caption.text = "";
            dropdown.onValueChanged.AddListener(index => choose(index));
            // The enabled state is applied before activation, so a disabled dropdown first appears
            // already dimmed.
            FieldState(dropdown, enabled); root.gameObject.SetActive(true);
            return dropdown;
        }

        /// <summary>
        /// Makes an on/off control 40 px tall. With a native theme toggle it uses the shared
        /// checkbox visual; otherwise it draws a 48x24 track with a fill indicator and a knob that
        /// slides. If the label text is "Enabled" or "Disabled", it becomes a live state label.
        /// </summary>
        private Toggle Toggle(Transform parent, string text, float x, float y, float w, bool value, Action<bool> action)
        {
            if (_theme.HasNativeToggle)
            {
                RectTransform nativeRoot = Box(parent, "Toggle", new Color(0, 0, 0, 0));
                Place(nativeRoot, x, y, w, 40); nativeRoot.gameObject.SetActive(false);
                Toggle typedNative = nativeRoot.gameObject.AddComponent<Toggle>();
                nativeRoot.gameObject.AddComponent<ScrollToSelected>();
                NativeToggleVisual(nativeRoot, typedNative, 16, 8, value);
                TMP_Text nativeState = Label(nativeRoot, text, 62, 3, w - 66, 36, 18, true);
                nativeState.alignment = TextAlignmentOptions.Left;
                typedNative.onValueChanged.AddListener(v =>
                {
                    // This compares against the original text argument captured by the closure,
                    // not the label's current text, so it still matches after the label has been
                    // rewritten or localized.
                    if (text == "Enabled" || text == "Disabled") nativeState.text = UiText.Get(v ? "Enabled" : "Disabled");
                    action(v);
                }); nativeRoot.gameObject.SetActive(true); return typedNative;
            }

            RectTransform root = Box(parent, "Toggle", new Color(0, 0, 0, 0));
            Place(root, x, y, w, 40); root.gameObject.SetActive(false);
            Toggle toggle = root.gameObject.AddComponent<Toggle>();
            root.gameObject.AddComponent<ScrollToSelected>();
            RectTransform track = Box(root, "Track", new Color(0.12f, 0.12f, 0.1f));
            Place(track, 4, 8, 48, 24);
            toggle.targetGraphic = track.GetComponent<Image>();
            RectTransform indicator = Box(track, "On", new Color(0.65f, 0.47f, 0.15f));
            Stretch(indicator); indicator.GetComponent<Image>().raycastTarget = false;
            toggle.graphic = indicator.GetComponent<Image>();
            RectTransform knob = Box(track, "Handle", new Color(0.91f, 0.79f, 0.5f));
            // The knob is 18 px wide on a 48 px track. Off sits at x 3 and on at x 26, which
            // leaves 4 px to the right edge (26 + 18 = 44).
            Place(knob, value ? 26 : 3, 3, 18, 18); knob.GetComponent<Image>().raycastTarget = false;
            TMP_Text state = Label(root, text, 62, 3, w - 66, 36, 18, true); state.alignment = TextAlignmentOptions.Left;
            // The initial state is set silently, so action is not called while the panel is being
            // built. The knob was already placed for this value above.
            toggle.SetIsOnWithoutNotify(value);
            _theme.StyleToggle(toggle);
            toggle.onValueChanged.AddListener(v =>
            {
                // The knob position is not handled by Toggle itself, so each change moves it here
                // before the caller's action runs.
                Place(knob, v ? 26 : 3, 3, 18, 18);
                if (text == "Enabled" || text == "Disabled") state.text = UiText.Get(v ? "Enabled" : "Disabled");
                action(v);
            });
            root.gameObject.SetActive(true); return toggle;
        }

        /// <summary>
        /// Makes a labelled checkbox. The native-theme path matches Toggle's, minus the state
        /// label. The fallback draws a framed inset with a check mark built from two rotated bars.
        /// </summary>
        private Toggle Checkbox(Transform parent, string text, float x, float y, float w, bool value, Action<bool> action)
        {
            if (_theme.HasNativeToggle)
            {
                RectTransform nativeRoot = Box(parent, "Checkbox", Color.clear);
                Place(nativeRoot, x, y, w, 40); nativeRoot.gameObject.SetActive(false);
                Toggle typedNative = nativeRoot.gameObject.AddComponent<Toggle>();
                nativeRoot.gameObject.AddComponent<ScrollToSelected>();
                NativeToggleVisual(nativeRoot, typedNative, 16, 8, value);
                Label(nativeRoot, text, 44, 2, w - 50, 36, 18, false).alignment = TextAlignmentOptions.Left;
                typedNative.onValueChanged.AddListener(v => action(v)); nativeRoot.gameObject.SetActive(true); return typedNative;
            }

            RectTransform root = Box(parent, "Checkbox", Color.clear);
            Place(root, x, y, w, 40); root.gameObject.SetActive(false);
            Toggle toggle = root.gameObject.AddComponent<Toggle>();
            root.gameObject.AddComponent<ScrollToSelected>();
            RectTransform frame = Box(root, "Checkbox frame", new Color(0.66f, 0.54f, 0.34f));
            Place(frame, 6, 8, 24, 24);
            // Only the frame receives clicks and colour tints; the inset and the mark bars turn
            // raycasts off.
            toggle.targetGraphic = frame.GetComponent<Image>();
            RectTransform inset = Box(frame, "Inset", new Color(0.12f, 0.12f, 0.1f));
            Place(inset, 2, 2, 20, 20); inset.GetComponent<Image>().raycastTarget = false;
            GameObject mark = new GameObject("Checkmark", typeof(RectTransform));
            mark.transform.SetParent(inset, false); Stretch((RectTransform)mark.transform);
            void Diagonal(float rotation, float tx, float ty, float hw)
            {
                GameObject diagonal = new GameObject("Diagonal", typeof(RectTransform));
                diagonal.transform.SetParent(mark.transform, false);
                RectTransform rect = (RectTransform)diagonal.transform;
                // Each bar is 7 px thick and hw wide, centred on its position. The x scale of
                // sqrt(0.09 + 0.5625) ≈ 0.81 shortens it, so the 7 px stroke draws about 5.7 px
                // long and the 12 px stroke about 9.7 px.
                rect.offsetMin = new Vector2(-hw * 0.5f, -7 * 0.5f); rect.offsetMax = new Vector2(hw * 0.5f, 7 * 0.5f);
                rect.anchoredPosition = new Vector2(tx, ty); rect.localEulerAngles = new Vector3(0, 0, rotation);
                Image image = diagonal.AddComponent<Image>();
                image.color = new Color(1.0f, 0.82f, 0.4f); image.raycastTarget = false;
                image.rectTransform.sizeDelta = new Vector2(hw, 7);
                image.rectTransform.localScale = new Vector3(Mathf.Sqrt(0.3f * 0.3f + 0.75f * 0.75f), 1, 1);
            }
            // The short stroke at -45° and the longer one at +45° meet to form a tick inside the
            // 20 px inset.
            Diagonal(-45, 4, 8, 7); Diagonal(45, 9, 13, 12);
            // toggle.graphic is never assigned on this path, so the tick's visibility must be set
            // by hand, here and in the listener.
            mark.SetActive(value);

            toggle.SetIsOnWithoutNotify(value);
            // Only the highlighted and selected colours are changed, both to gold; the other tints
            // keep Unity's defaults.
            ColorBlock colors = ColorBlock.defaultColorBlock;
            colors.highlightedColor = new Color(1.0f, 0.82f, 0.4f); colors.selectedColor = colors.highlightedColor;
            toggle.colors = colors;
            Label(root, text, 44, 2, w - 50, 36, 18, false).alignment = TextAlignmentOptions.Left;
            toggle.onValueChanged.AddListener(v =>
            {
                mark.SetActive(v);
                action(v);
            });
            root.gameObject.SetActive(true); return toggle;
        }

        /// <summary>
        /// Adds a 24x24 frame with a stretched mark inside and lets the theme style the toggle and
        /// both images. The value is set silently, so callers attach their listeners afterward
        /// without receiving an initial event.
        /// </summary>
        private void NativeToggleVisual(RectTransform root, Toggle toggle, float x, float y, bool value)
        {
            RectTransform frame = Box(root, "Toggle frame", Color.white); Place(frame, x, y, 24, 24);
            RectTransform mark = Box(frame, "Checkmark", Color.white); Stretch(mark);
            Image frameImage = frame.GetComponent<Image>();
            Image markImage = mark.GetComponent<Image>();
            markImage.raycastTarget = false; _theme.StyleNativeToggle(toggle, frameImage, markImage);
            toggle.SetIsOnWithoutNotify(value);
        }

        /// <summary>
        /// Locks and dims a control instead of hiding it. A CanvasGroup is added only when
        /// disabling, so an enabled control that never had one is left alone. Re-enabling resets
        /// the alpha of an existing group to 1. The alpha also fades child labels and visuals.
        /// </summary>
        private static void FieldState(Selectable control, bool enabled)
        {
            control.interactable = enabled;
            // The control itself stays active; the interaction state is shown
            // through the CanvasGroup alpha instead.
            CanvasGroup state = control.GetComponent<CanvasGroup>();
            if (!enabled && state == null) state = control.gameObject.AddComponent<CanvasGroup>();
            if (state != null) state.alpha = enabled ? 1f : 0.48f;
        }

        /// <summary>
        /// Builds a 38 px slider. The track and fill area share one rectangle inset 10 px on each
        /// side, while the handle area spans the full height, so the 20x26 handle overhangs the 10
        /// px track. The value is set silently, and action then fires on every change during a
        /// drag.
        /// </summary>
        private Slider NumberSlider(Transform parent, float x, float y, float w,
            float minimum, float maximum, float value, Action<float> action)
        {
            RectTransform root = Box(parent, "Slider", Color.clear);
            Place(root, x, y, w, 38); root.gameObject.SetActive(false);
            Slider slider = root.gameObject.AddComponent<Slider>();
            root.gameObject.AddComponent<ScrollToSelected>();
            Place(Box(root, "Track", new Color(0.09f, 0.08f, 0.07f)), 10, 14, w - 20, 10);
            RectTransform fillArea = Box(root, "Fill area", Color.clear);
            Place(fillArea, 10, 14, w - 20, 10);
            RectTransform fill = Box(fillArea, "Fill", new Color(0.75f, 0.56f, 0.24f)); Stretch(fill);
            slider.fillRect = fill;
            RectTransform handleArea = Box(root, "Handle area", Color.clear);
            Place(handleArea, 10, 0, w - 20, 38);
            RectTransform handle = Box(handleArea, "Handle", new Color(0.94f, 0.79f, 0.46f));
            handle.sizeDelta = new Vector2(20, 26); slider.handleRect = handle;
            slider.targetGraphic = handle.GetComponent<Image>();
            // The range is set before the value, so the starting value is clamped into
            // minimum..maximum and not into the slider's default range.
            slider.minValue = minimum; slider.maxValue = maximum; slider.SetValueWithoutNotify(value);
            _theme.StyleSlider(slider);
            slider.onValueChanged.AddListener(v => action(v));
            root.gameObject.SetActive(true); return slider;
        }

        /// <summary>
        /// Builds a single-line text field. By default commit runs once editing ends; with live set
        /// it runs on every text change. A placeholder label is created only when placeholder is
        /// non-empty.
        /// </summary>
        private TMP_InputField InputBox(Transform parent, string value, float x, float y,
            float w, float h, Action<string> commit, bool live = false, string placeholder = "")
        {
            RectTransform root = Box(parent, "Input", new Color(0.08f, 0.08f, 0.07f));
            Place(root, x, y, w, h); root.gameObject.SetActive(false);
            GameObject textArea = new GameObject("Text area", typeof(RectTransform), typeof(RectMask2D));
            textArea.transform.SetParent(root, false);
            RectTransform area = (RectTransform)textArea.transform;
            // The text viewport is inset 8 px horizontally and 2 px vertically, and RectMask2D
            // clips text that runs past it.
            Stretch(area); area.offsetMin = new Vector2(8, 2); area.offsetMax = new Vector2(-8, -2);
            TMP_Text text = Label(area, "", 0, 0, w - 16, h - 4, 18, true);
            Stretch((RectTransform)text.transform);
            text.color = Color.white; text.alignment = TextAlignmentOptions.Left;
            ((RectTransform)text.transform).pivot = new Vector2(0.5f, 0.5f);
            TMP_InputField input = root.gameObject.AddComponent<TMP_InputField>();
            input.textViewport = area;
            input.textComponent = text; input.fontAsset = _font;
            // The starting text is assigned before any listener is attached, so building the field
            // never calls commit.
            input.lineType = TMP_InputField.LineType.SingleLine; input.text = value;
            input.characterLimit = 4096; input.targetGraphic = root.GetComponent<Image>();
            input.customCaretColor = true; input.caretColor = new Color(1.0f, 0.83f, 0.38f, 1f);
            input.caretWidth = 2; input.caretBlinkRate = 0.85f;
            input.selectionColor = new Color(0.8f, 0.59f, 0.22f, 0.4f);
            _theme.StyleInput(input);
            root.gameObject.AddComponent<ScrollToSelected>();
            if (placeholder != "")
            {
                TMP_Text hint = Label(area, placeholder, 0, 0, w - 16, h - 4, 16, true);
                Stretch((RectTransform)hint.transform);
                hint.color = Color.gray; hint.alignment = TextAlignmentOptions.Left;
                ((RectTransform)hint.transform).pivot = new Vector2(0.5f, 0.5f);
                input.placeholder = hint;
            }
            // In live mode commit also sees partial input, such as an empty string while the field
            // is being retyped.
            if (live) input.onValueChanged.AddListener(v => commit(v));
            else input.onEndEdit.AddListener(v => commit(v));
            root.gameObject.SetActive(true); return input;
        }

        /// <summary>Creates a ScrollRect and returns its content rect.</summary>
        private RectTransform Scroll(Transform parent, float x, float y, float w, float h)
        {
            // Unlike the other builders, the root stays active during setup.
            RectTransform root = Box(parent, "Scroll", new Color(0, 0, 0, 0));
            Place(root, x, y, w, h);
            ScrollRect sr = root.gameObject.AddComponent<ScrollRect>();
            sr.horizontal = false; sr.movementType = ScrollRect.MovementType.Clamped;
            sr.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            // This is a much larger step per wheel notch than the dropdown list's 40.
            sr.scrollSensitivity = 800;
            RectTransform viewport = Box(root, "Viewport", new Color(0, 0, 0, 0));
            Stretch(viewport);
            viewport.gameObject.AddComponent<RectMask2D>();
            GameObject contentObj = new GameObject("Content", typeof(RectTransform));
            contentObj.transform.SetParent(viewport, false);
            RectTransform content = (RectTransform)contentObj.transform;
            // Content is 22 px narrower than the area, leaving room for the 18 px scrollbar plus a
            // 4 px gap. It starts exactly as tall as the view, so scrolling begins only after a
            // caller makes it taller than h.
            Place(content, 0, 0, w - 22, h);
            sr.viewport = viewport; sr.content = content;

            RectTransform scroll = Box(root, "Scrollbar", new Color(0.07f, 0.06f, 0.04f));
            Place(scroll, w - 18, 0, 18, h);
            Scrollbar sc = scroll.gameObject.AddComponent<Scrollbar>();
            sc.direction = Scrollbar.Direction.BottomToTop;
            RectTransform thumb = Box(scroll, "Handle", new Color(0.6f, 0.48f, 0.25f));
            Stretch(thumb); sc.handleRect = thumb;
            sc.targetGraphic = thumb.GetComponent<Image>();
            sr.verticalScrollbar = sc;
            _theme.StyleScrollbar(sc);
            return content;
        }

        /// <summary>
        /// Holds the editing state for one module: where it is reached, the read view, the baseline
        /// as loaded and the candidate being edited, plus flags and timing for pending reads.
        /// </summary>
        private sealed class Draft
        {
            public ModuleEndpoint Module = new ModuleEndpoint();
            public string Scope = "Player";
            public string Revision = "";
            public ModuleConfigurationView View = new ModuleConfigurationView();
            public ModuleConfigurationCandidate Baseline = new ModuleConfigurationCandidate();
            public ModuleConfigurationCandidate Candidate = new ModuleConfigurationCandidate();
            public bool Loaded, Poll, CompareRead, PreserveDraftOnRead, ReopenRead, ExternalCompareRead;
            public UiConfigRequest Request; public ModuleConfigurationView Compared;
            public ModuleConfigurationView ExternalView;
            public DraftOwnerReadResult<ModuleConfigurationCandidate> OwnerRead;
            public string ComparedRevision = "", Error = "";
            /// <summary>
            /// Dirty is recomputed on every access. It is false until Loaded is set, and true only
            /// while the candidate differs from the baseline under DraftEquality.
            /// </summary>
            public bool Dirty => Loaded && !DraftEquality.Equivalent(Candidate, Baseline);
            public System.DateTime Deadline, NextPoll;
        }

        /// <summary>
        /// The seven tab names, in display order.
        /// </summary>
        private static readonly string[] ModuleTabs =
            { "Overview", "Creatures", "Carts", "Boats", "Items", "Portal", "QuickTeleport" };
    }
}
