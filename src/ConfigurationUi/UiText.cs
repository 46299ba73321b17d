/*
 * Translates the configuration panel's English interface text through a lookup table, and shows
 * the English text itself whenever no usable translation exists. A static dictionary maps each
 * exact English string to a short key. A collection initializer fills part of it, and the static
 * constructor then adds more entries and overwrites some existing ones. Get turns a matched key
 * into a "$te_ui_"-prefixed identifier, asks Localization.instance to localize it, and rejects
 * results that still look untranslated. Format builds on Get to fill numbered placeholders, and
 * falls back to the English template when the translated one cannot be formatted. The table is
 * written only during type initialization; after that, both methods only read it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TeleportEverything.ConfigurationUi
{
    /// <summary>
    /// Holds no per-instance state, and callers never build a separate key. The English text a
    /// caller passes serves both as the lookup key into Keys and as the text returned when lookup
    /// or translation fails, so a caller that passes text absent from the table still gets readable
    /// output.
    /// </summary>
    internal static class UiText
    {
        /// <summary>
        /// Maps exact English display text to the short key used for translation. The dictionary
        /// uses the default string comparer, which is ordinal and case-sensitive, so a lookup
        /// matches only if every character agrees, including "…", "•", the curly apostrophe,
        /// embedded "\n" and leading spaces. That is why "Allowed creatures" and "Allowed
        /// Creatures" are separate entries even though both map to "allowed_creatures". The
        /// collection initializer calls Add for each pair, and Add throws on a repeated English
        /// string. A duplicate added inside this block would therefore fail type initialization,
        /// and every later use of UiText would throw TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<string, string> Keys =
            new Dictionary<string, string>
            {
                {"Close", "close"},
                {"My Settings", "my_settings"},
                {"Server Settings", "server_settings"},
                {"Overview", "overview"},
                {"Creatures", "creatures"},
                {"Carts", "carts"},
                {"QuickTeleport", "quickteleport"},
                {"Items", "items"},
                {"Portal", "portal"},
                {"Portal sound", "portal_sound"},
                {"Portal sound volume", "portal_sound_volume"},
                {
                    "These controls affect only this client. Portal and dungeon destinations, teleport timing, and arrival behavior stay unchanged.",
                    "portal_local_note"
                },
                {
                    "Changes apply immediately and save automatically to this client.",
                    "portal_page_help"
                },
                {"Boats", "boats"},
                {"Allies", "allies"},
                {"Enemies", "enemies"},
                {"Save module", "save_module"},
                {"Save All", "save_all"},
                {"Save all drafts", "save_all_drafts"},
                {"Overview save all help", "overview_save_all_help"},
                {
                    "TeleportEverything and every mod in this pack are completely free.\nIf you’d like to support maintenance and speed up development, you can leave an optional tip on Ko-fi.",
                    "support_copy"
                },
                {"Reload saved", "reload_saved"},
                {"Defaults…", "defaults"},
                {"Check save status", "check_save_status"},
                {"Cancel", "cancel"},
                {"Done", "done"},
                {"Enabled", "enabled"},
                {"Disabled", "disabled"},
                {
                    "My Settings • Local preferences can only narrow the server's rules. Save module or Save All to keep changes.",
                    "player_scope_help"
                },
                {
                    "Server Settings • Everyone can view server policy. Only the host or a native server admin can save it; the module checks permission.",
                    "server_scope_help"
                },
                {"Refresh saved settings", "refresh_tip_title"},
                {
                    "Reads this page's saved settings. If its draft changed, confirm before replacing it. Nothing is saved.",
                    "refresh_tip_body"
                },
                {
                    "Save module saves this whole module draft in the current scope, including both Creatures pages. Reload saved replaces the draft with saved values; Defaults stages values only. Save All saves changed modules in this scope one at a time.",
                    "module_save_help"
                },
                {
                    "Save All checks every changed module in the current scope before writing, then saves modules one at a time. Earlier saves stay saved if a later module fails; remaining drafts are kept.",
                    "save_all_help"
                },
                {
                    "Defaults replace the whole module draft in the current scope, including both Creatures pages. Nothing is saved until you choose Save module or Save All.",
                    "defaults_help"
                },
                {
                    "Check the original receipt first. If it is unavailable after reconnecting, read and compare the owner's saved values before any retry. The panel never retries an uncertain save automatically.",
                    "reconcile_help"
                },
                {"No choices are available for this setting.", "no_choices"},
                {
                    "No matching prefabs. Change the search or add the text as a custom pattern.",
                    "no_matching_prefabs"
                },
                {
                    "Lower priority wins; ties preserve order. Tags and prefabs must both match when selected. Choose at least one source selector. Priority: 1–100 or omitted. An inherited Allow follows base creature rules; an Allow with no selected creatures blocks them all.",
                    "portal_rule_help"
                },
                {"Use base creature rules", "inherit_creature_rules"},
                {"Any portal tag", "any_portal_tag"},
                {"Any portal prefab", "any_portal_prefab"},
                {"No creatures pass", "no_creatures_pass"},
                {"No creatures denied", "no_creatures_denied"},
                {"No creatures allowed", "no_creatures_allowed"},
                {"No creatures blocked", "no_creatures_blocked"},
                {
                    "Custom IDs and * / ? patterns are kept. No selected creatures pass this rule. Use the inherited Allow list to follow the base creature rules.",
                    "allow_rule_help"
                },
                {
                    "Choose one or more portal link tags. Leave all unchecked to match any tag.",
                    "source_tag_help"
                },
                {
                    "Custom prefab IDs and * / ? patterns are kept. Leave all unchecked to match any portal prefab.",
                    "source_prefab_help"
                },
                {
                    "Custom IDs and * / ? patterns are kept. Denied creatures stay blocked when this rule matches.",
                    "deny_rule_help"
                },
                {
                    "Follow project updates on Ko-fi for development news.",
                    "kofi_updates"
                },
                {"QuickTeleport status", "quickteleport_status"},
                {
                    "Compatibility and warnings only. Configure QuickTeleport through its own settings.",
                    "quickteleport_help"
                },
                {
                    "Install a compatible module version to edit these settings. The panel cannot open settings that the module does not expose.",
                    "unavailable_help"
                },
                {"Reset defaults", "reset_defaults"},
                {
                    "Save module saves the complete module draft in this scope, including both Creatures pages. Reset defaults stages this module's defaults; Save All saves changed modules in this scope one at a time.",
                    "module_reset_help"
                }
            };

        /// <summary>
        /// Runs once, after the static field initializer has built Keys, so the dictionary already
        /// holds the initializer's entries when this body starts. Every line here uses the indexer
        /// rather than Add. The indexer inserts a new pair or silently replaces the value of an
        /// existing English string, so a repeat here never throws. For a repeated string, the last
        /// assignment in this body decides which key Get uses.
        /// </summary>
        static UiText()
        {
            // Translations are found by key, not by English text. Rewording the English on the
            // left therefore keeps an existing translation working, as long as callers pass the
            // new wording. Renaming a key on the right breaks the link to any translation stored
            // under the old key. The key need not resemble the text: "Portal interaction reach"
            // resolves to the identifier "$te_ui_hover_text".
            Keys["Portal settings"] = "portal_settings";
            Keys["Portal detection"] = "portal_interaction";
            Keys["Portal interaction reach"] = "hover_text";
            Keys["Dungeon entrances"] = "dungeon_entrances";
            Keys["Portal Activation Distance"] = "portal_activation_range";
            Keys["Increase interaction hover distance by"] =
                "portal_hover_offset";
            // Distances and defaults quoted in help strings such as this one are display text
            // only. Nothing in this class reads, checks or enforces those numbers, so changing a
            // real limit elsewhere leaves this text and its translations stale until they are
            // edited here too.
            Keys[
                    "Sets how far from the portal you can be to activate its target-found signal. Default: 5 m. Range: 0 to 10 m."]
                = "portal_activation_range_help";
            Keys[
                    "Volume relative to Valheim's original portal sound: 100% is the game default and 0% is muted."]
                = "portal_sound_volume_help";
            Keys[
                    "Adds the selected amount, up to 2 m, to Valheim's normal portal interaction reach."]
                = "portal_hover_offset_help";
            Keys[
                    "Adds the selected amount, up to 2 m, to Valheim's normal dungeon entrance interaction reach."]
                = "dungeon_hover_offset_help";
            Keys["Configuration Panel"] = "configuration_panel_title";
            Keys["Module save tooltip"] = "module_save_tip";
            Keys["Reset section help"] = "reset_section_help";
            // This English string is already in the initializer with the same key
            // "quickteleport_help". The indexer replaces the value with an identical one, so
            // lookups are unchanged. Putting the same pair a second time inside the initializer
            // block would throw instead.
            Keys[
                    "Compatibility and warnings only. Configure QuickTeleport through its own settings."]
                = "quickteleport_help";
            Keys[
                    "QuickTeleport settings are unavailable because the installed version does not expose panel settings. Press F1 with ConfigurationManager installed, or edit norvedex.QuickTeleport.cfg."]
                = "quickteleport_panel_help";
            Keys[
                    "QuickTeleport is not installed. Install it to use these settings; once installed, configure through ConfigurationManager or norvedex.QuickTeleport.cfg unless its panel adapter is available."]
                = "quickteleport_absent_help";
            Keys[
                    "My Settings • Adjust local fade times, loading delays, arrival safety and diagnostics. Save module or Save All to apply."]
                = "quickteleport_player_scope_help";
            Keys[
                    "Server Settings • Control QuickTeleport, faster portals and faster dungeons for everyone. Only the host or server admin can save changes."]
                = "quickteleport_server_scope_help";
            Keys["Installed"] = "installed";
            Keys["Not installed"] = "not_installed";
            Keys["Unsaved changes"] = "unsaved_changes_title";
            Keys[
                    "You have unsaved changes. Keep them for later or discard them before closing."]
                = "unsaved_changes_body";
            Keys["Keep changes"] = "keep_changes";
            Keys["Discard changes"] = "discard_changes";
            Keys["Teleport Everything settings"] = "overview_title";
            Keys[
                    "Choose a module to view its settings. Your edits stay as drafts until you save them."]
                = "overview_help";
            Keys[
                    "This module is still in development. Its settings are not available yet."]
                = "development_help";
            // Points a second, reworded English text at "player_scope_help", which the initializer
            // already uses for a different sentence. Both texts then show the same translation
            // when one exists. When no translation is found, each returns its own English wording,
            // so the two fallbacks can differ on screen.
            Keys[
                    "My Settings • Your choices can only narrow the server's rules. Save module or Save All to keep your changes."]
                = "player_scope_help";
            // Like the entry above, this gives "server_scope_help" a second English wording
            // alongside the initializer's. Translated output is identical for both, and only the
            // untranslated fallback differs.
            Keys[
                    "Server Settings • Everyone can view these rules. Only the host or server admin can save them; the module verifies permission."]
                = "server_scope_help";
            Keys["Development status"] = "development_status";
            Keys[
                    "Item transport is being developed. Settings are not available yet."]
                = "items_development_help";
            Keys[
                    "Boat transport is being developed. Settings are not available yet."]
                = "boats_development_help";
            Keys["Loading saved settings…"] = "loading_saved_settings";
            Keys[
                    "No matching creatures or portals. Try another search, or add a custom ID or pattern."]
                = "no_matching_choices";
            Keys[
                    "Custom IDs and * / ? patterns are kept. An empty allowed list transports no creatures."]
                = "allowed_list_help";
            Keys[
                    "Allowed Allies only controls which tamed allies can travel. It does not make creatures tameable. To tame more vanilla creatures, install a taming mod."]
                = "allowed_allies_taming_help";
            Keys[
                    "The server controls which enemies can travel, where they can go, and where they arrive. You can change how enemy messages appear below."]
                = "enemy_player_scope_help";
            Keys["Reload saved settings?"] = "reload_saved_title";
            Keys[
                    "Reloading replaces this scope's drafts with saved values. Nothing is saved by this action. Other scopes keep their drafts."]
                = "reload_saved_confirmation";
            Keys["Reload and replace drafts"] = "reload_replace_drafts";
            Keys["Reset this module's draft?"] = "reset_draft_title";
            Keys[
                    "Resetting replaces this module's draft in the current scope, including both Creatures pages. It does not save. Choose Save module or Save All to apply the defaults."]
                = "reset_draft_confirmation";
            Keys["Reset draft"] = "reset_draft";
            Keys["Check whether settings were saved"] = "check_saved_title";
            Keys[
                    "The save result is unclear. First check whether the original save reached the server. If it cannot be confirmed, compare saved settings with your draft before trying again. The panel never repeats an uncertain save automatically."]
                = "check_saved_help";
            Keys["Check original save"] = "check_original_save";
            Keys["Compare saved settings with your draft"] =
                "compare_saved_title";
            Keys["Confirm comparison and keep drafts"] =
                "confirm_comparison";
            Keys["Edit portal rules"] = "edit_portal_rules";
            Keys["Rule"] = "rule";
            // These spaced display names resolve to "enemy_mode_" keys. The unspaced spellings
            // "VikingsDontRun" and "TakeThemWithYou" further down map to separate setting keys, so
            // which translation appears depends on which exact spelling the caller passes.
            Keys["Take Them With You"] = "enemy_mode_take_them_with_you";
            Keys["Vikings Don't Run"] = "enemy_mode_vikings_dont_run";
            Keys["All Tamed"] = "ally_mode_all_tamed";
            Keys["Animals Following Me"] = "ally_mode_following_me";
            Keys["Animals With Custom Names"] = "ally_mode_named";
            Keys["All Tamed Except Custom-Named Animals"] = "ally_mode_except_named";
            Keys["Avoid Water"] = "water_policy_avoid";
            Keys["Allow Water"] = "water_policy_allow";
            Keys["Require Water"] = "water_policy_require";
            // The lower-case "creatures" spellings here and the capitalized spellings a few lines
            // below map to the same four keys. Because comparison is case-sensitive, both
            // spellings need entries to reach one translation.
            Keys["Allowed creatures"] = "allowed_creatures";
            Keys["Blocked creatures"] = "blocked_creatures";
            Keys["Portal tags"] = "portal_tags";
            Keys["Portal types"] = "portal_types";
            Keys["Portal rules"] = "portal_rules";
            Keys[
                    "Rules with lower priority numbers run first; ties follow list order. A rule's selected portal tags and portal types must all match. Select at least one. An inherited allowed-creatures list uses the base list; an empty list allows none."]
                = "portal_rules_help";
            Keys["Select a rule"] = "select_rule";
            Keys["Rule name"] = "rule_name";
            Keys["Priority (1 is highest)"] = "rule_priority";
            Keys["No portal-specific rules. The base creature filters apply."] = "no_portal_rules";
            // Capitalized duplicates of the entries above, kept because the ordinal comparer would
            // otherwise treat "Allowed Creatures" as unknown text and return it untranslated.
            Keys["Allowed Creatures"] = "allowed_creatures";
            Keys["Blocked Creatures"] = "blocked_creatures";
            Keys["Portal Tags"] = "portal_tags";
            Keys["Portal Types"] = "portal_types";
            Keys[
                    "Current settings changed while this draft was closed. Your draft is kept until you compare changes."]
                = "owner_settings_changed";
            Keys[
                    "Could not check current settings after reopening. Your draft is safe; compare changes before saving."]
                = "owner_settings_unverified";
            Keys["Compare changes"] = "compare_owner_changes";
            Keys["Checking current settings…"] = "reading_owner_settings";
            Keys["Current settings checked. Your draft is kept."] = "owner_settings_checked";
            Keys["Review changed settings"] = "compare_owner_title";
            Keys[
                    "Review the current settings and your draft. Choose Keep my draft to continue; saving still requires Save module or Save All."]
                = "compare_owner_help";
            Keys["Keep my draft"] = "accept_owner_baseline";
            Keys[
                    "Current settings reviewed. Your draft is kept; choose Save module or Save All to apply it."]
                = "owner_baseline_accepted";
            Keys[
                    "Some current settings could not be compared. Keep the draft blocked and try Compare changes again."]
                = "owner_compare_incomplete";
            Keys["Compare changes before saving this draft."] = "compare_before_save";
            Keys["Welcome to TeleportEverything"] = "welcome_title";
            Keys[
                    "Configure your teleport settings while you play. Open Configuration Hotkey is currently set to:"]
                = "welcome_hotkey_help";
            Keys[
                    "You can also open settings from ConfigurationManager. If the hotkey is unbound, use that button to open settings."]
                = "welcome_manager_help";
            // "OK" here and "Ok" later both resolve to "ok". Either spelling from a caller
            // therefore reaches the same translation, while the fallback keeps the caller's own
            // capitalization.
            Keys["OK"] = "ok";
            Keys["Don't show again"] = "dont_show_again";
            Keys["Open"] = "open";
            Keys["Development progress"] = "development_progress";
            Keys["Download QuickTeleport from the stores:"] = "download_quickteleport";
            Keys["Configuration available"] = "configuration_available";
            Keys["Installed version does not expose panel settings"] = "adapter_unavailable";
            Keys["Optional module; install QuickTeleport to use its settings"] = "quickteleport_optional";
            Keys["In development"] = "in_development";
            Keys["Conflicts"] = "conflicts";
            Keys["Optional Ko-fi tip"] = "optional_kofi_tip";
            Keys["View project updates"] = "project_updates";
            Keys["Optional support"] = "optional_support";
            Keys["Support development"] = "support_development";
            Keys["Configuration unavailable"] = "configuration_unavailable";
            Keys["Installed; configuration adapter unavailable"] = "installed_adapter_unavailable";
            Keys["Add search text"] = "add_search_text";
            Keys["Add"] = "add";
            Keys["Remove"] = "remove";
            Keys["Move up"] = "move_up";
            Keys["Move down"] = "move_down";
            Keys["Stage rules"] = "stage_rules";
            Keys["Correct the invalid priority before staging."] = "correct_priority";
            Keys["Rule priority"] = "rule_priority_label";
            // A later line in this constructor assigns "Reset" again, to "detail_030". Because the
            // last indexer assignment wins, Get("Reset") looks up "$te_ui_detail_030", and this
            // mapping to "reset" has no effect on any lookup.
            Keys["Reset"] = "reset";
            Keys["Set key"] = "set_key";
            Keys["Clear"] = "clear";
            Keys["Listening…"] = "listening";
            Keys["Press a key…"] = "press_key";
            Keys["Unbound"] = "unbound";
            Keys["Search"] = "search";
            Keys["Search prefabs or add a custom pattern"] = "search_prefabs";
            Keys[
                    "Server connection changed. Reconcile or compare saved settings before retrying."]
                = "connection_changed";
            Keys[
                    "Save is pending. The result will continue to be checked while the panel is closed."]
                = "save_pending_closed";
            Keys["Draft updated. Save to apply."] = "draft_updated";
            Keys["This value could not be staged. Check its format."] = "stage_value_failed";
            Keys["Enter a finite number using a decimal point."] = "invalid_number";
            Keys["Hotkey capture cancelled."] = "capture_cancelled";
            Keys["Press a keyboard key. Escape cancels."] = "capture_help";
            Keys["Defaults staged. Save to apply."] = "defaults_staged";
            Keys[
                    "Could not load supported configuration. Check that client and server modules have matching versions."]
                = "load_configuration_failed";
            Keys["Settings are still loading."] = "settings_loading";
            Keys[
                    "Comparison is ready. Reopen the panel and select Check save status to compare again."]
                = "comparison_ready";
            Keys[
                    "Comparison complete. Drafts that differ from saved settings are kept; nothing was retried."]
                = "comparison_complete";
            Keys["A dirty tab is loading or read-only. No settings were saved."] = "dirty_tab_unavailable";
            Keys[
                    "The draft is too large or has an unsupported value. Nothing was saved."]
                = "draft_unsupported";
            Keys["Priority must be a whole number or empty."] = "invalid_priority";
            Keys["Refreshing saved settings…"] = "refreshing_saved";
            // Templates with numbered placeholders are meant to be passed to Format rather than
            // Get. A translation stored under one of these keys must use only placeholder indexes
            // the caller supplies. For "Rule {0} of {1}", a translation that mentions {2} makes
            // string.Format throw, and Format then falls back to the English template.
            Keys["Version {0}"] = "version_template";
            Keys["{0} settings"] = "settings_template";
            Keys["{0} — In development"] = "development_template";
            Keys["{0} configuration"] = "configuration_template";
            Keys["Saving: {0}"] = "saving_template";
            Keys["Rule {0} of {1}"] = "rule_count_template";
            Keys["{0} selected • custom entries are retained"] = "selected_count_template";
            Keys["{0}: could not read saved settings"] = "compare_read_failed_template";
            Keys["{0}: saved settings match this draft"] = "compare_match_template";
            Keys["{0}: saved settings differ; this draft will be kept"] = "compare_differ_template";
            // Placeholder indexes must stay below the argument count. With three arguments, "{0} |
            // saved: {1} | draft: {2}" formats cleanly, while a call passing only two arguments
            // fails even on this English template.
            Keys["{0} | saved: {1} | draft: {2}"] = "compare_values_template";
            Keys[
                    "You can also change this in game with Previous: {0} or Next: {1}."]
                = "ally_mode_shortcuts_template";
            Keys["View only: {0}"] = "view_only_template";
            Keys["Open TeleportEverything Configuration"] = "open_configuration";
            // These status words are matched exactly as written, without inner spaces.
            // "PreflightFailed" therefore finds its key, but "Preflight Failed" would fall through
            // to the untranslated text.
            Keys["Completed"] = "state_completed";
            Keys["Preflight"] = "state_preflight";
            Keys["Applying"] = "state_applying";
            Keys["Reconciling"] = "state_reconciling";
            Keys["Reconciled"] = "state_reconciled";
            Keys["ReconciledFailure"] = "state_reconciled_failure";
            Keys["PreflightFailed"] = "state_preflight_failed";
            Keys["PartialFailure"] = "state_partial_failure";
            Keys["Failed"] = "state_failed";
            Keys["NeedsReconciliation"] = "state_needs_reconciliation";
            Keys["Pending"] = "state_pending";
            Keys["Applied"] = "state_applied";
            Keys["NotAttempted"] = "state_not_attempted";
            // The numbered setting keys are opaque labels, and lookup does not depend on their
            // order or continuity. For example, "setting_209" is assigned after "setting_212". A
            // new entry only needs a key not already used for different text, or it will share
            // that key's translation.
            Keys["Allow Ally Transport"] = "setting_001";
            Keys["The server setting that allows or blocks ally transport."] = "setting_002";
            Keys["Allow Ally Transport Through Portals"] = "setting_003";
            Keys["Controls ally transport through portals."] = "setting_004";
            Keys["Teleport"] = "setting_005";
            Keys["Portals"] = "setting_006";
            Keys["Ally Portal Rules"] = "setting_007";
            Keys[
                    "Rules for which allies can use matching portals. Lower priority numbers win; ties follow list order. Add at least one portal tag or type. Set priority from 1 to 100, or leave it blank (100)."]
                = "setting_008";
            Keys["Allow Ally Transport Through Dungeons"] = "setting_009";
            Keys["Controls transport through dungeon entrances and exits."] = "setting_010";
            Keys["Dungeons"] = "setting_011";
            Keys["Allow Ally Transport Through Basements"] = "setting_012";
            Keys["Controls transport when entering or leaving a supported basement."] = "setting_013";
            Keys["Basements"] = "setting_014";
            Keys["Maximum Ally Search Distance"] = "setting_015";
            Keys[
                    "Server limit for how far from you allies can be found. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_016";
            Keys["Maximum Ally Search Height"] = "setting_017";
            Keys[
                    "Server limit for the vertical distance used to find allies. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_018";
            Keys["Allowed Allies"] = "setting_019";
            Keys[
                    "Choose matching creature prefabs. Use all or * for all. A creature on the blocked list cannot be transported, even if it matches this list."]
                = "setting_020";
            Keys["Blocked Allies"] = "setting_021";
            Keys[
                    "Matching creatures are never transported, even if they also match the allowed list."]
                = "setting_022";
            Keys["Ally Landing Radius"] = "setting_023";
            Keys[
                    "Maximum distance from the arrival point used to find a safe landing spot for allies. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_024";
            Keys["Placement"] = "setting_025";
            Keys["Maximum Ally Landing Height Difference"] = "setting_026";
            Keys[
                    "Maximum allowed height difference between the arrival point and landing spot. Enter zero or greater."]
                = "setting_027";
            Keys["Ally Landing Distance from Player"] = "setting_028";
            Keys[
                    "Minimum distance between you and a creature's landing spot. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_029";
            Keys["Spacing Between Allies"] = "setting_030";
            Keys[
                    "Minimum distance between creatures placed after arrival. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_031";
            Keys["Water Policy for Allies"] = "setting_032";
            Keys[
                    "Choose whether landing spots may be in water, must be in water, or avoid water."]
                = "setting_033";
            // Short option words such as "Avoid", "Allow" and "Require" sit beside the longer
            // "Avoid Water" style names above. Each exact string resolves independently, so a
            // caller that shows the short form gets these setting keys, not the "water_policy_"
            // ones.
            Keys["Avoid"] = "setting_034";
            Keys["Allow"] = "setting_035";
            Keys["Require"] = "setting_036";
            Keys["Dungeon Ally Landing Radius"] = "setting_037";
            Keys[
                    "Maximum distance from the dungeon exit used to find a safe landing spot for allies. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_038";
            Keys["Require Natural Ground on Dungeon Exit"] = "setting_039";
            Keys["Only place creatures on natural ground when leaving a dungeon."] = "setting_040";
            Keys["Basement Ally Landing Radius"] = "setting_041";
            Keys[
                    "Maximum distance from the arrival point used to find a safe landing spot for allies in basements. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_042";
            Keys["Require Clear Space in Basements"] = "setting_043";
            Keys["Only place creatures where there is enough clear space."] = "setting_044";
            Keys["Allow Enemy Transport"] = "setting_045";
            Keys["Controls whether the server transports eligible enemies."] = "setting_046";
            Keys["Enemy Portal Behavior"] = "setting_047";
            Keys[
                    "Choose whether eligible enemies travel with you or block portal use. This setting applies only when enemy transport is enabled."]
                = "setting_048";
            // These unspaced spellings differ from the spaced "Vikings Don't Run" and "Take Them
            // With You" entries, so they are separate dictionary keys with their own translations.
            Keys["VikingsDontRun"] = "setting_049";
            Keys["TakeThemWithYou"] = "setting_050";
            Keys["Allow Enemy Transport Through Portals"] = "setting_051";
            Keys["Controls enemy transport through portals."] = "setting_052";
            Keys["Enemy Portal Rules"] = "setting_053";
            Keys[
                    "Rules for which enemies can use matching portals. Lower priority numbers win; ties follow list order. Add at least one portal tag or type. Set priority from 1 to 100, or leave it blank (100)."]
                = "setting_054";
            Keys["Allow Enemy Transport Through Dungeons"] = "setting_055";
            Keys["Allow Enemy Transport Through Basements"] = "setting_056";
            Keys["Maximum Enemy Search Distance"] = "setting_057";
            Keys[
                    "Maximum distance from you for eligible enemies to be found. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_058";
            Keys["Maximum Enemy Search Height"] = "setting_059";
            Keys[
                    "Maximum vertical distance used to find eligible enemies. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_060";
            Keys["Allowed Enemies"] = "setting_061";
            Keys["Blocked Enemies"] = "setting_062";
            Keys["Enemy Landing Radius"] = "setting_063";
            Keys[
                    "Maximum distance from the arrival point used to find a safe landing spot. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_064";
            Keys["Maximum Enemy Landing Height Difference"] = "setting_065";
            Keys["Enemy Landing Distance from Player"] = "setting_066";
            Keys["Spacing Between Enemies"] = "setting_067";
            Keys["Water Policy for Enemies"] = "setting_068";
            Keys["Transport Allies"] = "setting_069";
            Keys[
                    "Your preference can turn ally transport off, but cannot override the server's rules."]
                = "setting_070";
            Keys["Ally Transport Mode"] = "setting_071";
            Keys[
                    "Choose which tamed allies may travel with you. Animals must also meet the server's rules."]
                = "setting_072";
            // Option names written as single words, such as "AllTamed" or "OnlyFollow", are looked
            // up exactly as spelled. The spaced display names near the top of this constructor
            // lead to different keys.
            Keys["AllTamed"] = "setting_073";
            Keys["OnlyFollow"] = "setting_074";
            Keys["OnlyNamed"] = "setting_075";
            Keys["AllTamedExceptNamed"] = "setting_076";
            // "None" is a common word, and any caller that passes exactly "None" gets the
            // "setting_077" translation, whatever the context.
            Keys["None"] = "setting_077";
            Keys["Transport Allies Through Portals"] = "setting_078";
            Keys[
                    "Your preference for taking allies through portals, subject to server rules."]
                = "setting_079";
            Keys["Transport Allies Through Dungeons"] = "setting_080";
            Keys[
                    "Your preference for taking allies through dungeon entrances, subject to server rules."]
                = "setting_081";
            Keys["Transport Allies Through Basements"] = "setting_082";
            Keys[
                    "Your preference for taking allies through supported basements, subject to server rules."]
                = "setting_083";
            Keys["Ally Search Distance"] = "setting_084";
            Keys[
                    "How far from you to look for allies, up to the server's maximum. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_085";
            Keys["Ally Search Height"] = "setting_086";
            Keys[
                    "Vertical distance for finding allies, up to the server's maximum. Enter a number greater than zero. There is no fixed upper limit."]
                = "setting_087";
            Keys["Allow Cart Transport"] = "setting_088";
            Keys[
                    "The server-wide setting for cart transport. Player preferences can only restrict it."]
                = "setting_089";
            Keys["Allow Cart Transport Through Portals"] = "setting_090";
            Keys["Allows carts to travel through portals, subject to world rules."] = "setting_091";
            Keys["Allow Cart Transport Through Dungeons"] = "setting_092";
            Keys[
                    "Allows carts to travel through dungeon entrances, subject to world rules."]
                = "setting_093";
            Keys["Allow Cart Transport Through Basements"] = "setting_094";
            Keys[
                    "Allows carts to travel through supported basements, subject to world rules."]
                = "setting_095";
            Keys["Cart Search Distance"] = "setting_096";
            Keys[
                    "Maximum distance from you to find a cart. Enter a number greater than zero; maximum 100."]
                = "setting_097";
            Keys["Forward Offset"] = "setting_098";
            Keys["Enter a number greater than zero; maximum 20."] = "setting_099";
            Keys["Reattach Radius"] = "setting_100";
            Keys["Enter a number greater than zero; maximum 100."] = "setting_101";
            Keys["Cart Transport"] = "setting_102";
            Keys[
                    "Your preference can turn cart transport off, but cannot override the server's rules."]
                = "setting_103";
            Keys["Cart Transport Through Portals"] = "setting_104";
            Keys[
                    "Your preference for taking carts through portals, subject to server rules."]
                = "setting_105";
            Keys["Cart Transport Through Dungeons"] = "setting_106";
            Keys[
                    "Your preference for taking carts through dungeon entrances, subject to server rules."]
                = "setting_107";
            Keys["Cart Transport Through Basements"] = "setting_108";
            Keys[
                    "Your preference for taking carts through supported basements, subject to server rules."]
                = "setting_109";
            Keys["Allow Boat Transport"] = "setting_110";
            Keys[
                    "The server-wide setting for boat transport. Player preferences can only restrict it."]
                = "setting_111";
            Keys["Allow Boat Transport Through Portals"] = "setting_112";
            Keys["Allows boats to travel through portals, subject to world rules."] = "setting_113";
            Keys["Allow Boat Transport Through Dungeons"] = "setting_114";
            Keys[
                    "Allows boats to travel through dungeon entrances and exits, subject to world rules."]
                = "setting_115";
            Keys["Boat Search Distance"] = "setting_116";
            Keys[
                    "Maximum distance from you to find a boat. Enter a number greater than zero and at most 500."]
                = "setting_117";
            Keys["Boat Landing Forward Offset"] = "setting_118";
            Keys[
                    "Minimum distance ahead of your arrival point for boat placement. Enter a number greater than zero and at most 100; it cannot exceed the placement radius."]
                = "setting_119";
            Keys["Maximum Boat Landing Distance"] = "setting_120";
            Keys[
                    "Maximum distance from your arrival point to a boat landing candidate. Enter a number greater than zero and at most 100."]
                = "setting_121";
            Keys["Boat Transport"] = "setting_122";
            Keys[
                    "Your preference can turn boat transport off, subject to server rules."]
                = "setting_123";
            Keys["Boat Transport Through Portals"] = "setting_124";
            Keys[
                    "Your preference for taking boats through portals, subject to server rules."]
                = "setting_125";
            Keys["Boat Transport Through Dungeons"] = "setting_126";
            Keys[
                    "Your preference for taking boats through dungeon entrances, subject to server rules."]
                = "setting_127";
            Keys["Force Server Config"] = "setting_128";
            Keys[
                    "When On, the server's gameplay settings are enforced for connected clients."]
                = "setting_129";
            Keys["General"] = "setting_130";
            // "Off" and "On" likewise resolve to a single key each. Every place in the panel that
            // shows these exact words shares one translation.
            Keys["Off"] = "setting_131";
            Keys["On"] = "setting_132";
            Keys["Enable Quick Teleport"] = "setting_133";
            Keys["Master switch for all QuickTeleport behavior."] = "setting_134";
            Keys["Enable Faster Portals"] = "setting_135";
            Keys[
                    "Uses the portal profile below. Turn this Off to keep vanilla portal timing."]
                = "setting_136";
            Keys["Enable Faster Dungeons"] = "setting_137";
            Keys[
                    "Uses the dungeon profile below. Turn this Off to keep vanilla dungeon timing."]
                = "setting_138";
            Keys["Portal Fade Time"] = "setting_139";
            Keys["Seconds used for the portal fade in and fade out."] = "setting_140";
            Keys["Portal Load Safety Delay"] = "setting_141";
            Keys[
                    "Extra time to wait after the destination has loaded before revealing a portal."]
                = "setting_142";
            Keys["Dungeon Fade Time"] = "setting_143";
            Keys["Seconds used for the dungeon fade in and fade out."] = "setting_144";
            Keys["Dungeon Load Safety Delay"] = "setting_145";
            Keys["Extra time to wait after a dungeon has loaded."] = "setting_146";
            Keys["Arrival Safety"] = "setting_147";
            Keys[
                    "Choose what must load before arrival: FullWorld, TerrainOnly, or Immediate."]
                = "setting_148";
            Keys["Safety"] = "setting_149";
            Keys["FullWorld"] = "setting_150";
            Keys["TerrainOnly"] = "setting_151";
            Keys["Immediate"] = "setting_152";
            Keys["Enable Teleport Diagnostics"] = "setting_153";
            Keys[
                    "Writes one summary for each completed teleport. Intended for troubleshooting only."]
                = "setting_154";
            Keys["Diagnostics"] = "setting_155";
            Keys[
                    "When On, the server's synchronized TeleportCreatures settings are enforced for connected clients. [Server synchronized]"]
                = "setting_156";
            Keys["Enable Mod"] = "setting_157";
            Keys[
                    "Master switch for TeleportCreatures portal transport. [Server synchronized]"]
                = "setting_158";
            Keys["Allies Display"] = "setting_159";
            Keys["Portal Message Mode"] = "setting_160";
            Keys[
                    "Shows a local live count of eligible allies while you stand in an active portal. No messages hides it."]
                = "setting_161";
            Keys["Enemies Display"] = "setting_162";
            Keys["Transport Message Mode"] = "setting_163";
            Keys[
                    "Local-only layout for the live enemy preview and completion message. Top left places the preview below the allies counter; the completion result uses the Valheim queue."]
                = "setting_164";
            Keys["Controls"] = "setting_165";
            Keys["Previous Allies Mode Hotkey"] = "setting_166";
            Keys["Hotkey to cycle to the previous allies mode. [Local only]"] = "setting_167";
            Keys["Next Allies Mode Hotkey"] = "setting_168";
            Keys["Hotkey to cycle to the next allies mode. [Local only]"] = "setting_169";
            Keys["Enable Creature Teleport Diagnostics"] = "setting_170";
            Keys[
                    "Writes capture, arrival, and per-animal placement details to this machine's log."]
                = "setting_171";
            Keys["Log Skipped Animals"] = "setting_172";
            Keys[
                    "When diagnostics are enabled, writes an individual reason for each animal not transported."]
                = "setting_173";
            Keys["Profile Creature Transport"] = "setting_174";
            Keys[
                    "When diagnostics are enabled, writes one timing and work-count summary for each creature transport."]
                = "setting_175";
            Keys[
                    "When On (default), the server's synchronized TeleportCarts settings are enforced for connected clients. [Server synchronized]"]
                = "setting_176";
            Keys[
                    "Master switch for TeleportCarts cart transport. [Server synchronized]"]
                = "setting_177";
            Keys["Teleport Nearest Cart Hotkey"] = "setting_178";
            Keys[
                    "Hotkey to teleport the nearest unattached cart when hovering over a portal or dungeon entrance. [Local only]"]
                = "setting_179";
            Keys["Enable Cart Teleport Diagnostics"] = "setting_180";
            Keys[
                    "Writes transition capture, landing position, and reattach details to this machine's log."]
                = "setting_181";
            Keys[
                    "When On, the server's synchronized TeleportBoats settings are enforced for connected clients. [Server synchronized]"]
                = "setting_182";
            Keys[
                    "Master switch for TeleportBoats boat transport. [Server synchronized]"]
                = "setting_183";
            Keys["Teleport Boat Hotkey"] = "setting_184";
            Keys[
                    "Hotkey to teleport the nearest unoccupied boat when hovering over a portal or dungeon entrance with water at the destination. [Local only]"]
                = "setting_185";
            Keys["Enable Boat Teleport Diagnostics"] = "setting_186";
            Keys[
                    "Writes transition capture, water, and landing details to this machine's bepinex log."]
                = "setting_187";
            Keys["Log Boat Teleport Destination"] = "setting_188";
            Keys[
                    "Writes one concise line with the boat prefab and landing coordinates when the destination is observed after teleport. [Local only]"]
                = "setting_189";
            Keys["Enforce Server Settings"] = "setting_190";
            Keys["Log Creature Transport Details"] = "setting_191";
            Keys["Log Cart Transport Details"] = "setting_192";
            Keys["Log Skipped Creatures"] = "setting_193";
            Keys["Ally Preview Position"] = "setting_194";
            Keys["Enemy Preview and Completion Messages"] = "setting_195";
            Keys["Previous Ally Mode Hotkey"] = "setting_196";
            Keys["Next Ally Mode Hotkey"] = "setting_197";
            Keys[
                    "Turns this module's transport features on or off. [Server synchronized]"]
                = "setting_198";
            Keys[
                    "Turns QuickTeleport on or off for everyone. [Server synchronized]"]
                = "setting_199";
            // The leading space is part of both the dictionary key and the fallback. A caller must
            // pass " (server disabled)" with that space to match, and untranslated output keeps
            // the space so it can follow other text directly.
            Keys[" (server disabled)"] = "setting_200";
            // Two-placeholder template. Through Format, {0} and {1} are filled from the caller's
            // arguments in order, and a translation must keep both indexes or formatting falls
            // back to this English text.
            Keys["Effective server-limited value: {0}. {1}"] = "setting_201";
            Keys["Disabled by {0}. Your saved value is retained."] = "setting_202";
            Keys["Competes with QuickTeleport timing and loading."] = "setting_203";
            Keys[
                    "Remove the overlapping mod or disable its overlapping features, then restart."]
                = "setting_204";
            Keys["Overlapping transport rules."] = "setting_205";
            Keys["Remove it or disable overlapping features, then restart."] = "setting_206";
            Keys["Warning"] = "setting_207";
            Keys["Error"] = "setting_208";
            // Keys here are not assigned in numeric order, "setting_210" to "setting_212" come
            // before "setting_209", and lookup is unaffected.
            Keys["Buildings and other objects may appear after arrival."] = "setting_210";
            Keys[
                    "The destination may not be loaded when you arrive. You could fall through unloaded terrain."]
                = "setting_211";
            Keys[
                    "No extra wait after loading. Buildings and objects may still appear late. Set this to 0.5 seconds if that happens."]
                = "setting_212";
            Keys[
                    "Basements is not installed. Basement preferences are retained for future use."]
                = "setting_209";
            // "Not Installed" joins "Not installed" on the same "not_installed" key. Only the
            // fallback spelling differs between them.
            Keys["Not Installed"] = "not_installed";
            Keys["Ok"] = "ok";
            Keys["Invalid"] = "status_invalid";
            Keys["Denied"] = "status_denied";
            Keys["Conflict"] = "status_conflict";
            Keys["UnknownRequest"] = "status_unknown_request";
            Keys["Busy"] = "status_busy";
            Keys[
                    "Only the host or a server administrator can change this policy."]
                = "server_policy_read_only";
            // Starts the "detail_" group. Several of these are templates for Format: "Disabled by
            // server: {0}" needs at least one argument.
            Keys["Disabled by server: {0}"] = "detail_001";
            Keys["The creature module is off. Saved preferences are retained."] = "detail_002";
            Keys["Ally transport is off. Saved preferences are retained."] = "detail_003";
            Keys["Portal ally transport is off. Saved preferences are retained."] = "detail_004";
            Keys["Dungeon ally transport is off. Saved preferences are retained."] = "detail_005";
            Keys["Basement ally transport is off. Saved preferences are retained."] = "detail_006";
            Keys["Enemy transport is off. Saved preferences are retained."] = "detail_007";
            Keys["The cart module is off. Saved preferences are retained."] = "detail_008";
            Keys["Cart transport is off. Saved preferences are retained."] = "detail_009";
            Keys["Portal cart transport is off. Saved preferences are retained."] = "detail_010";
            Keys["Dungeon cart transport is off. Saved preferences are retained."] = "detail_011";
            Keys["Basement cart transport is off. Saved preferences are retained."] = "detail_012";
            Keys["The boat module is off. Saved preferences are retained."] = "detail_013";
            Keys["Boat transport is off. Saved preferences are retained."] = "detail_014";
            Keys["Portal boat transport is off. Saved preferences are retained."] = "detail_015";
            Keys["Dungeon boat transport is off. Saved preferences are retained."] = "detail_016";
            Keys[
                    "Player filters only restrict server policy. Placement and enemy transport remain server-owned; Deny wins."]
                = "detail_017";
            Keys["Server Portal Behavior"] = "detail_018";
            Keys["View Server Settings"] = "detail_019";
            Keys["Unknown"] = "detail_020";
            // The "\n" escapes are real newline characters in both key and fallback. A caller must
            // pass text containing the same newlines to match, and formatted output spans several
            // lines.
            Keys["{0}\nEnemy transport: {1}"] = "detail_021";
            // Needs three arguments. Through Format, "\n- Portals: {0}\n- Dungeons: {1}\n-
            // Basements: {2}" with "On", "Off", "On" yields three list lines, one per transport
            // type.
            Keys["\n- Portals: {0}\n- Dungeons: {1}\n- Basements: {2}"] = "detail_022";
            Keys[
                    "{0}\nNearby enemies block portal use when this behavior is enabled."]
                = "detail_023";
            Keys["{0}\nThe current server rule could not be read."] = "detail_024";
            // Needs four arguments, {0} to {3}. Passing fewer makes both the translated and the
            // English formatting throw, and the second failure is not caught.
            Keys["{0} | before: {1} | current: {2} | draft: {3}"] = "detail_025";
            Keys["No messages"] = "detail_026";
            Keys["Top left"] = "detail_027";
            Keys["Top center"] = "detail_028";
            Keys["Center"] = "detail_029";
            // This assignment replaces the earlier "Reset" → "reset" mapping. From here on, every
            // lookup of "Reset" uses "detail_030".
            Keys["Reset"] = "detail_030";
            Keys[
                    "Only the host or a native server admin can edit server settings."]
                = "detail_031";
        }

        /// <summary>
        /// Looks up a translated template for the English text and fills its placeholders. Lookup
        /// goes through Get, so unknown text, a missing Localization instance or an unusable
        /// translation all leave the English template in use. Numbers and dates in the arguments
        /// follow CultureInfo.CurrentCulture, so 0.5 prints as "0,5" under a culture that uses a
        /// decimal comma.
        /// </summary>
        public static string Format(string fallback, params object[] arguments)
        {
            // Only FormatException is caught. A translated template is more likely to have broken
            // braces or out-of-range indexes than the English text it replaces, and this guard
            // keeps such a translation from breaking the caller.
            try
            {
                // Get may already return the English fallback, so this call formats whichever
                // template won. Example: Format("Version {0}", "1.2") with no usable translation
                // formats "Version {0}" and returns "Version 1.2".
                return string.Format(
                    CultureInfo.CurrentCulture,
                    Get(fallback),
                    arguments
                );
            }
            catch (FormatException)
            {
                // Retries with the untranslated template. This call is outside any handler, so if
                // the English fallback itself is malformed or needs more arguments than were
                // passed, the FormatException reaches the caller. Example: a translated "Rule {2}"
                // for "Rule {0} of {1}" with arguments 2 and 5 lands here and returns "Rule 2 of
                // 5".
                return string.Format(
                    CultureInfo.CurrentCulture,
                    fallback,
                    arguments
                );
            }
        }

        /// <summary>
        /// Returns the translation of an English UI string, or the string itself. The argument is
        /// also the dictionary key, so it must not be null, because Dictionary.TryGetValue throws
        /// ArgumentNullException on a null key. The result is never null for a non-null argument,
        /// since every path returns either the fallback or a non-empty translation.
        /// </summary>
        public static string Get(string fallback)
        {
            string key;
            // The dictionary is checked first, and || short-circuits, so text not in the table
            // returns immediately without touching Localization. Text that is in the table still
            // returns unchanged while Localization.instance is null, so calls made before
            // localization exists show English rather than failing.
            if (
                !Keys.TryGetValue(fallback, out key)
                || Localization.instance == null
            )
            {
                // Returning the caller's own text keeps callers free of null checks. Unknown text
                // appears on screen exactly as passed, including its original capitalization.
                return fallback;
            }
            // Builds the identifier from the key. Example: "Save All" maps to "save_all" and gives
            // "$te_ui_save_all".
            string identifier = "$te_ui_" + key;
            // The localized string for the identifier is requested here. The checks below decide
            // whether the result counts as a real translation.
            string translated = Localization.instance.Localize(identifier);
            // Three results are treated as "no translation": an empty or null string, the
            // identifier echoed back unchanged, and the key wrapped in square brackets without the
            // "$". Example for "close": "$te_ui_close" and "[te_ui_close]" are both rejected.
            if (
                !string.IsNullOrEmpty(translated)
                && translated != identifier
                && translated != "[te_ui_" + key + "]"
            )
            {
                // Only a result that passed all three checks reaches here. A translator can
                // therefore replace any listed English string without changes to this class.
                return translated;
            }
            // Reached when Localization returned an empty or placeholder-like value. The English
            // text is shown instead of the raw identifier or its bracketed form.
            return fallback;
        }
    }
}
