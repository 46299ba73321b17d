/*
 * Builds the rows, headings, cards, hover tips and status pages that fill the configuration
 * panel's scrolling content. Row-based helpers place controls on a grid of RowStep pixels counted
 * by _rows, measure wrapped text with TextMeshPro to grow a block when needed, and add the rows
 * they used back to _rows. Hover tips are built hidden under _window, through the theme's native
 * tooltip when it provides one and otherwise as a self-drawn box, and ControlTip or
 * RowTooltipRelay components show them. The Overview, Development and QuickTeleport pages place
 * cards at fixed coordinates, raise _contentExtent to cover them and reset _rows to zero. The
 * BepInEx chainloader scans for optional mods are cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Branomex.Shared.ConfigurationUi;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TeleportEverything.ConfigurationUi;

internal sealed partial class ConfigurationPanel : IDisposable
{
    private void TextBlockRow(string text, int rows, int offset = 0)
    {
        // The block's top comes from the rows already used plus offset. In compact mode the row
        // count grows to fit the measured text: with RowStep 50 and text 120 high, rows becomes
        // ceil((120 + 8) / 50) = 3, so the label is 3 * 50 - 8 = 142 high and _rows advances by 3.
        // Outside compact mode the requested row count is kept as given.
        var y = _rows * RowStep + offset;
        var block = Label(_content, text, 16f, y + 4, 1056f, rows * RowStep - 8, 16f, true);
        if (_compact)
        {
            rows = Math.Max(rows,
                (int)Math.Ceiling((block.GetPreferredValues(block.text, 1056f, float.PositiveInfinity).y +
                                   8f) / RowStep));
        }
        Place(block.rectTransform, 16f, y + 4, 1056f, rows * RowStep - 8);
        _rows += rows;
    }
    private void WarningRow(string text, bool conflict = true)
    {
        var message = FlowLabelRow(text);
        // A conflict is drawn in a red tone; any other warning is drawn in amber.
        message.color = conflict ? new Color(1f, 0.48f, 0.40f) : new Color(1f, 0.78f, 0.25f);
    }
    private void QuickTeleportRiskWarningRows(
        System.Collections.Generic.IReadOnlyList<(string Heading, string Details)> warnings)
    {
        // An empty list adds no rows at all.
        if (warnings.Count == 0) return;
        float y0 = _rows * RowStep + 8;
        var y = y0;

        foreach (var (heading, details) in warnings)
        {
            // Each label starts 200 high. ForceMeshUpdate makes preferredHeight reflect the actual
            // text before the block is resized to it, with a 36 px minimum and a 4 px gap below.
            var block = Label(_content, UiText.Get(heading) + ": " + UiText.Get(details), 16f, y, 1056f, 200f,
                18f, true);
            block.color = new Color(1f, 0.78f, 0.25f);
            block.ForceMeshUpdate();
            var blockH = Math.Max(36f, block.preferredHeight + 8f);
            Place((RectTransform)block.transform, 16f, y, 1056f, blockH);
            y += blockH + 4f;
        }
        // The trailing 4 px gap is removed before converting to rows, and at least one row is
        // used. Example: blocks 40 and 60 high move y by 44 + 64 = 108, used is 104, and with
        // RowStep 50 ceil(2.08) gives 3 rows.
        var used = y - y0 - 4f;
        _rows += Math.Max(1, (int)Math.Ceiling(used / RowStep));
    }
    private bool ModuleHasIssue(string tab)
    {
        // A module that is unknown, or installed with no version (empty Version), never shows an
        // issue. Otherwise a known conflict, or any draft of that module with an error, or a
        // loaded draft with compatibility warnings or a warning containing "migrat" in any case,
        // marks the tab.
        if (!_modules.TryGetValue(tab, out var module)) return false;
        if (module.Version.Length == 0) return false;
        return ModuleDiscovery.HasKnownConflict(tab) || _drafts.Values.Any(d =>
            d.Module.Name == tab && (d.Error.Length > 0 ||
                                     (d.Loaded && (d.View.CompatibilityWarnings.Count > 0 ||
                                                   d.View.Warnings.Any(w =>
                                                       w.IndexOf("migrat", StringComparison.OrdinalIgnoreCase) >= 0)))));
    }
    private TMP_Text Heading(Transform parent, string text, float x, float y, float w, float h, float size = 24f)
    {
        var label = Label(parent, text, x, y, w, h, size, true);
        _theme.StyleTitle(label);
        // The dark brown is set after StyleTitle so it takes precedence over the theme colour on
        // light paper.
        if (_theme.IsLightPaper(parent)) label.color = new Color(0.26f, 0.17f, 0.08f);
        return label;
    }
    private void GroupRow(string title, int offset = 0)
    {
        // The post-increment uses the current row for y and then reserves exactly one row for the
        // heading.
        var y = _rows++ * RowStep + offset;
        // A title such as "A / B" is split and each part is localized separately, then joined
        // again with " / ".
        var localized = string.Join(" / ", title.Split(new[] { " / " }, StringSplitOptions.None)
            .Select(UiText.Get));
        var heading = Heading(_content, localized, 16f, y + (_compact ? 2 : 10), 1056f, 36f, 24f);
        // The suffix checks run against the untranslated title with ordinal comparison, so
        // localization does not affect which suffix appears.
        if (title.EndsWith("Basements", StringComparison.Ordinal))
        {
            BasementsSuffix(heading, y + (_compact ? 2 : 10));
        }
        else if (title.EndsWith("PulledByCreatures", StringComparison.Ordinal))
        {
            PullingModsSuffix(heading, y + (_compact ? 2 : 10));
        }
        // A 1 px divider sits under the heading, 40 px down in compact mode and 55 px otherwise.
        Place(Box(_content, "Section divider", new Color(0.72f, 0.51f, 0.22f, 0.7f)), 16f, y + (_compact ? 40 : 55),
            1056f, 1f);
    }
    /// <summary>
    /// The first call runs the scan and stores the result in the nullable static, and later calls
    /// reuse it for the rest of the session.
    /// </summary>
    private static (bool Basements, bool Undercroft) DungeonModsInstalled() =>
        _dungeonMods ?? (_dungeonMods = ScanDungeonMods()).Value;
    private static (bool Basements, bool Undercroft) ScanDungeonMods()
    {
        try
        {
            var plugins = Chainloader.PluginInfos;
            // The first mod is detected by an exact GUID key. The second is detected by a
            // case-insensitive substring match on any plugin's GUID or name.
            return (plugins.ContainsKey("com.samplemaker.Basement"),
                plugins.Values.Any(info =>
                    info.Metadata.GUID.IndexOf("undercroft", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    info.Metadata.Name.IndexOf("undercroft", StringComparison.OrdinalIgnoreCase) >= 0));
        }
        catch (Exception)
        {
            // If the plugin table cannot be read, both mods are reported as installed, so no "not
            // installed" suffix is drawn.
            return (true, true);
        }
    }
    private void BasementsSuffix(TMP_Text headingLabel, float headingY)
    {
        var (basements, undercroft) = DungeonModsInstalled();
        // The suffix only appears when at least one of the two mods is missing.
        if (basements && undercroft) return;
        var tipBody = new List<string>();
        if (!basements)
            tipBody.Add(UiText.Get(_basementsNotice ??
                                   "Basements is not installed. Basement preferences are retained for future use."));
        if (!undercroft)
            tipBody.Add(UiText.Get(
                "OdinsUndercroft is not installed. Its dungeon preferences are retained for future use."));
        // The tip title names the missing mod. When both are missing, it uses the first mod's name
        // and the body lists both notices, one per line.
        ModStatusSuffix(headingLabel, headingY, basements ? "OdinsUndercroft" : "Basements",
            string.Join("\n", tipBody), ("Basements", basements), ("OdinsUndercroft", undercroft));
    }
    private static (bool OdinHorse, bool BeastsOfBurden) PullingModsInstalled() =>
        _pullingMods ?? (_pullingMods = ScanPullingMods()).Value;
    private static (bool OdinHorse, bool BeastsOfBurden) ScanPullingMods()
    {
        try
        {
            var plugins = Chainloader.PluginInfos;
            // Both mods are detected by exact GUID keys in the chainloader's plugin table.
            return (plugins.ContainsKey("horsemaker.OdinHorse"),
                plugins.ContainsKey("org.bepinex.plugins.beasts_of_burden"));
        }
        catch (Exception)
        {
            // As with the dungeon scan, failure reports both as installed and hides the suffix.
            return (true, true);
        }
    }
    private void PullingModsSuffix(TMP_Text headingLabel, float headingY)
    {
        var (odinHorse, beasts) = PullingModsInstalled();
        // The tip says one mod is enough, but the suffix is still shown whenever either of the two
        // is missing.
        if (odinHorse && beasts) return;
        ModStatusSuffix(headingLabel, headingY, "Creatures pulling carts",
            UiText.Get(
                "OdinHorse and BeastsOfBurdenNeo let creatures pull carts; one of them is enough. Without such a mod these settings have no effect and are kept for later."),
            ("OdinHorse", odinHorse), ("BeastsOfBurdenNeo", beasts));
    }
    private void ModStatusSuffix(TMP_Text headingLabel, float headingY, string tipTitle, string tipBody,
        params (string Name, bool Installed)[] mods)
    {
        // Each mod becomes a " · name: installed" or " · name: not installed" segment, formatted
        // through UiText, and the segments are concatenated.
        var shown = string.Concat(mods.Select(mod => " · " + UiText.Format(mod.Installed
            ? "{0}: installed"
            : "{0}: not installed", mod.Name)));
        // The suffix starts 16 px in, plus the heading's measured single-line width, so it follows
        // the end of the heading text.
        var suffixX = 16f + headingLabel.GetPreferredValues(headingLabel.text, 1056f,
            float.PositiveInfinity).x;
        var suffix = Label(_content, shown, suffixX, headingY + 7f, 700f, 26f, 16f, false);
        suffix.textWrappingMode = TextWrappingModes.NoWrap;
        suffix.color = _theme.StatusColor(StatusTone.Muted);
        // Measuring against a 10000 px width prevents wrapping. Six pixels of padding are added,
        // and the result is capped at the 700 px label width.
        var suffixW = Mathf.Min(700f, suffix.GetPreferredValues(shown, 10000f, float.PositiveInfinity).x + 6f);
        // The transparent box is the hover target over the suffix. Its raycastTarget is enabled so
        // it catches the pointer even though nothing visible is drawn.
        var hover = Box(_content, "Mod status hover", new Color(0f, 0f, 0f, 0f));
        Place(hover, suffixX, headingY + 7f, suffixW, 26f);
        hover.GetComponent<Image>().raycastTarget = true;
        AddHoverTip(hover.gameObject, hover, UiText.Get(tipTitle), tipBody, 420f, true);
    }
    private RectTransform Card(string name, float x, float y, float w, float h, bool module = false)
    {
        // The white base colour is replaced by the theme's module-card or paper styling just
        // below.
        var box = Box(_content, module ? "Paper module card " + name : "Paper " + name, Color.white);
        Place(box, x, y, w, h);
        if (module) _theme.ModuleCard(box.GetComponent<Image>());
        else _theme.Paper(box.GetComponent<Image>());
        return box;
    }
    /// <summary>
    /// The compact layout uses 50 px rows and the normal layout 76 px. ControlDy raises controls by
    /// 13 px in compact rows.
    /// </summary>
    private int RowStep => _compact ? 50 : 76;
    private int ControlDy => _compact ? -13 : 0;
    /// <summary>
    /// Because of short-circuiting, AddTooltip is only called when the theme reports native tooltip
    /// support. Only the title is localized here.
    /// </summary>
    private bool NativeTip(GameObject owner, string title, string text) =>
        _theme.HasNativeTooltip && _theme.AddTooltip(owner, UiText.Get(title), text) != null;
    private bool StyleTip(Image box, TMP_Text title, TMP_Text body)
    {
        // Returning false tells callers to apply their own fallback colours.
        if (!_theme.HasTooltipBackground) return false;
        _theme.TooltipBackground(box);
        _theme.TooltipTopic(title);
        _theme.TooltipBody(body);
        return true;
    }
    private void AddActionTip(Button button, string title, string help, float width)
    {
        // The help text is localized here, while the title is passed through unchanged.
        AddHoverTip(button.gameObject, (RectTransform)button.transform, title, UiText.Get(help), width, false);
    }
    private void AddHoverTip(GameObject owner, RectTransform ownerRect, string title, string text, float width,
        bool pageScoped)
    {
        // When the native tooltip succeeds, no custom tip object is created.
        if (NativeTip(owner, title, text)) return;
        // The tip is parented to _window rather than the scrolling content, and ControlTip is also
        // bounded by _window.
        var tip = Box(_window, "Action tip", new Color(0.015f, 0.015f, 0.015f, 0.93f));
        Place(tip, 0, 0, width, 88f);
        var heading  = Heading(tip, title, 12f, 8f, width - 24f, 22f, 17f);
        // 46 is only an initial body height; the body and tip are resized once the text is
        // measured.
        var body     = Label(tip, text, 12f, 34f, width - 24f, 46f, 14f, false);
        if (!StyleTip(tip.GetComponent<Image>(), heading, body))
        {
            heading.color = new Color(.98f, .96f, .90f);
            body.color = new Color(.94f, .92f, .87f);
        }
        // The measured body height has a 20 px floor.
        var bodyH = Mathf.Max(20f, body.GetPreferredValues(body.text, width - 24f, float.PositiveInfinity).y);
        Place(body.rectTransform, 12f, 34f, width - 24f, bodyH + 2f);
        // Final tip height is the measured body plus 46, which leaves room for the heading
        // above the body.
        Place(tip, 0, 0, width, bodyH + 46f);
        // Raycasts are disabled on every graphic in the tip so it never intercepts pointer events
        // meant for the control under it.
        foreach (var g in tip.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = false;
        // The tip starts hidden; the ControlTip added below shows it while the owner is hovered.
        tip.gameObject.SetActive(false);
        // Page-scoped tips are recorded in _rowTips along with the row tips.
        if (pageScoped)
        {
            _rowTips.Add(tip.gameObject);
        }
        // The tip follows the pointer, stays within the window, and is dismissed when the owning
        // control is activated.
        var hover = owner.AddComponent<ControlTip>();
        hover.Target = tip.gameObject;
        hover.Bounds = _window;
        hover.Owner = ownerRect;
        hover.FollowPointer = true;
        hover.DismissOnActivate = true;
    }
    private RectTransform BeginRowTip(int y, string title, string help)
    {
        // A zero-sized group object under _content is returned to the caller. When help is empty,
        // the group carries no tip at all.
        var owner = new GameObject("Setting row group", typeof(RectTransform));
        owner.transform.SetParent(_content, false);
        var ownerRect = (RectTransform)owner.transform;
        Place(ownerRect, 0, 0, 0, 0);
        if (string.IsNullOrEmpty(help)) return ownerRect;
        var hover = Box(ownerRect, "Row hover", new Color(0, 0, 0, 0));
        // The invisible hover strip covers the full row width at y, RowStep - 2 high, so the whole
        // row responds to the pointer.
        Place(hover, 8f, y, 1076f, RowStep - 2);
        hover.GetComponent<Image>().raycastTarget = true;
        if (_theme.HasNativeTooltip)
        {
            // The native tooltip is attached to a separate object with the same rectangle, and
            // RowTooltipRelay links it to the hover strip. If AddTooltip returns null, the code
            // falls through to the self-drawn tip.
            var source = new GameObject("Row tooltip", typeof(RectTransform));
            source.transform.SetParent(ownerRect, false);
            Place((RectTransform)source.transform, 8f, y, 1076f, RowStep - 2);
            var nativeTip = _theme.AddTooltip(source, title, help);
            if (nativeTip != null)
            {
                var relay = owner.AddComponent<RowTooltipRelay>();
                relay.Tooltip = nativeTip;
                relay.Hover = hover.gameObject;
                return ownerRect;
            }
        }
        var tip = Box(_window, "Row tip", Color.white);
        Place(tip, 0, 0, 520f, 88f);
        var surface = tip.GetComponent<Image>();
        var heading = Heading(tip, title, 12f, 8f, 496f, 26f, 18f);
        var body = Label(tip, help, 12f, 36f, 496f, 46f, 15f, false);
        if (!StyleTip(surface, heading, body))
        {
            // Without theme tooltip styling, a light theme gets paper with dark brown text, and
            // any other theme gets the panel surface.
            if (_theme.LightSurface)
            {
                _theme.Paper(surface);
                tip.name = "Paper row tip";
                heading.color = new Color(0.26f, 0.17f, 0.08f);
                body.color = new Color(0.28f, 0.22f, 0.14f);
            }
            else
            {
                _theme.Panel(surface);
            }
        }
        var opaque = surface.color;
        // Alpha is raised to at least 0.96 so the row tip stays nearly opaque over the content
        // behind it.
        opaque.a = Mathf.Max(opaque.a, .96f);
        surface.color = opaque;
        var bodyH = Mathf.Max(20f, body.GetPreferredValues(body.text, 496f, float.PositiveInfinity).y);
        Place(body.rectTransform, 12f, 36f, 496f, bodyH + 2f);
        // The height is the body plus 50 px, covering the heading above a body that starts 36 px
        // down.
        Place(tip, 0, 0, 520f, bodyH + 50f);
        foreach (var g in tip.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = false;
        tip.gameObject.SetActive(false);
        _rowTips.Add(tip.gameObject);
        // Unlike action tips, row tips stay open when the row is activated, and the hover strip,
        // not the group, is their owner.
        var relayFallback = owner.AddComponent<ControlTip>();
        relayFallback.Target = tip.gameObject;
        relayFallback.Bounds = _window;
        relayFallback.Owner = hover;
        relayFallback.FollowPointer = true;
        relayFallback.DismissOnActivate = false;
        return ownerRect;
    }
    private void SupportCard(float x, float y, float height)
    {
        // The support card is always 395 px wide; only its position and height vary by caller.
        var box = Card("Optional support", x, y, 395f, height);
        Heading(box, "Support development", 20f, 14f, 355f, 34f, 22f);
        Label(box, Support, 20f, 55f, 355f, 104f, 16f, true);
        Label(box, UiText.Get("Follow project updates on Ko-fi for development news."), 20f, 164f, 355f, 42f, 15f, true);
        Button(box, "Optional Ko-fi tip", 20f, 216f, 355f, () => OpenLink("https://ko-fi.com/examplecreator"), true, forTab: true);
        Button(box, "View project updates", 20f, 264f, 355f, () => OpenLink("https://ko-fi.com/examplecreator"), true, forTab: true);
    }
    private void Overview()
    {
        // Warnings from three sources are grouped by mod name, keeping the first of each group. A
        // mod that appears in several sources is listed once, using the earliest source's warning.
        var conflicts = ModuleDiscovery.QuickTeleportWarnings()
            .Concat(ModuleDiscovery.LegacyTransportWarnings())
            .Concat(_drafts.Values.Where(d => d.Loaded).SelectMany(d => d.View.CompatibilityWarnings))
            .GroupBy(w => w.ModName)
            .Select(g => g.First())
            .ToArray();
        var y = 12f;
        foreach (var warning in conflicts)
        {
            var message = ModuleDiscovery.FormatWarning(warning);
            var block = Label(_content, message, 16f, y, 1056f, 68f, 16f, true);
            block.color = new Color(1f, 0.48f, 0.40f);
            // Each warning block is its measured height plus 8 px, with a 40 px minimum and a 12
            // px gap below.
            var blockH = Mathf.Max(40f, block.GetPreferredValues(block.text, 1056f, float.PositiveInfinity).y + 8f);
            Place(block.rectTransform, 16f, y, 1056f, blockH);
            y += blockH + 12f;
        }
        if (conflicts.Length > 0) y += 4f;
        int cards = 0;
        // Cards follow each module's position in ModuleTabs. A name not in that array gets index
        // -1 and sorts first.
        foreach (var module in _modules.Values.OrderBy(module => Array.IndexOf(ModuleTabs, module.Name)))
        {
            var tab = module.Name;
            // Cards are 84 px high and spaced 88 px apart, leaving 4 px between them.
            var overview = Card(module.Name, 16f, y + cards * 88f, 645f, 84f, true);
            var title = module.Name == "QuickTeleport" ? module.Name : "Teleport" + module.Name;
            var installed = module.Version.Length > 0;
            // Only an explicit false counts as disabled.
            var disabled = module.IsEnabled == false;
            var installedText = installed ? disabled ? "Disabled" : "Installed" : "Not installed";
            // Titles longer than 24 characters drop from 21 to 18 pt, and anything still too wide
            // is cut with an ellipsis.
            var heading = Heading(overview, title, 18f, 14f, 250f, 29f, title.Length > 24 ? 18 : 21);
            heading.textWrappingMode = TextWrappingModes.NoWrap;
            heading.overflowMode = TextOverflowModes.Ellipsis;
            var state = Label(overview, installedText, 278f, 16f, 96f, 26f, 12f, true);
            state.color = disabled ? _theme.StatusColor(StatusTone.Muted, overview)
                                   : installed ? _theme.StatusColor(StatusTone.Ok, overview)
                                               : _theme.StatusColor(StatusTone.Error, overview);
            if (module.Version.Length > 0)
            {
                var version = Label(overview, UiText.Format("Version {0}", module.Version), 382f, 16f, 108f, 26f,
                    15f, true);
                version.alignment = TextAlignmentOptions.TopRight;
                version.color = _theme.StatusColor(StatusTone.Ok, overview);
            }
            // A module with a configuration exchange is always "Configuration available".
            // Otherwise QuickTeleport reports its install state, Items reports development, and
            // any other module shows its Unavailable text.
            var status = module.Name == "QuickTeleport"
                ? module.Exchange != null ? "Configuration available"
                                          : installed ? "Installed version does not expose panel settings"
                                                      : "Optional module; install QuickTeleport to use its settings"
                : module.Exchange != null ? "Configuration available"
                : module.Name == "Items" ? "In development" : module.Unavailable;
            Label(overview, status, 18f, 47f, 472f, 32f, 15f, true);
            // The closure captures the per-iteration local tab, so each button opens its own
            // module. It then sets _redraw so the panel rebuilds on that tab.
            Button(overview, "Open", 507f, 21f, 120f, () => { _tab = tab; _redraw = true; }, true, forTab: true);
            cards++;
        }
        SupportCard(681f, y, 316f);
        // Example: three cards starting at y = 12 end at 12 + 3 * 88 - 4 = 272, so the extent
        // becomes at least 278.
        var lastCardBottom = y + cards * 88f - 4f;
        _contentExtent = Math.Max(_contentExtent, lastCardBottom + 6f);
        // _rows is reset because this page positions everything by absolute coordinates rather
        // than rows.
        _rows = 0;
    }
    private void Development()
    {
        // The indexer throws if _tab is not a known module, so this page is only reached for a
        // registered tab.
        _ = _modules[_tab];
        var box = Card("Development status", 16f, 16f, 645f, 180f);
        Heading(box, "Development progress", 22f, 12f, 600f, 36f, 24f);
        Label(box, "Development status", 22f, 52f, 600f, 26f, 16f, true);
        Label(box, "Item transport is being developed. Settings are not available yet.", 22f, 91f, 600f, 76f, 18f, true);
        SupportCard(681f, 16f, 316f);
        // An extent of 348 equals the support card's 16 px top plus its 316 px height plus a 16 px
        // margin.
        _contentExtent = Math.Max(_contentExtent, 348f);
        _rows = 0;
    }
    private void QuickTeleport()
    {
        var state = _modules[_tab];
        var warnings = ModuleDiscovery.QuickTeleportWarnings().Select(ModuleDiscovery.FormatWarning).ToArray();
        // The card starts at PageScrollHeight and is resized to its content once y is known.
        var box = Card("QuickTeleport status", 16f, 16f, 645f, PageScrollHeight);
        Heading(box, UiText.Get("QuickTeleport status"), 18f, 12f, 609f, 34f, 23f);
        // Conflicts take precedence over install state for both the status text and its colour.
        var statusKey = warnings.Length > 0 ? "Conflicts"
            : state.Version.Length > 0 ? state.IsEnabled == false ? "Disabled" : "Enabled" : "Not Installed";
        var status = Label(box, statusKey, 18f, 52f, 609f, 30f, 18f, true);
        status.fontStyle = FontStyles.Bold;
        status.color = warnings.Length > 0
            ? _theme.StatusColor(StatusTone.Error)
            : state.Version.Length > 0
                ? state.IsEnabled == false ? _theme.StatusColor(StatusTone.Muted) : _theme.StatusColor(StatusTone.Ok)
                : new Color(0.88f, 0.47f, 0.12f);
        var block = state.Version.Length > 0
            ? UiText.Get("QuickTeleport settings are unavailable because the installed version does not expose panel settings. Press F1 with ConfigurationManager installed, or edit teleportmaker.QuickTeleport.cfg.")
            : UiText.Get("QuickTeleport is not installed. Install it to use these settings; once installed, configure through ConfigurationManager or teleportmaker.QuickTeleport.cfg unless its panel adapter is available.");
        Label(box, block, 18f, 90f, 609f, 78f, 16f, true);

        var y = 178f;

        // The store buttons only appear when the module is not installed: three 194 px buttons
        // with 12 px gaps, followed by a 54 px advance.
        if (state.Version.Length == 0)
        {
            Label(box, "Download QuickTeleport from the stores:", 18f, y, 609f, 30f, 16f, true);
            y += 34f;
            const float storeW = 194f, storeGap = 12f;
            Button(box, "Hexium", 18f, y, storeW, () => Application.OpenURL("https://valheim.hexium.gg/mods/BranoMex/QuickTeleport"), true, forTab: true);
            Button(box, "Thunderstore", 18f + storeW + storeGap, y, storeW, () => Application.OpenURL("https://thunderstore.io/c/valheim/p/BranoMex/QuickTeleport/"), true, forTab: true);
            Button(box, "Nexus Mods", 18f + 2f * (storeW + storeGap), y, storeW, () => Application.OpenURL("https://www.nexusmods.com/valheim/mods/2291"), true, forTab: true);
            y += 54f;
        }
        foreach (var warning in warnings)
        {
            var message = Label(box, warning, 18f, y, 609f, 200f, 16f, true);
            message.color = _theme.StatusColor(StatusTone.Error);
            // The mesh is updated so preferredHeight measures the real warning text before the
            // label is resized, with a 36 px minimum and an 8 px gap.
            message.ForceMeshUpdate();
            var messageH = Mathf.Max(36f, message.preferredHeight + 10f);
            Place(message.rectTransform, 18f, y, 609f, messageH);
            y += messageH + 8f;
        }
        // The card's final height is the last y plus a 12 px bottom margin.
        Place(box, 16f, 16f, 645f, y + 12f);
        SupportCard(681f, 16f, 316f);
        // The extent covers the card plus margin, and is never less than the 348 px needed for the
        // support card.
        _contentExtent = Math.Max(_contentExtent, Math.Max(y + 40f, 348f));
        _rows = 0;
    }
}
