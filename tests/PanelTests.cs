/*
 * Tests the panel's own behaviour through a scripted host session. It covers when the welcome
 * message may appear, how the panel opens and closes, the input it holds while open, and the
 * Portal tab's immediate apply with a delayed save. It also covers the layout dialog, disabling
 * and unloading, translations, and the fault paths that close the panel for the session or until a
 * font can be used. The constants hold the plugin's config id, the hotkey command and the texts
 * that tell whether the welcome, the panel or nothing is shown. Each test builds its own host and
 * reads screens, input state, the configuration menu and config files.
 */
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using Xunit;

namespace TeleportEverything.Tests
{
    /// <summary>The welcome message, opening and closing, the Portal tab and the panel's other own work, typed into the host as a user would.</summary>
    public sealed class PanelTests
    {
        /// <summary>
        /// Config id used both with Cfg and with the config command.
        /// </summary>
        private const string Guid = "branomex.TeleportEverything";
        private const string Hotkey = "keys LeftShift+UpArrow";
        private const string Welcome = "Welcome to TeleportEverything";
        private const string Panel = "Configuration Panel";
        private const string NoPanel = "(no panel is shown)";
        /// <summary>
        /// The panel's entry in the configuration menu; a (greyed out) suffix marks it unavailable.
        /// </summary>
        private const string CmButton = "[Open TeleportEverything Configuration]";

        [Fact]
        public void WelcomeWaitsForLoadingIntroAndWindowsAndEachAnswerWorks()
        {
            using var host = new HostSession("Carts");
            // Nothing is shown during the first frames, even with no intro and no windows open.
            Assert.Contains(NoPanel, host.Run("frames 2", "screen"));
            // While the intro runs the welcome stays hidden.
            Assert.Contains(NoPanel, host.Run("intro on", "frames 20", "screen"));
            string[] windows = { "inventory", "map", "console", "textinput", "store", "chat" };
            host.Run(windows.Select(w => "open " + w).Prepend("intro off").ToArray());
            // Any one open window holds the welcome back: each check runs while that window and
            // the ones after it are still open, then closes it, so the welcome shows only once all
            // are closed.
            foreach (string window in windows) Assert.Contains(NoPanel, host.Run("frames 2", "screen", "close " + window));
            Assert.Contains(Welcome, host.Run("screen"));
            // OK dismisses the welcome for the rest of this session.
            Assert.Contains(NoPanel, host.Run("click OK", "frames 20", "screen"));
            // A new world session shows it again; "Don't show again" turns the setting off.
            Assert.Contains(Welcome, host.Run("leave", "join", "frames 20", "screen"));
            host.Run("click Don't show again");
            // Don't show again writes the setting to the plugin's config.
            Assert.Contains("Show Welcome Message = false", host.Cfg(Guid));
            Assert.Contains(NoPanel, host.Run("leave", "join", "frames 20", "screen"));

            // A second session reads the saved setting, so no welcome appears and the hotkey opens
            // the panel straight after twenty frames.
            using var other = new HostSession("Carts");
            Assert.Contains(Panel, other.Run("frames 20", Hotkey, "screen"));
            Assert.Contains("Show Welcome Message = false", other.Cfg(Guid));
        }

        [Fact]
        public void PanelOpensClosesAndHoldsInputOnlyWhileOpen()
        {
            using var host = new HostSession("Carts");
            // Outside a world the hotkey does nothing and the menu entry is greyed out.
            Assert.Contains(NoPanel, host.Run("leave", Hotkey, "screen"));
            Assert.Contains(CmButton + " (greyed out)", host.Run("cm"));
            // Joining as a dedicated server also keeps the entry greyed out.
            Assert.Contains(CmButton + " (greyed out)", host.Run("join dedicated", "frames 20", "cm"));
            host.Run("join", "frames 20", "click OK");
            Assert.Contains("Cursor: Locked, visible False", host.Run("input"));
            Assert.Contains(Panel, host.Run("cm click Open TeleportEverything Configuration", "screen"));
            // While the panel is open it holds player and controller input, the scroll wheel reads
            // 0 and the cursor is free and visible.
            string open = host.Run("scroll 2", "input");
            Assert.Contains("Player takes input: False, controller takes input: False", open);
            Assert.Contains("Scroll wheel: 0,", open);
            Assert.Contains("Cursor: None, visible True", open);
            // Escape cancels a capture first, then closes a dialog, then the panel; no pause menu.
            Assert.Contains("Hotkey capture cancelled.", host.Run("click Carts", "frames 2", "click Set key", "keys Escape", "screen"));
            // Escape closes the Config dialog but leaves the panel open.
            string dialog = host.Run("click Config", "keys Escape", "screen");
            Assert.Contains(Panel, dialog);
            Assert.DoesNotContain("Compact | Expanded", dialog);
            // A further Escape closes the panel, and input, scroll and cursor go back to the game
            // without a pause menu.
            string closed = host.Run("keys Escape", "screen", "scroll 2", "input");
            Assert.Contains(NoPanel, closed);
            Assert.Contains("Player takes input: True, controller takes input: True", closed);
            Assert.Contains("Scroll wheel: 2,", closed);
            Assert.Contains("Cursor: Locked, visible False; pause menu shown: False", closed);
            // The hotkey toggles, so two presses leave the panel closed.
            Assert.Contains(NoPanel, host.Run(Hotkey, Hotkey, "screen"));
            Assert.Contains(NoPanel, host.Run(Hotkey, "click Close", "screen"));
            // Dying, teleporting and leaving each close an open panel; the matching return
            // restores the state for the next round.
            foreach (var (change, back) in new[] { ("player dead", "player alive"), ("player teleporting", "player arrived"), ("leave", "join") })
            {
                Assert.Contains(Panel, host.Run(Hotkey, "screen"));
                Assert.Contains(NoPanel, host.Run(change, "screen"));
                host.Run(back);
            }
            // The last rejoin counts as a new world session, so the welcome shows again.
            Assert.Contains(Welcome, host.Run("frames 20", "screen"));
        }

