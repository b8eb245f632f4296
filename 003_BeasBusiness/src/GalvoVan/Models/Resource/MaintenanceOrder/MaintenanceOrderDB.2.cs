/*
 * Maps the BEAS_MAINTENANCE_CALENDAR table, whose rows tie a maintenance object to a plan and a
 * document entry, with a date, remarks, work order number and status. It also defines a DTO that
 * adds MaintenanceId, BaseObjectType and BaseObjectId. On the database side those three fields are
 * stored on the related MaintenanceObjectDB, which the MaintenanceObject navigation reaches.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Shared;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Models.Resource.MaintenanceOrder
{
    /// <summary>
    /// The key is a composite of three columns in the order given here. Each property also carries
    /// Key, and PrimaryKey fixes the column order EF Core uses.
    /// </summary>
    [Table("BEAS_MAINTENANCE_CALENDAR")]
    [PrimaryKey("MaintenanceNumber", "PlanId", "DocEntry")]
    [NoPermissionResource("Covered by 'resources'")]
    [Auditable("MaintenanceOrder", Category = "Service")]
    internal class MaintenanceOrderDB
    {
        [Key]
        [Column("MaintenanceNr")]
        public required int MaintenanceNumber { get; set; }

        [Key]
        [Column("PlanId")]
        [StringLength(20)]
        public required string PlanId { get; set; }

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

        /// <summary>
        /// MaintenanceNumber is both part of the key and the foreign key, so every row refers to
        /// one maintenance object number. The navigation stays null until EF Core loads it.
        /// </summary>
        [ForeignKey(nameof(MaintenanceNumber))]
        public virtual MaintenanceObjectDB? MaintenanceObject { get; set; }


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

    public class MaintenanceOrderDto
    {
        public required int MaintenanceNumber { get; set; }
        public required string PlanId { get; set; }
        public required int DocEntry { get; set; }

        public string? MaintenanceId { get; set; }

        /// <summary>
        /// Only Date goes through WallClockDateTimeConverter for JSON. The stamp fields below use
        /// the serializer's default DateTime handling.
        /// </summary>
        [JsonConverter(typeof(WallClockDateTimeConverter))]
        public DateTime? Date { get; set; }

        public string? Remarks { get; set; }
        public int? Status { get; set; }
        public int? WorkOrderId { get; set; }
        
        public string? BaseObjectType { get; set; }
        public string? BaseObjectId { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
