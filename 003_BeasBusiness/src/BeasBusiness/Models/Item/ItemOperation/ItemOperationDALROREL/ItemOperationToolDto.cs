/*
 * Public shape for one tool row of an operation, with property names taken from
 * ItemOperationTUPADB but without its attributes. ItemCode, PositionId and ToolPositionId are
 * required, and the three names match the entity's key, so an instance names exactly one entity
 * row. The DTO adds ToolTypeId and Description, which have no column in that entity.
 */
namespace BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL;

/// <summary>
/// DTO für Werkzeug-Arbeitsplätze (Resource Type T = Tool)
/// </summary>
public class ItemOperationToolDto
{
    public required string ItemCode { get; set; }

    public required int PositionId { get; set; }

    public required int ToolPositionId { get; set; }

    public string? ResourceType { get; set; }

    public int? SortPosition { get; set; }

    /// <summary>
    /// A non-nullable bool standing for the entity's nullable int Active. It defaults to false when
    /// not set, so a missing conversion reads as inactive.
    /// </summary>
    public bool IsActive { get; set; }

    public string? ToolCode { get; set; }

    /// <summary>
    /// ToolTypeId and Description are not columns of ItemOperationTUPADB. They are available only
    /// by going beyond that row, for example through its Tool navigation.
    /// </summary>
    public string? ToolTypeId { get; set; }

    public string? Description { get; set; }

    public int? Quantity { get; set; }

    public decimal? SetupTime { get; set; }

    public decimal? ProcessTime { get; set; }

    public decimal? QuantityPer { get; set; }

    public int? QuantityTimePer { get; set; }

    public string? AdditionalInfo { get; set; }

    public decimal? Count { get; set; }

    public decimal? Yield { get; set; }

    public string? TimeTypeId { get; set; }

    public int? WaitTime { get; set; }

    public int? WaitTimeType { get; set; }

    public decimal? Share { get; set; }

    public int? Alternative { get; set; }

    public string? WorkGroupType { get; set; }

    public int? OptimizedId { get; set; }

    public int? IgnoreOwnResourcePrice { get; set; }

    public int? AllowManualChange { get; set; }

    public decimal? QuantityScrap { get; set; }

    // UDF 1-15
    public string? UDF1 { get; set; }
    /// <summary>
    /// No length checks apply to the UDF strings here, while the entity limits UDF1 to UDF4 to 100
    /// characters and UDF5 to UDF15 to 50.
    /// </summary>
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
