namespace BeasBusiness.Models.SapUser;

/// <summary>
/// Slim user shape.
/// </summary>
public class SapUserLookupDto
{
    /// <summary>
    /// Empty defaults keep the fields non-null.
    /// </summary>
    public string UserCode { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
}
