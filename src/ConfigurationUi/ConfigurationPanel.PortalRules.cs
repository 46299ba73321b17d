/*
 * Builds the modal editor for portal-specific creature rules, editing a list of PortalRuleDraft
 * objects in place and tracking the selected one through index. Each action that changes the list
 * or the selection calls Render again, which rebuilds the whole pane from the current drafts. The
 * priority box reports parse errors only through the invalid flag and the panel message.
 * StageRules refuses to pass the list to the done callback while that flag is set. Cancel calls
 * CloseModal without calling done, but edits already written into the drafts stay in the shared
 * list object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace TeleportEverything.ConfigurationUi
{
    internal sealed partial class ConfigurationPanel : IDisposable
    {
        private sealed partial class PortalRulesEditor
        {
            internal void Render()
            {
                // Every rebuild makes a fresh priority box, so no invalid flag outlives its text.
                invalid = false;
                RectTransform pane = panel.Modal("Portal rules", 710f, 650f, 20f, 12f);
                panel.Label(pane, UiText.Get("Rules with lower priority numbers run first; ties follow list order. A rule's selected portal tags and portal types must all match. Select at least one. An inherited allowed-creatures list uses the base list; an empty list allows none."), 20f, 50f, 655f, 63f, 16f, true);
                panel.Button(pane, "Add", 20f, 122f, 125f, () =>
                {
                    // The default id is the first "rule-N" from the list length up that no rule
                    // holds; with two rules and the first removed, Add gives "rule-3".
                    rules.Add(new PortalRuleDraft { Id = "rule-" + Enumerable.Range(rules.Count + 1, rules.Count + 1).First(n => rules.All(r => r.Id != "rule-" + n)).ToString() });
                    index = rules.Count - 1;
                    invalid = false;
                    Render();
                }, true, false, true);

                if (rules.Count > 0)
                {
                    // Removing the last rule leaves index equal to the new count, so it is pulled
                    // back onto the final rule before the list is read.
                    index = Math.Min(index, rules.Count - 1);
                    PortalRuleDraft rule = rules[index];

                    panel.Button(pane, UiText.Format("Rule {0} of {1}", index + 1, rules.Count), 155f, 122f, 260f, ShowRulePicker, true, false, true);
                    panel.Button(pane, "Remove", 430f, 122f, 245f, () =>
                    {
                        rules.RemoveAt(index);
                        invalid = false;
                        Render();
                    }, true, false, true);

                    panel.Label(pane, "Rule name", 20f, 184f, 120f, 38f, 18f, true);
                    panel.InputBox(pane, rule.Id, 155f, 184f, 520f, 42f, v => rule.Id = v, false, "");

                    panel.Label(pane, "Rule priority", 20f, 238f, 130f, 38f, 18f, true);
                    panel.InputBox(pane, rule.Priority?.ToString(CultureInfo.InvariantCulture) ?? "", 155f, 238f, 250f, 42f, v =>
                    {
                        // Blank or whitespace-only text clears the priority, so "  " stores null
                        // rather than raising the error.
                        if (v.Trim() == "")
                        {
                            rule.Priority = null;
                            invalid = false;
                            return;
                        }

                        // NumberStyles.Integer accepts surrounding spaces and a leading sign, so "
                        // -3 " stores -3, while "1.5" or "3e2" fall through to the error branch.
                        if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int priority))
                        {
                            rule.Priority = priority;
                            invalid = false;
                            return;
                        }

                        // On a failed parse the draft keeps its previous priority and only the
                        // flag and message change, so staging stays blocked until the text parses
                        // or the pane is rebuilt.
                        invalid = true;
                        panel._message = "Priority must be a whole number or empty.";
                    }, false, "");

                    panel.Button(pane, "Move up", 430f, 238f, 115f, () =>
                    {
                        if (index > 0)
                        {
                            // Swapping with the neighbour and moving index along with the rule
                            // keeps the same rule selected after the rebuild, one place earlier in
                            // list order.
                            PortalRuleDraft previous = rules[index - 1];
                            rules[index - 1] = rule;
                            rules[index] = previous;
                            index--;
                            Render();
                        }
                    }, index > 0, false, true);

                    panel.Button(pane, "Move down", 555f, 238f, 120f, () =>
                    {
                        if (index + 1 < rules.Count)
                        {
                            PortalRuleDraft next = rules[index + 1];
                            rules[index + 1] = rule;
                            rules[index] = next;
                            index++;
                            Render();
                        }
                    }, index + 1 < rules.Count, false, true);

                    // Portal tags get an empty choice list, while portal types and the creature
                    // lists offer the prefab names held by the editor.
                    AddListRow("Source tags", rule.Source.Tags, 295, new List<string>(), v => rule.Source.Tags = v);
                    AddListRow("Source prefabs", rule.Source.Prefabs, 350, portalPrefabs, v => rule.Source.Prefabs = v);
                    AddListRow("Allow", rule.Allow, 405, prefabs, v => rule.Allow = v);
                    // Deny turns a null pick into an empty list, so only Allow can hold null,
                    // which its summary reads as falling back to the base rules.
                    AddListRow("Deny", rule.Deny, 460, prefabs, v => rule.Deny = v ?? new List<string>());
                }
                else
                {
                    panel.Label(pane, "No portal-specific rules. The base creature filters apply.", 20f, 210f, 650f, 90f, 18f, true);
                }

                panel.Button(pane, "Stage rules", 20f, 570f, 300f, StageRules, true, false, true);
                panel.Button(pane, "Cancel", 350f, 570f, 300f, panel.CloseModal, true, false, true);

                void AddListRow(string title, List<string> items, int y, List<string> choices, Action<List<string>> set)
                {
                    string label = title == "Allow" ? "Allowed Creatures"
                        : title == "Deny" ? "Blocked Creatures"
                        : title == "Source tags" ? "Portal Tags"
                        : "Portal Types";
                    panel.Label(pane, label, 20f, y, 150f, 38f, 18f, true);

                    string summary;
                    if (items == null || items.Count == 0)
                    {
                        // For Allow, null and empty differ: null inherits the base creature rules,
                        // while an empty list lets no creature through.
                        summary = title == "Allow" ? UiText.Get(items == null ? "Use base creature rules" : "No creatures pass")
                            : title == "Deny" ? UiText.Get("No creatures denied")
                            : title == "Source tags" ? UiText.Get("Any portal tag")
                            : UiText.Get("Any portal prefab");
                    }
                    else
                    {
                        // Only the first three entries appear, so a list of five still shows just
                        // three names.
                        summary = string.Join(", ", items.Take(3));
                    }

                    panel.Button(pane, summary, 185f, y, 490f, () =>
                    {
                        // Both callbacks handed to PickList end in Render, so the row summaries
                        // are redrawn from the drafts afterwards.
                        panel.PickList(title, items, choices, title != "Deny", v =>
                        {
                            set(v);
                            Render();
                        }, Render);
                    }, true, false, false);
                }
            }

            internal void ShowRulePicker()
            {
                // Each choice is the one-based position, a colon and the rule id, and the handler
                // parses only the text before the first colon, so an id such as "gate:north" at
                // position 2 still selects index 1.
                panel.Choose("Select a rule", rules.Select((r, i) => (i + 1) + ": " + r.Id), v =>
                {
                    index = int.Parse(v.Split(':')[0]) - 1;
                    Render();
                }, Render, null);
            }

            internal void StageRules()
            {
                // A priority box whose last text failed to parse stops the hand-off here and sets
                // the message, leaving the modal open.
                if (invalid)
                {
                    panel._message = "Correct the invalid priority before staging.";
                    return;
                }

                // The modal is closed before done receives the same list instance the editor has
                // been mutating.
                panel.CloseModal();
                done(rules);
            }
        }
    }
}
