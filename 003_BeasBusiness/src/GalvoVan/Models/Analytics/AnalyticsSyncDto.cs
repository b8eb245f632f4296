/*
 * Outward form of a sync row, but Status is non-null and starts empty.
 */
namespace BeasBusiness.Models.Analytics;

public class AnalyticsSyncDto
{
    public int Id { get; set; }
    public DateTime? SyncedAt { get; set; }
    public string Status { get; set; } = string.Empty;
    public int RecordsSynced { get; set; }
    public string? ErrorMessage { get; set; }
}
