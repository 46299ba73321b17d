using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Branomex.Shared.ConfigurationUi;
using Branomex.Shared.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel
    {
        private void Rules(List<PortalRuleDraft> source, List<string> prefabs, Action<List<PortalRuleDraft>> done)
        {
            // The rules are edited on a clone. Cancel just closes, and only Save rules passes the
            // copy to done.
            var rules = Clone(source); int index = 0;
            // Only prefabs that carry a TeleportWorld are listed. Without a ZNetScene the list is
            // empty.
            var portalPrefabs = ZNetScene.instance?.m_prefabs.Where(prefab => prefab != null && prefab.GetComponent<TeleportWorld>() != null).Select(prefab => prefab.name)
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList() ?? new List<string>();
            // Every change rebuilds the whole modal, and Modal() first closes the previous one.
            void Show()
            {
                var pane = Modal("Source and target rules");
                var list = Scroll(pane, 20f, 60f, 660f, 440f);
                for (int i = 0; i < rules.Count; i++)
                {
                    int row = i;
                    NoWrapLabel(Button(list, rules[row].Summary, 4f, row * 50, 625f, () => { index = row; Show(); }, true, row == index, false, true));
                }
                list.sizeDelta = new Vector2(640f, Math.Max(440, rules.Count * 50));
                // With no rules, index equals Count, so the buttons that act on the selected rule
                // are disabled.
                bool any = index < rules.Count;
                Button(pane, "Add a rule", 20f, 515f, 200f, () => { rules.Add(new PortalRuleDraft()); index = rules.Count - 1; Show(); });
                Button(pane, "Source prefabs", 245f, 515f, 200f, () =>
                {
                    var rule = rules[index];
                    var catalog = portalPrefabs.Union(prefabs ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase).ToList();
                    PickList("Source prefabs", rule.SourcePrefabs, catalog, true, v => { rule.SourcePrefabs = v; Show(); }, Show);
                }, any);
                // Example: removing rule 2 of 3 leaves index 1. Removing the only rule leaves
                // index 0 with no rules.
                Button(pane, "Remove this rule", 470f, 515f, 210f, () => { rules.RemoveAt(index); index = Math.Max(0, Math.Min(index, rules.Count - 1)); Show(); }, any);
                Button(pane, "Save rules", 20f, 575f, 300f, () => { CloseModal(); done(rules); });
                Button(pane, "Cancel", 350f, 575f, 300f, CloseModal);
            }

            Show();
        }
    }
}
