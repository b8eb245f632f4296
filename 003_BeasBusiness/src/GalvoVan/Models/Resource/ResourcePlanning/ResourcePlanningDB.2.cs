/*
 * Maps one row of BEAS_RESOURCENPLANUNG for Entity Framework Core. Each row holds a resource's
 * capacity hours and machine or person count over a date range. It also holds a reason, a
 * one-character CheckCalendar value, day start and end values, and creation and change stamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource.ResourcePlanning
{
    /// <summary>
    /// Only PrimaryKey defines the key, (Resource, DateFrom), so one resource cannot have two
    /// entries with the same DateFrom. A different DateTo alone does not make two rows distinct.
    /// </summary>
    [Table("BEAS_RESOURCENPLANUNG")]
    [PrimaryKey(nameof(Resource), nameof(DateFrom))]
    [Auditable("ResourcePlanning", Category = "MasterData")]
    [NoPermissionResource("Covered by 'resources'")]
    internal class ResourcePlanningDB
    {
        /// <summary>
        /// Resource allows 25 characters, unlike the 20-character resource codes of the other
        /// resource tables.
        /// </summary>
        [Column("RESOURCE")]
        [StringLength(25)]
        public required string Resource { get; set; }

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

        [Column("CHECK_CALENDAR")]
        [StringLength(1)]
        public string? CheckCalendar { get; set; }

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
}
