/*
 * Drives the module pages end to end through a scripted host session: each test types clicks, key
 * presses, frame advances and waits, then checks the printed screen or the written config text.
 * Open is the shared prefix that lets the welcome message appear, dismisses it and presses the
 * panel hotkey. ServerRead switches to the server scope and gives the asynchronous read time to
 * answer before anything is checked. Num pulls a control's printed number so that later commands
 * can target a control that has no unique label. The tests cover the overview cards, setting
 * controls and drafts, saving and reconciliation, hotkey capture and the portal rules editor.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using Xunit;

namespace TeleportEverything.Tests
{
    /// <summary>The sibling modules' pages, typed into the host as a user would.</summary>
    public sealed class ModulePageTests
    {
        /// <summary>
        /// Twenty frames let the welcome message show before OK dismisses it, and only then does
        /// the hotkey open the panel; tests append their own steps after this prefix.
        /// </summary>
        private static readonly string[] Open = { "frames 20", "click OK", "keys LeftShift+UpArrow" };
        /// <summary>
        /// The frames on each side of the 0.3 s wait give the server-scope read time to be sent and
        /// its answer time to be drawn; tests that check server values run this first.
        /// </summary>
        private static readonly string[] ServerRead = { "click Server Settings", "frames 2", "wait 0.3", "frames 2" };

        /// <summary>The number, on a printed screen, of the first control whose line matches the pattern.</summary>
        private static string Num(string screen, string pattern) => Regex.Match(screen, @"\[(#\d+)\] " + pattern).Groups[1].Value;

        [Fact]
        public void OverviewShowsModuleCardsWarningsAndSupport()
        {
            // Only these four modules are installed, so the Carts card must read Not installed,
            // and its Open page reports the same.
            using var host = new HostSession("Creatures", "Boats", "QuickTeleport", "Items");
            // Registers a plugin that competes with QuickTeleport and turns Boats' Enable Mod off,
            // which produces the warning line and the Disabled card checked below.
            host.Run("plugin GemHunter1.FastTeleport FastTeleport 2.0.0", "config branomex.TeleportBoats General/Enable Mod/false");
            string shown = host.Run(Open.Append("screen").ToArray());
            Assert.Matches(@"TeleportCreatures\s+Installed\s+Version 2\.4\.0\s+Configuration available", shown);
            Assert.Matches(@"TeleportCarts\s+Not installed", shown);
            Assert.Matches(@"TeleportBoats\s+Disabled\s+Version 1\.3\.0", shown);
            Assert.Matches(@"TeleportItems\s+Installed\s+Version 0\.3\.0\s+In development", shown);
            Assert.Contains("Warning: FastTeleport (GemHunter1.FastTeleport) 2.0.0 — Competes with QuickTeleport", shown);
            Assert.Contains("OpenURL https://ko-fi.com/", host.Run("click Optional Ko-fi tip"));
            // The lazy match takes the first Open button after the TeleportCarts text, so the
            // number belongs to that card and not to an earlier one.
            string carts = Regex.Match(shown, @"TeleportCarts[\s\S]*?\[(#\d+)\] button ""Open""").Groups[1].Value;
            Assert.Matches(@"Carts configuration\s+Not installed", host.Run("click " + carts, "screen"));
            // QuickTeleport's risk warnings follow its draft.
            shown = host.Run("click QuickTeleport", "frames 1", "click Immediate", "screen");
            // Setting Portal Load to 0 through its cfg textbox brings up the zero-delay warning;
            // both warnings are worked out from the unsaved draft.
            shown = host.Run("set " + Num(shown, "textbox cfg:Portals/Portal Load") + " 0", "screen");
            Assert.Contains("Immediate: The destination may not be loaded when you arrive.", shown);
            Assert.Contains("Portal Load Safety Delay: No extra wait after loading.", shown);
        }

        [Fact]
        public void ModulePagesShowEachSettingWithItsControlAndMarkDrafts()
        {
            // With no module list the host installs the default set, which includes the Creatures,
            // Carts and Items pages used below.
            using var host = new HostSession();
            // On the player-scope page an enum shows as a choice listing every allowed value, a
            // list shows as a button that sums it up, and a hotkey gets a Set key button.
            string player = host.Run(Open.Concat(new[] { "click Creatures", "frames 2", "screen" }).ToArray());
            Assert.Contains("choice Allies.Mode = \"AllTamed\" of [AllTamed | OnlyFollow | OnlyNamed | AllTamedExceptNamed | None]", player);
            Assert.Contains("button \"No creatures blocked\" name=Allies.Teleport.Deny", player);
            Assert.Matches(@"Left Control \+ Left Arrow\s+\[#\d+\] button ""Set key""", player);
            // Carts is read in the server scope, and the extra wait after the click lets the
            // page's own read finish; Save module stays disabled while the draft matches what was
            // read.
            string server = host.Run(ServerRead.Concat(new[] { "click Carts", "frames 2", "wait 0.3", "frames 2", "screen" }).ToArray());
            Assert.Contains("toggle \"Enabled\" on", server);
            Assert.Contains("textbox Carts.Portals.Tag \"*\"", server);
            Assert.Contains("slider Carts.Search.Distance/slider = 10 (1..100)", server);
            Assert.Contains("button \"Lox\" name=Carts.PulledByCreatures.Allow", server);
            Assert.Contains("button \"Save module\" (disabled)", server);
            // Text that is no number is refused and the box shows the draft again.
            string refused = host.Run("set Carts.Search.Distance abc", "frames 2", "screen");
            Assert.Contains("This value could not be staged. Check its format.", refused);
            // The refused box is rewritten with the draft's value in two-decimal form.
            Assert.Contains("textbox Carts.Search.Distance \"10.00\"", refused);
            // The redrawn page gives focus back to the new slider, not to the old one.
            host.Run("set Carts.Search.Distance/slider 50", "frames 2");
            // Assert.True on a null bool? fails, so this also proves that some object holds the
            // selection.
            Assert.True(EventSystem.current.currentSelectedGameObject?.activeInHierarchy);
            // 150 m is out of range: the slider row keeps it at 100. An added "boar" is the
            // listed Boar, ignoring case: one click takes it out again.
            string edited = host.Run("set Carts.Search.Distance 150", "click Carts.PulledByCreatures.Allow", "set Input boar", "click Add search text", "click Boar", "click Boar", "click Done", "screen");
            Assert.Contains("textbox Carts.Search.Distance \"100.00\"", edited);
            Assert.Contains("button \"Lox, Boar\" name=Carts.PulledByCreatures.Allow", edited);
            // The Carts navigation button gains a star once its draft differs from what was read.
            Assert.Contains("button \"Carts *\"", edited);
            // Carriage returns are stripped so the pattern can require the line to end right after
            // the label, which proves no (disabled) suffix follows.
            Assert.Matches(@"button ""Save module""\n", edited.Replace("\r", ""));
            // Items has no settings to edit yet; its page shows the in-development note.
            Assert.Contains("Item transport is being developed.", host.Run("click Items", "screen"));
        }

        [Fact]
        public void SaveWritesThroughTheModuleAndSettlesUnclearResults()
        {
            using var host = new HostSession();
            // Carts is opened first and the scope is switched afterwards, so the page is loaded in
            // Server Settings before any save.
            host.Run(Open.Concat(new[] { "click Carts", "frames 2" }).Concat(ServerRead).ToArray());
            // A blank tag fails the module's own check; the result line gives the module's status
            // and the setting's message.
            Assert.Contains("Failed: Carts Invalid — Cart Portal Tag: enter a value.", host.Run("set Carts.Portals.Tag  ", "click Save module", "frames 2", "wait 0.3", "frames 2", "screen"));
            // Save All counts the one module with a draft and sends the new tag and the toggled
            // Enabled together.
            string saved = host.Run("set Carts.Portals.Tag blue", "click Carts.Enabled", "click Save All (1)", "frames 2", "wait 0.3", "frames 2", "screen");
            Assert.Contains("Completed: Carts Applied", saved);
            Assert.Matches(@"\[Server Policy\][\s\S]*Carts.Enabled = false[\s\S]*Carts.Portals.Tag = blue", host.Cfg("branomex.TeleportCarts"));
            // The player scope is read again a second after the server save.
            Assert.Contains("Cart Transport (server disabled)", host.Run("wait 1.1", "frames 2", "click My Settings", "screen"));
            // The server stops answering: the save is still followed after the panel closes.
            host.Run("click Server Settings", "click Carts.Enabled", "server down", "click Save module", "frames 2");
            // Closing the panel does not drop the unanswered save; it keeps being followed without
            // a visible panel.
            Assert.Contains("(no panel is shown)", host.Run("click Close", "screen"));
            // The 15.2 s wait lets the unanswered save give up before the server comes back;
            // reopening then offers a status check instead of sending the save again.
            host.Run("wait 15.2", "frames 2", "server up", "frames 1", "keys LeftShift+UpArrow");
            Assert.Contains("button \"Check save status\"", host.Run("screen"));
            Assert.Contains("Reconciled: Carts Applied", host.Run("click Check save status", "click Check original save", "frames 2", "screen"));
            host.Run("wait 0.3", "frames 2");
            // Enabled is true again, the value from the second save, so the server took that save
            // even though no answer came at the time.
            Assert.Matches(@"\[Server Policy\]\s+[\s\S]*Carts.Enabled = true", host.Cfg("branomex.TeleportCarts"));
            // Defaults are only staged; a kept draft meets the module's changed settings on reopen.
            Assert.Contains("textbox Carts.Portals.Tag \"*\"", host.Run("click Reset defaults", "click Reset draft", "frames 2", "wait 0.3", "frames 2", "screen"));
            // Reset defaults only staged values that differ from the saved ones, so closing asks
            // about unsaved changes.
            Assert.Contains("Unsaved changes", host.Run("click Close", "screen"));
            // Keeping the draft while the module's saved distance moves to 12 means the reopened
            // page finds an outside change.
            host.Run("click Keep changes", "config branomex.TeleportCarts Server Policy/Carts.Search.Distance/12", "keys LeftShift+UpArrow", "frames 2", "wait 0.3", "frames 2");
            string compared = host.Run("click Compare changes", "frames 2", "wait 0.3", "frames 2", "screen");
            // The comparison lists the value as first read, the module's current value and the
            // draft's value.
            Assert.Contains("Cart Search Distance | before: 10.00 | current: 12.00 | draft: 10.00", compared);
            // Nothing new was saved, so the config still holds the tag from the earlier save.
            Assert.Contains("Carts.Portals.Tag = blue", host.Cfg("branomex.TeleportCarts"));
        }

        [Fact]
        public void HotkeyCaptureTakesModifiersAndHidesKeysFromTheGame()
        {
            // Only Carts is installed; its page has a single hotkey, so Set key is unambiguous.
            using var host = new HostSession("Carts");
            host.Run(Open.Concat(new[] { "click Carts", "frames 2" }).ToArray());
            Assert.Contains("Press a key…", host.Run("click Set key", "screen"));
            // Modifiers held down are captured together with the key and printed in order.
            Assert.Contains("Left Control + Left Alt + K", host.Run("keys LeftControl+LeftAlt+K", "screen"));
            Assert.Contains("Hotkey capture cancelled.", host.Run("click Set key", "keys Escape", "screen"));
            // Tab pressed during capture becomes the hotkey and never reaches the game, so the
            // inventory stays closed.
            Assert.Contains("inventory shown: False", host.Run("click Set key", "keys Tab", "input"));
            host.Run("click Save module", "frames 2");
            Assert.Contains("Teleport Nearest Cart Hotkey = Tab", host.Cfg("branomex.TeleportCarts"));
            // With capture over, Tab reaches the game again and opens the inventory.
            Assert.Contains("inventory shown: True", host.Run("keys Tab", "input"));
        }

        [Fact]
        public void PortalRulesEditorEditsAndStagesRules()
        {
            using var host = new HostSession("Creatures");
            host.Run(Open.Concat(new[] { "click Creatures", "frames 1" }).Concat(ServerRead).ToArray());
            // Add creates a rule whose id box reads rule-1 and whose priority box is empty; Num
            // finds each box by the text it prints.
            string editor = host.Run("click Allies.Portals.Rules", "click Add", "screen");
            string priority = Num(editor, "textbox Input \"\"");
            // Renames the rule to home and types a non-number into its priority box.
            host.Run("set " + Num(editor, "textbox Input \"rule-1\"") + " home", "set " + priority + " abc");
            Assert.Contains("Correct the invalid priority before staging.", host.Run("click Stage rules", "screen"));
            // 500 passes the editor's number check; the module enforces its 1 to 100 range only
            // when saving.
            host.Run("set " + priority + " 500");
            // Opens a list picker and turns off its inherit toggle if one is shown. A '+'-prefixed
            // entry is typed as search text and added, any other entry is clicked as a listed
            // item, and Done returns to the rule editor.
            void Pick(string list, params string[] items)
            {
                string picker = host.Run("click " + list, "screen");
                // An empty string from Num means no inherit toggle matched, and the next line
                // skips the click.
                string inherit = Num(picker, @"toggle ""(Any portal|Use base)");
                if (inherit != "") host.Run("click " + inherit);
                // frames 0 pairs with the click so that both branches run two commands.
                foreach (string item in items) host.Run(item.StartsWith("+") ? "set " + Num(picker, "textbox Input") + " " + item.Substring(1) : "click " + item, item.StartsWith("+") ? "click Add search text" : "frames 0");
                host.Run("click Done");
            }
            Pick("Any portal tag", "+blue", "+green");
            Pick("Any portal prefab", "portal_wood");
            Pick("Use base creature rules", "Wolf", "Boar");
            Pick("No creatures denied", "Neck");
            // Adds a second rule and opens that rule's tag picker by its button number.
            Pick(Num(host.Run("click Add", "screen"), "button \"Any portal tag\""), "+cave");
            // Moving rebuilds the dialog with a fresh priority box, so a bad text typed before no longer blocks staging.
            Assert.Contains("Edit portal rules (2)", host.Run("set " + Num(host.Run("screen"), "textbox Input \"\"") + " x1", "click Move up", "click Stage rules", "screen"));
            // Add followed by Remove leaves two rules and shows rule 2 of 2, which after the move
            // is home.
            editor = host.Run("click Edit portal rules (2)", "click Add", "click Remove", "screen");
            Assert.Contains("button \"Rule 2 of 2\"", editor);
            Assert.Contains("textbox Input \"home\"", editor);
            host.Run("click Stage rules");
            // At save the module refuses priority 500 and its message names the rule.
            Assert.Contains("Rule home: set priority from 1 to 100, or leave it blank.", host.Run("click Save module", "frames 2", "wait 0.3", "frames 2", "screen"));
            // Selects home from the rule list so its priority can be corrected.
            string fix = host.Run("click Allies.Portals.Rules", "click Rule 1 of 2", "click 2: home", "screen");
            host.Run("set " + Num(fix, "textbox Input \"500\"") + " 5", "click Stage rules", "click Save module", "frames 2", "wait 0.3", "frames 2");
            // The saved YAML lists rule-2 first because of the move, then home with priority 5,
            // its tags, prefab and its allowed and denied creatures; \\n matches the escaped
            // newlines in the single cfg line.
            Assert.Matches(@"Allies.Portals.Rules = - Id: rule-2\\n.*- cave.*- Id: home\\n  Priority: 5.*- blue\\n    - green.*- portal_wood.*- Wolf\\n  - Boar.*- Neck", host.Cfg("branomex.TeleportCreatures"));
        }
    }
}
