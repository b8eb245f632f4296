/*
 * Maps each row of BEAS_KALENDER, one per calendar date, to an Entity Framework Core entity keyed
 * by the date itself. Besides day and week numbering, it holds a day pattern, six nullable
 * capacity percentages (one per workday calendar), a short info text and created/modified stamps.
 * The Auditable and PermissionResource attributes tag it for auditing and for the
 * 'factory-calendar' permission key. The layer-plan and maintenance entities carry
 * NoPermissionResource instead.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource.FactoryCalendar
{
    [Table("BEAS_KALENDER")]
    [PrimaryKey(nameof(DateId))]
    [Auditable("FactoryCalendar", Category = "MasterData")]
    [PermissionResource("factory-calendar", Category = "Master Data", Module = "Resources", Description = "Factory calendar — Full Control edits days, sets capacities and creates years")]
    internal class FactoryCalendarDB
    {
        #region Key

        /// <summary>
        /// Sits in the Key region but is not part of the key: PrimaryKey and [Key] both name only
        /// DateId, so EF identifies a row by its date alone.
        /// </summary>
        [Column("LFD_TAG_ID")]
        [Precision(19, 6)]
        public decimal DayNumber { get; set; }

        /// <summary>Date (maps to the legacy DATUM_ID).</summary>
        [Key]
        [Column("DATUM_ID")]
        public DateTime DateId { get; set; }

        #endregion Key

        [Column("KW_ID")]
        [Precision(19, 6)]
        public decimal CalendarWeekId { get; set; }

        /// <summary>
        /// Stored as decimal(19,6) like the other numbering columns, so values come back as decimal
        /// and need converting wherever an int is expected.
        /// </summary>
        [Column("WOCHENTAG")]
        [Precision(19, 6)]
        public decimal? DayOfWeek { get; set; }

        [Column("ARBEITSTAG")]
        [Precision(19, 6)]
        public decimal? WorkingDay { get; set; }

        /// <summary>Capacity percentage of the 1st calendar.</summary>
        [Column("KAPATAGPROZENT")]
        public int? CapacityPercent { get; set; }

        /// <summary>
        /// The required modifier makes every object initializer set a pattern id, while the
        /// nullable capacity columns may stay unset.
        /// </summary>
        [Column("TAGMUSTER_ID")]
        [StringLength(20)]
        public required string DayPatternId { get; set; }

        /// <summary>Capacity percentage of the 2nd calendar.</summary>
        [Column("KAPATAGPROZENT2")]
        public int? CapacityPercent2 { get; set; }

        /// <summary>Capacity percentage of the 3rd calendar.</summary>
        [Column("KAPATAGPROZENT3")]
        public int? CapacityPercent3 { get; set; }

        /// <summary>Capacity percentage of the 4th calendar.</summary>
        [Column("KAPATAGPROZENT4")]
        public int? CapacityPercent4 { get; set; }

        /// <summary>Capacity percentage of the 5th calendar.</summary>
        [Column("KAPATAGPROZENT5")]
        public int? CapacityPercent5 { get; set; }

        /// <summary>Capacity percentage of the 6th calendar.</summary>
        [Column("KAPATAGPROZENT6")]
        public int? CapacityPercent6 { get; set; }

        [Column("INFO")]
        [StringLength(50)]
        public string? Info { get; set; }

        #region StandardProps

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

        #endregion StandardProps
    }
}
