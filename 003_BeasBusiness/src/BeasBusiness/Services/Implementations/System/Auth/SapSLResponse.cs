using System.Text.Json.Serialization;

namespace BeasBusiness.Services.Implementations.System.Auth;

#region body
/// <summary>
/// Body used to Login to SAP B1 Service Layer.
/// </summary>
internal record SapSLBodyRequest
{
    public required string CompanyDB { get; init; }

    public required string UserName { get; init; }

    public required string Password { get; init; }

    /// <summary>
    /// SAP B1 Language Code of the new session. Omitted from the body when null, so Service
    /// Layer falls back to its own default.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Language { get; init; }
}
#endregion

#region response
/// <summary>
/// Body response of the SAP B1 Service Layer Response Request.
/// </summary>
internal record SapSLResponse
{
    /// <summary>
    /// If the response omits this field, it stays null at run time despite the non-nullable type.
    /// </summary>
    public string SessionId { get; init; } = null!;

    public string Version { get; init; } = null!;

    /// <summary>
    /// This stays 0 when the response has no SessionTimeout.
    /// </summary>
    public int SessionTimeout { get; init; }
}
#endregion
