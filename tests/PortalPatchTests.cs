/*
 * Checks loading and the portal patches through a scripted host. It covers binding settings into
 * their sections with defaults, a one-time warning about an incompatible plugin, the activation
 * range and when it is restored, hover offset bonuses, and the target-found sound volume. It also
 * checks that one failing patch is removed while the others keep working. Results come from log
 * text, printed portal state and the written config file.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace TeleportEverything.Tests
{
    /// <summary>Loading, and the four portal patches as the host's world runs them.</summary>
    public sealed class PortalPatchTests
    {
        private const string Guid = "branomex.TeleportEverything";

        [Fact]
        public void LoadBindsSettingsWarnsOnceAndLogsLoaded()
        {
            using var host = new HostSession();
            // The warning is logged once, and the load line is the last thing logged.
            string log = host.Run("plugin com.kpro.TeleportEverything OldTeleport 1.2.3", "frames 3");
            Assert.Single(Regex.Matches(log, "Incompatible mod detected: OldTeleport"));
            Assert.EndsWith("TeleportEverything 3.0.11 loaded.", log.Trim());
            string cfg = host.Cfg(Guid);
            foreach (string section in new[] { "[General]", "[UI]", "[Portal]", "[Dungeon]" }) Assert.Contains(section, cfg);
            Assert.Contains("Compact Layout = false", cfg);
        }

        [Fact]
        public void ActivationRangeFollowsSettingAndComesBackWhenDisabled()
        {
            using var host = new HostSession();
            // The config file exists before any frame runs, so the value 8 is read at load.
            Directory.CreateDirectory(host.Folder);
            File.WriteAllText(Path.Combine(host.Folder, Guid + ".cfg"), "[Portal]\nPortal Activation Distance = 8\n");
            Assert.Contains("activation range 8 m", host.Run("portal"));
            // Disabling returns the portal to its own 5 m.
            Assert.Contains("activation range 5 m", host.Run("config " + Guid + " General/Enable Mod/false", "portals"));
        }

        [Fact]
        public void RangeChangedByOtherCodeIsNotRestored()
        {
            using var host = new HostSession();
            host.Run("portal");
            var portal = UnityEngine.Resources.FindObjectsOfTypeAll<TeleportWorld>()[0];
            host.Run("config " + Guid + " Portal/Portal Activation Distance/3");
            // Another mod sets its own range after this plugin applied 3, then the plugin unloads.
            host.Run("config " + Guid + " General/Enable Mod/false");
            host.Run("config " + Guid + " General/Enable Mod/true", "frames 1");
            // Set after the plugin applied 3, so on unload the plugin finds a value it did not set
            // and leaves it alone.
            portal.m_activationRange = 7f;
            host.Run("config " + Guid + " General/Enable Mod/false");
            Assert.Equal(7f, portal.m_activationRange);
        }

        [Fact]
        public void HoverOffsetsGrowByTheirBonuses()
        {
            using var host = new HostSession();
            host.Run("config " + Guid + " Portal/Increase interaction hover distance by/1.5", "config " + Guid + " Dungeon/Increase interaction hover distance by/0.5");
            string shown = host.Run("portal", "entrance 1");
            // Portal: 0.5 m base plus 1.5 is 2; entrance: 1 m base plus 0.5 is 1.5.
            Assert.Contains("hover offset 2 m", shown);
            Assert.Contains("Dungeon entrance 1: hover offset 1.5 m", shown);
        }

        [Fact]
        public void TargetFoundEffectPlaysAtBaseTimesSettingTimesIntensity()
        {
            using var host = new HostSession();
            host.Run("config " + Guid + " Portal/Sound Volume/0.5");
            // Target-found: 0.8 times the 0.5 setting times 0.5 intensity gives 0.2; other effects
            // ignore the setting, so 0.8 times 0.5 gives 0.4.
            Assert.Contains("Effect _target_found_red: volume 0.2", host.Run("effect _target_found_red 0.8 0.5"));
            Assert.Contains("Effect vfx_other: volume 0.4", host.Run("effect vfx_other 0.8 0.5"));
        }

        [Fact]
        public void FailingSoundPatchIsRemovedAndLoggedOnceWhileOthersWork()
        {
            using var host = new HostSession();
            host.Run("effect _target_found_red 0.8 1");
            string log = host.Run("config " + Guid + " Portal/Sound Volume/0.5", "frames 20", "click OK", "portal", "entrance 1", "keys LeftShift+UpArrow", "screen");
            // The failing patch is logged once and removed, so the effect plays at the unscaled
            // 0.8 while the hover, range and panel still work.
            Assert.Single(Regex.Matches(log, "Portal setting patch 'portal sound volume' was disabled"));
            Assert.Contains("Effect _target_found_red: volume 0.8", host.Run("effect _target_found_red 0.8 1"));
            Assert.Contains("Dungeon entrance 1: hover offset 1 m", log);
            Assert.Contains("activation range 5 m", log);
            Assert.Contains("Configuration Panel", log);
        }
    }
}
