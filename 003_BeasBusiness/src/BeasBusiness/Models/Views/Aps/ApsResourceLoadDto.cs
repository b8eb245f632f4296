namespace BeasBusiness.Models.Views.Aps;

/// <summary>
/// Per-resource day load read from <c>BEAS_APS_RESOURCE_LOAD</c> for the Gantt detail panel.
/// </summary>
public class ApsResourceLoadDto
{
    /// <summary>
    /// Required; the key shared with the resource ids of the operations.
    /// </summary>
    public required string ResourceId { get; set; }
    public string? Description { get; set; }
    /// <summary>Day buckets with load.</summary>
    public List<ApsResourceDayDto> Days { get; set; } = new();
}

public class ApsResourceDayDto
{
    /// <summary>
    /// One bucket per day; comparing load with capacity shows overload.
    /// </summary>
    public DateTime Date { get; set; }
    public decimal CapacityHours { get; set; }
    public decimal LoadHours { get; set; }
}
