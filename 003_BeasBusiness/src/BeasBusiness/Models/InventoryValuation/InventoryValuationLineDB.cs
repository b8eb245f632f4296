using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.InventoryValuation
{
    /// <summary>
    /// One SAP transaction-journal line (OIVL).
    ///
    /// OIVL is the complete inventory ledger — one line per unit/batch posting, covering
    /// every warehouse, bin managed or not. The two bin tables only cover warehouses
    /// with bin management switched on, so on a plant whose materials are not bin
    /// managed OBBQ and OBTQ are empty while OIVL still holds the full history. That
    /// makes it the right source to rebuild both bin tables from.
    ///
    /// Write-once in SAP: never updated, never deleted. A storno is a new line with
    /// InQty/OutQty swapped.
    ///
    /// The local simulation mirrors this table exactly — same columns, same names — so
    /// a query validated here is the query you run against SAP, with only the schema
    /// qualifier changing.
    /// </summary>
    [Table("OIVL")]
    [PrimaryKey(nameof(TransSeq))]
    [NotAuditable("SAP journal — read-only.")]
    [NoPermissionResource("Read-only lookup behind the BEAS bin booking; carries no data of its own")]
    internal class InventoryValuationLineDB
    {
        /// <summary>Transaction sequence number — SAP's primary key (OIVL.TransSeq).</summary>
        [Key]
        [Column("TransSeq")]
        public int TransSeq { get; set; }

        /// <summary>
        /// Identifies the kind of posting that produced this line; kept nullable because the
        /// mirrored column allows null.
        /// </summary>
        [Column("TransType")]
        public int? TransType { get; set; }

        [Column("CreatedBy")]
        public int? CreatedBy { get; set; }

        [Column("DocLineNum")]
        public int? DocLineNum { get; set; }

        /// <summary>
        /// Warehouse code of the posting, limited to 8 characters to match the mirrored column.
        /// </summary>
        [Column("LocCode")]
        [StringLength(8)]
        public string LocCode { get; set; } = null!;

        /// <summary>
        /// Item code, limited to 50 characters to match the mirrored column; rebuilding bin stock
        /// groups lines by this and LocCode.
        /// </summary>
        [Column("ItemCode")]
        [StringLength(50)]
        public string ItemCode { get; set; } = null!;

        /// <summary>Quantity arriving.</summary>
        [Column("InQty")]
        [Precision(19, 6)]
        public decimal? InQty { get; set; }

        /// <summary>Quantity leaving.</summary>
        [Column("OutQty")]
        [Precision(19, 6)]
        public decimal? OutQty { get; set; }
    }
}
