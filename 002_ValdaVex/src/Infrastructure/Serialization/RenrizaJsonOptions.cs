/*
 * Shared serializer settings, reused by every caller, that keep property names exactly as
 * declared.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace ValdaVex.Infrastructure.Serialization;

/// <summary>
/// JSON options for RENRIZA host calls: property names are kept as declared (PascalCase) and the default
/// reflection-based resolver is used.
/// </summary>
internal static class RenrizaJsonOptions
{
    /// <summary>
    /// With no naming policy, property names are written and matched as declared, without any case
    /// conversion.
    /// </summary>
    internal static readonly JsonSerializerOptions PascalCase = new()
    {
        PropertyNamingPolicy = null,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver()
    };
}
