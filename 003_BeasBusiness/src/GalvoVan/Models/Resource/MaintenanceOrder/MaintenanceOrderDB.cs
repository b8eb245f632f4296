/*
 * Maps one BEAS_MAINTENANCE_CALENDAR row, a dated entry for a maintenance object under a plan, to
 * an Entity Framework Core entity with a three-part key. Beyond the date and remarks, it stores a
 * work order number, status, service call and recurrence links, four UDF strings, release details
 * and created/modified stamps. It reaches its MaintenanceObjectDB through the first key column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.MaintenanceObject;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource.MaintenanceOrder
{
    /// <summary>
    /// The PrimaryKey attribute fixes the key order as MaintenanceNr, PlanId, DocEntry, and the
    /// [Key] marks below name the same three columns. One number and plan can therefore hold many
    /// rows, told apart by DocEntry.
    /// </summary>
    [Table("BEAS_MAINTENANCE_CALENDAR")]
    [PrimaryKey(nameof(MaintenanceNumber), nameof(PlanId), nameof(DocEntry))]
    [Auditable("MaintenanceOrder", Category = "Service")]
    [NoPermissionResource("Covered by 'resources'")]
    internal class MaintenanceOrderDB
    {
        [Key]
        [Column("MaintenanceNr")]
        public required int MaintenanceNumber { get; set; }

        [Key]
        [Column("PlanId")]
        [StringLength(20)]
        public required string PlanId { get; set; } // Plan identifier

        [Key]
        [Column("DocEntry")]
        public required int DocEntry { get; set; }

        [Column("DATUMID")]
        public DateTime? Date { get; set; }

        [Column("Remarks")]
        [StringLength(255)]
        public string? Remarks { get; set; }

        [Column("BELNR_ID")]
        public int? WorkOrderId { get; set; }

        [Column("statusId")]
        public int? Status { get; set; }

        [Column("ServiceCallId")]
        public int? ServiceCallId { get; set; }

        [Column("RECURRENCE_ID")]
        public int? RecurrenceId { get; set; }

        #region UdfFields

        [Column("UDF1")]
        [StringLength(50)]
        public string? UDF1 { get; set; }

        [Column("UDF2")]
        [StringLength(50)]
        public string? UDF2 { get; set; }

        [Column("UDF3")]
        [StringLength(50)]
        public string? UDF3 { get; set; }

        [Column("UDF4")]
        [StringLength(50)]
        public string? UDF4 { get; set; }

        #endregion UdfFields

        #region ReleasedProps

        /// <summary>
        /// Released is a nullable int, and the other release columns are plain values; this class
        /// does not keep them consistent with each other.
        /// </summary>
        [Column("Release")]
        public int? Released { get; set; }

        [Column("ReleasePersId")]
        [StringLength(20)]
        public string? ReleasedByPersonnelId { get; set; }

        [Column("ReleasePersName")]
        [StringLength(50)]
        public string? ReleasedByName { get; set; }

        [Column("ReleaseStationId")]
        [StringLength(20)]
        public string? ReleaseStationId { get; set; }

        [Column("ReleaseDate")]
        public DateTime? ReleaseDate { get; set; }

        [Column("ReleaseNotes")]
        [StringLength(255)]
        public string? ReleaseNotes { get; set; }

        #endregion ReleasedProps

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

        #region Relations

        /// <summary>
        /// MaintenanceNumber is both the first key part and the foreign key, so many calendar rows
        /// may share one object. The navigation is null unless it is loaded, for example through
        /// Include; virtual allows lazy-loading proxies where those are enabled.
        /// </summary>
        [ForeignKey(nameof(MaintenanceNumber))]
        public virtual MaintenanceObjectDB? MaintenanceObject { get; set; }

        #endregion Relations
    }
}
