using System.Collections.Generic;
using System.IO;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace Branomex.Shared.ConfigurationUi;

/// <summary>
/// Reads and writes one value of a YAML settings document by a dotted id: "Allies.Follow.Range"
/// is the key Range in the mapping Follow in the mapping Allies. Values travel as YAML payloads
/// (ModuleConfigProtocolV1.DeserializePayload reads them).
/// </summary>
public static class ConfigurationFields
{
    /// <summary>
    /// Throws KeyNotFoundException when the id is not in the document, so a missing field is never
    /// read as an empty value.
    /// </summary>
    public static string Get(string yaml, string id)
    {
        YamlNode node = Load(yaml);
        foreach (string key in id.Split('.'))
        {
            if (!(node is YamlMappingNode mapping) || !mapping.Children.TryGetValue(new YamlScalarNode(key), out node))
                throw new KeyNotFoundException(id);
        }
        return ModuleConfigProtocolV1.SerializePayload(node);
    }

    /// <summary>
    /// Missing mappings on the path are created. A field that holds a scalar stores the value as
    /// that text (panel rows pass "True", "0.35" or typed text); any other field parses it as YAML
    /// (a serialized list, for example).
    /// </summary>
    public static string Set(string yaml, string id, string value)
    {
        YamlMappingNode root = Load(yaml) as YamlMappingNode ?? new YamlMappingNode();
        string[] path = id.Split('.');
        YamlMappingNode parent = root;
        for (int i = 0; i < path.Length - 1; i++)
        {
            if (!parent.Children.TryGetValue(new YamlScalarNode(path[i]), out YamlNode child))
                parent.Add(path[i], child = new YamlMappingNode());
            parent = child as YamlMappingNode ?? throw new InvalidDataException(string.Join(".", path, 0, i + 1) + " is not a mapping.");
        }
        var last = new YamlScalarNode(path[path.Length - 1]);
        parent.Children.TryGetValue(last, out YamlNode current);
        // A field that holds a scalar takes the text as it is; a new or null field, or a list or
        // mapping, takes the text parsed as YAML.
        YamlNode parsed = null;
        if (current is YamlScalarNode held && (held.Value != "" || held.Style != ScalarStyle.Plain))
            parsed = new YamlScalarNode(value);
        else
        {
            bool collection = current is YamlMappingNode || current is YamlSequenceNode;
            try { parsed = Load(value); }
            catch (YamlException) when (!collection) { }
            if (parsed == null && !collection) parsed = new YamlScalarNode(value);
        }
        parent.Children[last] = parsed ?? throw new InvalidDataException("No value for " + id + ".");
        return ModuleConfigProtocolV1.SerializePayload(root);
    }

    /// <summary>
    /// The root of the first document, or null for an empty text.
    /// </summary>
    private static YamlNode Load(string yaml)
    {
        var stream = new YamlStream();
        stream.Load(new StringReader(yaml ?? ""));
        return stream.Documents.Count == 0 ? null : stream.Documents[0].RootNode;
    }
}
