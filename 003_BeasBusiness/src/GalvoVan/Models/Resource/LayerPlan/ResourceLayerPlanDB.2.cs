/*
 * Maps a layer plan header table and its position table for Entity Framework Core, and adds a
 * small public DTO carrying a plan's code and description. Header and positions share the
 * LAYERPLAN column, but no navigation property or foreign key links them here. Finding a plan's
 * positions therefore takes a query on ResourceLayerPlanPosDB filtered by LayerPlan.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Models.Resource.LayerPlan
{
    [Table("BEAS_RESOURCE_LAYERPLAN")]
    [PrimaryKey("LayerPlan")]
    [NoPermissionResource("Covered by 'resources'")]
    [Auditable("ResourceLayerPlan", Category = "MasterData")]
    internal class ResourceLayerPlanDB
    {
        [Key]
        [Column("LAYERPLAN")]
        [StringLength(20)]
        public required string LayerPlan { get; set; }
        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }
        /// <summary>
        /// This is a nullable int with no foreign key declared, so nothing here checks that it
        /// matches any calendar row.
        /// </summary>
        [Column("CALENDER_ID")]
        public int? CalendarId { get; set; }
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
    public class ResourceLayerPlanDto
    {
        /// <summary>
        /// Key marks Code as the identifier for anything that reads DataAnnotations. The class has
        /// no Table or Column attributes, so it carries no database mapping of its own.
        /// </summary>
        [Key]
        public required string Code { get; set; }
        public string? Description { get; set; }
    }

    /// <summary>
    /// The key is the pair (LayerPlan, DayPatternId) in that order, so one plan holds at most one
    /// position per day pattern.
    /// </summary>
    [Table("BEAS_RESOURCE_LAYERPLANPOS")]
    [PrimaryKey("LayerPlan", "DayPatternId")]
    [NoPermissionResource("Covered by 'resources'")]
    [Auditable("ResourceLayerPlanPos", Category = "MasterData")]
    internal class ResourceLayerPlanPosDB
    {
        [Column("LAYERPLAN")]
        [StringLength(20)]
        public required string LayerPlan { get; set; }
        [Column("TAGMUSTER_ID")]
        [StringLength(20)]
        public required string DayPatternId { get; set; }
        [Column("DAYSTART")]
        public int? DayStart { get; set; }
        [Column("DAYEND")]
        public int? DayEnd { get; set; }
        [Column("SOLLKAPSTDTAGPC")]
        [Precision(19, 6)]
        public decimal? CapacityHoursPerDayPercent { get; set; }
        [Column("ANZMASCHPERSPC")]
        [Precision(19, 6)]
        public decimal? MachinePersonCountPercent { get; set; }
    }
}
