// Stand-in for the shared part of the sibling modules (TeleportCreatures, TeleportCarts, TeleportBoats, QuickTeleport): their settings and their answer to the panel's ModuleConfigProtocolV1; not the real modules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using Branomex.Shared.ConfigurationUi;
using P = Branomex.Shared.ConfigurationUi.ModuleConfigProtocolV1;

namespace SiblingModules;

/// <summary>
/// A module plugin whose settings all live in its own .cfg. A "cfg:Section/Key" setting is the
/// .cfg entry of that name; any other id is a field of the scope's YAML document, kept in the
/// .cfg section "Server Policy" or "Player Preferences" under the id. Player requests are answered
/// at once; Server requests travel to the server and are answered on a later frame (Pending until
/// then, and not at all while the server cannot be reached).
/// </summary>
public abstract class SiblingModule : BaseUnityPlugin
{
    /// <summary>Whether the local player is the host or a server admin; only then is the Server scope editable.</summary>
    public static bool HostIsAdmin = true;
    /// <summary>While false, Server requests wait unanswered, as with a lost connection.</summary>
    public static bool ServerReachable = true;

    private const string AdminOnly = "Only the host or a server administrator can change this policy.";
    private static readonly string Waiting = P.SerializePayload("Waiting for the server to answer.");
    private readonly List<Setting> _settings = new List<Setting>();
    private readonly Queue<UiConfigRequest> _toServer = new Queue<UiConfigRequest>();
    private readonly Dictionary<string, UiConfigResponse> _answers = new Dictionary<string, UiConfigResponse>();
    private ConfigEntry<bool> _enabled;

    protected sealed class Setting
    {
        public string Scope, Id, Kind, Group, Label, Help, ServerSwitch, ServerReason, ServerLimit;
        public ConfigEntryBase Entry;
        public bool IsCfg => Id.StartsWith("cfg:", StringComparison.Ordinal);

        /// <summary>A Player field that the server's toggle of that id can switch off.</summary>
        public Setting RestrictedBy(string serverToggle, string reason) { ServerSwitch = serverToggle; ServerReason = reason; return this; }

        /// <summary>A Player number that the server's number of that id caps.</summary>
        public Setting LimitedBy(string serverNumber) { ServerLimit = serverNumber; return this; }
    }

    /// <summary>The "Disabled by server" reason for Player fields while the module is switched off.</summary>
    protected abstract string ModuleOffReason { get; }

    /// <summary>Binds the module's settings with the helpers below; the first is its enable switch.</summary>
    protected abstract void BindSettings();

    protected virtual IEnumerable<string> Warnings(string scope) => Enumerable.Empty<string>();

    private void Awake() => BindSettings();

    private void Update()
    {
        while (ServerReachable && _toServer.Count > 0)
        {
            UiConfigRequest request = _toServer.Dequeue();
            _answers[request.RequestId] = Process(request);
        }
    }

    public string HandleUiConfigRequestV1(string text)
    {
        UiConfigRequest request = P.ReadRequest(text);
        UiConfigResponse response;
        if (request.Operation == "Poll" || request.Operation == "Status")
            response = _answers.TryGetValue(request.RequestId, out UiConfigResponse answer) ? answer
                : _toServer.Any(waiting => waiting.RequestId == request.RequestId) ? Answer(request, "Pending", Waiting)
                : Refuse(request, "UnknownRequest", "This module has no record of that request.");
        else if (request.Scope == "Server")
        {
            _toServer.Enqueue(request);
            response = Answer(request, "Pending", Waiting);
        }
        else response = _answers[request.RequestId] = Process(request);
        return P.WriteResponse(response);
    }

    protected Setting EnableSwitch(string id, string label, string help)
    {
        Setting setting = Toggle("Server", id, "General", label, help, true);
        _enabled = (ConfigEntry<bool>)setting.Entry;
        return setting;
    }

    protected Setting Toggle(string scope, string id, string group, string label, string help, bool value)
        => Add(scope, id, "Toggle", group, label, help, value);

    protected Setting Number(string scope, string id, string group, string label, string help, float value, float min, float max)
        => Add(scope, id, "Number", group, label, help, value, new AcceptableValueRange<float>(min, max));

    protected Setting Choice(string scope, string id, string group, string label, string help, string value, params string[] choices)
        => Add(scope, id, "Enum", group, label, help, value, new AcceptableValueList<string>(choices));

    protected Setting Text(string scope, string id, string group, string label, string help, string value)
        => Add(scope, id, "Text", group, label, help, value);

    protected Setting Hotkey(string scope, string id, string group, string label, string help, KeyboardShortcut value)
        => Add(scope, id, "KeyboardShortcut", group, label, help, value);

    /// <summary>A list of creature prefab names, kept in the .cfg as YAML.</summary>
    protected Setting Creatures(string scope, string id, string group, string label, string help, params string[] value)
        => Add(scope, id, "StringList", group, label, help, P.SerializePayload(value.ToList()));

