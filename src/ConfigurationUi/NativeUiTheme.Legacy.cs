/*
 * Builds UI styles for a settings window from the running game's own sprites, fonts and controls,
 * then applies them to Unity UI elements on request. Discover gathers candidate images, named
 * sprites, a tab button, a sensitivity slider, a scrollbar, an input field and font assets. It
 * turns each into an ImageAppearance or ButtonAppearance, falling back to fixed colours, and hands
 * them to the private constructor. The Style, Panel and Surface methods then copy those captured
 * sprites, colours and transitions onto the Button, Slider, Toggle, Image or text they are given.
 * Textures and sprites generated for the parchment, switch shapes and lazily built icons belong to
 * the instance and are destroyed by Dispose.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeleportEverything.ConfigurationUi
{
    /// <summary>
    /// Instances come only from Discover, because the constructor is private; the instance owns
    /// every texture and sprite it generates until Dispose runs.
    /// </summary>
    internal sealed class NativeUiTheme : IDisposable
    {
        /// <summary>
        /// Fixed palette used where no game sprite or source image is found, and for tints,
        /// outlines and label colours. Image colours multiply the sprite, so Color.white shows a
        /// native sprite unchanged.
        /// </summary>
        private static readonly Color Wood = new Color(0.20f, 0.16f, 0.11f, 0.98f);
        private static readonly Color SurfaceColor = new Color(0.13f, 0.11f, 0.08f, 0.98f);
        private static readonly Color ButtonColor = new Color(0.32f, 0.26f, 0.17f, 1f);
        private static readonly Color Gold = new Color(0.88f, 0.68f, 0.30f, 1f);
        private static readonly Color OffWhite = new Color(0.94f, 0.93f, 0.89f, 1f);
        private static readonly Color TextColor = new Color(0.91f, 0.84f, 0.64f, 1f);
        /// <summary>
        /// Replaces the colour applied by ScopePanel and ScopeSurface for server-scope elements, so
        /// the same sprite shows at about two thirds brightness.
        /// </summary>
        private static readonly Color ServerScopeTint = new Color(0.68f, 0.68f, 0.68f, 1f);
        private static readonly Color PaperInk = new Color(0.20f, 0.15f, 0.09f, 1f);
        private static readonly Color PaperHeading = new Color(0.31f, 0.20f, 0.09f, 1f);

        /// <summary>
        /// Once set, RefreshIcon throws and KofiIcon returns the nulled cache, so no new textures
        /// are created after Dispose.
        /// </summary>
        private bool _disposed;
        private readonly ImageAppearance _panel;
        private readonly ImageAppearance _surface;
        private readonly ButtonAppearance _button;
        private readonly ImageAppearance _paper;
        private readonly Sprite _paperSprite;
        /// <summary>
        /// Textures named ownedX are created by this class and destroyed in Dispose; the sprites
        /// built on them are destroyed alongside.
        /// </summary>
        private readonly Texture2D _ownedPaperTexture;
        private readonly ImageAppearance _switchTrack;
        private readonly ImageAppearance _switchOn;
        private readonly ImageAppearance _switchKnob;
        private readonly Sprite _switchShapeSprite;
        private readonly Texture2D _ownedSwitchShapeTexture;
        private readonly Sprite _switchKnobSprite;
        private readonly Texture2D _ownedSwitchKnobTexture;
        private readonly ImageAppearance _input;
        private readonly ImageAppearance _sliderTrack;
        private readonly ImageAppearance _sliderFill;
        private readonly ImageAppearance _sliderHandle;
        private readonly ImageAppearance _scrollbarTrack;
        private readonly ImageAppearance _scrollbarHandle;
        /// <summary>
        /// Set before the first load attempt, so a missing or bad embedded image is tried only once
        /// and later reads return the cached null.
        /// </summary>
        private bool _kofiLoaded;
        private Texture2D _ownedKofiTexture;
        private Sprite _kofiIcon;
        private Texture2D _ownedRefreshTexture;
        private Sprite _refreshIcon;

        /// <summary>
        /// Built lazily on first read and cached; later reads return the same sprite until Dispose.
        /// </summary>
        public Sprite RefreshIcon
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(nameof(NativeUiTheme));
                if (_refreshIcon != null) return _refreshIcon;

                // Draws a 128x128 white circular arrow whose alpha is the fraction of 16
                // sub-samples per pixel that fall on the stroke, giving anti-aliased edges.
                Color[] pixels = new Color[128 * 128];
                for (int y = 0; y < 128; y++)
                {
                    for (int x = 0; x < 128; x++)
                    {
                        int strokePixels = 0;
                        for (int subY = 0; subY < 4; subY++)
                        {
                            for (int subX = 0; subX < 4; subX++)
                            {
                                // Sub-sample centres sit at offsets 0.125, 0.375, 0.625 and 0.875
                                // inside the pixel. Distances are measured from the texture centre
                                // (64, 64).
                                float px = x + (subX + 0.5f) / 4f;
                                float py = y + (subY + 0.5f) / 4f;
                                float dx = px - 64f;
                                float dy = py - 64f;
                                float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                                // Atan2 returns -180..180 degrees; shifting negatives by 360 lets
                                // one 45..330 range describe the arc, leaving a 75-degree gap
                                // between 330 and 45 for the arrow head.
                                if (angle < 0f) angle += 360f;
                                float radius = Mathf.Sqrt(dx * dx + dy * dy);
                                // The ring is 8 units wide between radius 34 and 42. A pixel fully
                                // inside it, such as (64, 102), counts all 16 samples and gets
                                // alpha 1.
                                bool arc = radius >= 34f && radius <= 42f && angle >= 45f && angle <= 330f;
                                // The arrow head is a fixed triangle placed at the open end of the
                                // arc, near the 45-degree side in texture space where y grows
                                // upward.
                                bool head = InTriangle(new Vector2(px, py), new Vector2(105f, 78f), new Vector2(81f, 85f), new Vector2(98f, 103f));
                                if (arc || head) strokePixels++;
                            }
                        }
                        pixels[y * 128 + x] = new Color(1f, 1f, 1f, strokePixels / 16f);
                    }
                }

                _ownedRefreshTexture = new Texture2D(128, 128, TextureFormat.RGBA32, false)
                {
                    name = "TeleportEverything Refresh",
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp
                };
                _ownedRefreshTexture.SetPixels(pixels);
                // Applying with makeNoLongerReadable true uploads the pixels and frees the CPU
                // copy, so the texture cannot be read back or edited afterwards.
                _ownedRefreshTexture.Apply(false, true);
                _refreshIcon = Sprite.Create(_ownedRefreshTexture, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
                return _refreshIcon;
            }
        }

        /// <summary>
        /// Tests a point against a triangle through the sign of three edge cross products. The
        /// point is inside when all three share a sign, whichever winding the vertices use, and
        /// points on an edge count as inside because zero is accepted.
        /// </summary>
        private static bool InTriangle(Vector2 point, Vector2 a, Vector2 b, Vector2 c)
        {
            float Cross(Vector2 first, Vector2 second) => first.x * second.y - first.y * second.x;
            float one = Cross(b - a, point - a);
            float two = Cross(c - b, point - b);
            float three = Cross(a - c, point - c);
            return (one >= 0f && two >= 0f && three >= 0f) || (one <= 0f && two <= 0f && three <= 0f);
        }

        /// <summary>
        /// Loads an embedded PNG resource into a sprite on first read. A missing resource, an
        /// unavailable image decoder or a decode failure all yield null, and none of them is
        /// retried.
        /// </summary>
        public Sprite KofiIcon
        {
            get
            {
                if (_disposed || _kofiLoaded) return _kofiIcon;
                _kofiLoaded = true;
                try
                {
                    // The manifest resource name must match the assembly's embedded resource
                    // exactly; GetManifestResourceStream returns null when it does not, which ends
                    // here with a null icon.
                    using (System.IO.Stream stream = typeof(NativeUiTheme).Assembly.GetManifestResourceStream("TeleportEverything.Assets.kofi_symbol.png"))
                    {
                        if (stream == null) return null;
                        using (System.IO.MemoryStream bytes = new System.IO.MemoryStream())
                        {
                            stream.CopyTo(bytes);
                            // The 2x2 size is only a starting size; a successful LoadImage resizes
                            // the texture to the decoded image.
                            _ownedKofiTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                            {
                                name = "TeleportEverything Ko-fi",
                                filterMode = FilterMode.Bilinear,
                                wrapMode = TextureWrapMode.Clamp
                            };
                            // ImageConversion.LoadImage is looked up by name at run time. If the
                            // type or the three-argument overload cannot be found, loadImage is
                            // null and the load counts as failed instead of throwing.
                            MethodInfo loadImage = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule", false)
                                ?.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                            // Only a boxed true from the invoke counts as success. A null method,
                            // a null return or false all leave loaded false.
                            bool loaded = loadImage?.Invoke(null, new object[] { _ownedKofiTexture, bytes.ToArray(), true }) is bool result && result;
                            if (!loaded)
                            {
                                UnityEngine.Object.Destroy(_ownedKofiTexture);
                                _ownedKofiTexture = null;
                                return null;
                            }
                            // The sprite rectangle uses the decoded width and height, so the whole
                            // image is shown whatever its size.
                            _kofiIcon = Sprite.Create(_ownedKofiTexture, new Rect(0f, 0f, _ownedKofiTexture.width, _ownedKofiTexture.height), new Vector2(0.5f, 0.5f));
                            return _kofiIcon;
                        }
                    }
                }
                catch (Exception) // A malformed asset must neither hide the settings UI nor emit recurring logs.
                {
                    // The partly built texture is destroyed so a failed load leaves nothing owned
                    // behind; _kofiLoaded stays true, so the failure is final for this instance.
                    if (_ownedKofiTexture != null) UnityEngine.Object.Destroy(_ownedKofiTexture);
                    _ownedKofiTexture = null;
                    return null;
                }
            }
        }

        /// <summary>
        /// Receives everything Discover resolved. The three texture parameters become owned fields
        /// that Dispose destroys.
        /// </summary>
        private NativeUiTheme(TMP_FontAsset font, TMP_FontAsset vikingFont, bool invalidVikingFontFound, ImageAppearance panel, ImageAppearance surface, ButtonAppearance button, ImageAppearance paper, Sprite paperSprite, Texture2D ownedPaperTexture, ImageAppearance switchTrack, ImageAppearance switchOn, ImageAppearance switchKnob, Sprite switchShapeSprite, Texture2D switchShapeTexture, Sprite switchKnobSprite, Texture2D switchKnobTexture, ImageAppearance input, ImageAppearance sliderTrack, ImageAppearance sliderFill, ImageAppearance sliderHandle, ImageAppearance scrollbarTrack, ImageAppearance scrollbarHandle)
        {
            Font = font;
            VikingFont = vikingFont;
            InvalidVikingFontFound = invalidVikingFontFound;
            _panel = panel;
            _surface = surface;
            _button = button;
            _paper = paper;
            _paperSprite = paperSprite;
            _ownedPaperTexture = ownedPaperTexture;
            _switchTrack = switchTrack;
            _switchOn = switchOn;
            _switchKnob = switchKnob;
            _switchShapeSprite = switchShapeSprite;
            _ownedSwitchShapeTexture = switchShapeTexture;
            _switchKnobSprite = switchKnobSprite;
            _ownedSwitchKnobTexture = switchKnobTexture;
            _input = input;
            _sliderTrack = sliderTrack;
            _sliderFill = sliderFill;
            _sliderHandle = sliderHandle;
            _scrollbarTrack = scrollbarTrack;
            _scrollbarHandle = scrollbarHandle;
        }

        /// <summary>
        /// Main text font: the HUD build-selection font, else the settings input font, else the
        /// first usable font asset found. Null when none is usable, in which case labels keep their
        /// own font.
        /// </summary>
        public TMP_FontAsset Font { get; }
        /// <summary>
        /// Prefers a usable font whose name contains the bold Norse pattern, then the plain Norse
        /// pattern, then Font.
        /// </summary>
        public TMP_FontAsset VikingFont { get; }
        /// <summary>
        /// True when a font matching the Norse name pattern exists but fails IsUsableFont, letting
        /// callers tell "not present" apart from "present but broken".
        /// </summary>
        public bool InvalidVikingFontFound { get; }

        /// <summary>
        /// A font counts as usable only when it has an atlas texture and a material whose main
        /// texture has positive width and height; an asset that is only partly loaded fails this
        /// and is skipped.
        /// </summary>
        internal static bool IsUsableFont(TMP_FontAsset font) =>
            font != null && font.atlasTexture != null && font.material != null &&
            font.material.mainTexture is Texture atlas && atlas != null && atlas.width > 0 && atlas.height > 0;

        public static NativeUiTheme Discover()
        {
            // Sample only this GUI's own controls, avoiding unrelated sliders, buttons and fonts elsewhere in the game.
            InventoryGui inventory = InventoryGui.instance;
            Transform inventoryRoot = inventory != null ? inventory.m_inventoryRoot : null;
            GameObject settingsPanel = FindSettingsPanel();
            Transform settingsRoot = settingsPanel != null ? settingsPanel.transform : null;
            // Panel image source is tried in order: the inventory root, the settings panel, then
            // the HUD piece-selection window. The first root that yields a qualifying image wins.
            Image panelSource = SelectPanelImage(inventoryRoot) ?? SelectPanelImage(settingsRoot) ?? SelectPanelImage(Hud.instance?.m_pieceSelectionWindow?.transform);
            // An exact native sprite name beats any sampled image; the panel appearance below uses
            // it with a white tint before considering panelSource.
            Sprite nativePanel = FindNamedSprite("woodpanel_settings") ?? FindNamedSprite("woodpanel_crafting_240") ?? FindNamedSprite("woodpanel_crafting");
            Sprite nativeSurface = FindNamedSprite("crafting_panel_bkg");
            Image surfaceSource = SelectSurfaceImage(inventoryRoot) ?? SelectSurfaceImage(settingsRoot);
            // Parchment and switch shapes are generated on every Discover call and passed in as
            // owned textures.
            Sprite paper = CreateProceduralPaper(out Texture2D ownedPaperTexture);
            Sprite switchTrackSprite = CreateRoundedShape(64, 32, 16, out Texture2D ownedSwitchShapeTexture);
            Sprite switchKnobSprite = CreateRoundedShape(32, 32, 16, out Texture2D ownedSwitchKnobTexture);
            // The first non-null of the craft tab, upgrade tab and drop button supplies the button
            // colours, transition and sprites; with none, ButtonAppearance builds a named-sprite
            // or colour fallback.
            Button tab = FirstValid(inventory?.m_tabCraft, inventory?.m_tabUpgrade, inventory?.m_dropButton);
            // Ordinary audio sliders are not mouse sensitivity.
            Slider sensitivitySlider = FindMouseSensitivitySlider(settingsRoot);
            Scrollbar scrollbar = FindComponent<Scrollbar>(settingsRoot);
            TMP_InputField input = FindComponent<TMP_InputField>(settingsRoot);
            // FindObjectsOfTypeAll also returns assets that are loaded but not in a scene, so
            // fonts can be found even when no visible text uses them.
            TMP_FontAsset[] fonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            // Each candidate font must pass IsUsableFont; a HUD or input font that fails the check
            // falls through to the next source instead of being used.
            TMP_FontAsset fallbackFont = Hud.instance?.m_buildSelection?.font is TMP_FontAsset nativeHudFont && IsUsableFont(nativeHudFont)
                ? nativeHudFont
                : input?.textComponent?.font is TMP_FontAsset nativeFont && IsUsableFont(nativeFont)
                    ? nativeFont
                    : fonts.FirstOrDefault(IsUsableFont);
            TMP_FontAsset importedNorseboldFont = fonts.FirstOrDefault(candidate =>
                IsUsableFont(candidate) && candidate.name.IndexOf("Valheim-Norsebold", StringComparison.OrdinalIgnoreCase) >= 0);
            TMP_FontAsset norseFont = importedNorseboldFont ?? fonts.FirstOrDefault(candidate =>
                IsUsableFont(candidate) && candidate.name.IndexOf("Valheim-Norse", StringComparison.OrdinalIgnoreCase) >= 0);
            TMP_FontAsset vikingFont = norseFont ?? fallbackFont;
            // Uses only a null check, not IsUsableFont, so it detects matching fonts that exist
            // but would be rejected above.
            bool invalidVikingFontFound = fonts.Any(candidate =>
                candidate != null && candidate.name.IndexOf("Valheim-Norse", StringComparison.OrdinalIgnoreCase) >= 0 && !IsUsableFont(candidate));

            // Panel priority: named native sprite in white, then the sampled panel image with Wood
            // as its colour fallback, then NativePanelFallback's wider list of sprite names.
            ImageAppearance panel = nativePanel != null
                ? new ImageAppearance(nativePanel, Color.white, Image.Type.Sliced)
                : panelSource != null
                    ? ImageAppearance.From(panelSource, Wood, Image.Type.Sliced)
                    : ImageAppearance.NativePanelFallback();
            // When no surface image is sampled either, From yields a sprite-less appearance, so
            // Apply only sets SurfaceColor on the target and keeps its existing sprite.
            ImageAppearance surface = nativeSurface != null
                ? new ImageAppearance(nativeSurface, Color.white, Image.Type.Sliced)
                : ImageAppearance.From(surfaceSource, SurfaceColor, Image.Type.Sliced);
            ButtonAppearance button = ButtonAppearance.From(tab);
            ImageAppearance paperAppearance = new ImageAppearance(paper, Color.white, Image.Type.Sliced);
            // Off and on states share the generated pill sprite and differ only in colour; the
            // knob uses Simple because the generated circle is drawn at its own size.
            ImageAppearance switchTrack = new ImageAppearance(switchTrackSprite, new Color(0.16f, 0.14f, 0.10f, 1f), Image.Type.Sliced);
            ImageAppearance switchOn = new ImageAppearance(switchTrackSprite, new Color(0.24f, 0.52f, 0.24f, 0.96f), Image.Type.Sliced);
            ImageAppearance switchKnob = new ImageAppearance(switchKnobSprite, new Color(0.94f, 0.84f, 0.62f, 1f), Image.Type.Simple);

            return new NativeUiTheme(
                fallbackFont, vikingFont, invalidVikingFontFound, panel, surface, button, paperAppearance, paper, ownedPaperTexture,
                switchTrack, switchOn, switchKnob, switchTrackSprite, ownedSwitchShapeTexture, switchKnobSprite, ownedSwitchKnobTexture,
                ImageAppearance.From(input?.targetGraphic as Image, new Color(0.08f, 0.07f, 0.055f, 1f), Image.Type.Sliced),
                ImageAppearance.From(FindNamedChildImage(sensitivitySlider != null ? sensitivitySlider.transform : null, "Track", "Background"), new Color(0.09f, 0.08f, 0.065f, 1f), Image.Type.Sliced),
                ImageAppearance.From(sensitivitySlider?.fillRect != null ? sensitivitySlider.fillRect.GetComponent<Image>() : null, Gold, Image.Type.Sliced),
                ImageAppearance.From(sensitivitySlider?.handleRect != null ? sensitivitySlider.handleRect.GetComponent<Image>() : null, Gold, Image.Type.Simple),
                ImageAppearance.From(FindNamedChildImage(scrollbar != null ? scrollbar.transform : null, "Background", "Track") ?? scrollbar?.GetComponent<Image>(), new Color(0.09f, 0.08f, 0.065f, 1f), Image.Type.Sliced),
                ImageAppearance.From(scrollbar?.handleRect != null ? scrollbar.handleRect.GetComponent<Image>() : scrollbar?.targetGraphic as Image, Gold, Image.Type.Sliced));
        }

        public void Panel(Image image) => _panel.Apply(image);
        public void Surface(Image image) => _surface.Apply(image);
        public void Paper(Image image) => _paper.Apply(image);
        /// <summary>
        /// The scope variants apply the normal appearance first and then overwrite only the colour,
        /// so server scope keeps the panel sprite but shows it tinted grey. The image must not be
        /// null here, because the tint line dereferences it directly.
        /// </summary>
        public void ScopePanel(Image image, bool serverScope) { _panel.Apply(image); if (serverScope) image.color = ServerScopeTint; }
        public void ScopeSurface(Image image, bool serverScope) { _surface.Apply(image); if (serverScope) image.color = ServerScopeTint; }

        private static void Place(RectTransform rect, float x, float y, float width, float height)
        {
            rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Styles a scope tab with the button background and a fixed warm tint set. The gold
        /// outline is added only on the first selected call; after that an existing outline is just
        /// switched on or off.
        /// </summary>
        public void StyleScopeTab(Button button, bool serverTab, bool selected)
        {
            if (button == null) return;
            // Falls back to the button's own Image and wires it as the target graphic when none is
            // set, so the colour transition below has something to tint.
            Image graphic = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (button.targetGraphic == null && graphic != null) button.targetGraphic = graphic;
            if (graphic != null)
            {
                // Clearing overrideSprite matters because an override sprite left by a previous
                // sprite swap would hide the sprite applied next.
                graphic.overrideSprite = null;
                _button.Background.Apply(graphic);
                Outline outline = graphic.GetComponent<Outline>();
                if (selected || outline != null)
                {
                    if (outline == null) outline = graphic.gameObject.AddComponent<Outline>();
                    outline.enabled = selected;
                    outline.effectColor = Gold;
                    outline.effectDistance = new Vector2(1.5f, 1.5f);
                }
            }
            ColorBlock colors = ColorBlock.defaultColorBlock;
            colors.normalColor = selected ? new Color(1f, 0.78f, 0.52f, 1f) : Color.white;
            // Unity multiplies the graphic colour by these tints, so components above 1 such as
            // 1.12 brighten the base button on hover instead of darkening it.
            colors.highlightedColor = selected ? new Color(1f, 0.87f, 0.68f, 1f) : new Color(1.12f, 1.06f, 0.94f, 1f);
            colors.pressedColor = new Color(0.78f, 0.61f, 0.43f, 1f);
            colors.selectedColor = selected ? new Color(1f, 0.87f, 0.68f, 1f) : new Color(1.08f, 1.02f, 0.91f, 1f);
            colors.disabledColor = new Color(0.55f, 0.55f, 0.55f, 0.72f);
            colors.fadeDuration = 0.12f;
            button.transition = Selectable.Transition.ColorTint;
            button.colors = colors;
            // Resetting the sprite state and using ColorTint stops any copied sprite-swap states
            // from fighting the tint block.
            button.spriteState = default;
            button.navigation = new Navigation { mode = Navigation.Mode.Automatic };
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                if (Font != null) label.font = Font;
                // Only the selected label colour is forced; an unselected label keeps whatever
                // colour it already had.
                if (selected) label.color = Gold;
            }
        }

        /// <summary>
        /// Walks from the transform up to the root. Any Button or input field on the way means the
        /// element is not paper, even if an ancestor higher up is named as paper. Example: a label
        /// under "Paper/Row" is paper, but a label under "Paper/Button" is not.
        /// </summary>
        public bool IsPaper(Transform transform)
        {
            bool paper = false;
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (current.GetComponent<Button>() != null || current.GetComponent<TMP_InputField>() != null)
                    return false;
                if (current.name.IndexOf("paper", StringComparison.OrdinalIgnoreCase) >= 0)
                    paper = true;
            }
            return paper;
        }

        /// <summary>
        /// Applies the sampled or fallback button look. Selection swaps to the gold-normal colour
        /// block and also tints the graphic gold.
        /// </summary>
        public void StyleButton(Button button, bool selected = false)
        {
            if (button == null) return;
            Image graphic = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (button.targetGraphic == null && graphic != null) button.targetGraphic = graphic;
            if (graphic != null)
            {
                _button.Background.Apply(graphic);
                if (selected) graphic.color = Gold;
                // With no sprite the background is a flat colour, so a gold outline is added to
                // give the button a visible edge; sprite-backed buttons get no outline here.
                if (!_button.Background.HasSprite)
                {
                    Outline outline = graphic.GetComponent<Outline>();
                    if (outline == null) outline = graphic.gameObject.AddComponent<Outline>();
                    outline.effectColor = Gold;
                    outline.effectDistance = new Vector2(1.5f, 1.5f);
                }
            }
            // Transition, colours and sprite state come from ButtonAppearance.From, which never
            // keeps an Animation transition.
            button.transition = _button.Transition;
            button.colors = selected ? _button.SelectedColors : _button.Colors;
            button.spriteState = _button.SpriteState;
        }

        /// <summary>
        /// A selected tab looks like parchment with a 2-unit gold outline and dark ink text; an
        /// unselected tab uses the button background, turns off any outline and shows gold text.
        /// </summary>
        public void StyleTab(Button button, bool selected)
        {
            if (button == null) return;
            Image graphic = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (button.targetGraphic == null && graphic != null) button.targetGraphic = graphic;
            if (graphic != null)
            {
                graphic.overrideSprite = null;
                if (selected) Paper(graphic);
                else _button.Background.Apply(graphic);
                Outline outline = graphic.GetComponent<Outline>();
                if (selected)
                {
                    if (outline == null) outline = graphic.gameObject.AddComponent<Outline>();
                    outline.enabled = true;
                    outline.effectColor = Gold;
                    outline.effectDistance = new Vector2(2f, 2f);
                }
                else if (outline != null) outline.enabled = false;
            }
            button.transition = Selectable.Transition.ColorTint;
            // TabColors supplies separate tint sets for the two states, so hover and press
            // feedback stay readable on both the paper and the wood backgrounds.
            button.colors = TabColors(selected);
            button.spriteState = default;
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                if (Font != null) label.font = Font;
                label.color = selected ? PaperInk : Gold;
            }
        }

        /// <summary>
        /// Module tabs mark selection with a thin light strip along the bottom edge instead of an
        /// outline. Any marker from an earlier call is removed first so repeated styling does not
        /// stack strips.
        /// </summary>
        public void StyleModuleTab(Button button, bool selected)
        {
            if (button == null) return;
            Image graphic = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (button.targetGraphic == null && graphic != null) button.targetGraphic = graphic;
            if (graphic != null)
            {
                graphic.overrideSprite = null;
                if (selected) Paper(graphic);
                else _button.Background.Apply(graphic);

                Outline outline = graphic.GetComponent<Outline>();
                if (outline != null) outline.enabled = false;
                Transform oldMarker = button.transform.Find("Selected paper edge");
                // Destroy removes the old marker object only at the end of the frame, so it may
                // briefly sit beside the new one.
                if (oldMarker != null) UnityEngine.Object.Destroy(oldMarker.gameObject);
                if (selected)
                {
                    GameObject marker = new GameObject(
                        "Selected paper edge",
                        typeof(RectTransform),
                        typeof(Image));
                    marker.transform.SetParent(button.transform, false);
                    RectTransform markerRect = (RectTransform)marker.transform;
                    // Anchors stretch across the full width at the bottom edge, and the zero width
                    // delta plus height 3 make a 3-unit strip spanning the tab.
                    markerRect.anchorMin = new Vector2(0f, 0f);
                    markerRect.anchorMax = new Vector2(1f, 0f);
                    markerRect.pivot = new Vector2(0f, 0f);
                    markerRect.anchoredPosition = Vector2.zero;
                    markerRect.sizeDelta = new Vector2(0f, 3f);
                    Image markerImage = marker.GetComponent<Image>();
                    markerImage.color = new Color(0.9f, 0.79f, 0.56f, 1f);
                    // Not a raycast target, so clicks on the strip still reach the button
                    // underneath.
                    markerImage.raycastTarget = false;
                }
            }
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = _button.Colors;
            colors.highlightedColor = new Color(1.08f, 1.08f, 1.08f, 1f);
            // Press and selected states reuse the normal colour, so only hover changes the tint.
            colors.pressedColor = colors.normalColor;
            colors.selectedColor = colors.normalColor;
            button.colors = colors;
            button.spriteState = default;
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                if (Font != null) label.font = Font;
                label.color = selected ? PaperInk : TextColor;
            }
        }

        /// <summary>
        /// Styles the input background and both the text and placeholder labels; a placeholder that
        /// is not TMP text is skipped because the cast yields null.
        /// </summary>
        public void StyleInput(TMP_InputField input)
        {
            if (input == null) return;
            _input.Apply(input.targetGraphic as Image);
            StyleLabel(input.textComponent);
            StyleLabel(input.placeholder as TMP_Text);
        }

        public void StyleSlider(Slider slider)
        {
            if (slider == null) return;
            // Prefers a child named Track, then Background, and otherwise the slider's own Image.
            // Fill and handle are styled only when their rects exist.
            _sliderTrack.Apply(FindNamedChildImage(slider.transform, "Track", "Background") ?? slider.GetComponent<Image>());
            if (slider.fillRect != null) _sliderFill.Apply(slider.fillRect.GetComponent<Image>());
            if (slider.handleRect != null) _sliderHandle.Apply(slider.handleRect.GetComponent<Image>());
        }

        /// <summary>
        /// Expects either a switch layout with a Track child that holds On and Handle or Knob
        /// children, or a standard toggle. In the standard case the knob is null, so its Apply does
        /// nothing.
        /// </summary>
        public void StyleToggle(Toggle toggle)
        {
            if (toggle == null) return;
            Transform nativeSwitch = toggle.transform.Find("Track");
            Image track = nativeSwitch != null ? nativeSwitch.GetComponent<Image>() : toggle.targetGraphic as Image;
            Image on = nativeSwitch != null ? FindNamedChildImage(nativeSwitch, "On") : toggle.graphic as Image;
            Image knob = nativeSwitch != null ? FindNamedChildImage(nativeSwitch, "Handle", "Knob") : null;
            _switchTrack.Apply(track); _switchOn.Apply(on); _switchKnob.Apply(knob);
        }

        public void StyleScrollbar(Scrollbar scrollbar)
        {
            if (scrollbar == null) return;
            // The scrollbar's own Image is treated as the track, and the handle image is styled
            // only when a handle rect is set.
            _scrollbarTrack.Apply(scrollbar.GetComponent<Image>());
            if (scrollbar.handleRect != null) _scrollbarHandle.Apply(scrollbar.handleRect.GetComponent<Image>());
        }

        /// <summary>
        /// Picks one of four colours: paper heading or ink when IsPaper holds, otherwise gold for
        /// headings and TextColor for body text.
        /// </summary>
        public void StyleLabel(TMP_Text label, bool heading = false)
        {
            if (label == null) return;
            if (Font != null) label.font = Font;
            label.color = IsPaper(label.transform)
                ? heading ? PaperHeading : PaperInk
                : heading ? Gold : TextColor;
        }

        /// <summary>
        /// Runs once. The lazily built icons are also nulled so their getters cannot hand out
        /// destroyed objects; the Discover-created sprites and textures are destroyed but stay in
        /// their readonly fields.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_refreshIcon != null) UnityEngine.Object.Destroy(_refreshIcon);
            if (_ownedRefreshTexture != null) UnityEngine.Object.Destroy(_ownedRefreshTexture);
            _refreshIcon = null; _ownedRefreshTexture = null;
            if (_kofiIcon != null) UnityEngine.Object.Destroy(_kofiIcon);
            if (_ownedKofiTexture != null) UnityEngine.Object.Destroy(_ownedKofiTexture);
            _kofiIcon = null; _ownedKofiTexture = null;
            if (_paperSprite != null) UnityEngine.Object.Destroy(_paperSprite);
            if (_ownedPaperTexture != null) UnityEngine.Object.Destroy(_ownedPaperTexture);
            UnityEngine.Object.Destroy(_switchShapeSprite);
            UnityEngine.Object.Destroy(_ownedSwitchShapeTexture);
            UnityEngine.Object.Destroy(_switchKnobSprite);
            UnityEngine.Object.Destroy(_ownedSwitchKnobTexture);
        }

        /// <summary>
        /// FindObjectsOfTypeAll also returns prefab and asset instances. Ordering by scene validity
        /// puts a live scene instance first, and an asset copy is used only when no scene instance
        /// has a panel.
        /// </summary>
        private static GameObject FindSettingsPanel()
        {
            Settings settings = Resources.FindObjectsOfTypeAll<Settings>()
                .Where(candidate => candidate != null && candidate.m_settingsPanel != null)
                .OrderBy(candidate => candidate.gameObject.scene.IsValid() ? 0 : 1)
                .FirstOrDefault();
            return settings != null ? settings.m_settingsPanel : null;
        }

        /// <summary>
        /// Includes inactive children and, like FindSettingsPanel, prefers components that belong
        /// to a loaded scene; returns null for a null root.
        /// </summary>
        private static T FindComponent<T>(Transform root) where T : Component =>
            root == null ? null : root.GetComponentsInChildren<T>(true)
                .Where(component => component != null)
                .OrderBy(component => component.gameObject.scene.IsValid() ? 0 : 1)
                .FirstOrDefault();

        /// <summary>
        /// Returns the first slider that has a mouse-sensitivity name on itself or any ancestor up
        /// to root, or a text in its parent's subtree naming it. Example: a slider whose sibling
        /// label reads "Mouse Sensitivity" matches even when the slider is named "Slider".
        /// </summary>
        private static Slider FindMouseSensitivitySlider(Transform root)
        {
            if (root == null) return null;
            foreach (Slider slider in root.GetComponentsInChildren<Slider>(true))
            {
                // The walk stops at root, so names on objects above the settings panel cannot make
                // an unrelated slider match.
                for (Transform ancestor = slider.transform; ancestor != null && ancestor != root.parent; ancestor = ancestor.parent)
                {
                    if (IsMouseSensitivity(ancestor.name)) return slider;
                    if (ancestor == root) break;
                }
                if (slider.transform.parent != null && slider.transform.parent.GetComponentsInChildren<TMP_Text>(true).Any(label => label != null && IsMouseSensitivity(label.text)))
                    return slider;
            }
            return null;
        }

        /// <summary>
        /// Needs both words anywhere in the text, case-insensitive, in either order.
        /// </summary>
        private static bool IsMouseSensitivity(string text) =>
            text.IndexOf("mouse", StringComparison.OrdinalIgnoreCase) >= 0 &&
            text.IndexOf("sensitivity", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Tries the names in order as direct children only, because Transform.Find with a plain
        /// name does not search deeper. Returns the first one that has an Image.
        /// </summary>
        private static Image FindNamedChildImage(Transform root, params string[] names)
        {
            if (root == null) return null;
            foreach (string name in names)
            {
                Transform child = root.Find(name);
                Image image = child != null ? child.GetComponent<Image>() : null;
                if (image != null) return image;
            }
            return null;
        }

        private static Button FirstValid(params Button[] buttons) => buttons.FirstOrDefault(button => button != null);

        /// <summary>
        /// Keeps images of at least 30000 square units, for example 200 by 150, with a sprite and a
        /// positive panel score. Ties on score go to the larger area, then to the ordinal name, so
        /// the choice does not depend on hierarchy order.
        /// </summary>
        private static Image SelectPanelImage(Transform root) =>
            root == null ? null : root.GetComponentsInChildren<Image>(true)
                .Where(image => image != null && image.sprite != null && Area(image) >= 30000f && PanelScore(image) > 0)
                .OrderByDescending(PanelScore).ThenByDescending(Area).ThenBy(image => image.name, StringComparer.Ordinal)
                .FirstOrDefault();

        /// <summary>
        /// Takes mid-sized images between 2500 and 30000 square units whose names score for
        /// background, bkg or frame. A 50 by 50 image is just inside the range.
        /// </summary>
        private static Image SelectSurfaceImage(Transform root) =>
            root == null ? null : root.GetComponentsInChildren<Image>(true)
                .Where(image => image != null && image.sprite != null && Area(image) >= 2500f && Area(image) < 30000f && NameScore(image, "background", "bkg", "frame") > 0)
                .OrderByDescending(image => NameScore(image, "background", "bkg", "frame")).ThenByDescending(Area).ThenBy(image => image.name, StringComparer.Ordinal)
                .FirstOrDefault();

        /// <summary>
        /// Scores by sprite name. Mask sprites are rejected, known wood-panel prefixes rank 20 down
        /// to 10, and anything else falls back to NameScore on the object name, which ranges from 5
        /// down to 1.
        /// </summary>
        private static int PanelScore(Image image)
        {
            string spriteName = image.sprite.name;
            if (spriteName.IndexOf("mask", StringComparison.OrdinalIgnoreCase) >= 0) return -100;
            if (spriteName.StartsWith("woodpanel_settings", StringComparison.OrdinalIgnoreCase)) return 20;
            if (spriteName.StartsWith("woodpanel_512x512", StringComparison.OrdinalIgnoreCase)) return 19;
            if (spriteName.StartsWith("woodpanel_crafting", StringComparison.OrdinalIgnoreCase)) return 18;
            if (spriteName.StartsWith("woodpanel", StringComparison.OrdinalIgnoreCase)) return 10;
            return NameScore(image, "background", "bkg", "window", "inventory", "panel");
        }

        /// <summary>
        /// Rejects icon, overlay and cursor names with -100; otherwise earlier keywords score
        /// higher. Example: with background, bkg and frame, a name "InventoryBkg" scores 2 and
        /// "Frame" scores 1; a name with none scores 0 and is filtered out.
        /// </summary>
        private static int NameScore(Component component, params string[] preferred)
        {
            string name = component.name;
            if (name.IndexOf("icon", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("overlay", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("cursor", StringComparison.OrdinalIgnoreCase) >= 0)
                return -100;
            for (int i = 0; i < preferred.Length; i++)
                if (name.IndexOf(preferred[i], StringComparison.OrdinalIgnoreCase) >= 0)
                    return preferred.Length - i;
            return 0;
        }

        /// <summary>
        /// Uses the laid-out rect size. The absolute value keeps the area positive when a rect has
        /// negative width or height.
        /// </summary>
        private static float Area(Image image)
        {
            Rect rect = image.rectTransform.rect;
            return Mathf.Abs(rect.width * rect.height);
        }

        /// <summary>
        /// Exact name match, ignoring case, across all loaded sprites; the ordinal sort makes the
        /// pick among case variants stable.
        /// </summary>
        private static Sprite FindNamedSprite(string name) =>
            Resources.FindObjectsOfTypeAll<Sprite>().Where(sprite => sprite != null && string.Equals(sprite.name, name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(sprite => sprite.name, StringComparer.Ordinal).FirstOrDefault();

        /// <summary>
        /// Generates a 128x128 parchment sprite with faint per-pixel noise and edges that darken
        /// within 20 pixels of the border. The seed is fixed, so every call produces identical
        /// pixels.
        /// </summary>
        private static Sprite CreateProceduralPaper(out Texture2D ownedTexture)
        {
            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = "TeleportEverything procedural parchment",
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Repeat,
                hideFlags = HideFlags.HideAndDontSave
            };
            ownedTexture = texture;
            Color32[] pixels = new Color32[size * size];
            uint seed = 0x91E10DA5u;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Linear congruential step; the top byte of the state becomes noise in about
                    // plus or minus 0.009.
                    seed = seed * 1664525u + 1013904223u;
                    float noise = (((seed >> 24) & 255) / 255f - 0.5f) * 0.018f;
                    // Edge is 1 on the outermost pixels and falls to 0 at 20 pixels in. Example:
                    // at x 0 the red channel is 0.91 - 0.045 = 0.865, which ToByte turns into 221
                    // before noise.
                    float edge = 1f - Mathf.Clamp01(Mathf.Min(Mathf.Min(x, size - 1 - x), Mathf.Min(y, size - 1 - y)) / 20f);
                    // Blue changes by only 0.8 of the shade, so darker areas also shift slightly
                    // warmer.
                    float shade = noise - edge * 0.045f;
                    pixels[y * size + x] = new Color32(
                        ToByte(0.91f + shade), ToByte(0.84f + shade), ToByte(0.68f + shade * 0.8f), 255);
                }
            }
            texture.SetPixels32(pixels);
            texture.Apply(false, false);
            // A 12-pixel border on each side lets sliced Images stretch the centre while keeping
            // the darkened edges at their drawn width.
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 128f, 0, SpriteMeshType.FullRect, new Vector4(12f, 12f, 12f, 12f));
            sprite.name = "TeleportEverything procedural parchment";
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }

        /// <summary>
        /// Draws a white rounded rectangle with a one-pixel anti-aliased edge from a signed
        /// distance, and sets the corner radius as the slice border so the rounded caps are not
        /// stretched. Equal width and height with radius half the size gives a circle.
        /// </summary>
        private static Sprite CreateRoundedShape(int width, int height, int radius, out Texture2D texture)
        {
            texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                name = "TeleportEverything rounded UI shape", filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave
            };
            Color32[] pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // dx and dy measure how far the pixel centre lies beyond the straight inner
                    // rectangle; the positive parts give the distance to a corner arc.
                    float dx = Mathf.Abs(x + 0.5f - width * 0.5f) - (width * 0.5f - radius);
                    float dy = Mathf.Abs(y + 0.5f - height * 0.5f) - (height * 0.5f - radius);
                    float exteriorX = Mathf.Max(dx, 0f), exteriorY = Mathf.Max(dy, 0f);
                    float signedDistance = Mathf.Sqrt(exteriorX * exteriorX + exteriorY * exteriorY) + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
                    // Pixels whose centre is at least half a pixel inside are opaque and those at
                    // least half a pixel outside are clear. Example: for 64x32 radius 16, pixel
                    // (0,16) has distance -0.492 and alpha 253.
                    byte alpha = (byte)Mathf.Clamp(Mathf.RoundToInt((0.5f - signedDistance) * 255f), 0, 255);
                    pixels[y * width + x] = new Color32(255, 255, 255, alpha);
                }
            }
            texture.SetPixels32(pixels);
            texture.Apply(false, false);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(radius, radius, radius, radius));
            sprite.name = "TeleportEverything rounded UI shape"; sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }

        /// <summary>
        /// Rounds a 0..1 channel to a byte, clamping values outside the range instead of wrapping.
        /// </summary>
        private static byte ToByte(float value) => (byte)Mathf.Clamp(Mathf.RoundToInt(value * 255f), 0, 255);

        /// <summary>
        /// Tints used by StyleTab: a selected paper tab stays near white and turns gold when
        /// selected, while an unselected tab is tinted brown and lightens on hover.
        /// </summary>
        private static ColorBlock TabColors(bool selected)
        {
            ColorBlock colors = ColorBlock.defaultColorBlock;
            colors.normalColor = selected ? Color.white : new Color(0.57f, 0.43f, 0.25f, 1f);
            colors.highlightedColor = selected ? new Color(1f, 0.96f, 0.82f, 1f) : new Color(0.83f, 0.67f, 0.38f, 1f);
            colors.pressedColor = selected ? new Color(0.87f, 0.69f, 0.37f, 1f) : new Color(0.40f, 0.30f, 0.18f, 1f);
            colors.selectedColor = selected ? Gold : new Color(0.76f, 0.60f, 0.34f, 1f);
            colors.disabledColor = new Color(0.31f, 0.27f, 0.21f, 0.58f);
            colors.fadeDuration = 0.12f;
            return colors;
        }

        /// <summary>
        /// Captured look for an Image: sprite, colour and draw type. It is a struct, so copies made
        /// by From and WithSpriteFallback never change the original.
        /// </summary>
        private readonly struct ImageAppearance
        {
            private Sprite Sprite { get; }
            private Color Color { get; }
            private Image.Type Type { get; }
            public bool HasSprite => Sprite != null;
            /// <summary>
            /// A sprite with all four border values at zero has no slicing information.
            /// </summary>
            private static bool HasAuthoredBorder(Sprite sprite)
            {
                Vector4 border = sprite.border;
                return Mathf.Abs(border.x) > 0f || Mathf.Abs(border.y) > 0f || Mathf.Abs(border.z) > 0f || Mathf.Abs(border.w) > 0f;
            }
            public ImageAppearance(Sprite sprite, Color color, Image.Type type)
            {
                Sprite = sprite; Color = color;
                // Sliced is kept only when the sprite has an authored border; without one, or with
                // no sprite, it becomes Simple so the image is not drawn as a degenerate
                // nine-slice.
                Type = type == Image.Type.Sliced
                    ? sprite != null && HasAuthoredBorder(sprite) ? Image.Type.Sliced : Image.Type.Simple
                    : type;
            }
            /// <summary>
            /// Used when neither a named panel sprite nor a sampled panel image is found. Tries
            /// further wood-panel names and falls back to a plain Wood colour with no sprite.
            /// </summary>
            public static ImageAppearance NativePanelFallback()
            {
                Sprite sprite = FindNamedSprite("woodpanel_crafting_240") ?? FindNamedSprite("woodpanel_crafting") ?? FindNamedSprite("woodpanel_settings") ?? FindNamedSprite("woodpanel_512x512");
                return new ImageAppearance(sprite, sprite != null ? Color.white : Wood, Image.Type.Sliced);
            }
            /// <summary>
            /// Copies a real image exactly, including its own type and colour; for a null image
            /// only the fallback colour is used, since no sprite is kept.
            /// </summary>
            public static ImageAppearance From(Image image, Color fallbackColor, Image.Type fallbackType) =>
                image != null ? new ImageAppearance(image.sprite, image.color, image.type) : new ImageAppearance(null, fallbackColor, fallbackType);
            /// <summary>
            /// Fills in a sprite only when none was captured, keeping the captured colour. The new
            /// sprite is requested as Sliced and drops to Simple without a border.
            /// </summary>
            public ImageAppearance WithSpriteFallback(Sprite sprite) => Sprite == null && sprite != null
                ? new ImageAppearance(sprite, Color, Image.Type.Sliced)
                : this;
            /// <summary>
            /// The colour is always written, but the sprite and type only when one was captured, so
            /// a colour-only appearance tints whatever sprite the target already has.
            /// </summary>
            public void Apply(Image target)
            {
                if (target == null) return;
                if (Sprite != null) { target.sprite = Sprite; target.type = Type; }
                target.color = Color;
            }
        }

        /// <summary>
        /// Captured button look: background, normal and selected colour blocks, sprite swap states
        /// and the transition mode.
        /// </summary>
        private readonly struct ButtonAppearance
        {
            private ButtonAppearance(ImageAppearance image, ColorBlock colors, ColorBlock selectedColors, SpriteState spriteState, Selectable.Transition transition)
            {
                Background = image; Colors = colors; SelectedColors = selectedColors; SpriteState = spriteState; Transition = transition;
            }
            public ImageAppearance Background { get; }
            public ColorBlock Colors { get; }
            public ColorBlock SelectedColors { get; }
            public SpriteState SpriteState { get; }
            public Selectable.Transition Transition { get; }
            /// <summary>
            /// Without a source button, builds colours around the named small-button sprites, using
            /// SpriteSwap when the normal sprite exists and ColorTint otherwise. With a source
            /// button, copies its look and fills only the sprite states it leaves empty.
            /// </summary>
            public static ButtonAppearance From(Button button)
            {
                Sprite normal = FindNamedSprite("button_small");
                Sprite highlighted = FindNamedSprite("button_small_highlight") ?? FindNamedSprite("button_highlight");
                Sprite pressed = FindNamedSprite("button_small_pressed");
                Sprite disabled = FindNamedSprite("button_disabled");
                if (button == null)
                {
                    ColorBlock colors = CreateFallbackColors(normal != null);
                    // Selected variants differ only by gold normal and highlight colours.
                    ColorBlock selectedColors = colors; selectedColors.normalColor = Gold; selectedColors.highlightedColor = Gold;
                    SpriteState fallbackSprites = CreateFallbackSpriteState(highlighted, pressed, disabled);
                    return new ButtonAppearance(new ImageAppearance(normal, normal != null ? Color.white : ButtonColor, Image.Type.Sliced), colors, selectedColors, fallbackSprites, normal != null ? Selectable.Transition.SpriteSwap : Selectable.Transition.ColorTint);
                }
                ColorBlock c = button.colors;
                ColorBlock selected = c;
                selected.normalColor = Gold; selected.highlightedColor = Gold;
                SpriteState sprites = button.spriteState;
                if (sprites.highlightedSprite == null) sprites.highlightedSprite = highlighted;
                if (sprites.pressedSprite == null) sprites.pressedSprite = pressed;
                if (sprites.disabledSprite == null) sprites.disabledSprite = disabled;
                // An Animation transition is turned into ColorTint, because animation transitions
                // drive animator triggers and would ignore the copied colour block.
                return new ButtonAppearance(ImageAppearance.From(button.targetGraphic as Image, ButtonColor, Image.Type.Sliced).WithSpriteFallback(normal), c, selected, sprites, button.transition == Selectable.Transition.Animation ? Selectable.Transition.ColorTint : button.transition);
            }
            private static ColorBlock CreateFallbackColors(bool hasNativeSprite)
            {
                ColorBlock colors = ColorBlock.defaultColorBlock;
                // With a native sprite the normal colour is white so the sprite shows as drawn;
                // without one the flat ButtonColor forms the whole background.
                colors.normalColor = hasNativeSprite ? Color.white : ButtonColor;
                colors.highlightedColor = Gold;
                colors.pressedColor = new Color(0.72f, 0.51f, 0.18f, 1f);
                colors.disabledColor = new Color(0.25f, 0.22f, 0.17f, 0.55f);
                return colors;
            }
            /// <summary>
            /// The highlighted sprite doubles as the selected sprite, so keyboard or controller
            /// focus looks like hover.
            /// </summary>
            private static SpriteState CreateFallbackSpriteState(Sprite highlighted, Sprite pressed, Sprite disabled) => new SpriteState
            {
                highlightedSprite = highlighted,
                pressedSprite = pressed,
                selectedSprite = highlighted,
                disabledSprite = disabled
            };
        }
    }
}
