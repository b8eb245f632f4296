using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;

/// <summary>
/// API shape of a parallel position under a work-plan operation. Its fields match
/// ItemRoutingAlternativeDto except for the key name ParallelPositionId. PositionId must be at
/// least 1, and ParallelPositionId admits 0. IsActive defaults to false when not supplied.
/// </summary>
public class ItemRoutingParallelDto
{
    /// <summary>
    /// Database row unique identifier, primary key.
    /// </summary>
    [MinLength(1)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// ID of the work plan operation.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int PositionId { get; set; }

    /// <summary>
    /// Unique ID of the work plan operation.
    /// </summary>
    [Range(0, int.MaxValue)]
    public required int ParallelPositionId { get; set; }

    /// <summary>
    /// Either H (hours) or T (time units like KT, EH etc.).
    /// </summary>
    public string? ResourceType { get; set; }

    /// <summary>
    /// Indication from which point the TXT operations exist.
    /// The buffer time type is ignored.
    /// </summary>
    public int? SortPosition { get; set; }

    /// <summary>
    /// N=inactive / No TXT operations, Y=active / TXT operations exist.
    /// </summary>
    public bool IsActive { get; set; } = false;

    /// <summary>
    /// Operations ID.
    /// </summary>
    public string? ToolCode { get; set; }

    /// <summary>
    /// Description of machine records.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Drawing number.
    /// For display in the machine computer window.
    /// </summary>
    public string? DrawingNumber { get; set; }

    /// <summary>
    /// Path to the graphics in BEAS.
    /// </summary>
    public string? BitmapId { get; set; }

    /// <summary>
    /// Colour code matching the operation card colour in the tracking schedule.
    /// </summary>
    public int? ColorId { get; set; }

    /// <summary>
    /// Setup quantity in the unit of measurement of the production resource.
    /// </summary>
    public int? Quantity { get; set; }

    /// <summary>
    /// Setup time for a setup quantity entry (constant) (Default: 0).
    /// </summary>
    public decimal? SetupTime { get; set; }

    /// <summary>
    /// Process time for the order quantity (constant).
    /// </summary>
    public decimal? ProcessTime { get; set; }

    /// <summary>
    /// Quantity in the unit of measurement of the production object per unit of time
    /// (not set up time). Setpoint for direct calculation of the process time.
    /// </summary>
    public decimal? QuantityPer { get; set; }

    /// <summary>
    /// Unit of time for quantity value.
    /// </summary>
    public int? QuantityTimePer { get; set; }

    /// <summary>
    /// Notes regarding the work schedule item.
    /// </summary>
    public string? AdditionalInfo { get; set; }

    /// <summary>
    /// Number of production resources required for complete processing of the operation.
    /// </summary>
    public decimal? Count { get; set; }

    /// <summary>
    /// For a piece count recording, this value determines the number of pieces per batch.
    /// </summary>
    public decimal? Yield { get; set; }

    /// <summary>
    /// Unit of time.
    /// </summary>
    public string? TimeTypeId { get; set; }

    /// <summary>
    /// Let the machine wait after processing the TXT operation (Default: 0).
    /// </summary>
    public int? WaitTime { get; set; }

    /// <summary>
    /// Time unit type for wait time (Default: 0).
    /// </summary>
    public int? WaitTimeType { get; set; }

    /// <summary>
    /// Specifies the part of an order quantity for which an operation has to be carried out (Default: 0).
    /// </summary>
    public decimal? Share { get; set; }

    /// <summary>
    /// Specifies whether multi-machines are used or not. Three-state checkbox.
    /// </summary>
    public int? Alternative { get; set; }

    /// <summary>
    /// The group type of employees for determining the number of resources in Capacity planning/Optimisation planning.
    /// </summary>
    public string? WorkGroupType { get; set; }

    /// <summary>
    /// If an operation is optimized, this item shows the TXT Operation ID.
    /// </summary>
    public int? OptimizedId { get; set; }

    /// <summary>
    /// Ignores a price of resources instead of TXT and drives TXT prices.
    /// </summary>
    public int? IgnoreOwnResourcePrice { get; set; }

    /// <summary>
    /// Check if labour time relation can be updated manually or not.
    /// </summary>
    public int? AllowManualChange { get; set; }

    /// <summary>
    /// Allowed scrap quantity percentage.
    /// </summary>
    public decimal? QuantityScrap { get; set; }

    #region UDF Fields

    /// <summary>
    /// User defined field 1.
    /// </summary>
    public string? UDF1 { get; set; }

    /// <summary>
    /// User defined field 2.
    /// </summary>
    public string? UDF2 { get; set; }

    /// <summary>
    /// User defined field 3.
    /// </summary>
    public string? UDF3 { get; set; }

    /// <summary>
    /// User defined field 4.
    /// </summary>
    public string? UDF4 { get; set; }

    /// <summary>
    /// User defined field 5.
    /// </summary>
    public string? UDF5 { get; set; }

    /// <summary>
    /// User defined field 6.
    /// </summary>
    public string? UDF6 { get; set; }

    /// <summary>
    /// User defined field 7.
    /// </summary>
    public string? UDF7 { get; set; }

    /// <summary>
    /// User defined field 8.
    /// </summary>
    public string? UDF8 { get; set; }

    /// <summary>
    /// User defined field 9.
    /// </summary>
    public string? UDF9 { get; set; }

    /// <summary>
    /// User defined field 10.
    /// </summary>
    public string? UDF10 { get; set; }

    /// <summary>
    /// User defined field 11.
    /// </summary>
    public string? UDF11 { get; set; }

    /// <summary>
    /// User defined field 12.
    /// </summary>
    public string? UDF12 { get; set; }

    /// <summary>
    /// User defined field 13.
    /// </summary>
    public string? UDF13 { get; set; }

    /// <summary>
    /// User defined field 14.
    /// </summary>
    public string? UDF14 { get; set; }

    /// <summary>
    /// User defined field 15.
    /// </summary>
    public string? UDF15 { get; set; }

    #endregion

    #region Audit Fields

    /// <summary>
    /// Creation date and time. This setting comes from a parameter in the Configuration table.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// Person who created the master data record.
    /// </summary>
    public string? CreatedUser { get; set; }

    /// <summary>
    /// Changed date and time. This setting comes from a parameter in the Configuration table.
    /// </summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    /// Last edited from: Programme in which changes have been made to the master data.
    /// </summary>
    public string? ModifiedUser { get; set; }

    #endregion
}
