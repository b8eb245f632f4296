/*
 * Maps POR1 order lines under a composite key of DocEntry and LineNum, with no permission resource
 * of its own because purchase-orders covers it. Besides item, quantity, price, warehouse and
 * dimension data, it carries the work order columns U_belnrid, U_belposid and U_posid. It also
 * carries the U_beas_basedocentry and U_beas_basetype pair that the draft and quotation line types
 * map too.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseOrder;

[NoPermissionResource("Covered by 'purchase-orders'")]
[Table("POR1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class PurchaseOrderLineDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Key]
  [Column("LineNum")]
  public int LineNum { get; set; }

  /// <summary>
  /// VisOrder and LineNum are separate columns, and only LineNum is part of the key.
  /// </summary>
  [Column("VisOrder")]
  public int VisOrder { get; set; }

  [StringLength(50)]
  [Column("ItemCode")]
  public string? ItemCode { get; set; }

  [StringLength(200)]
  [Column("Dscription")]
  public string? ItemDescription { get; set; }

  [StringLength(1)]
  [Column("DropShip")]
  public string? DropShip { get; set; }

  [StringLength(50)]
  [Column("U_beas_znr")]
  public string? DrawingNumber { get; set; }

  [Column("ShipDate")]
  public DateTime? ShipDate { get; set; }

  [StringLength(1)]
  [Column("LineStatus")]
  public string? LineStatus { get; set; }

  [Precision(19, 6)]
  [Column("Quantity")]
  public decimal? Quantity { get; set; }

  /// <summary>
  /// OpenQuantity, OpenInvoicedQuantity and OpenCreditQuantity are separate columns with the same
  /// Precision(19, 6), so each open amount has to be read from its own field.
  /// </summary>
  [Precision(19, 6)]
  [Column("OpenQty")]
  public decimal? OpenQuantity { get; set; }

  [StringLength(8)]
  [Column("WhsCode")]
  public string? WarehouseCode { get; set; }

  [Precision(19, 6)]
  [Column("OpenInvQty")]
  public decimal? OpenInvoicedQuantity { get; set; }

  [Column("U_belnrid")]
  public int? WoId { get; set; }

  [Column("U_belposid")]
  public int? WoPosId { get; set; }

  [Column("U_posid")]
  public int? WoOperationId { get; set; }

  [Precision(19, 6)]
  [Column("U_beas_fpq")]
  public decimal? WoProduceQuantity { get; set; }

  /// <summary>
  /// UnitsPerQuantity maps U_anz_pack, while NumPerMsr further down keeps its column name; both are
  /// nullable decimals.
  /// </summary>
  [Precision(19, 6)]
  [Column("U_anz_pack")]
  public decimal? UnitsPerQuantity { get; set; }

  [Precision(19, 6)]
  [Column("OpenCreQty")]
  public decimal? OpenCreditQuantity { get; set; }

  [Precision(19, 6)]
  [Column("LineTotal")]
  public decimal? LineTotal { get; set; }

  [StringLength(100)]
  [Column("FreeTxt")]
  public string? FreeText { get; set; }

  [Precision(19, 6)]
  [Column("Price")]
  public decimal? Price { get; set; }

  [StringLength(3)]
  [Column("Currency")]
  public string? Currency { get; set; }

  [Precision(19, 6)]
  [Column("NumPerMsr")]
  public decimal? NumPerMsr { get; set; }

  [StringLength(20)]
  [Column("Project")]
  public string? Project { get; set; }

  /// <summary>
  /// Version allows 20 characters here but 50 on PurchaseInvoiceLineDB for the same U_beas_ver
  /// column name, so a value copied from an invoice line can exceed this limit.
  /// </summary>
  [StringLength(20)]
  [Column("U_beas_ver")]
  public string? Version { get; set; }

  [Precision(19, 6)]
  [Column("Length1")]
  public decimal? Length { get; set; }

  [Precision(19, 6)]
  [Column("Width1")]
  public decimal? Width { get; set; }

  [Precision(19, 6)]
  [Column("Height1")]
  public decimal? Height { get; set; }

  [StringLength(100)]
  [Column("unitMsr")]
  public string? UnitMeasure { get; set; }

  [Column("U_beas_basedocentry")]
  public int? BaseRequestEntry { get; set; }

  [StringLength(2)]
  [Column("U_beas_basetype")]
  public string? BaseRequestType { get; set; }

  /// <summary>
  /// UBeasRequestDel and UBeasDelConfirm keep their U_beas column names almost unchanged, and the
  /// confirmation is a one-character string.
  /// </summary>
  [Column("U_beas_requestdel")]
  public DateTime? UBeasRequestDel { get; set; }

  [StringLength(1)]
  [Column("U_beas_delconfirm")]
  public string? UBeasDelConfirm { get; set; }
}
