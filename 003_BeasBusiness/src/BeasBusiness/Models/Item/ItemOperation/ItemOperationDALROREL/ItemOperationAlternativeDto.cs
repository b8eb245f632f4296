/*
 * Public shape for one alternative-workstation row, with property names taken from the
 * ItemOperationTUPADB entity but without any database attributes. The three required members must
 * be set in every object initializer, or the code does not compile. The third identifier is
 * AlternativePositionId rather than the entity's ToolPositionId.
 */
namespace BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL;

/// <summary>
/// DTO für Alternative Arbeitsplätze (AGTYP = A)
/// </summary>
public class ItemOperationAlternativeDto
{
    public required string ItemCode { get; set; }

    public required int PositionId { get; set; }

    public required int AlternativePositionId { get; set; }

    public string? ResourceType { get; set; }

    public int? SortPosition { get; set; }

    /// <summary>
    /// A non-nullable bool, while the entity keeps Active as a nullable int. Whatever fills this
    /// object has to turn a null or numeric value into true or false. If it is never set, it stays
    /// false.
    /// </summary>
    public bool IsActive { get; set; }

    public string? ToolCode { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// BitmapId, ColorId and Description have no column in ItemOperationTUPADB, so they cannot be
    /// filled from that entity alone.
    /// </summary>
    public string? BitmapId { get; set; }

    public int? ColorId { get; set; }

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
    /// None of the UDF strings have a length limit here. The entity caps UDF1 to UDF4 at 100
    /// characters and UDF5 to UDF15 at 50, so a longer value fits this object but not those
    /// columns.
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
