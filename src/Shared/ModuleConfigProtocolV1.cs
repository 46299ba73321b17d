using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace Branomex.Shared.ConfigurationUi;

/// <summary>
/// Version 1 of the text protocol between the configuration panel and a module's
/// HandleUiConfigRequestV1. Requests, responses and payloads are YAML; a payload is itself a
/// YAML string carried inside the request or response.
/// </summary>
public static class ModuleConfigProtocolV1
{
    private static readonly ISerializer Serializer = new SerializerBuilder().Build();
    private static readonly IDeserializer Deserializer = new DeserializerBuilder().Build();

    public static string SerializePayload(object value) => Serializer.Serialize(value);

    public static T DeserializePayload<T>(string yaml) => Deserializer.Deserialize<T>(yaml);

    public static string WriteRequest(UiConfigRequest request) => Serializer.Serialize(request);

    public static UiConfigRequest ReadRequest(string text) => Read<UiConfigRequest>(text);

    public static string WriteResponse(UiConfigResponse response) => Serializer.Serialize(response);

    public static UiConfigResponse ReadResponse(string text) => Read<UiConfigResponse>(text);

    /// <summary>
    /// An empty or null message is refused, so a missing answer never reads as a blank one.
    /// </summary>
    private static T Read<T>(string text) where T : class
        => Deserializer.Deserialize<T>(text ?? "") ?? throw new InvalidDataException("Empty " + typeof(T).Name + ".");
}

/// <summary>
/// Operations the panel and the save coordinator send: Read, Defaults, Poll (a Read or Apply that
/// was answered Pending), Apply and Status (what became of an earlier request id).
/// </summary>
public sealed class UiConfigRequest
{
    public string RequestId { get; set; } = "";
    public string Operation { get; set; } = "";
    /// <summary>"Player" for this client's preferences, "Server" for the shared policy.</summary>
    public string Scope { get; set; } = "";
    /// <summary>The revision the payload was based on (Apply).</summary>
    public string Revision { get; set; } = "";
    public string Payload { get; set; } = "";
}

/// <summary>
/// Status is "Ok", "Pending", or a refusal: "Invalid", "Denied", "Conflict", "UnknownRequest" or
/// "Busy". A refusal, and a Pending answer, carries its message as a serialized string payload.
/// </summary>
public sealed class UiConfigResponse
{
    public string RequestId { get; set; } = "";
    public string Status { get; set; } = "";
    public string Payload { get; set; } = "";
    public string Revision { get; set; } = "";
}

/// <summary>
/// A module's settings: Cfg holds .cfg values by "Section/Key" as text (True/False, numbers as
/// the panel writes them), Yaml the settings kept as one YAML document.
/// </summary>
public sealed class ModuleConfigurationCandidate
{
    public Dictionary<string, string> Cfg { get; set; } = new Dictionary<string, string>();
    public string Yaml { get; set; } = "";
}

public sealed class ModuleConfigurationView
{
    public ModuleConfigurationCandidate Candidate { get; set; } = new ModuleConfigurationCandidate();
    public List<ConfigurationDescriptor> Descriptors { get; set; } = new List<ConfigurationDescriptor>();
    public bool CanEdit { get; set; }
    public string ReadOnlyReason { get; set; } = "";
    public List<string> Warnings { get; set; } = new List<string>();
    public List<CompatibilityWarning> CompatibilityWarnings { get; set; } = new List<CompatibilityWarning>();
}

/// <summary>
/// One editable setting. StableId "cfg:Section/Key" names a Cfg entry; any other id is a dotted
/// path into the candidate's Yaml (see ConfigurationFields). Kind is one of "Toggle", "Enum",
/// "StringList", "PortalRules", "KeyboardShortcut", "Number" or "Text".
/// </summary>
public sealed class ConfigurationDescriptor
{
    public string StableId { get; set; } = "";
    public string Group { get; set; } = "";
    public string Label { get; set; } = "";
    public string Help { get; set; } = "";
    public string Kind { get; set; } = "";
    public bool Enabled { get; set; } = true;
    public string DisabledReason { get; set; } = "";
    /// <summary>The server-limited value as a YAML payload; empty when the server sets no limit.</summary>
    public string EffectiveYaml { get; set; } = "";
    public List<string> AllowedValues { get; set; } = new List<string>();
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
}

public sealed class CompatibilityWarning
{
    public string ModName { get; set; } = "";
    public string DetectedVersion { get; set; } = "";
    public string Reason { get; set; } = "";
    public string SuggestedAction { get; set; } = "";
    public string Severity { get; set; } = "Warning";
}
