/*
 * Builds the configuration panel's overview, status and module-editing pages from Unity UI and
 * TextMeshPro elements, and attaches hover tips to buttons. The overview lists compatibility
 * warnings once per mod, then one card per module. Each card's Open button only sets _tab and
 * _redraw, so the chosen page appears on a later draw. EditModule creates and reads a Draft the
 * first time a Key is seen, then lays out rows by advancing the shared _rows counter and raising
 * _contentExtent. Value and Set read and stage edits in the draft's candidate, using the cfg
 * dictionary for "cfg:" ids and the YAML text for other ids.
 */
using Branomex.Shared.ConfigurationUi;
using System.Collections.Generic;
using System.Linq;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : System.IDisposable
    {
        /// <summary>
        /// Builds a hidden tip box inside _window and sizes it to its text. It then hands the box
        /// to a ControlTip on the button, which follows the pointer and is dismissed when the
        /// button is activated. The box is first placed at 0,0 and its on-screen position is left
        /// to those ControlTip settings.
        /// </summary>
        private void AddActionTip(UnityEngine.UI.Button button, string title, string help, float width)
        {
            UnityEngine.RectTransform tip = Box(_window, "Action tip", new UnityEngine.Color(0.015f, 0.015f, 0.015f, 0.93f));
            Place(tip, 0, 0, width, 88);
            UnityEngine.UI.Graphic titleLabel = Heading(tip, title, 12, 8, width - 24, 22, 17);
            titleLabel.color = new UnityEngine.Color(0.98f, 0.96f, 0.90f);
            TMPro.TMP_Text body = Label(tip, UiText.Get(help), 12, 34, width - 24, 46, 14, true);
            body.color = new UnityEngine.Color(0.94f, 0.92f, 0.87f);
            // The body is measured at the inner width with no height limit and is never less than
            // 20. For example, a measured 30 gives a 32-tall body rect and a 76-tall box, because
            // the box adds 46 for the title and padding.
            float bodyHeight = UnityEngine.Mathf.Max(20, body.GetPreferredValues(body.text, width - 24, float.PositiveInfinity).y);
            Place(body.rectTransform, 12, 34, width - 24, bodyHeight + 2);
            Place(tip, 0, 0, width, bodyHeight + 46);
            // The true argument also reaches inactive children. With raycastTarget off, no part of
            // the tip can catch pointer events meant for controls beneath it.
            foreach (UnityEngine.UI.Graphic graphic in tip.GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
            {
                graphic.raycastTarget = false;
            }
            tip.gameObject.SetActive(false);
            ControlTip hover = button.gameObject.AddComponent<ControlTip>();
            hover.Target = tip.gameObject;
            hover.Bounds = _window;
            hover.Owner = (UnityEngine.RectTransform)button.transform;
            hover.FollowPointer = true;
            hover.DismissOnActivate = true;
        }
        /// <summary>
        /// Draws a fixed 395-wide card at the given position; only its height is chosen by the
        /// caller. Every caller here passes x 681 and height 316, which puts it beside the 645-wide
        /// cards that start at x 16.
        /// </summary>
        private void SupportCard(float x, float y, float height)
        {
            UnityEngine.RectTransform card = Card("Optional support", x, y, 395, height);
            Heading(card, "Support development", 20, 14, 355, 34, 22);
            Label(card, Support, 20, 55, 355, 104, 16, true);
            Label(card, UiText.Get("Follow project updates on Ko-fi for development news."), 20, 164, 355, 42, 15, true);
            Button(card, "Optional Ko-fi tip", 20, 216, 355, () => OpenLink("https://ko-fi.com/exampledev"));
            Button(card, "View project updates", 20, 264, 355, () => OpenLink("https://ko-fi.com/exampledev"));
        }
        private void Overview()
        {
            // Warnings come from both discovery sources and from every loaded draft. GroupBy keeps
            // groups in first-seen order, and First picks the earliest entry, so when a mod is
            // reported more than once the discovery warning is the one shown.
            CompatibilityWarning[] warnings = ModuleDiscovery.QuickTeleportWarnings()
                .Concat(ModuleDiscovery.LegacyTransportWarnings())
                .Concat(_drafts.Values.Where(d => d.Loaded).SelectMany(d => d.View.CompatibilityWarnings))
                .GroupBy(w => w.ModName).Select(g => g.First()).ToArray();
            float y = 12f;
            foreach (CompatibilityWarning warning in warnings)
            {
                string text = ModuleDiscovery.FormatWarning(warning);
                TMPro.TMP_Text warningBox = Label(_content, text, 16, y, 1056, 68, 16, true);
                warningBox.color = new UnityEngine.Color(1, .48f, .40f);
                // Each warning is at least 40 tall, or its measured height plus 8. The next
                // warning starts 12 below it.
                float warningHeight = UnityEngine.Mathf.Max(40, warningBox.GetPreferredValues(warningBox.text, 1056, float.PositiveInfinity).y + 8);
                Place(warningBox.rectTransform, 16, y, 1056, warningHeight);
                y += warningHeight + 12;
            }
            // The extra 4-unit gap is added only when at least one warning was drawn.
            if (warnings.Length > 0) y += 4;
            int row = 0;
            // Modules are sorted by their position in ModuleTabs. A name that is not listed gets
            // index -1 and sorts first, and OrderBy keeps ties in their dictionary order.
            foreach (ModuleEndpoint module in _modules.Values.OrderBy(module => System.Array.IndexOf(ModuleTabs, module.Name)))
            {
                // The Open button's lambda captures this string, not the module object.
                string moduleTab = module.Name;
                UnityEngine.RectTransform card = Card(module.Name, 16, y + row * 88, 645, 84);
                // Every module except QuickTeleport is shown with a "Teleport" prefix; for
                // example, "Items" is shown as "TeleportItems".
                string title = module.Name == "QuickTeleport" ? module.Name : "Teleport" + module.Name;
                // A module counts as detected only when its version string is non-empty. Only an
                // explicit false from IsEnabled marks it disabled.
                bool detected = module.Version.Length > 0;
                bool disabled = module.IsEnabled == false;
                string status = detected ? disabled ? "Disabled" : "Installed" : "Not installed";
                // Titles longer than 24 characters use size 18 instead of 21. They stay on one
                // line and are cut with an ellipsis.
                TMPro.TMP_Text nameLabel = Heading(card, title, 18, 14, 250, 29, title.Length > 24 ? 18 : 21);
                nameLabel.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
                nameLabel.overflowMode = TMPro.TextOverflowModes.Ellipsis;
                // The disabled check comes first, so the grey color wins over the installed and
                // missing colors.
                UnityEngine.Color color = disabled ? new UnityEngine.Color(.38f,.38f,.37f) :
                    detected ? new UnityEngine.Color(.22f, .45f, .20f) :
                    new UnityEngine.Color(.72f, .20f, .16f);
                UnityEngine.UI.Graphic statusLabel = Label(card, status, 278, 16, 96, 26, 12, true);
                statusLabel.color = color;
                if (module.Version.Length > 0)
                {
                    TMPro.TMP_Text versionBox = Label(card, UiText.Format("Version {0}", module.Version), 382, 16, 108, 26, 15, true);
                    versionBox.alignment = TMPro.TextAlignmentOptions.Right;
                    versionBox.color = new UnityEngine.Color(.22f, .45f, .20f);
                }
                // When there is no Exchange, QuickTeleport says whether it is installed, Items
                // reads "In development", and any other module shows its own Unavailable text.
                string availability = module.Name == "QuickTeleport" ?
                    (module.Exchange == null ? detected ? "Installed version does not expose panel settings" : "Optional module; install QuickTeleport to use its settings" : "Configuration available") :
                    (module.Exchange == null ? module.Name == "Items" ? "In development" : module.Unavailable : "Configuration available");
                Label(card, availability, 18, 47, 472, 32, 15, true);
                // Only the tab and the redraw flag change here; the page itself is built on the
                // next draw.
                Button(card, "Open", 507, 21, 120, () =>
                {
                    _tab = moduleTab;
                    _redraw = true;
                });
                row++;
            }
            SupportCard(681, y, 316);
            // The extent reaches the bottom of the last card. For example, with three modules and
            // no warnings, y is 12, and 12 + 264 - 4 + 6 gives 278.
            _contentExtent = System.Math.Max(_contentExtent, y + row * 88 - 4 + 6);
            // The overview places its cards directly, so _rows is cleared for whichever page draws
            // next.
            _rows = 0;
        }
        /// <summary>
        /// Draws a fixed status card for a module whose item transport is still being developed,
        /// with the support card beside it.
        /// </summary>
        private void Development()
        {
            _ = _modules[_tab];
            UnityEngine.RectTransform card = Card("Development status", 16, 16, 645, 180);
            Heading(card, "Development progress", 22, 12, 600, 36, 24);
            Label(card, "Development status", 22, 52, 600, 26, 16, true);
            Label(card, "Item transport is being developed. Settings are not available yet.", 22, 91, 600, 76, 18, true);
            SupportCard(681, 16, 316);
            // 348 is the bottom of the support card (16 + 316) plus a 16-unit margin.
            _contentExtent = System.Math.Max(_contentExtent, 348f);
            _rows = 0;
        }
        /// <summary>
        /// The status line gives priority to conflicts, then to an installed module's enabled
        /// state, and shows "Not Installed" last.
        /// </summary>
        private void QuickTeleport()
        {
            ModuleEndpoint module = _modules[_tab];
            string[] warnings = ModuleDiscovery.QuickTeleportWarnings().Select(ModuleDiscovery.FormatWarning).ToArray();
            // The card starts at PageScrollHeight tall and is resized to its content once all rows
            // are known.
            UnityEngine.RectTransform card = Card("QuickTeleport status", 16, 16, 645, PageScrollHeight);
            Heading(card, UiText.Get("QuickTeleport status"), 18, 12, 609, 34, 23);
            string status = warnings.Length > 0 ? "Conflicts" :
                module.Version.Length > 0 ? module.IsEnabled == false ? "Disabled" : "Enabled" :
                "Not Installed";
            TMPro.TMP_Text statusLabel = Label(card, status, 18, 52, 609, 30, 18, true);
            statusLabel.fontStyle = TMPro.FontStyles.Bold;
            statusLabel.color = warnings.Length > 0 ? new UnityEngine.Color(.72f, .18f, .12f) :
                module.Version.Length > 0 ? module.IsEnabled == false ? new UnityEngine.Color(.38f, .38f, .37f) : new UnityEngine.Color(.22f, .45f, .20f) :
                new UnityEngine.Color(.88f, .47f, .12f);
            string body = module.Version.Length > 0
                ? UiText.Get("QuickTeleport settings are unavailable because the installed version does not expose panel settings. Press F1 with ConfigurationManager installed, or edit norvedex.QuickTeleport.cfg.")
                : UiText.Get("QuickTeleport is not installed. Install it to use these settings; once installed, configure through ConfigurationManager or norvedex.QuickTeleport.cfg unless its panel adapter is available.");
            Label(card, body, 18, 90, 609, 78, 16, true);
            // Content below the body text starts just under it, at 90 + 78 + 10.
            float y = 178;
            // Download buttons appear only when no version was detected. There are three 194-wide
            // buttons, spaced 12 apart.
            if (module.Version.Length == 0)
            {
                Label(card, "Download QuickTeleport from the stores:", 18, y, 609, 30, 16, true);
                y += 34;
                Button(card, "Hexium", 18, y, 194, () => UnityEngine.Application.OpenURL("https://valheim.hexium.gg/mods/BranoMex/QuickTeleport"));
                Button(card, "Thunderstore", 224, y, 194, () => UnityEngine.Application.OpenURL("https://thunderstore.io/c/valheim/p/BranoMex/QuickTeleport/"));
                Button(card, "Nexus Mods", 430, y, 194, () => UnityEngine.Application.OpenURL("https://www.nexusmods.com/valheim/mods/2291"));
                y += 54;
            }
            foreach (string warning in warnings)
            {
                TMPro.TMP_Text warningLabel = Label(card, warning, 18, y, 609, 200, 16, true);
                warningLabel.color = new UnityEngine.Color(.72f, .18f, .12f);
                // The mesh is updated before reading preferredHeight, so the measurement reflects
                // this warning's text. Each row is then at least 36 tall and followed by an 8-unit
                // gap.
                warningLabel.ForceMeshUpdate();
                float height = System.Math.Max(36, warningLabel.preferredHeight + 10);
                Place((UnityEngine.RectTransform)warningLabel.transform, 18, y, 609, height);
                y += height + 8;
            }
            Place(card, 16, 16, 645, y + 12);
            SupportCard(681, 16, 316);
            // The extent covers the resized card plus 40, and never less than the 348 the support
            // card needs.
            _contentExtent = System.Math.Max(_contentExtent, System.Math.Max(y + 40, 348f));
            _rows = 0;
        }
        /// <summary>
        /// Without an Exchange, the page shows an explanation card and returns before any draft is
        /// created.
        /// </summary>
        private void EditModule()
        {
            ModuleEndpoint module = _modules[_tab];
            if (module.Exchange == null)
            {
                UnityEngine.RectTransform card = Card("Configuration unavailable", 16, 16, 645, 230);
                Heading(card, UiText.Format("{0} configuration", UiText.Get(module.Name)), 20, 14, 605, 36, 23);
                Label(card, module.Unavailable, 20, 58, 605, 75, 17, true);
                Label(card, UiText.Get("Install a compatible module version to edit these settings. The panel cannot open settings that the module does not expose."), 20, 145, 605, 64, 16, true);
                SupportCard(681, 16, 316);
                _contentExtent = System.Math.Max(_contentExtent, 348f);
                _rows = 0;
                return;
            }
            Draft draft;
            // The draft is stored before BeginRead starts, so later redraws find it and show its
            // loading state instead of starting another read.
            if (!_drafts.TryGetValue(Key, out draft))
            {
                draft = new Draft { Module = module, Scope = _scope };
                _drafts.Add(Key, draft);
                BeginRead(draft, "Read");
            }
            if (_tab == "QuickTeleport")
            {
                foreach (CompatibilityWarning warning in ModuleDiscovery.QuickTeleportWarnings()) WarningRow(ModuleDiscovery.FormatWarning(warning), true);
            }
            // Pending reads are checked before Loaded. A draft whose read is still running shows
            // the loading row rather than its error text.
            if (draft.Request != null) { TextRow("Loading saved settings…"); return; }
            if (!draft.Loaded) { TextRow(draft.Error); return; }
            if (!draft.View.CanEdit) TextRow(UiText.Format("View only: {0}", UiText.Get(draft.View.ReadOnlyReason)));
            // Each compare button takes a row slot through _rows++, so the rows drawn after it
            // move down.
            if (draft.OwnerRead != null && draft.OwnerRead.Decision == DraftOwnerReadDecision.ExternalChange)
            {
                WarningRow(UiText.Get("Current settings changed while this draft was closed. Your draft is kept until you compare changes."), true);
                Button(_content, UiText.Get("Compare changes"), 16f, _rows++ * 76 + 8f, 360f, () => CompareOwnerChanges(draft));
            }
            else if (draft.OwnerRead != null && draft.OwnerRead.Decision == DraftOwnerReadDecision.ReadFailed)
            {
                WarningRow(UiText.Get("Could not check current settings after reopening. Your draft is safe; compare changes before saving."), true);
                Button(_content, UiText.Get("Compare changes"), 16f, _rows++ * 76 + 8f, 360f, () => CompareOwnerChanges(draft));
            }
            foreach (CompatibilityWarning warning in draft.View.CompatibilityWarnings) WarningRow(ModuleDiscovery.FormatWarning(warning), true);
            // Entries starting with the server-settings marker are not shown as warnings; the
            // Enemies page parses one of them below.
            foreach (string warning in draft.View.Warnings.Where(w => !w.StartsWith("TE_ENEMY_SERVER_SETTINGS|", System.StringComparison.Ordinal)))
            {
                // The player-filter note is shown without a prefix. Any other warning gets a
                // localized "Warning" prefix, and a leading "Warning:" (8 characters) is removed
                // first so the prefix never appears twice.
                bool generalFilterDescription = warning.StartsWith("Player filters only restrict", System.StringComparison.OrdinalIgnoreCase);
                WarningRow(generalFilterDescription ? UiText.Get(warning) :
                    UiText.Get("Warning") + ": " + UiText.Get(warning.StartsWith("Warning:", System.StringComparison.OrdinalIgnoreCase) ? warning.Substring(8).TrimStart() : warning), false);
            }
            if (_tab == "QuickTeleport" && _scope == "Player")
            {
                QuickTeleportRiskWarningRows(QuickTeleportRiskWarnings.Select(draft.Candidate.Cfg));
            }
            string lastGroup = "";
            // In Server scope, the General group sorts first, and within it the enable switches
            // come first, then Force Server Config, then the rest. Diagnostics always sorts last.
            // OrderBy is stable, so other rows keep their descriptor order, and this lazy query is
            // sorted again each time it is enumerated.
            IEnumerable<ConfigurationDescriptor> descriptors = draft.View.Descriptors.OrderBy(row => _scope == "Server" && string.Equals(row.Group, "General", System.StringComparison.OrdinalIgnoreCase) ? 0 : string.Equals(row.Group, "Diagnostics", System.StringComparison.OrdinalIgnoreCase) ? 2 : 1)
                .ThenBy(row => _scope == "Server" && string.Equals(row.Group, "General", System.StringComparison.OrdinalIgnoreCase) ?
                    row.StableId.Equals("cfg:General/Enable Mod", System.StringComparison.OrdinalIgnoreCase) || row.StableId.Equals("cfg:General/Enable Quick Teleport", System.StringComparison.OrdinalIgnoreCase) ? 0 :
                    row.StableId.Equals("cfg:General/Force Server Config", System.StringComparison.OrdinalIgnoreCase) ? 1 : 2 : 0);
            if (_tab == "Creatures")
            {
                // On the Player-scope Enemies page, the two allies-mode hotkeys are left out of
                // the top controls.
                ConfigurationDescriptor[] topControls = descriptors.Where(row => string.Equals(row.Group, "General", System.StringComparison.OrdinalIgnoreCase) &&
                    (_scope != "Player" || _creaturePage != "Enemies" || (!row.StableId.Equals("cfg:Controls/Previous Allies Mode Hotkey", System.StringComparison.OrdinalIgnoreCase) && !row.StableId.Equals("cfg:Controls/Next Allies Mode Hotkey", System.StringComparison.OrdinalIgnoreCase)))).ToArray();
                foreach (ConfigurationDescriptor row in topControls)
                {
                    // Ids with the "cfg:" prefix use their Group as the heading. Other ids use
                    // their dotted path without the last segment, so "a.b.c" is shown as "a / b".
                    string group = row.StableId.StartsWith("cfg:") ? row.Group : string.Join(" / ", row.StableId.Split('.').Reverse().Skip(1).Reverse().ToArray());
                    if (group != lastGroup) { GroupRow(group, 0); lastGroup = group; }
                    DrawField(draft, row, 0);
                }
                // Ally groups appear only on the Allies page and enemy groups only on the Enemies
                // page. Any other non-General, non-Diagnostics group appears on both pages.
                ConfigurationDescriptor[] pageRows = descriptors.Where(row => !string.Equals(row.Group, "General", System.StringComparison.OrdinalIgnoreCase) && !string.Equals(row.Group, "Diagnostics", System.StringComparison.OrdinalIgnoreCase)
                    && (_scope != "Player" || _creaturePage != "Enemies" || (!row.StableId.Equals("cfg:Controls/Previous Allies Mode Hotkey", System.StringComparison.OrdinalIgnoreCase) && !row.StableId.Equals("cfg:Controls/Next Allies Mode Hotkey", System.StringComparison.OrdinalIgnoreCase)))
                    && (!(row.Group == "Allies" || row.Group == "Allies Display") || _creaturePage == "Allies") && (!(row.Group == "Enemies" || row.Group == "Enemies Display") || _creaturePage == "Enemies")).ToArray();
                bool hasPlayerScopeWarning = _scope == "Player" && draft.View.Warnings.Any(w => w.StartsWith("Player filters only restrict", System.StringComparison.OrdinalIgnoreCase));
                // For example, with _rows at 3 and no filter note, topOffset is 228 and the page
                // frame starts at 279. The filter note pulls both up by 34.
                float topOffset = _rows * 76 - (hasPlayerScopeWarning ? 34 : 0);
                int pageY = (int)topOffset + 51;
                // The frame and its edge start with zero height and are resized once the page rows
                // are drawn. Raycasts are turned off so they never block the controls inside them.
                UnityEngine.RectTransform frame = Box(_content, "Creature tab page", new UnityEngine.Color(0.025f, 0.020f, 0.015f, 0.88f));
                Place(frame, 4, pageY, 1092, 0); frame.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
                UnityEngine.RectTransform edge = Box(_content, "Creature tab page edge", new UnityEngine.Color(0.72f, 0.51f, 0.22f, 0.70f));
                Place(edge, 4, pageY, 2, 0); edge.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
                // This increment reserves the row that holds the Allies and Enemies buttons.
                _rows++;
                // Switching pages cancels any hotkey capture still in progress before the redraw.
                Button(_content, "Allies", 20, topOffset + 9f, 220, () => { CancelHotkeyCapture(); _creaturePage = "Allies"; _redraw = true; }, true, _creaturePage == "Allies");
                Button(_content, "Enemies", 240, topOffset + 9f, 220, () => { CancelHotkeyCapture(); _creaturePage = "Enemies"; _redraw = true; }, true, _creaturePage == "Enemies");
                // The page indent pulls the following rows up by 56 on the Player-scope Allies
                // page and by 32 on every other page.
                int pageIndent = _scope == "Player" && _creaturePage == "Allies" ? -56 : -32;
                if (_scope == "Player" && _creaturePage == "Enemies")
                {
                    string snapshotWarning = draft.View.Warnings.FirstOrDefault(w => w.StartsWith("TE_ENEMY_SERVER_SETTINGS|", System.StringComparison.Ordinal));
                    // For a marker such as
                    // "TE_ENEMY_SERVER_SETTINGS|Mode=VikingsDontRun|Enabled=True", the first part
                    // is skipped and each other part is split at its first '='. Parts without '='
                    // are dropped, and a repeated key makes ToDictionary throw. Without a marker
                    // the dictionary is empty, so every lookup returns "Unknown" and the fallback
                    // summary is shown.
                    Dictionary<string, string> settings = (snapshotWarning ?? string.Empty)
                        .Split('|').Skip(1).Select(part => part.Split(new[] { '=' }, 2))
                        .Where(parts => parts.Length == 2).ToDictionary(parts => parts[0], parts => parts[1], System.StringComparer.Ordinal);
                    string get(string key) { return settings.TryGetValue(key, out string value) ? value : "Unknown"; }
                    string transition(string key) { return get(key) == "True" ? "Enabled" : get(key) == "False" ? "Disabled" : get(key); }
                    string enabledState = get("Enabled") == "True" ? "Enabled" : get("Enabled") == "False" ? "Disabled" : get("Enabled");
                    string summary; int lines;
                    // The lines value passed to TextBlockRow is 2 only when Take Them With You is
                    // enabled and the per-transition list is added; otherwise it is 1.
                    if (get("Mode") == "TakeThemWithYou")
                    {
                        summary = UiText.Format("{0}\nEnemy transport: {1}", UiText.Get("Take Them With You"), UiText.Get(enabledState)); lines = 1;
                        if (get("Enabled") == "True")
                        {
                            summary += UiText.Format("\n- Portals: {0}\n- Dungeons: {1}\n- Basements: {2}", UiText.Get(transition("Portals")), UiText.Get(transition("Dungeons")), UiText.Get(transition("Basements")));
                            lines = 2;
                        }
                    }
                    else if (get("Mode") == "VikingsDontRun")
                    {
                        summary = UiText.Format("{0}\nNearby enemies block portal use when this behavior is enabled.", UiText.Get("Vikings Don't Run")); lines = 1;
                    }
                    else
                    {
                        summary = UiText.Format("{0}\nThe current server rule could not be read.", UiText.Get("Unknown")); lines = 1;
                    }
                    // The heading and its button share one row; the button switches the panel to
                    // Server scope.
                    int y = _rows++ * 76 + pageIndent;
                    Heading(_content, "Server Portal Behavior", 16, y + 13, 680, 48, 24);
                    Button(_content, "View Server Settings", 725, y + 16, 350, () => Scope("Server"));
                    TextBlockRow(summary, lines, pageIndent);
                }
                // Resetting lastGroup makes the first page row draw its heading even when it
                // matches the last top-control group.
                lastGroup = "";
                foreach (ConfigurationDescriptor row in pageRows)
                {
                    string group = row.StableId.StartsWith("cfg:") ? row.Group : string.Join(" / ", row.StableId.Split('.').Reverse().Skip(1).Reverse().ToArray());
                    if (group != lastGroup) { GroupRow(group, pageIndent); lastGroup = group; }
                    DrawField(draft, row, pageIndent);
                }
                // The frame now stretches from pageY to the bottom of the last page row.
                float topHeight = _rows * 76 + pageIndent - pageY;
                Place(frame, 4, pageY, 1092, topHeight);
                Place(edge, 4, pageY, 2, topHeight);
                // Diagnostics rows are drawn after the frame is sized, so they sit below it under
                // a single heading.
                ConfigurationDescriptor[] diagnostics = descriptors.Where(row => string.Equals(row.Group, "Diagnostics", System.StringComparison.OrdinalIgnoreCase)).ToArray();
                if (diagnostics.Length != 0)
                {
                    GroupRow("Diagnostics", pageIndent);
                    foreach (ConfigurationDescriptor row in diagnostics) DrawField(draft, row, pageIndent);
                }
            }
            else
            {
                // Other tabs draw every sorted descriptor and add a heading each time the group
                // changes.
                foreach (ConfigurationDescriptor row in descriptors)
                {
                    string group = row.StableId.StartsWith("cfg:") ? row.Group : string.Join(" / ", row.StableId.Split('.').Reverse().Skip(1).Reverse().ToArray());
                    if (group != lastGroup) { GroupRow(group, 0); lastGroup = group; }
                    DrawField(draft, row, 0);
                }
            }
            if (draft.View.CanEdit)
            {
                // On the Creatures tab the reset section is indented slightly less than the page
                // rows, by 48 or 24.
                int resetIndent = _tab == "Creatures" ? (_scope == "Player" && _creaturePage == "Allies" ? -48 : -24) : 0;
                GroupRow("Reset", resetIndent);
                int resetY = _rows++ * 76 + resetIndent;
                Label(_content, "Reset defaults", 16, resetY + 2, 685, 30, 20, true);
                Label(_content, UiText.Get("Reset section help"), 16, resetY + 33, 690, 38, 15, true);
                Button(_content, "Reset defaults", 725, resetY + 16, 350, Defaults);
                // The extent covers the reset row plus a 12-unit margin.
                _contentExtent = System.Math.Max(_contentExtent, resetY + 76 + 12);
                _rows = 0;
            }
        }
        /// <summary>
        /// For "cfg:" ids the 4-character prefix is removed and the rest is used as the cfg key, so
        /// "cfg:General/Enable Mod" reads key "General/Enable Mod". Any other id is looked up whole
        /// in the YAML text.
        /// </summary>
        private string Value(Draft draft, ConfigurationDescriptor row)
        {
            return row.StableId.StartsWith("cfg:")
                ? draft.Candidate.Cfg[row.StableId.Substring(4)]
                : ConfigurationFields.Get(draft.Candidate.Yaml, row.StableId);
        }
        private void Set(Draft draft, ConfigurationDescriptor row, string value)
        {
            // If staging throws, only the error message changes and no redraw or footer update is
            // requested.
            try
            {
                if (row.StableId.StartsWith("cfg:"))
                    draft.Candidate.Cfg[row.StableId.Substring(4)] = value;
                else
                    draft.Candidate.Yaml = ConfigurationFields.Set(draft.Candidate.Yaml, row.StableId, value);
                // The edit stays in the draft until it is saved. The dirty and redraw flags
                // refresh the indicators and the content, and the footer state is updated right
                // away.
                _message = "Draft updated. Save to apply.";
                _indicatorsDirty = true;
                _contentRedraw = true;
                UpdateFooterState();
            }
            catch { _message = "This value could not be staged. Check its format."; }
        }
    }
}
