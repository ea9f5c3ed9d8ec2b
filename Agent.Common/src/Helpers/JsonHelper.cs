using System.Text.Json;

namespace Agent.Common.Helpers;

public static class JsonHelper
{
    /// <summary>
    /// Shared instance; JsonSerializerOptions caches type metadata, so reuse it instead of creating
    /// new options.
    /// </summary>
    public static readonly JsonSerializerOptions CamelCaseOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}
