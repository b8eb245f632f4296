/*
 * Maps the ORPD return header and the RPD1 lines for Entity Framework reads. The header adds a
 * one-character CANCELED column. Lines are keyed by DocEntry then LineNum and hold a quantity and
 * three nullable U_beas_base columns. They also repeat the WoId, WoPosId, WoOperationId and
 * WoProduceQuantity columns found on purchase order lines.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseReturn
{
    [Table("ORPD")]
    [BeasBusiness.Models.Permission.PermissionResource("purchase-returns", Category = "Documents", Module = "Purchases", ReadOnly = true)]
    internal class PurchaseReturnDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Column("DocNum")]
        public int? DocNum { get; set; }

        [Column("CANCELED")]
        [StringLength(1)]
        public string? Canceled { get; set; }
    }

    [Table("RPD1")]
    [PrimaryKey(nameof(DocEntry), nameof(LineNum))]
    [BeasBusiness.Models.Permission.NoPermissionResource("Covered by 'purchase-returns'")]
    internal class PurchaseReturnLineDB
    {
        /// <summary>
        /// Column Order only orders columns for schema generation. The key order comes from the
        /// PrimaryKey attribute, which also lists DocEntry first.
        /// </summary>
        [Key]
        [Column("DocEntry", Order = 0)]
        public int DocEntry { get; set; }

        [Key]
        [Column("LineNum", Order = 1)]
        public int LineNum { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        [Column("Quantity")]
        [Precision(19, 6)]
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Each of the three base columns is nullable on its own, so readers must handle a line
        /// that has any subset of them set.
        /// </summary>
        [Column("U_beas_basetype")]
        [StringLength(20)]
        public string? BeasBaseType { get; set; }

        [Column("U_beas_basedocentry")]
        public int? BeasBaseDocEntry { get; set; }

        [Column("U_beas_baseline")]
        public int? BeasBaseLine { get; set; }

        [Column("U_belnrid")]
        public int? WoId { get; set; }

        [Column("U_belposid")]
        public int? WoPosId { get; set; }

        [Column("U_posid")]
        public int? WoOperationId { get; set; }

        [Column("U_beas_fpq")]
        [Precision(19, 6)]
        public decimal? WoProduceQuantity { get; set; }
    }
}
