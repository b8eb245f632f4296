/*
 * Presents one resource allocation to callers, with the same fields as the table mapping except
 * ToolPositionId. It adds two values: OperationSequence, which is not a column, and TimeHours,
 * which is computed from the stored minutes.
 */
namespace BeasBusiness.Models.ResourceGroup;

public class ResourceAllocationDto
{
    /// <summary>
    /// InternalNumber is required and non-nullable, matching the table's key; every other field may
    /// be null.
    /// </summary>
    public required int InternalNumber { get; set; }
    public string? Type { get; set; }
    public int? Number { get; set; }
    public string? ResourceType { get; set; }
    public string? Resource { get; set; }
    public int? ResourceNumber { get; set; }
    public int? DocumentId { get; set; }
    public int? DocumentPositionId { get; set; }
    public int? PositionId { get; set; }

    /// <summary>
    /// Human-readable operation sequence. Not stored as its own column;
    /// filled in by the application layer.
    /// </summary>
    public string? OperationSequence { get; set; }

    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? CalendarWeek { get; set; }
    /// <summary>
    /// TimeHours reads this value and divides it in decimal, so 90 minutes gives 1.5 rather than a
    /// whole number, and null minutes gives null hours.
    /// </summary>
    public int? TimeMinutes { get; set; }

    /// <summary>
    /// Work hours derived from <see cref="TimeMinutes"/>.
    /// </summary>
    public decimal? TimeHours => TimeMinutes.HasValue
        ? TimeMinutes.Value / 60.0m
        : null;

    public int? DocEntry { get; set; }
    public int? LineNumber { get; set; }
    public string? ItemCode { get; set; }
    public string? Originator { get; set; }
    public string? OriginatorInfo { get; set; }
    public string? OriginatorWorkGroup { get; set; }
    public decimal? OriginatorQuantity { get; set; }
    public string? OriginatorAssembly { get; set; }
    public decimal? OriginatorAssemblyQuantity { get; set; }
    public string? Group { get; set; }
    public int? Share { get; set; }
    public string? DocType { get; set; }
}
