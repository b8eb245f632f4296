/*
 * Maps rows of the PDN1 line table to an EF Core entity keyed by DocEntry and LineNum through the
 * PrimaryKey attribute alone; no property carries [Key]. There is no navigation to
 * GoodsReceiptPODB, so a line is joined to its header by matching DocEntry. Quantities and totals
 * use decimal(19, 6). Base-document links come in two forms: the integer
 * BaseType/BaseEntry/BaseLine and the BeasBase columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.GoodsReceiptPO;

// Goods receipt PO line (PDN1).
[Table("PDN1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
// Access is governed by the header's ACL resource, never by this row.
[NoPermissionResource("Covered by 'goods-receipt-pos'")]
internal class GoodsReceiptPOLineDB
{
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("LineNum")]
    public int LineNum { get; set; }

    /// <summary>
    /// VisOrder is a non-nullable column separate from LineNum, and nothing here ties the two
    /// together, so display order can differ from key order.
    /// </summary>
    [Column("VisOrder")]
    public int VisOrder { get; set; }

    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("InvQty")]
    [Precision(19, 6)]
    public decimal? InventoryQuantity { get; set; }

    [Column("LineStatus")]
    [StringLength(1)]
    public string? LineStatus { get; set; }

    /// <summary>
    /// ERP base-document link as integers, separate from the string-typed Beas base fields.
    /// </summary>
    [Column("BaseType")]
    public int? BaseType { get; set; }

    [Column("BaseEntry")]
    public int? BaseEntry { get; set; }

    [Column("BaseLine")]
    public int? BaseLine { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("OpenCreQty")]
    [Precision(19, 6)]
    public decimal? OpenCreditQuantity { get; set; }

    [Column("LineTotal")]
    [Precision(19, 6)]
    public decimal? LineTotal { get; set; }

    /// <summary>
    /// WoId, WoPosId and WoOperationId map the same three columns as in IGN1, so both line types
    /// can be matched on these values.
    /// </summary>
    [Column("U_belnrid")]
    public int? WoId { get; set; }

    [Column("U_belposid")]
    public int? WoPosId { get; set; }

    [Column("U_posid")]
    public int? WoOperationId { get; set; }

    [Column("U_beas_basetype")]
    [StringLength(20)]
    public string? BeasBaseType { get; set; }

    [Column("U_beas_basedocentry")]
    public int? BeasBaseDocEntry { get; set; }

    [Column("U_beas_ver")]
    [StringLength(50)]
    public string? Version { get; set; }

    [Column("U_beas_fpq")]
    [Precision(19, 6)]
    public decimal? WoProduceQuantity { get; set; }
}
