/*
 * Maps stock transfer lines of the WTR1 table, identified by document entry and line number. Each
 * line carries item, quantity, source and target warehouse columns, and user-defined columns
 * linking it to a base document, a work order position and operation, and a version string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.StockTransfer
{
    [NoPermissionResource("Covered by 'stock-transfers'")]
    [Table("WTR1")]
    [PrimaryKey(nameof(DocEntry), nameof(LineNum))]
    internal class StockTransferLineDB
    {
        /// <summary>
        /// Column Order 0 and 1 match the PrimaryKey attribute, giving the key order DocEntry then
        /// LineNum.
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

        /// <summary>
        /// Quantity allows 13 integer digits and 6 decimal places.
        /// </summary>
        [Column("Quantity")]
        [Precision(19, 6)]
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Both warehouse codes are limited to 8 characters.
        /// </summary>
        [Column("FromWhsCod")]
        [StringLength(8)]
        public string? FromWarehouseCode { get; set; }

        [Column("WhsCode")]
        [StringLength(8)]
        public string? WarehouseCode { get; set; }

        /// <summary>
        /// The three U_beas_base* columns are independent nullable values, and nothing here
        /// requires them to be set together.
        /// </summary>
        [Column("U_beas_basetype")]
        [StringLength(20)]
        public string? BeasBaseType { get; set; }

        [Column("U_beas_basedocentry")]
        public int? BeasBaseDocEntry { get; set; }

        [Column("U_beas_baseline")]
        public int? BeasBaseLine { get; set; }

        /// <summary>
        /// The three work-order ids use property names that differ from their U_ column names, so
        /// raw queries must use the column names.
        /// </summary>
        [Column("U_belnrid")]
        public int? WoId { get; set; }

        [Column("U_belposid")]
        public int? WoPosId { get; set; }

        [Column("U_posid")]
        public int? WoOperationId { get; set; }

        /// <summary>
        /// The version is a free string of up to 50 characters.
        /// </summary>
        [Column("U_beas_ver")]
        [StringLength(50)]
        public string? Version { get; set; }
    }
}