    /// <summary>Portal rules, kept in the .cfg as YAML in the panel's rule shape.</summary>
    protected Setting Rules(string scope, string id, string group, string label, string help)
        => Add(scope, id, "PortalRules", group, label, help, P.SerializePayload(new List<PortalRule>()));

    private Setting Add<T>(string scope, string id, string kind, string group, string label, string help, T value, AcceptableValueBase acceptable = null)
    {
        string[] name = id.StartsWith("cfg:", StringComparison.Ordinal)
            ? id.Substring(4).Split(new[] { '/' }, 2)
            : new[] { scope == "Server" ? "Server Policy" : "Player Preferences", id };
        var setting = new Setting
        {
            Scope = scope, Id = id, Kind = kind, Group = group, Label = label, Help = help,
            Entry = Config.Bind(name[0], name[1], value, new ConfigDescription(help, acceptable))
        };
        _settings.Add(setting);
        return setting;
    }

    protected object ServerValue(string id) => _settings.First(s => s.Scope == "Server" && s.Id == id).Entry.BoxedValue;

    private UiConfigResponse Process(UiConfigRequest request)
    {
        if (request.Scope != "Player" && request.Scope != "Server") return Refuse(request, "Invalid", "Unknown scope " + request.Scope + ".");
        switch (request.Operation)
        {
            case "Read": return Answer(request, "Ok", P.SerializePayload(View(request.Scope)), Revision(request.Scope));
            case "Defaults": return Answer(request, "Ok", P.SerializePayload(Candidate(request.Scope, true)), Revision(request.Scope));
            case "Apply": return Apply(request);
            default: return Refuse(request, "Invalid", "Unknown operation " + request.Operation + ".");
        }
    }

    private ModuleConfigurationView View(string scope)
    {
        bool canEdit = scope == "Player" || HostIsAdmin;
        return new ModuleConfigurationView
        {
            Candidate = Candidate(scope, false),
            Descriptors = _settings.Where(s => s.Scope == scope).Select(Describe).ToList(),
            CanEdit = canEdit,
            ReadOnlyReason = canEdit ? "" : AdminOnly,
            Warnings = Warnings(scope).ToList()
        };
    }

    private ConfigurationDescriptor Describe(Setting setting)
    {
        var descriptor = new ConfigurationDescriptor
        {
            StableId = setting.Id, Group = setting.Group, Label = setting.Label, Help = setting.Help, Kind = setting.Kind
        };
        if (setting.Entry.Description.AcceptableValues is AcceptableValueRange<float> range) { descriptor.Minimum = range.MinValue; descriptor.Maximum = range.MaxValue; }
        if (setting.Entry.Description.AcceptableValues is AcceptableValueList<string> list) descriptor.AllowedValues = list.AcceptableValues.ToList();
        if (setting.Scope == "Player" && !setting.IsCfg)
        {
            string reason = !_enabled.Value ? ModuleOffReason
                : setting.ServerSwitch != null && !(bool)ServerValue(setting.ServerSwitch) ? setting.ServerReason : null;
            if (reason != null) { descriptor.Enabled = false; descriptor.DisabledReason = "Disabled by server: " + reason; }
            if (setting.ServerLimit != null && Convert.ToDouble(setting.Entry.BoxedValue) > Convert.ToDouble(ServerValue(setting.ServerLimit)))
                descriptor.EffectiveYaml = Payload(setting, ServerValue(setting.ServerLimit));
        }
        return descriptor;
    }

    private ModuleConfigurationCandidate Candidate(string scope, bool defaults)
    {
        var candidate = new ModuleConfigurationCandidate();
        foreach (Setting setting in _settings.Where(s => s.Scope == scope))
        {
            object value = defaults ? setting.Entry.DefaultValue : setting.Entry.BoxedValue;
            if (setting.IsCfg) candidate.Cfg[setting.Id.Substring(4)] = PanelText(value, setting.Entry.SettingType);
            else candidate.Yaml = ConfigurationFields.Set(candidate.Yaml, setting.Id, Payload(setting, value));
        }
        return candidate;
    }

    /// <summary>A field's value as YAML: lists are stored as YAML already, other text is quoted as needed.</summary>
    private static string Payload(Setting setting, object value)
        => setting.Kind == "StringList" || setting.Kind == "PortalRules" ? (string)value
            : value is string text ? P.SerializePayload(text)
            : PanelText(value, setting.Entry.SettingType);

    /// <summary>
    /// A value in the panel's own text form: True or False, and numbers with two decimals as its
    /// sliders write them; anything else in its .cfg form. A saved draft so reads back as the same text.
    /// </summary>
    private static string PanelText(object value, Type type)
        => value is bool flag ? flag.ToString()
            : value is float number ? number.ToString("0.00", CultureInfo.InvariantCulture)
            : TomlTypeConverter.ConvertToString(value, type);

