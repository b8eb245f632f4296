namespace BeasBusiness.Models.Analytics;

/// <summary>
/// Public write shape for recording an API call.
/// </summary>
public class ApiCallDto
{
    /// <summary>
    /// The database assigns the identity value, so any Id sent on a write is not meant to choose
    /// the key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Strings default to empty rather than null, while the table columns are nullable, so an unset
    /// field is stored as an empty string.
    /// </summary>
    public string UserCode { get; set; } = string.Empty;
    public string Method { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public int StatusCode { get; set; }
    public int Duration { get; set; }
    public string EntityName { get; set; } = string.Empty;
    public string Operation { get; set; } = string.Empty;
    public string EntityKey { get; set; } = string.Empty;

    /// <summary>
    /// Recorder of the call; defaults to <c>"BeasWeb"</c>.
    /// </summary>
    public string Source { get; set; } = "BeasWeb";

    public string IpAddress { get; set; } = string.Empty;
    public string UserAgent { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public DateTime? CreatedAt { get; set; }
}
