namespace BeasBusiness.Models.ResourceGroup;

/// <summary>
/// API shape of a resource allocation. Its fields mirror ResourceAllocationDB, except that
/// ToolPositionId is left out and OperationSequence is added; OperationSequence has no column in
/// that entity, so it has to be filled from somewhere else when mapping. InternalNumber is required
/// because it is the key used to match a DTO back to its row. The remaining fields stay nullable,
/// which lets a partly filled row pass through unchanged. TimeHours is computed and get-only, so it
/// is never bound from a request body.
/// </summary>
public class ResourceAllocationDto
{
    /// <summary>
    ///     Internal number of resource allocation (target key).
    /// </summary>
    public required int InternalNumber { get; set; }

    /// <summary>
    ///     Type.
    /// </summary>
    public string? Type { get; set; }

    /// <summary>
    ///     Number.
    /// </summary>
    public int? Number { get; set; }

    /// <summary>
    ///     Resource type.
    /// </summary>
    public string? ResourceType { get; set; }

    /// <summary>
    ///     Resource.
    /// </summary>
    public string? Resource { get; set; }

    /// <summary>
    ///     Resource number.
    /// </summary>
    public int? ResourceNumber { get; set; }

    /// <summary>
    ///     Document id.
    /// </summary>
    public int? DocumentId { get; set; }

    /// <summary>
    ///     Document position id.
    /// </summary>
    public int? DocumentPositionId { get; set; }

    /// <summary>
    ///     Position id.
    /// </summary>
    public int? PositionId { get; set; }

    /// <summary>
    ///     Operation sequence.
    /// </summary>
    public string? OperationSequence { get; set; }

    /// <summary>
    ///     Start date.
    /// </summary>
    public DateTime? StartDate { get; set; }

    /// <summary>
    ///     End date.
    /// </summary>
    public DateTime? EndDate { get; set; }

    /// <summary>
    ///     Calendar week.
    /// </summary>
    public int? CalendarWeek { get; set; }

    /// <summary>
    ///     Time in minutes.
    /// </summary>
    public int? TimeMinutes { get; set; }

    // ---------------------------------------------------------------------------
    // Time projections
    // ---------------------------------------------------------------------------

    /// <summary>
    ///     Time in hours.
    /// </summary>
    public decimal? TimeHours => TimeMinutes.HasValue ? TimeMinutes.Value / 60m : null;

    /// <summary>
    ///     DocEntry.
    /// </summary>
    public int? DocEntry { get; set; }

    /// <summary>
    ///     LineNum.
    /// </summary>
    public int? LineNumber { get; set; }

    /// <summary>
    ///     ItemCode.
    /// </summary>
    public string? ItemCode { get; set; }

    /// <summary>
    ///     Originator.
    /// </summary>
    public string? Originator { get; set; }

    /// <summary>
    ///     Originator info.
    /// </summary>
    public string? OriginatorInfo { get; set; }

    /// <summary>
    ///     Originator work group.
    /// </summary>
    public string? OriginatorWorkGroup { get; set; }

    /// <summary>
    ///     Originator quantity.
    /// </summary>
    public decimal? OriginatorQuantity { get; set; }

    /// <summary>
    ///     Originator assembly.
    /// </summary>
    public string? OriginatorAssembly { get; set; }

    /// <summary>
    ///     Originator assembly quantity.
    /// </summary>
    public decimal? OriginatorAssemblyQuantity { get; set; }

    /// <summary>
    ///     Group.
    /// </summary>
    public string? Group { get; set; }

    /// <summary>
    ///     Share.
    /// </summary>
    public int? Share { get; set; }

    /// <summary>
    ///     DocType.
    /// </summary>
    public string? DocType { get; set; }
}
