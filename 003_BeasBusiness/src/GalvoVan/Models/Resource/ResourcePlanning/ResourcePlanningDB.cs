/*
 * Entity class for capacity planning periods in BEAS_RESOURCENPLANUNG. Rows are keyed by resource
 * plus start date, so a resource can have many periods but only one per start date. The class is
 * audited as master data, and access goes through the resources permission.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource.ResourcePlanning;

[Table("BEAS_RESOURCENPLANUNG")]
[PrimaryKey(nameof(Resource), nameof(DateFrom))]
[Auditable("ResourcePlanning", Category = "MasterData")]
[NoPermissionResource("Covered by 'resources'")]
internal class ResourcePlanningDB
{
    /// <summary>
    /// The resource code here allows 25 characters, while resource codes in the other resource
    /// tables here allow 20.
    /// </summary>
    [Column("RESOURCE")]
    [StringLength(25)]
    public required string Resource { get; set; }

    /// <summary>
    /// DateFrom is part of the key and is not nullable. Two periods for the same resource cannot
    /// share a start date.
    /// </summary>
    [Column("DATUM")]
    public DateTime DateFrom { get; set; }

    [Column("DATUM_BIS")]
    public DateTime DateTo { get; set; }

    [Column("SOLLKAPSTDTAG")]
    [Precision(19, 6)]
    public decimal? CapacityHoursPerDay { get; set; }

    [Column("ANZMASCHPERS")]
    [Precision(19, 6)]
    public decimal? MachinePersonCount { get; set; }

    [Column("GRUND")]
    [StringLength(100)]
    public string? Reason { get; set; }

    /// <summary>
    /// CheckCalendar holds a single character.
    /// </summary>
    [Column("CHECK_CALENDAR")]
    [StringLength(1)]
    public string? CheckCalendar { get; set; }

    /// <summary>
    /// DayStart and DayEnd are stored as integers. ResourcePlanningDto carries them as strings, so
    /// any mapping between the two must convert them.
    /// </summary>
    [Column("DAYSTART")]
    public int? DayStartMinutes { get; set; }

    [Column("DAYEND")]
    public int? DayEndMinutes { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
