/*
 * Public counterpart of the DowntimeReasonDB entity, with the same property names and types but no
 * column or length attributes, so no size limits are checked on it. ReasonId uses the required
 * modifier, so every object initializer has to set it. All other values may stay null, including
 * Active and AllowChanges, which stay strings.
 */
namespace BeasBusiness.Models.DowntimeReason;

/// <summary>
/// DTO für Stillstandsgründe (basiert auf BEAS_STILLSTANDGRUND)
/// </summary>
public class DowntimeReasonDto
{
    #region Base Fields
    public required string ReasonId { get; set; }

    public string? Description { get; set; }

    public string? AllowChanges { get; set; }

    public string? Active { get; set; }

    public string? FilterBaseType { get; set; }

    public string? FilterProductionType { get; set; }

    public string? FilterResourceId { get; set; }

    public string? FilterPersonId { get; set; }

    public int? DontStopTimeCounter { get; set; }

    public string? Udf1 { get; set; }

    public string? Udf2 { get; set; }

    public string? Udf3 { get; set; }

    public string? Udf4 { get; set; }

    public string? BitmapName { get; set; }

    public int? CreateMaintenance { get; set; }

    public int? Color { get; set; }


    #endregion
    #region Timestamps und UserData
    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }

    #endregion
}