    /// <summary>
    /// Checks every field of the scope against its setting before anything is written, so a refused
    /// draft changes nothing. The revision must be the one the draft was read at.
    /// </summary>
    private UiConfigResponse Apply(UiConfigRequest request)
    {
        if (request.Scope == "Server" && !HostIsAdmin) return Refuse(request, "Denied", AdminOnly);
        if (request.Revision != Revision(request.Scope))
            return Refuse(request, "Conflict", "These settings changed after your draft was read. Compare changes, then save again.");
        ModuleConfigurationCandidate candidate;
        try { candidate = P.DeserializePayload<ModuleConfigurationCandidate>(request.Payload) ?? throw new InvalidDataException(); }
        catch (Exception) { return Refuse(request, "Invalid", "The settings could not be read."); }
        var values = new List<(Setting Setting, object Value)>();
        foreach (Setting setting in _settings.Where(s => s.Scope == request.Scope))
        {
            string problem;
            try
            {
                object value = Parse(setting, candidate);
                problem = Check(setting, value);
                values.Add((setting, value));
            }
            catch (InvalidDataException exception) { problem = exception.Message; }
            catch (Exception) { problem = setting.Label + ": this value could not be read."; }
            if (problem != null) return Refuse(request, "Invalid", problem);
        }
        Config.SaveOnConfigSet = false;
        try { foreach (var (setting, value) in values) setting.Entry.BoxedValue = value; }
        finally { Config.SaveOnConfigSet = true; }
        Config.Save();
        return Answer(request, "Ok", "", Revision(request.Scope));
    }

    private static object Parse(Setting setting, ModuleConfigurationCandidate candidate)
    {
        if (setting.IsCfg) return TomlTypeConverter.ConvertToValue(candidate.Cfg[setting.Id.Substring(4)], setting.Entry.SettingType);
        string payload = ConfigurationFields.Get(candidate.Yaml, setting.Id);
        if (setting.Kind == "StringList") return P.SerializePayload(P.DeserializePayload<List<string>>(payload) ?? new List<string>());
        if (setting.Kind == "PortalRules") return P.SerializePayload(PortalRule.Check(P.DeserializePayload<List<PortalRule>>(payload) ?? new List<PortalRule>()));
        string text = P.DeserializePayload<string>(payload) ?? "";
        return setting.Entry.SettingType == typeof(string) ? text : TomlTypeConverter.ConvertToValue(text, setting.Entry.SettingType);
    }

    private static string Check(Setting setting, object value)
    {
        AcceptableValueBase acceptable = setting.Entry.Description.AcceptableValues;
        if (acceptable is AcceptableValueRange<float> range && !range.IsValid(value))
            return $"{setting.Label}: enter a number from {range.MinValue} to {range.MaxValue}.";
        if (acceptable is AcceptableValueList<string> list && !list.IsValid(value))
            return $"{setting.Label}: choose one of {string.Join(", ", list.AcceptableValues)}.";
        if (setting.Kind == "Text" && ((string)value).Trim().Length == 0)
            return setting.Label + ": enter a value.";
        return null;
    }

    /// <summary>Changes whenever the scope's saved settings change, including edits made to the .cfg itself.</summary>
    private string Revision(string scope)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n", _settings.Where(s => s.Scope == scope).Select(s => s.Entry.GetSerializedValue()))))).Substring(0, 12);

    private static UiConfigResponse Answer(UiConfigRequest request, string status, string payload, string revision = "")
        => new UiConfigResponse { RequestId = request.RequestId, Status = status, Payload = payload, Revision = revision };

    private static UiConfigResponse Refuse(UiConfigRequest request, string status, string message)
        => Answer(request, status, P.SerializePayload(message));
}

/// <summary>One portal rule in the shape the panel's portal rules editor edits.</summary>
public sealed class PortalRule
{
    public string Id { get; set; } = "";
    public int? Priority { get; set; }
    public PortalRuleSource Source { get; set; } = new PortalRuleSource();
    public List<string> Allow { get; set; }
    public List<string> Deny { get; set; } = new List<string>();

    /// <summary>Each rule needs a name, a priority from 1 to 100 or none, and a portal tag or type.</summary>
    internal static List<PortalRule> Check(List<PortalRule> rules)
    {
        foreach (PortalRule rule in rules)
        {
            if (string.IsNullOrWhiteSpace(rule.Id)) throw new InvalidDataException("Every portal rule needs a name.");
            if (rule.Priority < 1 || rule.Priority > 100) throw new InvalidDataException($"Rule {rule.Id}: set priority from 1 to 100, or leave it blank.");
            if ((rule.Source?.Tags?.Count ?? 0) + (rule.Source?.Prefabs?.Count ?? 0) == 0) throw new InvalidDataException($"Rule {rule.Id}: add at least one portal tag or type.");
        }
        return rules;
    }
}

public sealed class PortalRuleSource
{
    public List<string> Tags { get; set; }
    public List<string> Prefabs { get; set; }
}