        [Fact]
        public void PortalTabAppliesAtOnceSavesHalfASecondLaterAndResets()
        {
            using var host = new HostSession("Carts");
            // portal and entrance 1 create the objects whose values the Portal tab changes.
            host.Run("frames 20", "click OK", "portal", "entrance 1", Hotkey, "click Portal", "screen");
            // The changes apply to the portals at once: an 8 m range, a hover offset of 0.5 plus
            // the 1.5 bonus, which is 2 m, and 50% for volume 0.5.
            string shown = host.Run("set #3 8", "set #4 0.5", "set #5 1.5", "set #6 0.5", "portals", "screen");
            Assert.Contains("activation range 8 m, hover offset 2 m", shown);
            Assert.Contains("8.00 m", shown);
            Assert.Contains("50%", shown);
            // Each change restarts the half second; 12 m is out of range and becomes 10 m.
            host.Run("wait 0.2", "set #3 12", "wait 0.2");
            // 0.4 s after the first edits the file still holds the default 5, because the 12 m
            // edit restarted the half-second timer.
            Assert.Contains("Portal Activation Distance = 5", host.Cfg(Guid));
            host.Run("wait 0.6");
            // 12 is clamped to the 10 m maximum before it is written.
            Assert.Contains("Portal Activation Distance = 10", host.Cfg(Guid));
            Assert.Contains("Sound Volume = 0.5", host.Cfg(Guid));
            // Reset puts the live values back at once; the file follows half a second later.
            Assert.Contains("activation range 5 m, hover offset 0.5 m", host.Run("click Reset defaults", "click Reset settings", "portals"));
            host.Run("wait 0.6");
            Assert.Contains("Portal Activation Distance = 5", host.Cfg(Guid));
            Assert.Contains("Sound Volume = 1", host.Cfg(Guid));
        }

        [Fact]
        public void LayoutDialogSavesCompactRowsAndCancelKeepsThem()
        {
            using var host = new HostSession("Carts");
            // Expanded rows are 74 high; choosing Compact and saving makes them 48 and writes
            // Compact Layout.
            Assert.Contains("Row heights: 74, 74, 74, 74", host.Run("frames 20", "click OK", Hotkey, "click Portal", "screen rows"));
            Assert.Contains("Row heights: 48, 48, 48, 48", host.Run("click Config", "set Dropdown Compact", "click Save", "screen rows"));
            Assert.Contains("Compact Layout = true", host.Cfg(Guid));
            // Cancel drops the Expanded choice, so both the rows and the setting stay compact.
            Assert.Contains("Row heights: 48, 48, 48, 48", host.Run("click Config", "set Dropdown Expanded", "click Cancel", "screen rows"));
            Assert.Contains("Compact Layout = true", host.Cfg(Guid));
        }

