using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ResourceGroup;

/// <summary>
/// Entity for BEAS_RESOURCE_CALENDAR, holding one row per resource per day. Its composite key is
/// (ResourceType, Resource, DateId), so two rows for the same resource on the same DateId cannot
/// both be stored. ResourceType is limited to 1 character and Resource to 30, which matches the
/// same columns in BEAS_RESOURCEN. Group allows only 20 characters here, whereas GRUPPE in
/// BEAS_APLATZGRUPPE allows 30, so longer group codes will not fit in this table. Permissions are
/// covered by 'resources'.
/// </summary>
[NoPermissionResource("Covered by 'resources'")]
[Auditable("ResourceCalendar", Category = "MasterData")]
[Table("BEAS_RESOURCE_CALENDAR")]
[PrimaryKey(nameof(ResourceType), nameof(Resource), nameof(DateId))]
internal class ResourceCalendarDB
{
    /// <summary>
    ///     Resource type.
    /// </summary>
    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public required string ResourceType { get; set; }

    /// <summary>
    ///     Resource.
    /// </summary>
    [Column("RESOURCE")]
    [StringLength(30)]
    public required string Resource { get; set; }

    /// <summary>
    ///     Date ID.
    /// </summary>
    [Column("DATE_ID")]
    public DateTime DateId { get; set; }

    /// <summary>
    ///     Day start.
    /// </summary>
    [Column("DAYSTART")]
    public int? DayStart { get; set; }

    /// <summary>
    ///     Day end.
    /// </summary>
    [Column("DAYEND")]
    public int? DayEnd { get; set; }

    /// <summary>
    ///     Capacity hours per day.
    /// </summary>
    [Column("SOLLKAPSTDTAG")]
    [Precision(19, 6)]
    public decimal? CapacityHoursPerDay { get; set; }

    /// <summary>
    ///     Machine person count.
    /// </summary>
    [Column("ANZMASCHPERS")]
    [Precision(19, 6)]
    public decimal? MachinePersonCount { get; set; }

    /// <summary>
    ///     Group.
    /// </summary>
    [Column("GRUPPE")]
    [StringLength(20)]
    public string? Group { get; set; }

    /// <summary>
    ///     Calendar week id.
    /// </summary>
    [Column("KW_ID")]
    public int? CalendarWeekId { get; set; }

    /// <summary>
    ///     Interruption time.
    /// </summary>
    [Column("InterruptionTime")]
    [Precision(19, 6)]
    public decimal? InterruptionTime { get; set; }

    /// <summary>
    ///     Layer plan.
    /// </summary>
    [Column("LAYERPLAN")]
    [StringLength(20)]
    public string? LayerPlan { get; set; }

    /// <summary>
    ///     Calendar percent.
    /// </summary>
    [Column("CalendarPercent")]
    [Precision(19, 6)]
    public decimal? CalendarPercent { get; set; }

    /// <summary>
    ///     Resource time.
    /// </summary>
    [Column("RESOURCETIME")]
    [Precision(19, 6)]
    public decimal? ResourceTime { get; set; }
}
