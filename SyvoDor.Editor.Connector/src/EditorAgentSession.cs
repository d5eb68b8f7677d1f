using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyvoDor.Editor.Connector;

/// <summary>
/// Serves a connected agent's requests for one project.
/// </summary>
public sealed partial class EditorAgentSession
{
    /// <summary>
    /// The JSON shape agents, artifacts and the app share: camelCase names and enums as strings,
    /// like the project store's. An agent may write an operation's "operation" name anywhere in
    /// its object, as JSON objects have no order.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
        MaxDepth = 64,
        AllowOutOfOrderMetadataProperties = true,
    };

    /// <summary>
    /// Json under the records' own declarations: a part an agent's request leaves missing or null
    /// where its record (at any depth) declares it required and non-null is refused while reading.
    /// </summary>
    public static readonly JsonSerializerOptions RequestJson = new(Json)
    {
        RespectNullableAnnotations = true,
        RespectRequiredConstructorParameters = true,
    };
}
