/*
 * Maps PQT1 quotation lines, keyed on DocEntry and LineNum, with much of the same data as
 * PurchaseOrderLineDB. That includes quantities, price, warehouse, project, version, dimensions,
 * the U_beas base request pair and the U_belnrid and U_belposid work order link.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseQuotation;

[NoPermissionResource("Covered by the quotation header")]
[Table("PQT1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class PurchaseQuotationLineDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Key]
  [Column("LineNum")]
  public int LineNum { get; set; }

  [StringLength(50)]
  [Column("ItemCode")]
  public string? ItemCode { get; set; }

  [StringLength(1)]
  [Column("LineStatus")]
  public string? LineStatus { get; set; }

  [Precision(19, 6)]
  [Column("Quantity")]
  public decimal? Quantity { get; set; }

  [Precision(19, 6)]
  [Column("OpenQty")]
  public decimal? OpenQuantity { get; set; }

  [Precision(19, 6)]
  [Column("NumPerMsr")]
  public decimal? NumPerMsr { get; set; }

  /// <summary>
  /// RequiredDate maps PQTReqDate, whose column name differs from the ShipDate column on order
  /// lines.
  /// </summary>
  [Column("PQTReqDate")]
  public DateTime? RequiredDate { get; set; }

  /// <summary>
  /// BaseRequestEntry and BaseRequestType use the same columns and lengths as on the order and
  /// draft lines, so one request entry can be matched across all three.
  /// </summary>
  [Column("U_beas_basedocentry")]
  public int? BaseRequestEntry { get; set; }

  [StringLength(2)]
  [Column("U_beas_basetype")]
  public string? BaseRequestType { get; set; }

  [Precision(19, 6)]
  [Column("Price")]
  public decimal? Price { get; set; }

  [StringLength(3)]
  [Column("Currency")]
  public string? Currency { get; set; }

  [StringLength(8)]
  [Column("WhsCode")]
  public string? WarehouseCode { get; set; }

  [StringLength(20)]
  [Column("Project")]
  public string? Project { get; set; }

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

  /// <summary>
  /// Only WoId and WoPosId are mapped here; unlike order and invoice lines, there is no U_posid
  /// operation column.
  /// </summary>
  [Column("U_belnrid")]
  public int? WoId { get; set; }

  [Column("U_belposid")]
  public int? WoPosId { get; set; }
}
