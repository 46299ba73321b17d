/*
 * Builds a styling kit for a configuration screen by reading the look of the game's own interface
 * at run time, then applying that look to new controls. Discover searches the inventory, settings,
 * HUD and tooltip objects for panel, surface, button, tab, slider, scrollbar, input and toggle
 * art. Where nothing is found it falls back to fixed colors or to sprites it draws itself. It
 * measures how light the card art is and hands everything, plus a diagnostic summary, to the
 * private constructor. The public Style*, Panel, Surface, Paper and tooltip methods then copy the
 * captured sprites, colors, materials, fonts and transition states onto targets, using IsPaper and
 * IsLightPaper to choose dark or light text. Textures and sprites the instance generates belong to
 * it and are destroyed by Dispose, after which RefreshIcon throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
namespace TeleportEverything.ConfigurationUi
{
    /// <summary>
    /// Instances come only from Discover, since the constructor is private. Captured looks are kept
    /// as small readonly value structs. Dispose must run to destroy the textures and sprites this
    /// instance generated.
    /// </summary>
    internal sealed class NativeUiTheme : IDisposable
    {
        /// <summary>
        /// Fixed fallback colors used when no native art is found. Wood tints panels, SurfaceColor
        /// tints surfaces and cards, and ButtonColor tints sprite-less buttons. Gold marks
        /// selection, outlines, checkmarks and headings on dark backgrounds.
        /// </summary>
        private static readonly Color Wood = new Color(0.20f, 0.16f, 0.11f, 0.98f);
        private static readonly Color SurfaceColor = new Color(0.13f, 0.11f, 0.08f, 0.98f);
        private static readonly Color ButtonColor = new Color(0.32f, 0.26f, 0.17f, 1f);
        private static readonly Color Gold = new Color(0.88f, 0.68f, 0.30f, 1f);
        private static readonly Color OffWhite = new Color(0.94f, 0.93f, 0.89f, 1f);
        /// <summary>
        /// StyleLabel chooses among these: TextColor for body text on dark surfaces, PaperInk and
        /// PaperHeading for body and heading text on light paper.
        /// </summary>
        private static readonly Color TextColor = new Color(0.91f, 0.84f, 0.64f, 1f);
        private static readonly Color PaperInk = new Color(0.20f, 0.15f, 0.09f, 1f);
        private static readonly Color PaperHeading = new Color(0.31f, 0.20f, 0.09f, 1f);
        /// <summary>
        /// Label color for unselected tabs and for unselected selectable buttons in every
        /// tab-styling method.
        /// </summary>
        private static readonly Color InactiveText = new Color(0.72f, 0.72f, 0.72f, 1f);
        public static readonly Color PageDividerColor = new Color(0.62f, 0.44f, 0.19f, 1f);
        /// <summary>
        /// A measured luminance above this value, on a 0 to 1 scale, counts as light and switches
        /// labels and status colors to dark ink. For example, card art measured at 0.70 is light,
        /// while art at exactly 0.55 is still dark.
        /// </summary>
        private const float LightSurfaceThreshold = 0.55f;
        /// <summary>
        /// Child object names that BackgroundImage accepts as a background, in priority order.
        /// IsNamed compares them case-sensitively, so both spellings of the short form are listed.
        /// A copy suffix such as "Bkg (1)" also matches.
        /// </summary>
        private static readonly string[] BackgroundNames =
        {
            "Bkg", "bkg", "Background", "border",
        };
        private readonly ImageAppearance _panel;
        private readonly ImageAppearance _surface;
        private readonly ButtonAppearance _button;
        private readonly ImageAppearance _paper;
        private readonly Sprite _paperSprite;
        /// <summary>
        /// Fields named _owned* hold textures this class created; Dispose destroys them together
        /// with the sprites built on them. The paper texture and sprite stay null unless Discover
        /// drew procedural paper.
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
        private readonly SelectableAppearance _inputSelectable;
        private readonly SelectableAppearance _sliderSelectable;
        private readonly SelectableAppearance _scrollbarSelectable;
        private readonly SelectableAppearance _toggleSelectable;
        private readonly ImageAppearance _toggleBackground;
        private readonly ImageAppearance _toggleCheckmark;
        /// <summary>
        /// These fields are not readonly because Discover fills them in an object initializer. An
        /// initializer runs after the constructor and cannot assign readonly fields.
        /// </summary>
        private TabLook _tab;
        private ImageAppearance _tabLine;
        private TitleLook _title;
        private GameObject _tooltipPrefab;
        private ImageAppearance _tooltipBg;
        private bool _hasTooltipBg;
        private ImageAppearance _card;
        private TextLook _tipTopic;
        private TextLook _tipText;
        private TextLook _buttonLabel;
        private bool _disposed;
        /// <summary>
        /// Makes the icon load a one-time attempt. After any outcome, failure included, KofiIcon
        /// returns the cached field without trying again.
        /// </summary>
        private bool _kofiLoaded;
        private Texture2D _ownedKofiTexture;
        private Sprite _kofiIcon;
        private Texture2D _ownedRefreshTexture;
        private Sprite _refreshIcon;
        /// <summary>
        /// Lazily draws a circular-arrow icon into a 128×128 texture and caches the sprite for
        /// later calls. The texture is white, with alpha holding the shape's coverage. Reading the
        /// property after Dispose throws.
        /// </summary>
        public Sprite RefreshIcon
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException("NativeUiTheme");
                if (_refreshIcon != null) return _refreshIcon;
            // Each pixel is sampled on a 4×4 sub-grid, so alpha takes one of 17 levels from 0/16
            // to 16/16. This anti-aliases the edges of the ring and the arrow.
            const int size = 128, samples = 4;
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int inside = 0;
                    for (int sy = 0; sy < samples; sy++)
                    {
                        for (int sx = 0; sx < samples; sx++)
                        {
                            float fx = x + (sx + 0.5f) / samples;
                            float fy = y + (sy + 0.5f) / samples;
                            // Coordinates are measured from the texture center at (64,64). Texture
                            // rows grow upward, so the angle runs counterclockwise from the +x
                            // axis and is folded into 0..360 on the next line.
                            float u = fx - 64f, v = fy - 64f;
                            float angle = Mathf.Atan2(v, u) * Mathf.Rad2Deg;
                            if (angle < 0f) angle += 360f;
                            float radius = Mathf.Sqrt(u * u + v * v);
                            // The ring is 8 pixels thick, between radii 34 and 42. It skips angles
                            // below 45° and above 330°, which leaves a 75° gap on the right. For
                            // example, a sample at (102.5,64.5) has an angle under 1° and falls in
                            // the gap. A sample at (64.5,102.5) has an angle near 89° and radius
                            // 38.5, so it counts.
                            bool ring = radius >= 34f && radius <= 42f && angle >= 45f && angle <= 330f;
                            // The arrowhead triangle straddles the ring near its 45° end. Its
                            // corners lie at radii of about 27, 43 and 52, so the tip pokes out on
                            // both sides of the band.
                            bool arrow = InTriangle(new Vector2(fx, fy), new Vector2(105f, 78f), new Vector2(81f, 85f), new Vector2(98f, 103f));
                            if (ring || arrow) inside++;
                        }
                    }
                    // Color stays white so that an Image tint alone sets the icon's color. Alpha
                    // is the covered fraction of samples; for example, 12 of 16 samples gives
                    // 0.75.
                    pixels[y * size + x] = new Color(1f, 1f, 1f, inside / (float)(samples * samples));
                }
            }
            _ownedRefreshTexture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = "TeleportEverything Refresh",
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            _ownedRefreshTexture.SetPixels(pixels);
            // Passing true as the second argument uploads the pixels and drops the CPU-side copy,
            // so the texture cannot be read or edited afterwards.
            _ownedRefreshTexture.Apply(false, true);
            // The sprite covers the whole texture, with a centered pivot and no border.
            _refreshIcon = Sprite.Create(_ownedRefreshTexture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
                return _refreshIcon;
            }
        }
        /// <summary>
        /// Tests whether point lies in triangle abc by checking that it sits on the same side of
        /// all three edges. The three 2D cross products must be all non-negative or all
        /// non-positive, so either winding works, and points on an edge count as inside. For
        /// a=(0,0), b=(1,0), c=(0,1) and point (0.2,0.2), the products are 0.2, 0.6 and 0.2, so the
        /// point is inside.
        /// </summary>
        private static bool InTriangle(Vector2 point, Vector2 a, Vector2 b, Vector2 c)
        {
            Func<Vector2, Vector2, float> cross = (first, second) => first.x * second.y - first.y * second.x;
            float d = cross(b - a, point - a);
            float e = cross(c - b, point - b);
            float f = cross(a - c, point - c);
            return d >= 0f && e >= 0f && f >= 0f || d <= 0f && e <= 0f && f <= 0f;
        }
        /// <summary>
        /// Loads the embedded PNG once and caches the sprite. It returns null when the theme is
        /// disposed, the resource is missing, decoding fails or anything throws. Unlike
        /// RefreshIcon, it does not throw after Dispose; it simply returns the field that Dispose
        /// cleared.
        /// </summary>
        public Sprite KofiIcon
        {
            get
            {
                if (_disposed || _kofiLoaded) return _kofiIcon;
                _kofiLoaded = true;
                try
                {
                    // The name must match the assembly's manifest resource name exactly. An
                    // unmatched name yields a null stream, which is handled on the next line.
                    using (Stream stream = typeof(NativeUiTheme).Assembly.GetManifestResourceStream("TeleportEverything.Assets.kofi_symbol.png"))
                    {
                        if (stream == null) return null;
                        using (MemoryStream bytes = new MemoryStream())
                        {
                            stream.CopyTo(bytes);
                            // On success, LoadImage resizes this texture to the PNG's own
                            // dimensions, which the sprite rectangle below reads back.
                            _ownedKofiTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                            {
                                name = "TeleportEverything Ko-fi",
                                filterMode = FilterMode.Bilinear,
                                wrapMode = TextureWrapMode.Clamp
                            };
                            // LoadImage is resolved by reflection from its module type. If the
                            // type or method cannot be found, loadImage is null and the load
                            // counts as failed instead of throwing.
                            var loadImage = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule", false)
                                ?.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                            // The final true marks the decoded texture non-readable, dropping its
                            // CPU copy once it is uploaded.
                            object loaded = loadImage == null ? null : loadImage.Invoke(null, new object[] { _ownedKofiTexture, bytes.ToArray(), true });
                            // LoadImage reports success as a bool. A null or false result destroys
                            // the partly built texture so that it is not kept alive.
                            if (!(loaded is bool) || !((bool)loaded))
                            {
                                UnityEngine.Object.Destroy(_ownedKofiTexture);
                                _ownedKofiTexture = null;
                                return null;
                            }
                            _kofiIcon = Sprite.Create(_ownedKofiTexture, new Rect(0f, 0f, _ownedKofiTexture.width, _ownedKofiTexture.height), new Vector2(0.5f, 0.5f));
                            return _kofiIcon;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, including one raised inside the reflected call, destroys
                    // whatever texture was created and yields null. Because _kofiLoaded is already
                    // set, no retry follows.
                    if (_ownedKofiTexture != null)
                        UnityEngine.Object.Destroy(_ownedKofiTexture);
                    _ownedKofiTexture = null;
                    return null;
                }
            }
        }
        /// <summary>
        /// Stays 42 unless Discover assigns the measured native button height. NativeButtonHeight
        /// already limits that height to the range 24 to 80.
        /// </summary>
        public float ButtonHeight { get; private set; } = 42f;
        /// <summary>
        /// Only stores what Discover gathered. The one value computed here is LightSurface.
        /// </summary>
        private NativeUiTheme(
            TMP_FontAsset font,
            TMP_FontAsset vikingFont,
            bool invalidVikingFontFound,
            string sourceSummary,
            ImageAppearance panel,
            ImageAppearance surface,
            ButtonAppearance button,
            ImageAppearance paper,
            Sprite paperSprite,
            Texture2D ownedPaperTexture,
            bool usesParchment,
            float surfaceLuminance,
            ImageAppearance switchTrack,
            ImageAppearance switchOn,
            ImageAppearance switchKnob,
            Sprite switchShapeSprite,
            Texture2D switchShapeTexture,
            Sprite switchKnobSprite,
            Texture2D switchKnobTexture,
            ImageAppearance input,
            ImageAppearance sliderTrack,
            ImageAppearance sliderFill,
            ImageAppearance sliderHandle,
            ImageAppearance scrollbarTrack,
            ImageAppearance scrollbarHandle,
            SelectableAppearance inputSelectable,
            SelectableAppearance sliderSelectable,
            SelectableAppearance scrollbarSelectable,
            SelectableAppearance toggleSelectable,
            ImageAppearance toggleBackground,
            ImageAppearance toggleCheckmark,
            bool hasNativeToggle)
        {
            Font = font;
            VikingFont = vikingFont;
            InvalidVikingFontFound = invalidVikingFontFound;
            SourceSummary = sourceSummary;
            _panel = panel;
            _surface = surface;
            _button = button;
            _paper = paper;
            _paperSprite = paperSprite;
            _ownedPaperTexture = ownedPaperTexture;
            UsesParchment = usesParchment;
            SurfaceLuminance = surfaceLuminance;
            // Procedural parchment is always treated as light. Otherwise the measured luminance
            // must exceed 0.55; for example, 0.60 is light and 0.55 is dark.
            LightSurface = usesParchment || surfaceLuminance > LightSurfaceThreshold;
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
            _inputSelectable = inputSelectable;
            _sliderSelectable = sliderSelectable;
            _scrollbarSelectable = scrollbarSelectable;
            _toggleSelectable = toggleSelectable;
            _toggleBackground = toggleBackground;
            _toggleCheckmark = toggleCheckmark;
            HasNativeToggle = hasNativeToggle;
        }
        public TMP_FontAsset Font { get; }
        public TMP_FontAsset VikingFont { get; }
        public bool InvalidVikingFontFound { get; }
        public string SourceSummary { get; }
        public bool UsesParchment { get; }
        public float SurfaceLuminance { get; }
        public bool LightSurface { get; }
        public bool HasNativeToggle { get; }
        /// <summary>
        /// A font counts only if it has an atlas texture and a material whose main texture has a
        /// positive width and height. Fonts that fail this check are skipped by every font search
        /// in Discover, TitleLook and TextLook.
        /// </summary>
        internal static bool IsUsableFont(TMP_FontAsset font)
        {
            if (font == null || font.atlasTexture == null || font.material == null) return false;
            var atlas = font.material.mainTexture;
            return atlas != null && atlas.width > 0 && atlas.height > 0;
        }
        /// <summary>
        /// Samples the live UI and returns a new theme. The game singletons are read with null
        /// checks, so calling this before the inventory or HUD exist gives a theme built largely
        /// from named sprites, generated shapes and fixed colors. The caller owns the result and
        /// must dispose it.
        /// </summary>
        public static NativeUiTheme Discover()
        {
            var inventory = InventoryGui.instance;
            var inventoryRoot = inventory != null ? inventory.m_inventoryRoot : null;
            var settings = FindSettingsPanel();
            var settingsRoot = settings != null ? settings.transform : null;
            // Panel art is searched in this order: the crafting panel's own background, a large
            // panel-like image under the inventory root, then under the settings panel, then under
            // the HUD piece selection window.
            var panelImage = BackgroundImage(inventory != null ? inventory.m_crafting : null)
                ?? SelectPanelImage(inventoryRoot)
                ?? SelectPanelImage(settingsRoot)
                ?? SelectPanelImage(Hud.instance?.m_pieceSelectionWindow?.transform);
            // These named sprites are used only when no panel image was found in the live UI; see
            // panelAppearance below.
            Sprite panelSprite = FindNamedSprite("woodpanel_settings")
                ?? FindNamedSprite("woodpanel_crafting_240")
                ?? FindNamedSprite("woodpanel_crafting");
            Sprite parchmentSprite = FindNamedSprite("crafting_panel_bkg");
            var surfaceImage = SelectSurfaceImage(inventoryRoot)
                ?? SelectSurfaceImage(settingsRoot);
            // The trophies panel background is the preferred card source.
            var trophyImage = BackgroundImage(inventory != null && inventory.m_trophiesPanel != null
                ? inventory.m_trophiesPanel.transform
                : null);
            var descriptionImage = FindDescriptionBackground(inventory != null ? inventory.m_recipeDecription : null);
            // Art with alpha below 0.25 is too faint to serve as a card. The description
            // background is also dropped whenever a trophy image survives. As a result, cardSource
            // prefers trophies, then the description, then a surface image that is at least 0.25
            // opaque.
            if (trophyImage != null && trophyImage.color.a < 0.25f) trophyImage = null;
            if (trophyImage != null || (descriptionImage != null && descriptionImage.color.a < 0.25f)) descriptionImage = null;
            var cardSource = trophyImage ?? descriptionImage
                ?? (surfaceImage != null && surfaceImage.color.a >= 0.25f ? surfaceImage : null);
            var nativeTooltip = FindNativeTooltip(inventory);
            var tooltipPrefab = nativeTooltip != null ? nativeTooltip.m_tooltipPrefab : null;
            var tooltipBg = FindTooltipBackground(tooltipPrefab);
            // Paper is drawn in code only when the game offers none of a tooltip background, a
            // card source or the parchment sprite.
            bool useConstructedPaper = tooltipBg == null && cardSource == null && parchmentSprite == null;
            Sprite paperSprite = null;
            Texture2D ownedPaperTexture = null;
            if (useConstructedPaper)
                paperSprite = CreateProceduralPaper(out ownedPaperTexture);
            // A 64×32 shape with radius 16 is a full pill for the switch track and on-fill. The
            // 32×32 shape with the same radius is a circle for the knob.
            const int switchRadius = 16;
            var switchShape = CreateRoundedShape(64, 32, switchRadius, out var ownedSwitchShapeTexture);
            var switchKnob = CreateRoundedShape(32, 32, switchRadius, out var ownedSwitchKnobTexture);
            // The craft tab is preferred as the model for buttons, then the upgrade tab, then the
            // drop button.
            var nativeButton = FirstValid(inventory != null ? inventory.m_tabCraft : null,
                inventory != null ? inventory.m_tabUpgrade : null,
                inventory != null ? inventory.m_dropButton : null);
            var tabLook = TabLook.From(FirstValid(inventory != null ? inventory.m_tabCraft : null,
                inventory != null ? inventory.m_tabUpgrade : null));
            var tabLine = FindTabLine(inventory);
            var titleLook = TitleLook.From(inventory != null ? inventory.m_craftingStationName : null);
            var hud = Hud.instance != null ? Hud.instance.transform : null;
            var inventoryTransform = inventory != null ? inventory.transform : null;
            // Names the image that must be visible for a slider to count: its handle, else its
            // fill, else a Track or Background child, else its own Image.
            Func<Slider, Image> sliderRole = slider =>
                slider.handleRect != null
                    ? slider.handleRect.GetComponent<Image>()
                    : slider.fillRect != null
                        ? slider.fillRect.GetComponent<Image>()
                        : FindNamedChildImage(slider.transform, "Track", "Background") ?? slider.GetComponent<Image>();
            // A slider in the settings panel whose name chain or neighboring labels mention mouse
            // sensitivity is preferred. Otherwise the first visible slider in the inventory is
            // used, then the first in the HUD.
            var slider = FindMouseSensitivitySlider(settingsRoot)
                ?? FindVisibleComponent(inventoryTransform, sliderRole)
                ?? FindVisibleComponent(hud, sliderRole);
            Func<Scrollbar, Image> scrollbarRole = bar =>
                bar.handleRect != null ? bar.handleRect.GetComponent<Image>() : null;
            // The recipe list scrollbar is used first, but only when its handle image has a
            // sprite. Otherwise the search widens to any visible scrollbar, and the settings panel
            // is searched last without the visibility test.
            bool useRecipeListScrollbar = inventory != null
                && inventory.m_recipeListScroll != null
                && scrollbarRole(inventory.m_recipeListScroll)?.sprite != null;
            var scrollbar = useRecipeListScrollbar ? inventory.m_recipeListScroll : null;
            if (scrollbar == null)
                scrollbar = FindVisibleComponent(inventoryTransform, scrollbarRole)
                    ?? FindVisibleComponent(hud, scrollbarRole)
                    ?? FindComponent<Scrollbar>(settingsRoot);
            // An input field is judged by its target graphic, so fields whose target graphic is
            // not an Image never pass the visibility test.
            Func<TMP_InputField, Image> fieldRole = field => field.targetGraphic as Image;
            var input = FindVisibleComponent(inventoryTransform, fieldRole)
                ?? FindVisibleComponent(hud, fieldRole)
                ?? FindComponent<TMP_InputField>(settingsRoot);
            var toggle = FindComponent<Toggle>(settingsRoot);
            var rawToggleBackground = toggle != null ? toggle.targetGraphic as Image : null;
            var rawToggleCheckmark = toggle != null ? toggle.graphic as Image : null;
            // The settings toggle counts as native only when both its background and its checkmark
            // are Images with sprites and alpha above 0.1. Otherwise StyleToggle draws toggles as
            // switches from the generated shapes.
            bool nativeToggle = rawToggleBackground != null
                && rawToggleBackground.sprite != null
                && rawToggleBackground.color.a > 0.1f
                && rawToggleCheckmark != null
                && rawToggleCheckmark.sprite != null
                && rawToggleCheckmark.color.a > 0.1f;
            // Font candidates are the HUD build selection font and the found input field's text
            // font, followed by every loaded font asset; the first usable one wins. Null entries
            // from missing sources fail IsUsableFont and are skipped.
            var allFonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            var font = new[] { Hud.instance != null ? Hud.instance.m_buildSelection?.font : null,
                input != null ? input.textComponent?.font : null }
                .Concat(allFonts).FirstOrDefault(IsUsableFont);
            // The title font prefers a usable bold Norse face, then any usable Norse face, then
            // the body font. The next statement flags a Norse font that exists but fails
            // IsUsableFont, so callers can tell a broken font apart from a missing one.
            var viking = allFonts
                .FirstOrDefault(candidate => IsUsableFont(candidate)
                    && candidate.name.IndexOf("Valheim-Norsebold", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? allFonts.FirstOrDefault(candidate => IsUsableFont(candidate)
                    && candidate.name.IndexOf("Valheim-Norse", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? font;
            bool invalidViking = allFonts.Any(candidate => candidate != null
                && candidate.name.IndexOf("Valheim-Norse", StringComparison.OrdinalIgnoreCase) >= 0
                && !IsUsableFont(candidate));
            // Panel look: a found panel image, keeping its own color, sprite and material. Failing
            // that, a named panel sprite tinted white. Failing that, the NativePanelFallback
            // chain, which ends at plain Wood.
            var panelAppearance = panelImage != null
                ? ImageAppearance.From(panelImage, Wood, Image.Type.Sliced)
                : panelSprite != null
                    ? new ImageAppearance(panelSprite, Color.white, Image.Type.Sliced)
                    : ImageAppearance.NativePanelFallback();
            // Surface look: a found surface image, then the parchment sprite, then a spriteless
            // SurfaceColor appearance.
            var surfaceAppearance = surfaceImage != null
                ? ImageAppearance.From(surfaceImage, SurfaceColor, Image.Type.Sliced)
                : parchmentSprite != null
                    ? new ImageAppearance(parchmentSprite, Color.white, Image.Type.Sliced)
                    : ImageAppearance.From(null, SurfaceColor, Image.Type.Sliced);
            // Built even when tooltipBg is null, in which case it is plain SurfaceColor.
            // TooltipBackground applies it regardless, while StyleDropdown checks _hasTooltipBg
            // first.
            var vanillaCardAppearance = ImageAppearance.From(tooltipBg, SurfaceColor, Image.Type.Sliced);
            // Card priority: the tooltip background, procedural paper, the chosen card source, the
            // parchment sprite, then the surface appearance.
            var cardAppearance = tooltipBg != null ? vanillaCardAppearance
                : useConstructedPaper ? new ImageAppearance(paperSprite, Color.white, Image.Type.Sliced)
                : cardSource != null
                    ? ImageAppearance.From(cardSource, SurfaceColor, Image.Type.Sliced)
                    : parchmentSprite != null
                        ? new ImageAppearance(parchmentSprite, Color.white, Image.Type.Sliced)
                        : surfaceAppearance;
            // A nearly transparent surface borrows the card look when that look is at least 0.25
            // opaque, else the parchment sprite. If neither applies, the surface stays as found.
            if (surfaceAppearance.Alpha < 0.25f)
            {
                if (cardAppearance.Alpha >= 0.25f)
                    surfaceAppearance = cardAppearance;
                else if (parchmentSprite != null)
                    surfaceAppearance = new ImageAppearance(parchmentSprite, Color.white, Image.Type.Sliced);
            }
            var buttonAppearance = ButtonAppearance.From(nativeButton);
            var buttonLabel = TextLook.From(nativeButton != null
                ? nativeButton.GetComponentInChildren<TMP_Text>(true)
                : null);
            float nativeButtonHeight = NativeButtonHeight(nativeButton);
            var tipTopic = TextLook.From(FindTipText(tooltipPrefab, "Topic"));
            var tipText = TextLook.From(FindTipText(tooltipPrefab, "Text"));
            // Procedural paper is scored 1 without sampling; otherwise the card art is downsampled
            // on the GPU and measured. This single card value sets both LightSurface and
            // LightCard, so the two are equal for every theme Discover builds.
            float cardLuma = useConstructedPaper ? 1f : cardAppearance.PerceivedLuminance();
            bool lightSurface = useConstructedPaper || cardLuma > LightSurfaceThreshold;
            bool lightCard = lightSurface;
            // A one-line diagnostic that names each source object, or "fallback", along with its
            // Describe output. Numbers use the invariant culture so the text reads the same in
            // every locale.
            string summary =
                "panel=" + (panelImage != null ? panelImage.name + ":" : "fallback:") + panelAppearance.Describe()
                + "; surface=" + (surfaceImage != null ? surfaceImage.name + ":" : "fallback:") + surfaceAppearance.Describe()
                + "; card=" + (useConstructedPaper ? "procedural parchment"
                    : trophyImage != null ? "trophies:" + trophyImage.name
                        : descriptionImage != null ? "description:" + descriptionImage.name : "surface")
                + ":" + cardAppearance.Describe()
                + "; title=" + titleLook.Describe()
                + "; selectedTab=" + tabLook.Describe()
                + "; tabLine=" + (tabLine != null ? tabLine.name : "fallback")
                + "; surfaceLuminance=" + cardLuma.ToString("0.00", CultureInfo.InvariantCulture)
                + "; lightSurface=" + lightSurface
                + "; button=" + (nativeButton != null ? nativeButton.name + ":" : "fallback:") + buttonAppearance.Background.Describe()
                + "; input=" + (input != null ? input.name : "fallback")
                + "; slider=" + (slider != null ? slider.name : "fallback")
                + "; scrollbar=" + (scrollbar != null
                    ? ((useRecipeListScrollbar && scrollbar == inventory.m_recipeListScroll) ? "recipeList:" : "") + scrollbar.name
                    : "fallback")
                + "; toggle=" + (nativeToggle ? toggle.name : "switch fallback")
                + "; tooltip=" + (tooltipPrefab != null
                    ? tooltipPrefab.name
                        + (tooltipBg != null ? ":" + tooltipBg.name + ":" + vanillaCardAppearance.Describe() : ":no background")
                        + "/" + tipTopic.Describe()
                    : "ControlTip fallback")
                + "; cards=" + cardAppearance.Describe()
                + "; lightCard=" + lightCard
                + "; buttonLabel=" + buttonLabel.Describe()
                + "/h" + nativeButtonHeight.ToString("0", CultureInfo.InvariantCulture);
            // Switch colors are fixed: a dark track, a green on-fill and a cream knob. The knob
            // uses Simple because a whole circle needs no slicing.
            return new NativeUiTheme(font, viking, invalidViking, summary, panelAppearance,
                surfaceAppearance, buttonAppearance, cardAppearance,
                paperSprite, ownedPaperTexture, useConstructedPaper, cardLuma,
                new ImageAppearance(switchShape, new Color(0.16f, 0.14f, 0.10f, 1f), Image.Type.Sliced),
                new ImageAppearance(switchShape, new Color(0.24f, 0.52f, 0.24f, 0.96f), Image.Type.Sliced),
                new ImageAppearance(switchKnob, new Color(0.94f, 0.84f, 0.62f, 1f), Image.Type.Simple),
                switchShape, ownedSwitchShapeTexture,
                switchKnob, ownedSwitchKnobTexture,
                ImageAppearance.From(input != null ? input.targetGraphic as Image : null,
                    new Color(0.08f, 0.07f, 0.055f, 1f), Image.Type.Sliced),
                ImageAppearance.From(FindNamedChildImage(slider != null ? slider.transform : null,
                        "Track", "Background"),
                    new Color(0.09f, 0.08f, 0.065f, 1f), Image.Type.Sliced),
                ImageAppearance.From(slider != null && slider.fillRect != null ? slider.fillRect.GetComponent<Image>() : null,
                    Gold, Image.Type.Sliced),
                ImageAppearance.From(slider != null && slider.handleRect != null
                        ? slider.handleRect.GetComponent<Image>() : null,
                    Gold, Image.Type.Simple),
                ImageAppearance.From(FindNamedChildImage(scrollbar != null ? scrollbar.transform : null,
                        "Background", "Track") ?? (scrollbar != null ? scrollbar.GetComponent<Image>() : null),
                    new Color(0.09f, 0.08f, 0.065f, 1f), Image.Type.Sliced),
                ImageAppearance.From(scrollbar != null && scrollbar.handleRect != null
                        ? scrollbar.handleRect.GetComponent<Image>()
                        : scrollbar?.targetGraphic as Image,
                    Gold, Image.Type.Sliced),
                SelectableAppearance.From(input),
                SelectableAppearance.From(slider),
                SelectableAppearance.From(scrollbar),
                SelectableAppearance.From(nativeToggle ? toggle : null),
                ImageAppearance.From(rawToggleBackground, new Color(0.12f, 0.12f, 0.10f), Image.Type.Sliced),
                ImageAppearance.From(rawToggleCheckmark, new Color(0.65f, 0.47f, 0.15f), Image.Type.Sliced),
                nativeToggle)
            {
                // These assignments run after the constructor returns, which is why ButtonHeight
                // and LightCard have private setters.
                _tab = tabLook,
                _tabLine = ImageAppearance.From(tabLine, PageDividerColor, Image.Type.Simple),
                _title = titleLook,
                _tooltipPrefab = tooltipPrefab,
                _tooltipBg = vanillaCardAppearance,
                _hasTooltipBg = tooltipBg != null,
                _card = cardAppearance,
                LightCard = lightCard,
                _tipTopic = tipTopic,
                _tipText = tipText,
                _buttonLabel = buttonLabel,
                ButtonHeight = nativeButtonHeight
            };
        }
        /// <summary>
        /// Whether module cards count as light; IsLightPaper and StatusColor read it for anything
        /// under an object named as a paper module card.
        /// </summary>
        public bool LightCard { get; private set; }
        /// <summary>
        /// True when a native tooltip prefab was found; AddTooltip does nothing without one.
        /// </summary>
        public bool HasNativeTooltip => _tooltipPrefab != null;
        public bool HasTooltipBackground => _hasTooltipBg;
        /// <summary>
        /// Attaches the native tooltip component to owner, or reuses one already there, and sets
        /// its prefab, topic and text. Calling it again simply overwrites them. It returns null and
        /// adds nothing when no prefab was found or owner is null.
        /// </summary>
        public UITooltip AddTooltip(GameObject owner, string topic, string text)
        {
            if (_tooltipPrefab == null || owner == null) return null;
            var tooltip = owner.GetComponent<UITooltip>() ?? owner.AddComponent<UITooltip>();
            tooltip.m_tooltipPrefab = _tooltipPrefab;
            tooltip.m_topic = topic;
            tooltip.m_text = text;
            return tooltip;
        }
        /// <summary>
        /// With no captured tooltip art, this keeps the image's current sprite and only sets
        /// SurfaceColor and the default material. The two tooltip text helpers copy font, material
        /// and color but leave the font size alone.
        /// </summary>
        public void TooltipBackground(Image image) { _tooltipBg.Apply(image); }
        public void TooltipTopic(TMP_Text label) { if (label != null && _tipTopic.IsValid) _tipTopic.Apply(label, true, false); }
        public void TooltipBody(TMP_Text label) { if (label != null && _tipText.IsValid) _tipText.Apply(label, true, false); }
        /// <summary>
        /// Applies the same card appearance that Paper does.
        /// </summary>
        public void ModuleCard(Image image) { _card.Apply(image); }
        /// <summary>
        /// Unlike the tooltip helpers, this also copies the native button label size and turns on
        /// auto-sizing, within the limits set by TextLook.Apply.
        /// </summary>
        public void StyleToolbarLabel(TMP_Text label)
        {
            if (label != null && _buttonLabel.IsValid) _buttonLabel.Apply(label, true, true);
        }
        /// <summary>
        /// Walks from transform up through every ancestor and reports whether any object's name
        /// starts with the module-card prefix. The match is case-sensitive.
        /// </summary>
        private static bool IsModuleCard(Transform transform)
        {
            for (var current = transform; current != null; current = current.parent)
                if (current.name.StartsWith("Paper module card", StringComparison.Ordinal)) return true;
            return false;
        }
        public bool HasTitleStyle => _title.IsValid;
        /// <summary>
        /// Gold when no native title style was captured. Otherwise it is the captured title color,
        /// unless that color would be too dark to read on a dark surface.
        /// </summary>
        public Color TitleColor
        {
            get
            {
                if (!_title.IsValid) return Gold;
                return ReadableTitleColor();
            }
        }
        /// <summary>
        /// On a dark surface, a title whose luminance is below 0.30 is replaced by Gold. For
        /// example, (0.20,0.15,0.10) scores about 0.16 and becomes Gold, while on a light surface
        /// it is kept.
        /// </summary>
        private Color ReadableTitleColor()
        {
            var color = _title.Color;
            float luminance = 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
            return !LightSurface && luminance < 0.30f ? Gold : color;
        }
        private Color UnselectedText => _tab.UnselectedText;
        private Color SelectedText => TitleColor;
        private bool FallbackTabs => !_tab.HasSelectedSprite;
        /// <summary>
        /// Scales each channel to 62% and forces the alpha to 1. For example, white becomes
        /// (0.62,0.62,0.62,1) and a half-transparent color becomes opaque.
        /// </summary>
        private static Color Darken(Color color)
        {
            return new Color(color.r * 0.62f, color.g * 0.62f, color.b * 0.62f, 1f);
        }
        /// <summary>
        /// Styles tabs when no native selected-tab sprite exists. The selected tab gets the button
        /// background plus a 2-pixel Gold outline, added if missing. An unselected tab is darkened
        /// and any outline is switched off.
        /// </summary>
        private void ApplyFallbackTabLook(Image image, bool selected)
        {
            image.overrideSprite = null;
            _button.Background.Apply(image);
            var outline = image.GetComponent<Outline>();
            if (selected)
            {
                if (outline == null) outline = image.gameObject.AddComponent<Outline>();
                outline.enabled = true;
                outline.effectColor = Gold;
                outline.effectDistance = new Vector2(2f, 2f);
            }
            else
            {
                image.color = Darken(image.color);
                if (outline != null) outline.enabled = false;
            }
        }
        /// <summary>
        /// Light paper gets PaperHeading. Elsewhere the label gets the readable title color with
        /// the native title font and material. Without a captured title style, it falls back to
        /// StyleLabel's heading colors.
        /// </summary>
        public void StyleTitle(TMP_Text label)
        {
            if (label == null) return;
            if (!_title.IsValid) { StyleLabel(label, true); return; }
            _title.Apply(label, IsLightPaper(label.transform) ? PaperHeading : ReadableTitleColor());
        }
        /// <summary>
        /// Returns false and leaves the image untouched when no selected-tab sprite was captured.
        /// Otherwise it first applies the button background to reset color and material, then swaps
        /// in the native selected sprite, its slice type and its tint.
        /// </summary>
        private bool ApplySelectedLook(Image image)
        {
            if (!_tab.HasSelectedSprite) return false;
            _button.Background.Apply(image);
            image.overrideSprite = null;
            image.sprite = _tab.SelectedSprite;
            image.type = _tab.SelectedType;
            image.color = _tab.SelectedTint;
            return true;
        }
        /// <summary>
        /// Overrides only the normal, highlighted, pressed and selected colors. The highlighted
        /// channels of 1.08 brighten the graphic slightly on hover under a ColorTint transition.
        /// </summary>
        private static void SelectedTabColors(ref ColorBlock colors)
        {
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.08f, 1.08f, 1.08f, 1f);
            colors.pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            colors.selectedColor = Color.white;
        }
        /// <summary>
        /// Panel and Surface apply the looks chosen in Discover. Paper applies the card appearance,
        /// which Discover passes for both _paper and _card.
        /// </summary>
        public void Panel(Image image) { _panel.Apply(image); }
        public void Surface(Image image) { _surface.Apply(image); }
        public void Paper(Image image) { _paper.Apply(image); }
        /// <summary>
        /// Anchors and pivots the rect at the parent's top-left corner. x runs right and y runs
        /// down, so y=10 ends up at anchoredPosition.y = -10.
        /// </summary>
        private static void Place(RectTransform rect, float x, float y, float width, float height)
        {
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
        }
        /// <summary>
        /// Styles a scope tab along one of three paths. Without a native selected sprite, it uses
        /// the fallback tab look. With one, a selected tab shows the native sprite with its outline
        /// off. Otherwise an outline is added when the tab is selected and toggled with selection
        /// when one exists. The serverTab argument does not affect the result.
        /// </summary>
        public void StyleScopeTab(Button button, bool serverTab, bool selected)
        {
            if (button == null) return;
            var image = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (button.targetGraphic == null && image != null) button.targetGraphic = image;
            if (image != null)
            {
                image.overrideSprite = null;
                _button.Background.Apply(image);
                bool fallbackTabs = FallbackTabs;
                bool decorated = !fallbackTabs && selected && ApplySelectedLook(image);
                var outline = image.GetComponent<Outline>();
                if (fallbackTabs) ApplyFallbackTabLook(image, selected);
                else if (decorated)
                {
                    if (outline != null) outline.enabled = false;
                }
                else if (selected || outline != null)
                {
                    if (outline == null) outline = image.gameObject.AddComponent<Outline>();
                    outline.enabled = selected;
                    outline.effectColor = Gold;
                    outline.effectDistance = new Vector2(1.5f, 1.5f);
                }
                // Only non-fallback unselected tabs are darkened here, because
                // ApplyFallbackTabLook already darkened the fallback ones. A decorated tab is
                // always selected, so it is never darkened.
                if (!selected && !fallbackTabs) image.color = Darken(image.color);
            }
            // The default block is kept apart from a grey, partly transparent disabled color and a
            // 0.12 s fade. The selected-tab overrides then apply to every scope tab whether or not
            // it is selected.
            var colors = ColorBlock.defaultColorBlock;
            colors.disabledColor = new Color(0.55f, 0.55f, 0.55f, 0.72f);
            colors.fadeDuration = 0.12f;
            SelectedTabColors(ref colors);
            button.transition = Selectable.Transition.ColorTint;
            button.colors = colors;
            button.spriteState = new SpriteState();
            button.navigation = new Navigation { mode = Navigation.Mode.Automatic };
            var label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                if (Font != null) label.font = Font;
                if (_buttonLabel.IsValid) _buttonLabel.Apply(label, false, true);
                label.color = selected ? SelectedText : InactiveText;
            }
        }
        /// <summary>
        /// Reports whether transform sits on paper. The walk goes from the object itself up through
        /// all ancestors. Any Button or TMP input field on the way returns false at once, even
        /// after a "paper" name was seen, so controls keep their own text colors. Otherwise the
        /// result is true if any name contains "paper", ignoring case.
        /// </summary>
        public bool IsPaper(Transform transform)
        {
            bool paper = false;
            for (var current = transform; current != null; current = current.parent)
            {
                if (current.GetComponent<Button>() != null
                    || current.GetComponent<TMP_InputField>() != null)
                    return false;
                var name = current.name ?? "";
                if (name.IndexOf("paper", StringComparison.OrdinalIgnoreCase) >= 0)
                    paper = true;
            }
            return paper;
        }
        /// <summary>
        /// Uses LightCard inside module cards and LightSurface elsewhere. In either case the object
        /// must also be on paper according to IsPaper.
        /// </summary>
        public bool IsLightPaper(Transform transform)
        {
            return (IsModuleCard(transform) ? LightCard : LightSurface) && IsPaper(transform);
        }
        /// <summary>
        /// On light backgrounds the tones are dark enough to read on parchment; on dark backgrounds
        /// they are pale. Any tone other than Ok and Error gets grey. Without a context, the
        /// surface's lightness decides.
        /// </summary>
        public Color StatusColor(StatusTone tone, Transform context = null)
        {
            bool light = context != null && IsModuleCard(context) ? LightCard : LightSurface;
            switch (tone)
            {
                case StatusTone.Ok: return light ? new Color(0.22f, 0.45f, 0.20f) : new Color(0.55f, 0.85f, 0.50f);
                case StatusTone.Error: return light ? new Color(0.72f, 0.18f, 0.12f) : new Color(1f, 0.48f, 0.40f);
                default: return light ? new Color(0.38f, 0.38f, 0.37f) : new Color(0.70f, 0.70f, 0.68f);
            }
        }
        /// <summary>
        /// Styles a general button. "selectable" marks buttons that behave like tabs, and
        /// "selected" marks the active one. The image branches run in this order: the fallback tab
        /// look, then the native selected sprite (with Gold tint if none was captured), then
        /// darkening for unselected selectables.
        /// </summary>
        public void StyleButton(Button button, bool selected = false, bool selectable = false)
        {
            if (button == null) return;
            var image = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (button.targetGraphic == null && image != null) button.targetGraphic = image;
            if (image != null)
            {
                _button.Background.Apply(image);
                if (selectable && FallbackTabs) ApplyFallbackTabLook(image, selected);
                else if (selected && !ApplySelectedLook(image)) image.color = Gold;
                else if (selectable && !selected) image.color = Darken(image.color);
                // A spriteless button background would show as a flat block, so non-selectable and
                // selected buttons get a Gold 1.5-pixel outline. This method never disables an
                // existing outline.
                if (!_button.Background.HasSprite && (!selectable || selected))
                {
                    var outline = image.GetComponent<Outline>() ?? image.gameObject.AddComponent<Outline>();
                    outline.effectColor = Gold;
                    outline.effectDistance = new Vector2(1.5f, 1.5f);
                }
            }
            // Tab-like buttons and buttons shown with the native selected sprite use a ColorTint
            // transition with no sprite swaps, so hover cannot replace the tab art. All other
            // buttons get the native transition and sprite states.
            if (selectable && FallbackTabs)
            {
                var colors = _button.Colors;
                SelectedTabColors(ref colors);
                button.transition = Selectable.Transition.ColorTint;
                button.colors = colors;
                button.spriteState = new SpriteState();
                var fallbackLabel = button.GetComponentInChildren<TMP_Text>(true);
                if (fallbackLabel != null) fallbackLabel.color = selected ? TitleColor : InactiveText;
            }
            else if (selected && _tab.HasSelectedSprite)
            {
                var colors = _button.Colors;
                SelectedTabColors(ref colors);
                button.transition = Selectable.Transition.ColorTint;
                button.colors = colors;
                button.spriteState = new SpriteState();
                var selectedLabel = button.GetComponentInChildren<TMP_Text>(true);
                if (selectedLabel != null) selectedLabel.color = TitleColor;
            }
            else
            {
                // Label colors are set only when a native selected sprite exists. Selectable
                // buttons get InactiveText, and plain buttons get the unselected text color read
                // from the native tab.
                if (_tab.HasSelectedSprite)
                {
                    var label = button.GetComponentInChildren<TMP_Text>(true);
                    if (label != null) label.color = selectable ? InactiveText : UnselectedText;
                }
                button.transition = _button.Transition;
                button.colors = selected ? _button.SelectedColors : _button.Colors;
                button.spriteState = _button.SpriteState;
            }
        }
        /// <summary>
        /// Styles a page tab. When no native selected sprite was applied, a selected tab is drawn
        /// as paper with a 2-pixel Gold outline, and an unselected tab uses the button background,
        /// darkened. With fallback tabs, ApplyFallbackTabLook handles both cases and the outline is
        /// left as it set it.
        /// </summary>
        public void StyleTab(Button button, bool selected)
        {
            if (button == null) return;
            var image = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (button.targetGraphic == null && image != null) button.targetGraphic = image;
            if (image != null)
            {
                image.overrideSprite = null;
                bool fallbackTabs = FallbackTabs;
                bool decorated = !fallbackTabs && selected && ApplySelectedLook(image);
                if (fallbackTabs) ApplyFallbackTabLook(image, selected);
                else if (!decorated)
                {
                    if (selected) Paper(image);
                    else { _button.Background.Apply(image); image.color = Darken(image.color); }
                }
                var outline = image.GetComponent<Outline>();
                if (!fallbackTabs)
                {
                    if (selected && !decorated)
                    {
                        if (outline == null) outline = image.gameObject.AddComponent<Outline>();
                        outline.enabled = true;
                        outline.effectColor = Gold;
                        outline.effectDistance = new Vector2(2f, 2f);
                    }
                    else if (outline != null) outline.enabled = false;
                }
            }
            button.transition = Selectable.Transition.ColorTint;
            // SelectedTabColors then overwrites four of these colors, so only the disabled color
            // and the fade time from TabColors take effect.
            var colors = TabColors(selected);
            SelectedTabColors(ref colors);
            button.colors = colors;
            button.spriteState = new SpriteState();
            var label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                if (Font != null) label.font = Font;
                label.color = selected ? SelectedText : InactiveText;
            }
        }
        /// <summary>
        /// Uses the native tab border art when it has a sprite. Otherwise the image keeps its
        /// current sprite and is only tinted with the divider color.
        /// </summary>
        public void TabLine(Image image)
        {
            if (_tabLine.HasSprite) _tabLine.Apply(image);
            else image.color = PageDividerColor;
        }
        /// <summary>
        /// Styles a tab for a module. With native selected art, the selected tab shows that art and
        /// an unselected tab shows the darkened button background, with outlines off. Without it,
        /// the fallback tab look applies.
        /// </summary>
        public void StyleModuleTab(Button button, bool selected)
        {
            if (button == null) return;
            var image = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (button.targetGraphic == null && image != null) button.targetGraphic = image;
            if (image != null)
            {
                if (_tab.HasSelectedSprite)
                {
                    image.overrideSprite = null;
                    if (!selected || !ApplySelectedLook(image)) _button.Background.Apply(image);
                    if (!selected) image.color = Darken(image.color);
                    var outline = image.GetComponent<Outline>();
                    if (outline != null) outline.enabled = false;
                }
                else ApplyFallbackTabLook(image, selected);
            }
            var colors = _button.Colors;
            SelectedTabColors(ref colors);
            button.colors = colors;
            var spriteState = _button.SpriteState;
            spriteState.disabledSprite = null;
            // Unselected module tabs swap to the native highlight sprite on hover when one exists.
            // The disabled sprite is cleared first so that a disabled tab keeps its current art.
            // Selected tabs use color tinting only.
            bool useSelectedArt = _tab.HasSelectedSprite && !selected && spriteState.highlightedSprite != null;
            button.transition = useSelectedArt ? Selectable.Transition.SpriteSwap : Selectable.Transition.ColorTint;
            button.spriteState = useSelectedArt ? spriteState : new SpriteState();
            var label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                if (Font != null) label.font = Font;
                label.color = selected ? SelectedText : InactiveText;
            }
        }
        /// <summary>
        /// Copies the native input field's background, transition and colors. The text and
        /// placeholder then go through StyleLabel; a placeholder that is not TMP text is skipped by
        /// StyleLabel's null check.
        /// </summary>
        public void StyleInput(TMP_InputField input)
        {
            if (input == null) return;
            _input.Apply(input.targetGraphic as Image);
            _inputSelectable.Apply(input);
            StyleLabel(input.textComponent);
            StyleLabel(input.placeholder as TMP_Text);
        }
        /// <summary>
        /// The track image is a Track or Background child, else the slider's own Image, matching
        /// what Discover sampled. Fill and handle are styled only when the slider references them.
        /// </summary>
        public void StyleSlider(Slider slider)
        {
            if (slider == null) return;
            var track = FindNamedChildImage(slider.transform, "Track", "Background")
                ?? slider.GetComponent<Image>();
            _sliderTrack.Apply(track);
            if (slider.fillRect != null) _sliderFill.Apply(slider.fillRect.GetComponent<Image>());
            if (slider.handleRect != null) _sliderHandle.Apply(slider.handleRect.GetComponent<Image>());
            _sliderSelectable.Apply(slider);
        }
        /// <summary>
        /// Applies the native toggle art to the given images. It then rebinds the toggle's target
        /// graphic and checkmark graphic to them, so the toggle animates exactly these two images.
        /// </summary>
        public void StyleNativeToggle(Toggle toggle, Image background, Image checkmark)
        {
            if (toggle == null) return;
            _toggleBackground.Apply(background);
            _toggleCheckmark.Apply(checkmark);
            toggle.targetGraphic = background;
            toggle.graphic = checkmark;
            _toggleSelectable.Apply(toggle);
        }
        /// <summary>
        /// Expects a switch built as a Track child holding On and Handle/Knob images. Without a
        /// Track child, it falls back to the toggle's own graphics, and no knob is styled because
        /// applying to null does nothing.
        /// </summary>
        public void StyleToggle(Toggle toggle)
        {
            if (toggle == null) return;
            var track = toggle.transform.Find("Track");
            var background = track != null ? track.GetComponent<Image>() : toggle.targetGraphic as Image;
            var on = track != null ? FindNamedChildImage(track, "On") : toggle.graphic as Image;
            var knob = track != null ? FindNamedChildImage(track, "Handle", "Knob") : null;
            _switchTrack.Apply(background);
            _switchOn.Apply(on);
            _switchKnob.Apply(knob);
        }
        /// <summary>
        /// Styles the scrollbar's own Image as the track, while Discover sampled the track from a
        /// Background or Track child. The handle is styled only when handleRect is set.
        /// </summary>
        public void StyleScrollbar(Scrollbar scrollbar)
        {
            if (scrollbar == null) return;
            _scrollbarTrack.Apply(scrollbar.GetComponent<Image>());
            if (scrollbar.handleRect != null)
                _scrollbarHandle.Apply(scrollbar.handleRect.GetComponent<Image>());
            _scrollbarSelectable.Apply(scrollbar);
        }
        /// <summary>
        /// A heading routes to StyleTitle when a native title style exists. Otherwise the label
        /// gets the body font, then paper ink or heading colors on light paper, or Gold and
        /// TextColor elsewhere.
        /// </summary>
        public void StyleLabel(TMP_Text label, bool heading = false)
        {
            if (label == null) return;
            if (heading && _title.IsValid) { StyleTitle(label); return; }
            if (Font != null) label.font = Font;
            bool lightPaper = IsLightPaper(label.transform);
            label.color = lightPaper
                ? (heading ? PaperHeading : PaperInk)
                : heading ? Gold : TextColor;
        }
        /// <summary>
        /// Idempotent: a second call returns immediately. The lazily created icons are destroyed
        /// and their fields cleared, which makes RefreshIcon throw and KofiIcon return null
        /// afterwards. The paper and switch sprites and textures are destroyed but their readonly
        /// fields still reference them, so styling with this theme after Dispose is not supported.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_refreshIcon != null) UnityEngine.Object.Destroy(_refreshIcon);
            if (_ownedRefreshTexture != null) UnityEngine.Object.Destroy(_ownedRefreshTexture);
            _refreshIcon = null;
            _ownedRefreshTexture = null;
            if (_kofiIcon != null) UnityEngine.Object.Destroy(_kofiIcon);
            if (_ownedKofiTexture != null) UnityEngine.Object.Destroy(_ownedKofiTexture);
            _kofiIcon = null;
            _ownedKofiTexture = null;
            if (_paperSprite != null) UnityEngine.Object.Destroy(_paperSprite);
            if (_ownedPaperTexture != null) UnityEngine.Object.Destroy(_ownedPaperTexture);
            UnityEngine.Object.Destroy(_switchShapeSprite);
            UnityEngine.Object.Destroy(_ownedSwitchShapeTexture);
            UnityEngine.Object.Destroy(_switchKnobSprite);
            UnityEngine.Object.Destroy(_ownedSwitchKnobTexture);
        }
        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects and loaded prefabs. The stable sort
        /// places objects that live in a scene before scene-less assets, and the first one wins.
        /// </summary>
        private static GameObject FindSettingsPanel()
        {
            var settings = Resources.FindObjectsOfTypeAll<Settings>()
                .Where(candidate => candidate != null && candidate.m_settingsPanel != null)
                .OrderBy(candidate => candidate.gameObject.scene.IsValid() ? 0 : 1)
                .FirstOrDefault();
            return settings != null ? settings.m_settingsPanel : null;
        }
        /// <summary>
        /// Styles a dropdown built from the given parts. The control and each item use native
        /// button states. The list template gets the tooltip art when it exists, else the button
        /// background. The viewport becomes fully transparent and the checkmark Gold. Every
        /// argument is used without a null check.
        /// </summary>
        public void StyleDropdown(TMP_Dropdown dropdown, Image template, Image viewport, Toggle item,
            Image itemBackground, TMP_Text checkmark, Scrollbar scrollbar)
        {
            if (dropdown.targetGraphic is Image control) _button.Background.Apply(control);
            ApplyButtonStates(dropdown);
            if (_hasTooltipBg) _tooltipBg.Apply(template);
            else _button.Background.Apply(template);
            viewport.color = UnityEngine.Color.clear;
            _button.Background.Apply(itemBackground);
            ApplyButtonStates(item);
            checkmark.color = Gold;
            StyleScrollbar(scrollbar);
        }
        /// <summary>
        /// Copies the native button's transition, colors and sprite states onto any Selectable.
        /// </summary>
        private void ApplyButtonStates(Selectable target)
        {
            target.transition = _button.Transition;
            target.colors = _button.Colors;
            target.spriteState = _button.SpriteState;
        }
        /// <summary>
        /// Prefers the tooltip on the inventory grid's element prefab. Otherwise it takes any
        /// tooltip that has a prefab, scene objects first. Errors yield null.
        /// </summary>
        private static UITooltip FindNativeTooltip(InventoryGui inventory)
        {
            try
            {
                var element = inventory != null && inventory.m_playerGrid != null
                    ? inventory.m_playerGrid.m_elementPrefab : null;
                var fromElement = element != null ? element.GetComponentInChildren<UITooltip>(true) : null;
                if (fromElement != null && fromElement.m_tooltipPrefab != null) return fromElement;
                return Resources.FindObjectsOfTypeAll<UITooltip>()
                    .Where(candidate => candidate != null && candidate.m_tooltipPrefab != null)
                    .OrderBy(candidate => candidate.gameObject.scene.IsValid() ? 0 : 1)
                    .FirstOrDefault();
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// Looks for a background in the prefab's first child, then in the prefab root, then falls
        /// back to the largest image with a sprite. The result must have a sprite and alpha above
        /// 0.1, else null.
        /// </summary>
        private static Image FindTooltipBackground(GameObject prefab)
        {
            try
            {
                if (prefab == null) return null;
                var root = prefab.transform;
                var background = BackgroundImage(root.childCount > 0 ? root.GetChild(0) : root)
                    ?? BackgroundImage(root)
                    ?? prefab.GetComponentsInChildren<Image>(true)
                        .Where(candidate => candidate != null && candidate.sprite != null)
                        .OrderByDescending(Area)
                        .FirstOrDefault();
                return background != null && background.sprite != null && background.color.a > 0.1f ? background : null;
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// Finds a text element named exactly name, or name followed by a copy suffix, inactive
        /// children included.
        /// </summary>
        private static TMP_Text FindTipText(GameObject prefab, string name)
        {
            if (prefab == null) return null;
            return prefab.GetComponentsInChildren<TMP_Text>(true)
                .FirstOrDefault(label => label != null && IsNamed(label.name, name));
        }
        /// <summary>
        /// Uses the laid-out height when it exceeds 1, else the size delta. Heights from 24 to 80
        /// are rounded, and anything else becomes 42. For example, 37.6 gives 38 and 120 gives 42.
        /// </summary>
        private static float NativeButtonHeight(Button button)
        {
            try
            {
                if (button == null) return 42f;
                var rect = (RectTransform)button.transform;
                float height = rect.rect.height > 1f ? rect.rect.height : rect.sizeDelta.y;
                return height >= 24f && height <= 80f ? Mathf.Round(height) : 42f;
            }
            catch (Exception) { return 42f; }
        }
        /// <summary>
        /// Returns the first component of type T at or under root, inactive ones included, with
        /// scene objects ordered first.
        /// </summary>
        private static T FindComponent<T>(Transform root) where T : Component
        {
            if (root == null) return null;
            return root.GetComponentsInChildren<T>(true)
                .Where(component => component != null)
                .OrderBy(component => component.gameObject.scene.IsValid() ? 0 : 1)
                .FirstOrDefault();
        }
        /// <summary>
        /// Like FindComponent, but it skips anything under the chat window. A candidate counts only
        /// when its role image exists, has a sprite and has alpha above 0.1.
        /// </summary>
        private static T FindVisibleComponent<T>(Transform root, Func<T, Image> roleImage) where T : Component
        {
            if (root == null) return null;
            var chatRoot = Chat.instance != null ? Chat.instance.transform : null;
            return root.GetComponentsInChildren<T>(true)
                .Where(component =>
                {
                    if (component == null) return false;
                    if (chatRoot != null && component.transform.IsChildOf(chatRoot)) return false;
                    var role = roleImage(component);
                    return role != null && role.sprite != null && role.color.a > 0.1f;
                })
                .OrderBy(component => component.gameObject.scene.IsValid() ? 0 : 1)
                .FirstOrDefault();
        }
        /// <summary>
        /// For each slider, walks from the slider up to root inclusive and accepts it if any object
        /// name mentions mouse sensitivity. It also accepts the slider if any text under its parent
        /// does, which catches a label placed beside the slider.
        /// </summary>
        private static Slider FindMouseSensitivitySlider(Transform root)
        {
            if (root == null) return null;
            foreach (var candidate in root.GetComponentsInChildren<Slider>(true))
            {
                for (var current = candidate.transform; current != null && current != root.parent; current = current.parent)
                {
                    if (IsMouseSensitivity(current.name)) return candidate;
                    if (current == root) break;
                }
                if (candidate.transform.parent != null && candidate.transform.parent.GetComponentsInChildren<TMP_Text>(true)
                    .Any(label => label != null && IsMouseSensitivity(label.text)))
                    return candidate;
            }
            return null;
        }
        /// <summary>
        /// Both words must appear, in any order and ignoring case; for example, "Mouse Sensitivity
        /// X" matches but "Mouse speed" does not.
        /// </summary>
        private static bool IsMouseSensitivity(string text)
        {
            return text.IndexOf("mouse", StringComparison.OrdinalIgnoreCase) >= 0
                && text.IndexOf("sensitivity", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// Tries each name as a path under root and returns the first match that has an Image.
        /// Transform.Find looks only at direct children unless the name contains a slash.
        /// </summary>
        private static Image FindNamedChildImage(Transform root, params string[] names)
        {
            if (root == null) return null;
            foreach (var name in names)
            {
                var child = root.Find(name);
                var image = child != null ? child.GetComponent<Image>() : null;
                if (image != null) return image;
            }
            return null;
        }
        /// <summary>
        /// Accepts an exact name or a copy suffix; for example, "Text" and "Text (2)" match "Text"
        /// but "TextLabel" does not.
        /// </summary>
        private static bool IsNamed(string name, string wanted)
        {
            return name == wanted || name.StartsWith(wanted + " (", StringComparison.Ordinal);
        }
        /// <summary>
        /// Returns the root's own Image if it has a sprite. Otherwise it returns a descendant named
        /// after one of BackgroundNames, trying the names in their listed order. The match must
        /// have a sprite and lie at most three levels below root. Errors yield null.
        /// </summary>
        private static Image BackgroundImage(Component root)
        {
            try
            {
                if (root == null) return null;
                var own = root.GetComponent<Image>();
                if (own != null && own.sprite != null) return own;
                var images = root.GetComponentsInChildren<Image>(true);
                foreach (var wanted in BackgroundNames)
                {
                    foreach (var candidate in images)
                    {
                        if (candidate == null || candidate.sprite == null
                            || candidate.transform == root.transform
                            || !IsNamed(candidate.name, wanted))
                            continue;
                        // Counts the parent links from the candidate up to root; a direct child
                        // has depth 1.
                        int depth = 0;
                        for (var current = candidate.transform; current != null && current != root.transform; current = current.parent)
                            depth++;
                        if (depth <= 3) return candidate;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Walks upward from the description's parent and returns the first ancestor Image with a
        /// sprite covering at least 2500 square units, for example 50×50.
        /// </summary>
        private static Image FindDescriptionBackground(Component description)
        {
            try
            {
                if (description == null) return null;
                for (var current = description.transform.parent; current != null; current = current.parent)
                {
                    var image = current.GetComponent<Image>();
                    if (image != null && image.sprite != null && Area(image) >= 2500f) return image;
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// The tab border is looked up as a sibling named TabBorder next to the craft or upgrade
        /// tab, and is used only if it has a sprite.
        /// </summary>
        private static Image FindTabLine(InventoryGui inventory)
        {
            var tab = inventory != null ? FirstValid(inventory.m_tabCraft, inventory.m_tabUpgrade) : null;
            var strip = tab != null ? tab.transform.parent : null;
            var border = strip != null ? strip.Find("TabBorder") : null;
            var image = border != null ? border.GetComponent<Image>() : null;
            return image != null && image.sprite != null ? image : null;
        }
        /// <summary>
        /// Returns the first non-null button, or null when all are null.
        /// </summary>
        private static Button FirstValid(params Button[] buttons)
        {
            return buttons.FirstOrDefault(button => button != null);
        }
        /// <summary>
        /// Candidate panels cover at least 30000 square units, for example 200×150, and score above
        /// zero. They are ordered scene objects first, then by score, then larger first, then by
        /// name for a stable tie-break.
        /// </summary>
        private static Image SelectPanelImage(Transform root)
        {
            if (root == null) return null;
            return root.GetComponentsInChildren<Image>(true)
                .Where(image => image != null && Area(image) >= 30000f && PanelScore(image) > 0)
                .OrderBy(image => image.gameObject.scene.IsValid() ? 0 : 1)
                .ThenByDescending(image => PanelScore(image))
                .ThenByDescending(Area)
                .ThenBy(image => image.name, StringComparer.Ordinal)
                .FirstOrDefault();
        }
        /// <summary>
        /// Surfaces are mid-sized images, from 2500 up to but not including 30000 square units,
        /// whose names suggest a background or frame. The ordering mirrors SelectPanelImage.
        /// </summary>
        private static Image SelectSurfaceImage(Transform root)
        {
            if (root == null) return null;
            return root.GetComponentsInChildren<Image>(true)
                .Where(image => image != null && Area(image) >= 2500f
                    && Area(image) < 30000f
                    && NameScore(image, "background", "bkg", "frame") > 0)
                .OrderBy(image => image.gameObject.scene.IsValid() ? 0 : 1)
                .ThenByDescending(image => NameScore(image, "background", "bkg", "frame"))
                .ThenByDescending(Area)
                .ThenBy(image => image.name, StringComparer.Ordinal)
                .FirstOrDefault();
        }
        /// <summary>
        /// Masks are excluded with -100. Known wood panel sprite names score 20, 19, 18, then 10
        /// for any other wood panel. All remaining images fall back to NameScore. For example, a
        /// sprite named woodpanel_crafting_240 scores 18.
        /// </summary>
        private static int PanelScore(Image image)
        {
            var sprite = image.sprite != null ? image.sprite.name : "";
            if (sprite.IndexOf("mask", StringComparison.OrdinalIgnoreCase) >= 0
                || image.name.IndexOf("mask", StringComparison.OrdinalIgnoreCase) >= 0) return -100;
            if (sprite.StartsWith("woodpanel_settings", StringComparison.OrdinalIgnoreCase)) return 20;
            if (sprite.StartsWith("woodpanel_512x512", StringComparison.OrdinalIgnoreCase)) return 19;
            if (sprite.StartsWith("woodpanel_crafting", StringComparison.OrdinalIgnoreCase)) return 18;
            if (sprite.StartsWith("woodpanel", StringComparison.OrdinalIgnoreCase)) return 10;
            return NameScore(image, "background", "bkg", "window", "inventory", "panel");
        }
        /// <summary>
        /// Names containing icon, overlay or cursor score -100. Otherwise the earliest preferred
        /// word found scores highest: with five words, the first scores 5 and the last 1. For
        /// example, "InventoryBkg" matches "bkg" in second place and scores 4. No match scores 0.
        /// </summary>
        private static int NameScore(Component component, params string[] preferred)
        {
            var name = component.name;
            if (name.IndexOf("icon", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("overlay", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("cursor", StringComparison.OrdinalIgnoreCase) >= 0)
                return -100;
            for (int i = 0; i < preferred.Length; i++)
                if (name.IndexOf(preferred[i], StringComparison.OrdinalIgnoreCase) >= 0) return preferred.Length - i;
            return 0;
        }
        /// <summary>
        /// Uses the rect's local size, so parent scaling is ignored; the absolute value keeps
        /// negative sizes from flipping the sign.
        /// </summary>
        private static float Area(Image image)
        {
            var rect = image.rectTransform.rect;
            return Mathf.Abs(rect.width * rect.height);
        }
        /// <summary>
        /// Matches sprite names exactly, ignoring case, across every loaded sprite, inactive and
        /// asset ones included. Matches differing only in case are ordered so the pick is
        /// repeatable.
        /// </summary>
        private static Sprite FindNamedSprite(string name)
        {
            return Resources.FindObjectsOfTypeAll<Sprite>()
                .Where(sprite => sprite != null && string.Equals(sprite.name, name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(sprite => sprite.name, StringComparer.Ordinal)
                .FirstOrDefault();
        }
        /// <summary>
        /// Draws a 128×128 warm paper texture with fine grain and darkened edges. It returns a
        /// sliced sprite and hands the texture to the caller to destroy. HideAndDontSave keeps both
        /// out of the hierarchy and out of scene unloads.
        /// </summary>
        private static Sprite CreateProceduralPaper(out Texture2D ownedTexture)
        {
            var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false)
            {
                name = "TeleportEverything procedural parchment",
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Repeat,
                hideFlags = HideFlags.HideAndDontSave
            };
            ownedTexture = texture;
            var pixels = new Color32[128 * 128];
            // A fixed seed advanced by a linear congruential step produces the same grain every
            // run. The top byte of each step gives grain in the range -0.5 to +0.5.
            uint seed = 0x91E10DA5u;
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    seed = seed * 1664525u + 1013904223u;
                    float grain = ((seed >> 24) & 0xFF) / 255f - 0.5f;
                    // Edge is 1 on the outermost pixel and falls linearly to 0 at 20 pixels from
                    // the nearest side. For example, the corner pixel darkens by 0.045 plus grain,
                    // while the center is untouched apart from grain of at most ±0.009.
                    float edge = 1f - Mathf.Clamp01(Mathf.Min(Mathf.Min(x, 127 - x), Mathf.Min(y, 127 - y)) / 20f);
                    float tint = grain * 0.018f - edge * 0.045f;
                    pixels[y * 128 + x] = new Color32(
                        ToByte(0.91f + tint), ToByte(0.84f + tint), ToByte(0.68f + tint * 0.8f), 255);
                }
            }
            texture.SetPixels32(pixels);
            texture.Apply(false, false);
            // The 12-pixel border on every side lets the sprite be sliced so the darkened rim
            // keeps its width at any size. Pixels-per-unit matches the texture size.
            var result = Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f),
                128f, 0, SpriteMeshType.FullRect, new Vector4(12, 12, 12, 12));
            result.name = "TeleportEverything procedural parchment";
            result.hideFlags = HideFlags.HideAndDontSave;
            return result;
        }
        /// <summary>
        /// Draws a white shape whose alpha follows a signed distance to a rounded rectangle, giving
        /// a one-pixel anti-aliased edge. The sprite's border equals the radius on all sides so
        /// that slicing keeps the caps round while the middle stretches.
        /// </summary>
        private static Sprite CreateRoundedShape(int width, int height, int radius, out Texture2D texture)
        {
            texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                name = "TeleportEverything rounded UI shape",
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave
            };
            var pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // dx and dy are how far the pixel center lies beyond the inner rectangle,
                    // which is the shape shrunk by radius. They are negative inside it.
                    float dx = Mathf.Abs(x + 0.5f - width * 0.5f) - (width * 0.5f - radius);
                    float dy = Mathf.Abs(y + 0.5f - height * 0.5f) - (height * 0.5f - radius);
                    float outside = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                        + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
                    // Alpha is 255 at 0.5 pixels or more inside the edge and 0 at 0.5 pixels or
                    // more outside. For 64×32 with radius 16, pixel (0,0) is about 5.9 outside and
                    // gets 0; the center pixel is 15.5 inside and gets 255.
                    byte alpha = (byte)Mathf.Clamp(Mathf.RoundToInt((0.5f - outside) * 255f), 0, 255);
                    pixels[y * width + x] = new Color32(255, 255, 255, alpha);
                }
            }
            texture.SetPixels32(pixels);
            texture.Apply(false, false);
            var sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f),
                100f, 0, SpriteMeshType.FullRect, new Vector4(radius, radius, radius, radius));
            sprite.name = "TeleportEverything rounded UI shape";
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }
        /// <summary>
        /// Converts a 0..1 channel to a byte with rounding, clamping values outside that range to 0
        /// or 255.
        /// </summary>
        private static byte ToByte(float value)
        {
            return (byte)Mathf.Clamp(Mathf.RoundToInt(value * 255f), 0, 255);
        }
        /// <summary>
        /// Selected tabs tint white with light highlights and Gold as the selected color;
        /// unselected tabs tint in browns. Both share a translucent disabled color and a 0.12 s
        /// fade.
        /// </summary>
        private static ColorBlock TabColors(bool selected)
        {
            var colors = ColorBlock.defaultColorBlock;
            colors.normalColor = selected ? Color.white : new Color(0.57f, 0.43f, 0.25f, 1f);
            colors.highlightedColor = selected ? new Color(1f, 0.96f, 0.82f, 1f) : new Color(0.83f, 0.67f, 0.38f, 1f);
            colors.pressedColor = selected ? new Color(0.87f, 0.69f, 0.37f, 1f) : new Color(0.40f, 0.30f, 0.18f, 1f);
            colors.selectedColor = selected ? Gold : new Color(0.76f, 0.60f, 0.34f, 1f);
            colors.disabledColor = new Color(0.31f, 0.27f, 0.21f, 0.58f);
            colors.fadeDuration = 0.12f;
            return colors;
        }
        /// <summary>
        /// An immutable snapshot of how an Image should look: sprite, tint, draw type and an
        /// optional custom material.
        /// </summary>
        private readonly struct ImageAppearance
        {
            /// <summary>
            /// A Sliced request stays Sliced only when the sprite has authored borders. A
            /// spriteless or borderless sprite becomes Simple, while other requested types are kept
            /// as they are.
            /// </summary>
            public ImageAppearance(Sprite sprite, Color color, Image.Type type, Material material = null)
            {
                Sprite = sprite;
                Color = color;
                Material = material;
                Type = type == Image.Type.Sliced
                    ? (sprite != null && HasAuthoredBorder(sprite) ? Image.Type.Sliced : Image.Type.Simple)
                    : type;
            }
            private Sprite Sprite { get; }
            private Color Color { get; }
            private Image.Type Type { get; }
            private Material Material { get; }
            public bool HasSprite => Sprite != null;
            public float Alpha => Color.a;
            /// <summary>
            /// Estimates how light the appearance looks. Without a sprite it is the luma of the
            /// tint. With a sprite, the sprite's atlas region is downsampled on the GPU to 8×8 and
            /// alpha-weighted averaged, then multiplied by the tint. For example, an average of
            /// (0.8,0.7,0.5) with a white tint gives about 0.71. Failures return 0, which reads as
            /// dark.
            /// </summary>
            public float PerceivedLuminance()
            {
                var color = Color;
                if (Sprite == null) return Luma(color.r, color.g, color.b);
                RenderTexture temp = null, previous = RenderTexture.active;
                Texture2D readback = null;
                try
                {
                    var sprite = Sprite;
                    var texture = sprite.texture;
                    if (texture == null || texture.width <= 0 || texture.height <= 0) return 0f;
                    var sourceRect = sprite.textureRect;
                    var scale = new Vector2(sourceRect.width / texture.width, sourceRect.height / texture.height);
                    var offset = new Vector2(sourceRect.x / texture.width, sourceRect.y / texture.height);
                    // The scale and offset passed to Blit crop the blit to the sprite's rectangle
                    // within a shared atlas texture. The sRGB target keeps values close to what is
                    // displayed.
                    temp = RenderTexture.GetTemporary(8, 8, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                    Graphics.Blit(texture, temp, scale, offset);
                    RenderTexture.active = temp;
                    readback = new Texture2D(8, 8, TextureFormat.RGBA32, false);
                    readback.ReadPixels(new Rect(0, 0, 8, 8), 0, 0);
                    readback.Apply(false);
                    float r = 0f, g = 0f, b = 0f, alpha = 0f;
                    foreach (var pixel in readback.GetPixels())
                    {
                        r += pixel.r * pixel.a; g += pixel.g * pixel.a;
                        b += pixel.b * pixel.a; alpha += pixel.a;
                    }
                    // A fully transparent sprite has no color to measure, so it scores 0.
                    if (alpha <= 0f) return 0f;
                    return Luma((r / alpha) * color.r, (g / alpha) * color.g, (b / alpha) * color.b);
                }
                catch (Exception) { return 0f; }
                finally
                {
                    // The previously active render target is restored and the temporary objects
                    // released on every path, including early returns and exceptions.
                    RenderTexture.active = previous;
                    if (temp != null) RenderTexture.ReleaseTemporary(temp);
                    if (readback != null) UnityEngine.Object.Destroy(readback);
                }
            }
            /// <summary>
            /// Weighted sum of the channels, weighting green most and blue least.
            /// </summary>
            private static float Luma(float r, float g, float b)
            {
                return 0.299f * r + 0.587f * g + 0.114f * b;
            }
            /// <summary>
            /// True when any of the four sprite border sides is non-zero.
            /// </summary>
            private static bool HasAuthoredBorder(Sprite sprite)
            {
                var border = sprite.border;
                return Mathf.Abs(border.x) > 0f || Mathf.Abs(border.y) > 0f
                    || Mathf.Abs(border.z) > 0f || Mathf.Abs(border.w) > 0f;
            }
            /// <summary>
            /// Tries the named wood panel sprites in this fixed order. If none is loaded, the
            /// result is a spriteless appearance tinted Wood.
            /// </summary>
            public static ImageAppearance NativePanelFallback()
            {
                var sprite = FindNamedSprite("woodpanel_crafting_240")
                    ?? FindNamedSprite("woodpanel_crafting")
                    ?? FindNamedSprite("woodpanel_settings")
                    ?? FindNamedSprite("woodpanel_512x512");
                return new ImageAppearance(sprite,
                    sprite != null ? Color.white : Wood,
                    Image.Type.Sliced);
            }
            /// <summary>
            /// A null image gives a spriteless appearance with the fallback color and type. A real
            /// image's material is kept only when it differs from the default UI material, so Apply
            /// can reset targets to the default.
            /// </summary>
            public static ImageAppearance From(Image image, Color fallbackColor, Image.Type fallbackType)
            {
                if (image == null)
                    return new ImageAppearance(null, fallbackColor, fallbackType);
                return new ImageAppearance(image.sprite, image.color, image.type,
                    image.material != null && image.material != UnityEngine.UI.Graphic.defaultGraphicMaterial
                        ? image.material : null);
            }
            /// <summary>
            /// Keeps its own sprite when it has one. Otherwise it adopts the given sprite with the
            /// same color and material, sliced or Simple depending on the sprite's borders.
            /// </summary>
            public ImageAppearance WithSpriteFallback(Sprite sprite)
            {
                if (Sprite != null || sprite == null) return this;
                return new ImageAppearance(sprite, Color, Image.Type.Sliced, Material);
            }
            /// <summary>
            /// Formats the look as sprite name, hex RGBA color, and material name when one is set.
            /// </summary>
            public string Describe()
            {
                return (Sprite != null ? Sprite.name : "none") + "/"
                    + UnityEngine.ColorUtility.ToHtmlStringRGBA(Color)
                    + (Material != null ? "/" + Material.name : "");
            }
            /// <summary>
            /// The sprite and draw type change only when this appearance has a sprite, so a
            /// spriteless look recolors whatever the target already shows. Color and material are
            /// always overwritten, and a null material returns the target to the default UI
            /// material.
            /// </summary>
            public void Apply(Image target)
            {
                if (target == null) return;
                if (Sprite != null)
                {
                    target.sprite = Sprite;
                    target.type = Type;
                }
                target.color = Color;
                target.material = Material;
            }
        }
        /// <summary>
        /// The native title text's font, material and color; the default value has IsValid false
        /// and applies nothing.
        /// </summary>
        private readonly struct TitleLook
        {
            private TitleLook(TMP_FontAsset font, Material material, Color color)
            {
                IsValid = true;
                Font = font;
                Material = material;
                Color = color;
            }
            public bool IsValid { get; }
            private TMP_FontAsset Font { get; }
            private Material Material { get; }
            public Color Color { get; }
            /// <summary>
            /// Invalid when the source or its font is missing or unusable, and also on any
            /// exception. The color is made opaque.
            /// </summary>
            public static TitleLook From(TMP_Text source)
            {
                try
                {
                    if (source == null || source.font == null || !IsUsableFont(source.font))
                        return default(TitleLook);
                    var color = source.color;
                    color.a = 1f;
                    return new TitleLook(source.font, source.fontSharedMaterial, color);
                }
                catch (Exception) { return default(TitleLook); }
            }
            public void Apply(TMP_Text label, Color color)
            {
                if (!IsValid) return;
                label.font = Font;
                if (Material != null) label.fontSharedMaterial = Material;
                label.color = color;
            }
            public string Describe()
            {
                if (!IsValid) return "fallback";
                return (Font != null ? Font.name : "?") + "/"
                    + UnityEngine.ColorUtility.ToHtmlStringRGBA(Color)
                    + (Material != null ? "/" + Material.name : "");
            }
        }
        /// <summary>
        /// The native tab's selected-state sprite, its tint and the text color for unselected tabs.
        /// </summary>
        private readonly struct TabLook
        {
            private TabLook(Sprite sprite, Image.Type type, Color tint, Color unselectedText, string source)
            {
                SelectedSprite = sprite; SelectedType = type; SelectedTint = tint;
                UnselectedText = unselectedText; Source = source;
            }
            public Sprite SelectedSprite { get; }
            public Image.Type SelectedType { get; }
            public Color SelectedTint { get; }
            public Color UnselectedText { get; }
            private string Source { get; }
            public bool HasSelectedSprite => SelectedSprite != null;
            /// <summary>
            /// Without a tab, or on any error, the result has no selected sprite, a white tint and
            /// light grey text, which sends callers down their fallback tab paths.
            /// </summary>
            public static TabLook From(Button tab)
            {
                var fallbackText = new Color(0.78f, 0.78f, 0.78f, 1f);
                try
                {
                    if (tab == null)
                        return new TabLook(null, Image.Type.Sliced, Color.white, fallbackText, "fallback");
                    var state = tab.spriteState;
                    // The selected look is taken from the disabled sprite first, then the selected
                    // sprite, then the highlighted one.
                    var selected = state.disabledSprite ?? state.selectedSprite ?? state.highlightedSprite;
                    var themed = tab.targetGraphic as Image ?? tab.GetComponent<Image>();
                    var tint = tab.colors.disabledColor;
                    tint.a = 1f;
                    float tintMax = Mathf.Max(tint.r, Mathf.Max(tint.g, tint.b));
                    float tintMin = Mathf.Min(tint.r, Mathf.Min(tint.g, tint.b));
                    // The disabled tint is made opaque. It becomes white when its brightest
                    // channel is under 0.6 or its channels differ by less than 0.06. For example,
                    // (0.5,0.5,0.5) becomes white and (0.9,0.7,0.4) is kept.
                    if (tintMax < 0.6f || tintMax - tintMin < 0.06f) tint = Color.white;
                    var label = tab.GetComponentInChildren<TMP_Text>(true);
                    var textColor = fallbackText;
                    if (label != null)
                    {
                        var candidate = label.color;
                        candidate.a = 1f;
                        // The tab label's color becomes the unselected text color only when it is
                        // bright, with luma above 0.5; darker labels keep the light grey default.
                        if (0.299f * candidate.r + 0.587f * candidate.g + 0.114f * candidate.b > 0.5f)
                            textColor = candidate;
                    }
                    // A near-white tint on the same sprite the tab already shows would look
                    // identical to unselected, so no selected sprite is recorded in that case.
                    bool nearWhiteTint = tint.r > 0.9f && tint.g > 0.9f && tint.b > 0.9f;
                    if (selected != null && nearWhiteTint
                        && selected == (themed != null ? themed.sprite : null))
                        selected = null;
                    var type = selected != null && selected.border != Vector4.zero
                        ? Image.Type.Sliced : Image.Type.Simple;
                    return new TabLook(selected, type, tint, textColor, tab.name);
                }
                catch (Exception)
                {
                    return new TabLook(null, Image.Type.Sliced, Color.white, fallbackText, "fallback");
                }
            }
            public string Describe()
            {
                return SelectedSprite == null ? "none"
                    : Source + ":" + SelectedSprite.name + "/" + UnityEngine.ColorUtility.ToHtmlStringRGBA(SelectedTint);
            }
        }
        /// <summary>
        /// The native font, material, color and size of a text element; the default value has
        /// IsValid false and applies nothing.
        /// </summary>
        private readonly struct TextLook
        {
            private TextLook(TMP_FontAsset font, Material material, Color color, float size)
            {
                IsValid = true;
                Font = font;
                Material = material;
                Color = color;
                Size = size;
            }
            public bool IsValid { get; }
            private TMP_FontAsset Font { get; }
            private Material Material { get; }
            private Color Color { get; }
            private float Size { get; }
            public static TextLook From(TMP_Text source)
            {
                try
                {
                    if (source == null || source.font == null || !IsUsableFont(source.font))
                        return default(TextLook);
                    var color = source.color;
                    color.a = 1f;
                    return new TextLook(source.font, source.fontSharedMaterial, color, source.fontSize);
                }
                catch (Exception) { return default(TextLook); }
            }
            /// <summary>
            /// Always copies font and material, adds color and size on request, and ignores a size
            /// that is zero or negative. Size turns on auto-sizing with Size as the maximum and the
            /// smaller of 12 and Size as the minimum. For example, 18 allows 12 to 18, while 10
            /// stays at exactly 10.
            /// </summary>
            public void Apply(TMP_Text label, bool withColor, bool withSize)
            {
                if (!IsValid || label == null) return;
                label.font = Font;
                if (Material != null) label.fontSharedMaterial = Material;
                if (withColor) label.color = Color;
                if (!withSize || Size <= 0f) return;
                label.fontSize = Size;
                label.enableAutoSizing = true;
                label.fontSizeMax = Size;
                label.fontSizeMin = Mathf.Min(12f, Size);
            }
            public string Describe()
            {
                if (!IsValid) return "fallback";
                return (Font != null ? Font.name : "?") + "/"
                    + UnityEngine.ColorUtility.ToHtmlStringRGBA(Color) + "/"
                    + Size.ToString("0.#", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// A native control's transition, colors and sprite states; the default value has IsValid
        /// false and applies nothing.
        /// </summary>
        private readonly struct SelectableAppearance
        {
            private SelectableAppearance(ColorBlock colors, SpriteState spriteState, Selectable.Transition transition)
            {
                IsValid = true;
                Colors = colors;
                SpriteState = spriteState;
                Transition = transition;
            }
            private bool IsValid { get; }
            private ColorBlock Colors { get; }
            private SpriteState SpriteState { get; }
            private Selectable.Transition Transition { get; }
            /// <summary>
            /// Animation transitions become ColorTint, since the copied controls do not share the
            /// native animator.
            /// </summary>
            public static SelectableAppearance From(Selectable native)
            {
                if (native == null) return default(SelectableAppearance);
                return new SelectableAppearance(native.colors, native.spriteState,
                    native.transition == Selectable.Transition.Animation
                        ? Selectable.Transition.ColorTint : native.transition);
            }
            public void Apply(Selectable target)
            {
                if (!IsValid || target == null) return;
                target.transition = Transition;
                target.colors = Colors;
                target.spriteState = SpriteState;
            }
        }
        /// <summary>
        /// The native button's background, color blocks, sprite states and transition, with a Gold
        /// selected variant.
        /// </summary>
        private readonly struct ButtonAppearance
        {
            private ButtonAppearance(ImageAppearance image, ColorBlock colors, ColorBlock selectedColors,
                SpriteState spriteState,
                Selectable.Transition transition)
            {
                Background = image;
                Colors = colors;
                SelectedColors = selectedColors;
                SpriteState = spriteState;
                Transition = transition;
            }
            public ImageAppearance Background { get; }
            public ColorBlock Colors { get; }
            public ColorBlock SelectedColors { get; }
            public SpriteState SpriteState { get; }
            public Selectable.Transition Transition { get; }
            /// <summary>
            /// Without a native button, the small button sprite is used when found, with sprite
            /// swapping; otherwise a ButtonColor block with color tinting. In both cases the
            /// selected colors set normal and highlighted to Gold.
            /// </summary>
            public static ButtonAppearance From(Button button)
            {
                var smallNormal = FindNamedSprite("button_small");
                var smallHighlight = FindNamedSprite("button_small_highlight")
                    ?? FindNamedSprite("button_highlight");
                var smallPressed = FindNamedSprite("button_small_pressed");
                var disabled = FindNamedSprite("button_disabled");
                if (button == null)
                {
                    var fallback = CreateFallbackColors(smallNormal != null);
                    var fallbackSelected = fallback;
                    fallbackSelected.normalColor = Gold;
                    fallbackSelected.highlightedColor = Gold;
                    var fallbackState = CreateFallbackSpriteState(smallHighlight, smallPressed, disabled);
                    return new ButtonAppearance(new ImageAppearance(smallNormal,
                            smallNormal != null ? Color.white : ButtonColor, Image.Type.Sliced),
                        fallback, fallbackSelected, fallbackState,
                        smallNormal != null ? Selectable.Transition.SpriteSwap : Selectable.Transition.ColorTint);
                }
                var colors = button.colors;
                var selectedColors = colors;
                selectedColors.normalColor = Gold;
                selectedColors.highlightedColor = Gold;
                var spriteState = button.spriteState;
                // Sprite states the native button leaves empty are filled from the named
                // small-button sprites; states it already sets are kept.
                if (spriteState.highlightedSprite == null) spriteState.highlightedSprite = smallHighlight;
                if (spriteState.pressedSprite == null) spriteState.pressedSprite = smallPressed;
                if (spriteState.disabledSprite == null) spriteState.disabledSprite = disabled;
                return new ButtonAppearance(
                    ImageAppearance.From(button.targetGraphic as Image, ButtonColor, Image.Type.Sliced)
                        .WithSpriteFallback(smallNormal),
                    colors,
                    selectedColors,
                    spriteState,
                    button.transition == Selectable.Transition.Animation
                        ? Selectable.Transition.ColorTint : button.transition);
            }
            /// <summary>
            /// With a native sprite, the normal tint is white so the art shows unchanged; without
            /// one, ButtonColor supplies the fill. Highlight is Gold, press a darker gold, and
            /// disabled a translucent brown.
            /// </summary>
            private static ColorBlock CreateFallbackColors(bool hasNativeSprite)
            {
                var colors = ColorBlock.defaultColorBlock;
                colors.normalColor = hasNativeSprite ? Color.white : ButtonColor;
                colors.highlightedColor = Gold;
                colors.pressedColor = new Color(0.72f, 0.51f, 0.18f, 1f);
                colors.disabledColor = new Color(0.25f, 0.22f, 0.17f, 0.55f);
                return colors;
            }
            /// <summary>
            /// The highlight sprite doubles as the selected sprite. Any argument left null leaves
            /// that state without a sprite.
            /// </summary>
            private static SpriteState CreateFallbackSpriteState(Sprite highlighted, Sprite pressed, Sprite disabled)
            {
                return new SpriteState
                {
                    highlightedSprite = highlighted,
                    pressedSprite = pressed,
                    selectedSprite = highlighted,
                    disabledSprite = disabled
                };
            }
        }
    }
}
