/*
 * Maps one day of one resource's calendar from BEAS_RESOURCE_CALENDAR through EF Core. A row holds
 * the day's start and end, capacity hours, machine or person count, group, week, interruption
 * time, layer plan, calendar percentage and resource time. The key spans ResourceType, Resource
 * and DateId, so each resource has at most one row per DateId value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ResourceGroup;

[NoPermissionResource("Covered by 'resources'")]
[Table("BEAS_RESOURCE_CALENDAR")]
[PrimaryKey(nameof(ResourceType), nameof(Resource), nameof(DateId))]
[Auditable("ResourceCalendar", Category = "MasterData")]
internal class ResourceCalendarDB
{
    /// <summary>
    /// ResourceType holds one character and Resource up to 30, the same sizes as in the
    /// BEAS_RESOURCEN mapping.
    /// </summary>
    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public required string ResourceType { get; set; }

    [Column("RESOURCE")]
    [StringLength(30)]
    public required string Resource { get; set; }

    /// <summary>
    /// DateId is part of the composite key and cannot be null; ResourceCalendarDto exposes it as
    /// Date.
    /// </summary>
    [Column("DATE_ID")]
    public DateTime DateId { get; set; }

    [Column("DAYSTART")]
    public int? DayStart { get; set; }

    [Column("DAYEND")]
    public int? DayEnd { get; set; }

    /// <summary>
    /// All decimal columns here use precision 19 with scale 6.
    /// </summary>
    [Column("SOLLKAPSTDTAG")]
    [Precision(19, 6)]
    public decimal? CapacityHoursPerDay { get; set; }

    [Column("ANZMASCHPERS")]
    [Precision(19, 6)]
    public decimal? MachinePersonCount { get; set; }

    [Column("GRUPPE")]
    [StringLength(20)]
    public string? Group { get; set; }

    [Column("KW_ID")]
    public int? CalendarWeekId { get; set; }

    [Column("InterruptionTime")]
    [Precision(19, 6)]
    public decimal? InterruptionTime { get; set; }

    [Column("LAYERPLAN")]
    [StringLength(20)]
    public string? LayerPlan { get; set; }

    [Column("CalendarPercent")]
    [Precision(19, 6)]
    public decimal? CalendarPercent { get; set; }

    [Column("RESOURCETIME")]
    [Precision(19, 6)]
    public decimal? ResourceTime { get; set; }
}
