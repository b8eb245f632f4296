/*
 * Maps the OPOR header and POR1 line tables for Entity Framework reads. Headers hold the document
 * number, the business partner code and name, two dates and two single-character status fields.
 * Lines are keyed by DocEntry plus LineNum and add quantities stored with 19 digits, 6 of them
 * decimals. They also carry nullable int links exposed as WoId, WoPosId and WoOperationId. Lines
 * and headers share DocEntry but declare no navigation property, so queries must join them
 * explicitly.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseOrder
{
    [Table("OPOR")]
    [PrimaryKey(nameof(DocEntry))]
    [BeasBusiness.Models.Permission.PermissionResource("purchase-orders", Category = "Documents", Module = "Purchases", ReadOnly = true)]
    internal class PurchaseOrderDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Column("DocNum")]
        public int DocNum { get; set; }

        [Column("CardCode")]
        [StringLength(15)]
        public string? CardCode { get; set; }

        [Column("CardName")]
        [StringLength(200)]
        public string? CardName { get; set; }

        [Column("DocDate")]
        public DateTime? DocDate { get; set; }

        [Column("DocDueDate")]
        public DateTime? DocDueDate { get; set; }

        [Column("DocStatus")]
        [StringLength(1)]
        public string? DocStatus { get; set; }

        [Column("CANCELED")]
        [StringLength(1)]
        public string? Canceled { get; set; }
    }

    /// <summary>
    /// Because the key is composite, LineNum alone does not identify a row; each value is unique
    /// only within its DocEntry.
    /// </summary>
    [Table("POR1")]
    [PrimaryKey(nameof(DocEntry), nameof(LineNum))]
    [BeasBusiness.Models.Permission.NoPermissionResource("Covered by 'purchase-orders'")]
    internal class PurchaseOrderLineDB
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

        [Column("ShipDate")]
        public DateTime? ShipDate { get; set; }

        [Column("LineStatus")]
        [StringLength(1)]
        public string? LineStatus { get; set; }

        /// <summary>
        /// Precision(19, 6) leaves 13 integer and 6 fractional digits, so a value such as
        /// 1234567890123.123456 fits.
        /// </summary>
        [Column("Quantity")]
        [Precision(19, 6)]
        public decimal? Quantity { get; set; }

        [Column("OpenQty")]
        [Precision(19, 6)]
        public decimal? OpenQuantity { get; set; }

        [Column("OpenInvQty")]
        [Precision(19, 6)]
        public decimal? OpenInvoicedQuantity { get; set; }

        /// <summary>
        /// These use the same column names as the invoice and return line entities, so rows of all
        /// three can be matched on WoId, WoPosId and WoOperationId.
        /// </summary>
        [Column("U_belnrid")]
        public int? WoId { get; set; }

        [Column("U_belposid")]
        public int? WoPosId { get; set; }

        [Column("U_posid")]
        public int? WoOperationId { get; set; }

        [Column("U_beas_fpq")]
        [Precision(19, 6)]
        public decimal? WoProduceQuantity { get; set; }

        [Column("U_anz_pack")]
        [Precision(19, 6)]
        public decimal? UnitsPerQuantity { get; set; }
    }

}
