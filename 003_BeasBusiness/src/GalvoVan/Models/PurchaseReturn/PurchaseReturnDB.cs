using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.PurchaseReturn
{
    /// <summary>
    /// Database entity for the SAP purchase return header (<c>ORPD</c>), read for the
    /// purchasing documents chain: a return can carry <c>RPD1.BaseEntry</c> back to the
    /// delivery note it returns.
    /// </summary>
    [Table("ORPD")]
    [PermissionResource("purchase-returns", Category = "Documents", Module = "Purchases",
        ReadOnly = true)]
    internal class PurchaseReturnDB
    {
        /// <summary>Object key (<c>DocEntry</c>).</summary>
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        /// <summary>Visible document number (<c>DocNum</c>).</summary>
        [Column("DocNum")]
        public int? DocNum { get; set; }

        /// <summary>Business partner code (<c>CardCode</c>).</summary>
        [Column("CardCode")]
        [StringLength(15)]
        public string? CardCode { get; set; }

        /// <summary>Business partner name (<c>CardName</c>).</summary>
        [Column("CardName")]
        [StringLength(200)]
        public string? CardName { get; set; }

        /// <summary>Posting date (<c>DocDate</c>).</summary>
        [Column("DocDate")]
        public DateTime? DocDate { get; set; }

        /// <summary>
        /// Cancellation flag (<c>CANCELED</c>): 'Y' cancelled, 'C' cancellation document,
        /// 'N' regular.
        /// </summary>
        [Column("CANCELED")]
        [StringLength(1)]
        public string? Canceled { get; set; }

        /// <summary>Reference number (<c>Ref2</c>), 11 characters.</summary>
        [Column("Ref2")]
        [StringLength(11)]
        public string? Reference2 { get; set; }

        /// <summary>Remarks (<c>Comments</c>).</summary>
        [Column("Comments")]
        [StringLength(254)]
        public string? Comments { get; set; }

        /// <summary>Employee key (<c>U_beas_pers_id</c>).</summary>
        [Column("U_beas_pers_id")]
        [StringLength(20)]
        public string? PersonnelId { get; set; }

        /// <summary>Station key (<c>U_beas_station</c>).</summary>
        [Column("U_beas_station")]
        [StringLength(40)]
        public string? Station { get; set; }

        /// <summary>BEAS version (<c>U_beas_version</c>).</summary>
        [Column("U_beas_version")]
        [StringLength(20)]
        public string? BeasVersion { get; set; }
    }
}
