/*
 * Maps goods issue headers from the OIGE table, one row per document keyed by DocEntry, with the
 * U_beas_ columns for personnel, station and version. Its permission resource is marked read-only.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.GoodsIssue
{
    // SAP Business One standard table OIGE: goods issue header (all issues, regardless of source)
    [Table("OIGE")]
    [Permission.PermissionResource("goods-issues", Category = "Documents", Module = "Logistics", ReadOnly = true)]
    internal class GoodsIssueDB
    {
        /// <summary>
        /// Only DocEntry carries [Key], so it alone identifies a header, and DocNum is a separate
        /// nullable column.
        /// </summary>
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Column("DocNum")]
        public int? DocNum { get; set; }

        [Column("DocDate")]
        public DateTime? DocDate { get; set; }

        [Column("Ref2")]
        [StringLength(11)]
        public string? Reference2 { get; set; }

        [Column("Comments")]
        [StringLength(254)]
        public string? Comments { get; set; }

        [Column("U_beas_pers_id")]
        [StringLength(20)]
        public string? PersonnelId { get; set; }

        [Column("U_beas_station")]
        [StringLength(40)]
        public string? Station { get; set; }

        [Column("U_beas_version")]
        [StringLength(20)]
        public string? BeasVersion { get; set; }
    }
}