        [Fact]
        public void DisablingClosesAndRestoresWhileASaveFinishesAndUnloadCleansUp()
        {
            using var host = new HostSession("Carts");
            // The portal is created with its own range of 6 while the setting is 8, and a
            // server-scope save of the Carts tag is left waiting because the server is down.
            host.Run("frames 20", "click OK", "config " + Guid + " Portal/Portal Activation Distance/8", "portal 6", Hotkey,
                "click Carts", "click Server Settings", "wait 0.3", "wait 0.3", "set Carts.Portals.Tag north", "server down", "click Save module");
            // Turning the mod off closes the panel, puts the portal back to 6 m and greys out the
            // menu entry.
            string off = host.Run("config " + Guid + " General/Enable Mod/false", "screen", "portals", "cm");
            Assert.Contains(NoPanel, off);
            Assert.Contains("activation range 6 m", off);
            Assert.Contains(CmButton + " (greyed out)", off);
            // The waiting save still completes after the mod is disabled, once the server answers.
            host.Run("server up", "wait 0.3", "wait 0.3");
            string carts = host.Cfg("branomex.TeleportCarts");
            Assert.Contains("Carts.Portals.Tag = north", carts);
            // Carts' own Enable Mod is left untouched.
            Assert.Contains("Enable Mod = true", carts);
            // Unload: the pending delayed save is written at once, ranges return, no patch stays.
            host.Run("config " + Guid + " General/Enable Mod/true", Hotkey, "click Portal", "screen", "set #3 9");
            Assert.Contains("activation range 9 m", host.Run("portals"));
            // quit unloads before the timer runs out: the range returns to 6, the pending value is
            // written at once and no Harmony patch owner is left.
            Assert.Contains("activation range 6 m, hover offset 0.5 m", host.Run("quit"));
            Assert.Contains("Portal Activation Distance = 9", host.Cfg(Guid));
            Assert.All(Harmony.GetAllPatchedMethods(), method => Assert.Empty(Harmony.GetPatchInfo(method).Owners));
        }

        [Fact]
        public void PanelShowsGameTranslationsElseEnglish()
        {
            using var host = new HostSession("Carts");
            // te_ui_close is given no text, so the Close label falls back to English.
            string welcome = host.Run("word te_ui_welcome_title Willkommen", "word te_ui_ok Gut", "word te_ui_close", "frames 20", "screen");
            Assert.Contains("Willkommen", welcome);
            Assert.Contains("button \"Gut\"", welcome);
            // The template's {0} takes the module name.
            string panel = host.Run("click Gut", "word te_ui_portal Portale", "word te_ui_settings_template {0}-Einstellungen", Hotkey, "click Carts", "screen");
            Assert.Contains("button \"Portale\" name=Portal", panel);
            Assert.Contains("Carts-Einstellungen", panel);
            // No translation is given for the tooltip, so it shows in English.
            Assert.Contains("Save module saves the complete module draft in this scope", host.Run("frames 2", "hover Save module", "screen"));
            Assert.Contains("button \"Close\"", panel);
            // A template that names a missing argument falls back to the English one.
            Assert.Contains("Carts settings", host.Run("word te_ui_settings_template Einstellungen {1}", "click Overview", "click Carts", "screen"));
            // The configuration menu entry uses the translation as well.
            Assert.Contains("[Konfiguration öffnen]", host.Run("word te_ui_open_configuration Konfiguration öffnen", "cm"));
        }

        // Fault paths the panel rests on.

        [Fact]
        public void ExceptionInPanelDisablesItForTheSessionAndFreesInputWhilePortalsWork()
        {
            using var host = new HostSession("Creatures");
            // A translation that gives two choices of one setting the same text breaks the page.
            string log = host.Run("word te_ui_detail_029 Top left", "frames 20", "click OK", "portal", Hotkey, "click Creatures", "frames 2", "screen");
            // The failure is logged once; the panel closes and its patch on Menu.Show is removed.
            Assert.Single(Regex.Matches(log, "Configuration UI failed and was disabled for this session"));
            Assert.Contains(NoPanel, log);
            Assert.Empty(Harmony.GetPatchInfo(typeof(Menu).GetMethod("Show")).Owners);
            // After the failure the hotkey does nothing, input and scroll reach the game and the
            // menu entry stays greyed out, while portal settings still apply.
            string after = host.Run(Hotkey, "screen", "scroll 2", "input", "cm", "config " + Guid + " Portal/Portal Activation Distance/8", "portals");
            Assert.Contains(NoPanel, after);
            Assert.Contains("Player takes input: True", after);
            Assert.Contains("Scroll wheel: 2,", after);
            Assert.Contains(CmButton + " (greyed out)", after);
            Assert.Contains("activation range 8 m", after);
        }

        [Fact]
        public void PanelWithoutUsableFontStaysClosedLogsOnceAndOpensLater()
        {
            using var host = new HostSession("Carts");
            host.Run("frames 20", "click OK");
            // The host has a single TextMeshPro font asset; clearing its material makes it
            // unusable.
            TMPro.TMP_FontAsset font = UnityEngine.Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>().Single();
            UnityEngine.Material material = font.material;
            font.material = null;
            // Two presses log the missing font only once, and the cursor stays locked because
            // nothing opened.
            string log = host.Run(Hotkey, Hotkey, "screen", "input");
            Assert.Single(Regex.Matches(log, "Configuration UI font unavailable"));
            Assert.Contains(NoPanel, log);
            Assert.Contains("Cursor: Locked, visible False", log);
            font.material = material;
            // Once the material is restored, the next press opens the panel.
            Assert.Contains(Panel, host.Run(Hotkey, "screen"));
        }
    }
}
