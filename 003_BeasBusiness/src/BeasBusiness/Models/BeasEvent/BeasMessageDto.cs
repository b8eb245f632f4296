namespace BeasBusiness.Models.BeasEvent;

/// <summary>
/// Transfer model for a BEAS_EVENT launch message (test/launch messages only).
/// </summary>
public class BeasMessageDto
{
    /// <summary>
    /// Exposes only the number, subject and long text; recipient, status and user action stay in
    /// the entity.
    /// </summary>
    public int EventNumber { get; set; }
    public string? Subject { get; set; }
    public string? LongText { get; set; }
}
