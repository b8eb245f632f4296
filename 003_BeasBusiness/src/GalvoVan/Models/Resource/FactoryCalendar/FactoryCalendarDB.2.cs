/*
 * Maps the BEAS_KALENDER table for Entity Framework Core, with one row per calendar date. The date
 * itself is the key, and each row also holds day-level numbers, a day pattern reference, six
 * capacity percentages, free text, and creation and change stamps. The class only declares columns
 * and holds no logic.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Models.Resource.FactoryCalendar
{
    [Table("BEAS_KALENDER")]
    [PrimaryKey("DateId")]
    [NoPermissionResource("Covered by 'calendars'")]
    [Auditable("FactoryCalendar", Category = "MasterData")]
    internal class FactoryCalendarDB
    {
        /// <summary>
        /// Precision(19, 6) allows 19 digits with 6 after the point, so whole parts of up to 13
        /// digits fit; the same holds for the other decimal columns here.
        /// </summary>
        [Column("LFD_TAG_ID")]
        [Precision(19, 6)]
        public decimal DayNumber { get; set; }

        /// <summary>
        /// PrimaryKey and Key both name this property, so the key is the date alone. Two DateTime
        /// values on the same day but with different times count as different keys.
        /// </summary>
        [Key]
        [Column("DATUM_ID")]
        public DateTime DateId { get; set; }

        [Column("KW_ID")]
        [Precision(19, 6)]
        public decimal CalendarWeekId { get; set; }

        [Column("WOCHENTAG")]
        [Precision(19, 6)]
        public decimal? DayOfWeek { get; set; }

        [Column("ARBEITSTAG")]
        [Precision(19, 6)]
        public decimal? WorkingDay { get; set; }

        [Column("KAPATAGPROZENT")]
        public int? CapacityPercent { get; set; }

        /// <summary>
        /// This value must be set at construction, yet it is not part of the key. It uses the same
        /// column name as ResourceLayerPlanPosDB.DayPatternId, though no relationship is declared
        /// between them.
        /// </summary>
        [Column("TAGMUSTER_ID")]
        [StringLength(20)]
        public required string DayPatternId { get; set; }

        [Column("KAPATAGPROZENT2")]
        public int? CapacityPercent2 { get; set; }

        [Column("KAPATAGPROZENT3")]
        public int? CapacityPercent3 { get; set; }

        [Column("KAPATAGPROZENT4")]
        public int? CapacityPercent4 { get; set; }

        [Column("KAPATAGPROZENT5")]
        public int? CapacityPercent5 { get; set; }

        [Column("KAPATAGPROZENT6")]
        public int? CapacityPercent6 { get; set; }

        [Column("INFO")]
        [StringLength(50)]
        public string? Info { get; set; }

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
