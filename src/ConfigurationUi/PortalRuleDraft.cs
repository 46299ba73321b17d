/*
 * Mutable draft of a portal rule: an id, an optional priority, a source made of tag and prefab
 * lists, and allow and deny lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TeleportEverything.ConfigurationUi;
internal sealed class PortalRuleDraft
{
    public string Id { get; set; } = "";
    public int? Priority { get; set; }
    public PortalRuleSourceDraft Source { get; set; } = new();
    /// <summary>
    /// Allow may stay null, while Deny always starts as an empty list.
    /// </summary>
    public List<string>? Allow { get; set; }
    public List<string> Deny { get; set; } = new();
}

internal sealed class PortalRuleSourceDraft
{
    public List<string>? Tags { get; set; }
    public List<string>? Prefabs { get; set; }
}
