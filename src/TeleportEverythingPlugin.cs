using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Branomex.Shared.Unity;
using TeleportEverything.ConfigurationUi;
using TeleportEverything.Patches;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TeleportEverything
{
    /// <summary>
    /// The soft dependencies only order loading after these modules when they are installed; none
    /// of them is required.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("branomex.TeleportCreatures", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("branomex.TeleportCarts", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("branomex.TeleportItems", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("branomex.TeleportBoats", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("elg.QuickTeleport", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class TeleportEverythingPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake; the static IsEnabled and LogPortalFailure go through it and give false or
        /// do nothing before then.
        /// </summary>
        private static TeleportEverythingPlugin _instance;
        /// <summary>
        /// The main instance holds only the UI input patches, so DisableUi can remove them without
        /// touching the portal features.
        /// </summary>
        private readonly Harmony _harmony = new Harmony(ModGuid);
        /// <summary>
        /// Each portal feature gets its own Harmony id so that DisablePortalSetting can unpatch one
        /// failing feature alone.
        /// </summary>
        private readonly Harmony _portalActivationHarmony = new Harmony(ModGuid + ".PortalActivation");
        private readonly Harmony _portalHoverHarmony = new Harmony(ModGuid + ".PortalHover");
        private readonly Harmony _dungeonHoverHarmony = new Harmony(ModGuid + ".DungeonHover");
        private readonly Harmony _portalSoundHarmony = new Harmony(ModGuid + ".PortalSound");
        /// <summary>
        /// Names of features that have already failed; keeps each feature unpatched and logged at
        /// most once.
        /// </summary>
        private readonly HashSet<string> _portalErrors = new HashSet<string>();
        private ConfigEntry<bool> _enableMod;
        /// <summary>
        /// Last observed value of Enable Mod; Update compares against it to react once to each
        /// toggle.
        /// </summary>
        private bool _wasEnabled;
        private ConfigEntry<KeyboardShortcut> _openUi;
        private ConfigEntry<float> _uiScale;
        private ConfigEntry<bool> _showWelcome;
        private ConfigEntry<bool> _compactLayout;
        private ConfigurationPanel _panel;
        /// <summary>
        /// Set after the input patches are applied in EnsureClientUi, cleared by DisableUi.
        /// </summary>
        private bool _inputPatched;
        /// <summary>
        /// Once true, the UI stays off for the rest of the session; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool _uiDisabled;
        /// <summary>
        /// The pending debounced save started by SetLocalSetting, or null when none is waiting.
        /// </summary>
        private Coroutine _configSave;
        internal const string Author = "branomex";
        internal const string ModGuid = "branomex.TeleportEverything";
        internal const string ModName = "TeleportEverything";
        internal const string ModVersion = "3.0.11";
        public bool IsConfigurationUiOpen => ConfigurationPanel.IsOpen;
        /// <summary>
        /// False until Awake binds the entry, so patches that fire earlier do nothing.
        /// </summary>
        internal static bool IsEnabled => _instance?._enableMod?.Value ?? false;
        internal static ConfigEntry<float> PortalTargetDetectionRadius { get; private set; }
        internal static ConfigEntry<float> PortalSoundVolume { get; private set; }
        internal static ConfigEntry<float> PortalInteractionDistanceBonus { get; private set; }
        internal static ConfigEntry<float> DungeonInteractionDistanceBonus { get; private set; }

        private void Awake()
        {
            // Set first so that IsEnabled and LogPortalFailure already work for the patches
            // installed further down.
            _instance = this;
            _enableMod = Config.Bind("General", "Enable Mod", true,
                new ConfigDescription(
                    "Enables the TeleportEverything configuration panel and its local portal and dungeon adjustments on this client. Turning this off does not disable TeleportCreatures, TeleportCarts, TeleportBoats, QuickTeleport, or other installed modules; those modules have their own enable controls.",
                    null, new Branomex.Shared.YamlEditor.ConfigurationManagerAttributes { Order = int.MaxValue }));
            // Seeded here so the first Update does not see a change and run the disable path.
            _wasEnabled = IsEnabled;
            _openUi = Config.Bind("UI", "Open Configuration Hotkey", new KeyboardShortcut(KeyCode.UpArrow, KeyCode.LeftShift),
                "Opens the configuration panel with this hotkey. This setting applies to this client only.");
            _uiScale = Config.Bind("UI", "Panel Scale", 0.8f,
                new ConfigDescription("Changes the panel size on this client only. Allowed range: 0.7 to 1.1.",
                    new AcceptableValueRange<float>(0.7f, 1.1f)));
            _showWelcome = Config.Bind("UI", "Show Welcome Message", true,
                "Shows the welcome message once per world session. Opening settings with the configured hotkey from the welcome also disables future welcome messages. This setting applies to this client only.");
            _compactLayout = Config.Bind("UI", "Compact Layout", false,
                "Uses compact rows in the configuration panel. Chosen in the panel's Config dialog. This setting applies to this client only.");
            PortalTargetDetectionRadius = Config.Bind("Portal", "Portal Activation Distance", 5f,
                new ConfigDescription("Sets how far from the portal you can be to activate its target-found signal. Default: 5 m. Range: 0 to 10 m. Applies on this client only.",
                    new AcceptableValueRange<float>(0f, 10f)));
            PortalSoundVolume = Config.Bind("Portal", "Sound Volume", 1f,
                new ConfigDescription("Local portal sound volume relative to Valheim's original per-effect volume. 100 percent is the game default; applies on this client only.",
                    new AcceptableValueRange<float>(0f, 1f)));
            PortalInteractionDistanceBonus = Config.Bind("Portal", "Increase interaction hover distance by", 0f,
                new ConfigDescription("Adds the selected amount, up to 2 m, to Valheim's normal portal interaction reach. Applies on this client only.",
                    new AcceptableValueRange<float>(0f, 2f)));
            DungeonInteractionDistanceBonus = Config.Bind("Dungeon", "Increase interaction hover distance by", 0f,
                new ConfigDescription("Adds the selected amount, up to 2 m, to Valheim's normal dungeon entrance interaction reach. Applies on this client only.",
                    new AcceptableValueRange<float>(0f, 2f)));
            // Each portal feature is patched on its own; a failed install is unpatched and logged
            // without stopping the others or the UI.
            TryPortalPatch("activation range", _portalActivationHarmony, typeof(PortalActivationPatches));
            TryPortalPatch("portal interaction reach", _portalHoverHarmony, typeof(PortalHoverPatches));
            TryPortalPatch("dungeon interaction reach", _dungeonHoverHarmony, typeof(TeleportPatches));
            TryPortalPatch("portal sound volume", _portalSoundHarmony, typeof(PortalSoundPatches));
            // Entry whose CustomDrawer draws a button instead of a value editor; the button is
            // greyed out unless the mod and UI are active and a local player exists on a
            // non-dedicated instance.
            Config.Bind("UI", "Open Configuration", string.Empty,
                new ConfigDescription("Opens the panel when you are in a loaded game world. Unavailable on dedicated servers.",
                    null, new Branomex.Shared.YamlEditor.ConfigurationManagerAttributes
                    {
                        CustomDrawer = delegate(ConfigEntryBase _)
                        {
                            // Saves GUI.enabled and puts it back afterwards, so the greyed-out
                            // state does not carry over to controls drawn later.
                            bool enabled = GUI.enabled;
                            GUI.enabled = enabled && IsEnabled && !_uiDisabled && Player.m_localPlayer != null &&
                                ZNet.instance != null && !ZNet.instance.IsDedicated();
                            if (GUILayout.Button(UiText.Get("Open TeleportEverything Configuration")))
                            {
                                OpenPanel();
                            }

                            GUI.enabled = enabled;
                        }
                    }));
            LocalizationManager.Localizer.Load();
        }

        /// <summary>
        /// Per-frame driver: first reacts to Enable Mod changes, then ticks the panel and handles
        /// the open hotkey.
        /// </summary>
        private void Update()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                // On disable, closes the panel (falling back to Abort if Dispose throws) and
                // restores portal ranges; each step has its own try so one failure does not skip
                // the other.
                if (!_wasEnabled)
                {
                    try
                    {
                        _panel?.Dispose();
                    }
                    catch (Exception exception)
                    {
                        Logger.LogWarning("Could not fully close TeleportEverything after disabling it. " + exception);
                        _panel?.Abort();
                    }

                    try
                    {
                        PortalActivationPatches.RestoreAll();
                    }
                    catch (Exception exception)
                    {
                        Logger.LogWarning("Could not restore portal activation distances after disabling TeleportEverything. " + exception);
                    }
                }
            }

            if (_uiDisabled) return;
            // Mod disabled but UI not faulted: an existing panel is still ticked each frame, and
            // an exception turns the UI off.
            if (!IsEnabled)
            {
                try { _panel?.Tick(); } catch (Exception exception) { DisableUi(exception); }
                return;
            }

            try
            {
                // Dedicated servers never create or tick the panel.
                if (ZNet.instance != null && ZNet.instance.IsDedicated()) return;
                // No network instance (e.g. before a world loads): an existing panel is ticked,
                // but no new one is built and the hotkey is not read.
                if (ZNet.instance == null)
                {
                    _panel?.Tick();
                    if (_panel?.IsFaulted == true) DisableUi(null);
                    return;
                }

                EnsureClientUi();
                // Read before Tick, so a keypress that ends a shortcut capture during this Tick is
                // not also taken as the open hotkey.
                bool capturingKey = _panel.IsCapturingHotkey;
                _panel.Tick();
                if (_panel.IsFaulted)
                {
                    DisableUi(null);
                    return;
                }

                // When TryShowWelcome returns true, hotkey handling is skipped for this frame.
                if (_panel.TryShowWelcome(_showWelcome.Value)) return;
                // The hotkey is ignored while a text field is being typed in or a shortcut is
                // captured. In the welcome view it calls OpenSettings(true), unlike the
                // OpenSettings(false) used by the drawer button; otherwise it toggles the panel.
                if (!capturingKey && !ConfigurationPanel.IsTyping && _openUi.Value.IsDown())
                {
                    if (_panel.IsWelcomeView) _panel.OpenSettings(true);
                    else _panel.Toggle();
                }
                // Checked again because OpenSettings or Toggle can leave the panel faulted.
                if (_panel.IsFaulted) DisableUi(null);
            }
            catch (Exception exception)
            {
                // Any exception in this path turns the UI off for the session instead of repeating
                // every frame.
                DisableUi(exception);
            }
        }

        /// <summary>
        /// Can be called repeatedly: the input patches go in once while _inputPatched is false, and
        /// the panel is built once and then reused.
        /// </summary>
        private void EnsureClientUi()
        {
            if (!_inputPatched)
            {
                _harmony.PatchAll(typeof(ZInputPatches));
                _harmony.PatchAll(typeof(ZInputButtonDownPatches));
                _harmony.PatchAll(typeof(PlayerControllerPatches));
                _harmony.PatchAll(typeof(MenuPatches));
                _harmony.PatchAll(typeof(GameCameraPatches));
                _harmony.PatchAll(typeof(CharacterPatches));
                _inputPatched = true;
            }

            if (_panel == null)
            {
                // Gives the panel the scale and layout entries, warning and info loggers, a hotkey
                // label localized once Localization.instance exists, a callback that turns off
                // welcome messages, the four portal settings, and SetLocalSetting as their writer.
                _panel = new ConfigurationPanel(
                    _uiScale,
                    _compactLayout,
                    message => Logger.LogWarning(message),
                    message => Logger.LogInfo(message),
                    () => false,
                    () => ShortcutHoverText.Format(_openUi.Value, text => Localization.instance == null ? text : Localization.instance.Localize(text)),
                    () =>
                    {
                        // Saved at once rather than through the 0.5 s debounce used for slider
                        // edits.
                        _showWelcome.Value = false;
                        Config.Save();
                    },
                    new[]
                    {
                        PortalTargetDetectionRadius,
                        PortalSoundVolume,
                        PortalInteractionDistanceBonus,
                        DungeonInteractionDistanceBonus
                    },
                    SetLocalSetting);
            }
        }

        /// <summary>
        /// Button handler; checks the same conditions that enable the button, then builds the UI if
        /// needed and opens settings.
        /// </summary>
        private void OpenPanel()
        {
            if (!IsEnabled || _uiDisabled || ZNet.instance == null || ZNet.instance.IsDedicated() ||
                Player.m_localPlayer == null) return;
            try
            {
                EnsureClientUi();
                _panel.OpenSettings(false);
                if (_panel.IsFaulted) DisableUi(null);
            }
            catch (Exception exception)
            {
                DisableUi(exception);
            }
        }

        /// <summary>
        /// Calls Capture every frame after Update while the UI is active; the camera prefix also
        /// calls it when the panel is open.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsEnabled || _uiDisabled) return;
            try { ConfigurationPanel.Capture(); } catch (Exception exception) { DisableUi(exception); }
        }

        /// <summary>
        /// Runs once; later calls return at once. Aborts the panel and removes the main instance's
        /// input patches, while the portal patches on their own instances stay in place.
        /// </summary>
        private void DisableUi(Exception error = null)
        {
            if (_uiDisabled) return;
            _uiDisabled = true;
            if (error != null)
                Logger.LogWarning("Configuration UI failed and was disabled for this session; teleport modules remain independent. " + error);
            // Cleanup and unpatching each have their own try, so a throwing Abort still lets the
            // input hooks be removed.
            try { _panel?.Abort(); } catch (Exception exception) { Logger.LogWarning("Configuration UI cleanup failed; input guards are disabled. " + exception); }
            try { _harmony.UnpatchSelf(); } catch (Exception exception) { Logger.LogWarning("Configuration UI input hooks could not be removed; panel input is disabled. " + exception); }
            _inputPatched = false;
        }

        /// <summary>
        /// Stops any pending debounced save and saves at once instead; the finally block restores
        /// portal ranges and unpatches all five Harmony instances even when panel cleanup fails.
        /// </summary>
        private void OnDestroy()
        {
            if (_configSave != null) StopCoroutine(_configSave);
            Config.Save();
            try
            {
                _panel?.Dispose();
            }
            catch
            {
                _panel?.Abort();
            }
            finally
            {
                try
                {
                    PortalActivationPatches.RestoreAll();
                }
                catch (Exception exception)
                {
                    Logger.LogWarning("Could not restore portal activation distances during unload. " + exception);
                }
                _harmony.UnpatchSelf();
                _portalActivationHarmony.UnpatchSelf();
                _portalHoverHarmony.UnpatchSelf();
                _dungeonHoverHarmony.UnpatchSelf();
                _portalSoundHarmony.UnpatchSelf();
            }
        }

        /// <summary>
        /// Writes the value with SaveOnConfigSet turned off so a burst of edits does not save on
        /// each change. The flag is restored even if a change handler throws. The 0.5 s timer then
        /// restarts, so only the last edit saves: edits at 0.0 s and 0.3 s give one save near 0.8
        /// s.
        /// </summary>
        private void SetLocalSetting(ConfigEntry<float> setting, float value)
        {
            bool saveOnConfigSet = Config.SaveOnConfigSet;
            Config.SaveOnConfigSet = false;
            try { setting.Value = value; }
            finally { Config.SaveOnConfigSet = saveOnConfigSet; }

            if (_configSave != null) StopCoroutine(_configSave);
            _configSave = StartCoroutine(SaveConfigAfterEdit());
        }

        private IEnumerator SaveConfigAfterEdit()
        {
            // Realtime wait, so the save happens even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(0.5f);
            Config.Save();
            _configSave = null;
        }

        /// <summary>
        /// On failure, removes whatever this feature's instance had already patched, logs the error
        /// once, and returns false.
        /// </summary>
        private bool TryPortalPatch(string setting, Harmony harmony, Type patchType)
        {
            try
            {
                harmony.PatchAll(patchType);
                return true;
            }
            catch (Exception exception)
            {
                SafeUnpatch(harmony);
                LogPortalError(setting, exception);
                return false;
            }
        }

        /// <summary>
        /// Static hook for the patch classes; does nothing until the plugin instance is set.
        /// </summary>
        internal static void LogPortalFailure(string setting, Exception error)
            => _instance?.DisablePortalSetting(setting, error);

        private void DisablePortalSetting(string setting, Exception error)
        {
            // HashSet.Add returns false on a repeat, so each feature is unpatched and logged once,
            // including one already recorded by a failed install.
            if (!_portalErrors.Add(setting)) return;
            // Only these four names map to a Harmony instance; any other name is only logged.
            switch (setting)
            {
                case "activation range": SafeUnpatch(_portalActivationHarmony); break;
                case "portal interaction reach": SafeUnpatch(_portalHoverHarmony); break;
                case "dungeon interaction reach": SafeUnpatch(_dungeonHoverHarmony); break;
                case "portal sound volume": SafeUnpatch(_portalSoundHarmony); break;
            }

            Logger.LogError($"Portal setting patch '{setting}' was disabled after an error; the configuration UI remains available. {error}");
        }

        private void LogPortalError(string setting, Exception error)
        {
            if (_portalErrors.Add(setting))
                Logger.LogError($"Portal setting patch '{setting}' could not be installed; the configuration UI remains available. {error}");
        }

        private void SafeUnpatch(Harmony harmony)
        {
            try { harmony.UnpatchSelf(); }
            catch (Exception exception) { Logger.LogError($"Could not remove a failed portal setting patch. {exception}"); }
        }

        private void Start()
        {
            FindIncompatibleMods();
            Logger.LogInfo($"{ModName} {ModVersion} loaded.");
        }

        private void FindIncompatibleMods()
        {
            // Only logs a warning for each of these GUIDs that is loaded; loading carries on
            // either way.
            string[] conflicting = { "com.kpro.TeleportEverything", "zenox.teleporteverything" };
            foreach (string guid in conflicting)
            {
                if (Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo info))
                {
                    Logger.LogWarning(
                        $"Incompatible mod detected: {info.Metadata.Name} ({info.Metadata.Version}, GUID: {guid}).\n" +
                        "This mod can conflict with the TeleportEverything suite (TeleportEverything, TeleportCreatures, TeleportCarts...).\n" +
                        "To avoid issues, please either:\n" +
                        "- Uninstall the detected mod, or\n" +
                        "- Disable the conflicting features in one of the mods.");
                }
            }
        }
    }
}
