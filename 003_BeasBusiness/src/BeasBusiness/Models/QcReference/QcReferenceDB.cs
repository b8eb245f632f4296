/*
 * Maps the BEAS_QSVERWEIS table to an EF Core entity keyed by the integer NR column. Each row ties
 * an item code, type, inspection plan, card code and warehouse together, with optional date and
 * quantity ranges and a version. The class attributes exclude it from auditing and give it no
 * permission resource of its own. Every column except the key is nullable, so any of these fields
 * may be absent.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcReference
{
    [Table("BEAS_QSVERWEIS")]
    [NotAuditable("Read-only QC reference lookup; rows are maintained by the desktop client and only surfaced in read views (QC Batches to be Verified, QC inspection plan cross-reference)")]
    [NoPermissionResource("Covered by 'qc-batches-to-verify' and 'qc-inspection-plans'")]
    internal class QcReferenceDB
    {
        [Key]
        [Column("NR")]
        public int Number { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        [Column("TYP")]
        [StringLength(1)]
        public string? Type { get; set; }

        [Column("QSAUFTRAG")]
        [StringLength(50)]
        public string? InspectionPlanId { get; set; }

        [Column("CardCode")]
        [StringLength(20)]
        public string? CardCode { get; set; }

        [Column("WhsCode")]
        [StringLength(20)]
        public string? WhsCode { get; set; }

        [Column("DATE_FROM")]
        public DateTime? DateFrom { get; set; }

        [Column("DATE_TO")]
        public DateTime? DateTo { get; set; }

        /// <summary>
        /// Precision(19, 6) allows 13 digits before the decimal point and 6 after, for example
        /// 1234567890123.123456.
        /// </summary>
        [Column("QUANTITY_FROM")]
        [Precision(19, 6)]
        public decimal? QuantityFrom { get; set; }

        [Column("QUANTITY_TO")]
        [Precision(19, 6)]
        public decimal? QuantityTo { get; set; }

        [Column("Version")]
        [StringLength(20)]
        public string? Version { get; set; }
    }
}
