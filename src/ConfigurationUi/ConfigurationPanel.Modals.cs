/*
 * Opens the panel's choice, creature and portal-rule pickers. The creature and portal names come
 * from the prefabs the scene lists, and the portal rules are handed to a PortalRulesEditor that
 * keeps the panel, the rules, both name lists and the done callback for rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel
    {
        /// <summary>
        /// A selected index outside the options gives null, so no option is preselected.
        /// </summary>
        private void ModalChoice(string title, IReadOnlyList<string> options, int selected, Action<string> choose)
            => Choose(title, options, choose, null, selected >= 0 && selected < options.Count ? options[selected] : null);

        private void ModalCreatures(string title, List<string> selected, Action<List<string>> done)
            => PickList(title, selected, PrefabsWith<Character>(), false, done);

        private void ModalPortals(List<PortalRuleDraft> rules, Action<List<PortalRuleDraft>> done)
            => new PortalRulesEditor(this, Clone(rules), PrefabsWith<Character>(), PrefabsWith<TeleportWorld>(), done).Render();

        /// <summary>
        /// Names of the game's prefabs that carry a T, sorted; empty without a ZNetScene.
        /// </summary>
        private static List<string> PrefabsWith<T>() where T : Component
            => ZNetScene.instance?.m_prefabs.Where(prefab => prefab != null && prefab.GetComponent<T>() != null).Select(prefab => prefab.name)
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList() ?? new List<string>();

        private sealed partial class PortalRulesEditor
        {
            private readonly ConfigurationPanel panel;
            private readonly List<PortalRuleDraft> rules;
            private readonly List<string> prefabs;
            private readonly List<string> portalPrefabs;
            private readonly Action<List<PortalRuleDraft>> done;
            private int index;
            private bool invalid;

            internal PortalRulesEditor(ConfigurationPanel panel, List<PortalRuleDraft> rules, List<string> prefabs, List<string> portalPrefabs, Action<List<PortalRuleDraft>> done)
            {
                this.panel = panel; this.rules = rules; this.prefabs = prefabs; this.portalPrefabs = portalPrefabs; this.done = done;
            }
        }
    }
}
