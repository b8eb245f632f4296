/*
 * Maps goods issue lines from the IGE1 table, each keyed by its DocEntry together with LineNum,
 * where DocEntry matches the key of the OIGE header in GoodsIssueDB. Besides item, quantity, price
 * and warehouse, the U_ columns record a base document reference and the work order, position and
 * operation ids of the line.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.GoodsIssue
{
    // SAP Business One standard table IGE1: goods issue line detail
    [Table("IGE1")]
    [PrimaryKey("DocEntry", "LineNum")]
    [Permission.NoPermissionResource("Covered by 'goods-issues'")]
    internal class GoodsIssueLineDB
    {
        /// <summary>
        /// The class-level PrimaryKey fixes the key order as DocEntry then LineNum, and the Column
        /// Order values repeat that order.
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
        /// The table spells this column Dscription, and only the property name differs.
        /// </summary>
        [Column("Dscription")]
        [StringLength(200)]
        public string? Description { get; set; }

        /// <summary>
        /// Precision(19, 6) keeps six decimal places for the quantity and for the price columns
        /// below.
        /// </summary>
        [Column("Quantity")]
        [Precision(19, 6)]
        public decimal? Quantity { get; set; }

        [Column("StockPrice")]
        [Precision(19, 6)]
        public decimal? StockPrice { get; set; }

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

        [Column("U_beas_ver")]
        [StringLength(50)]
        public string? Version { get; set; }

        [Column("Price")]
        [Precision(19, 6)]
        public decimal? Price { get; set; }

        [Column("Rate")]
        [Precision(19, 6)]
        public decimal? Rate { get; set; }

        [Column("NumPerMsr")]
        [Precision(19, 6)]
        public decimal? NumPerMsr { get; set; }

        [Column("WhsCode")]
        [StringLength(8)]
        public string? WhsCode { get; set; }

        [Column("DocDate")]
        public DateTime? DocDate { get; set; }
    }
}
