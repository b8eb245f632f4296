/*
 * Maps one row of BEAS_APLATZ_STILLSTAND for Entity Framework Core as a numbered downtime entry
 * for a resource. Each row holds a date range, status, reason id and text, PersonnelId and
 * PersonnelEndId with their names, and an optional base document and line reference. It also holds
 * four free text fields and creation and change stamps. ResourceDowntimeDto carries the same
 * fields to callers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource.ResourceDowntime
{
    /// <summary>
    /// The key combines ResourceCode with InternalNumber, so InternalNumber only has to be unique
    /// within one resource. Two resources can each have an entry 1.
    /// </summary>
    [Table("BEAS_APLATZ_STILLSTAND")]
    [PrimaryKey(nameof(ResourceCode), nameof(InternalNumber))]
    [Auditable("ResourceDowntime", Category = "MasterData")]
    [NoPermissionResource("Covered by 'resources'")]
    internal class ResourceDowntimeDB
    {
        [Key]
        [Column("APLATZ_ID")]
        [StringLength(20)]
        public required string ResourceCode { get; set; }

        [Key]
        [Column("INTNR")]
        public required int InternalNumber { get; set; }

        [Column("RESOURCETYPE")]
        [StringLength(20)]
        public string? ResourceType { get; set; }

        [Column("DATUM_VON")]
        public DateTime? DateFrom { get; set; }

        [Column("DATUM_BIS")]
        public DateTime? DateTo { get; set; }

        [Column("statusId")]
        public int? StatusId { get; set; }

        [Column("GRUNDID")]
        [StringLength(20)]
        public string? ReasonId { get; set; }

        [Column("GRUNDINFO")]
        [StringLength(255)]
        public string? ReasonInfo { get; set; }

        /// <summary>
        /// The column is spelled DontStoppTimeCounter, unlike the property. LINQ queries use
        /// DontStopTimeCounter, while raw SQL must use the column name.
        /// </summary>
        [Column("DontStoppTimeCounter")]
        public int? DontStopTimeCounter { get; set; }

        [Column("PERS_ID")]
        [StringLength(20)]
        public string? PersonnelId { get; set; }

        /// <summary>
        /// PersonnelName and PersonnelEndName are separate 100-character columns beside the
        /// 20-character ids. Nothing in this class derives them from the ids.
        /// </summary>
        [Column("PERS_ID_Name")]
        [StringLength(100)]
        public string? PersonnelName { get; set; }

        [Column("PERS_ID_END")]
        [StringLength(20)]
        public string? PersonnelEndId { get; set; }

        [Column("PERS_ID_END_Name")]
        [StringLength(100)]
        public string? PersonnelEndName { get; set; }

        [Column("BaseType")]
        [StringLength(20)]
        public string? BaseType { get; set; }

        /// <summary>
        /// BaseType, BaseDocumentNumber, BaseLine and BaseLine2 are all nullable, so an entry need
        /// not point to any document.
        /// </summary>
        [Column("BaseDocNum")]
        public int? BaseDocumentNumber { get; set; }

        [Column("BaseLine")]
        public int? BaseLine { get; set; }

        [Column("BASELINE2")]
        public int? BaseLine2 { get; set; }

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
