using System.Text.Json;

namespace ValdaVex.Others.Shared;

/// <summary>
/// JSON serializer options for hand-built API responses.
/// </summary>
public static class RenrizaJsonOptions
{
    /// <summary>
    /// No naming policy: property names are written as declared (PascalCase).
    /// </summary>
    public static readonly JsonSerializerOptions PascalCase = new()
    {
        PropertyNamingPolicy = null,
    };
}
