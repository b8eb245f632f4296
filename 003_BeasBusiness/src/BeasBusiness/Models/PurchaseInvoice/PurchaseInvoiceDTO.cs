/*
 * Maps two tables for Entity Framework: OPCH as a header keyed by DocEntry with a nullable DocNum,
 * and PCH1 as lines keyed by DocEntry plus LineNum. Lines carry an item code and three nullable
 * int columns exposed as WoId, WoPosId and WoOperationId. No navigation property links lines to
 * headers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseInvoice
{
    [Table("OPCH")]
    [BeasBusiness.Models.Permission.PermissionResource("purchase-invoices", Category = "Documents", Module = "Purchases", ReadOnly = true)]
    internal class PurchaseInvoiceDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Column("DocNum")]
        public int? DocNum { get; set; }
    }

    /// <summary>
    /// LineNum repeats across documents, so a line is found only by the pair, e.g. (DocEntry 10,
    /// LineNum 0).
    /// </summary>
    [Table("PCH1")]
    [PrimaryKey(nameof(DocEntry), nameof(LineNum))]
    [BeasBusiness.Models.Permission.NoPermissionResource("Read-only work order linkage lookup")]
    internal class PurchaseInvoiceLineDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Key]
        [Column("LineNum")]
        public int LineNum { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        [Column("U_belnrid")]
        public int? WoId { get; set; }

        [Column("U_belposid")]
        public int? WoPosId { get; set; }

        [Column("U_posid")]
        public int? WoOperationId { get; set; }
    }
}
