namespace BeasBusiness.Models.BeasEvent;

/// <summary>
/// DTO used by the Web Client rendered as message box. Strictly read-only.
/// </summary>
public class BeasMessageDto
{
    /// <summary>
    /// Exposes only the fields a message box needs.
    /// </summary>
    public int EventNumber { get; set; }
    public string? Subject { get; set; }
    public string? LongText { get; set; }
}
