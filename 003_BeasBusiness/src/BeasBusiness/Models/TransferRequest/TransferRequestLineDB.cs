/*
 * Maps one line of the WTQ1 transfer-request table to Entity Framework Core, keyed by document
 * entry plus line number. Beside item, warehouses, quantities and prices it carries U_-prefixed
 * columns that tie the line to a base document line and to order, position and operation ids.
 * Access is governed by the 'transfer-requests' permission resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.TransferRequest;

[NoPermissionResource("Covered by 'transfer-requests'")]
[Table("WTQ1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class TransferRequestLineDB
{
  /// <summary>
  /// DocEntry and LineNum together form the key; neither alone identifies a line.
  /// </summary>
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Key]
  [Column("LineNum")]
  public int LineNum { get; set; }

  [Column("ItemCode")]
  [StringLength(50)]
  public string? ItemCode { get; set; }

  /// <summary>
  /// Destination warehouse; FromWarehouseCode holds the source.
  /// </summary>
  [Column("WhsCode")]
  [StringLength(8)]
  public string? WarehouseCode { get; set; }

  [Column("FromWhsCod")]
  [StringLength(8)]
  public string? FromWarehouseCode { get; set; }

  /// <summary>
  /// decimal(19,6) allows up to 13 integer digits and 6 decimals, for example 1234567890123.123456.
  /// </summary>
  [Column("Quantity")][Precision(19, 6)] public decimal? Quantity { get; set; }

  [Column("OpenQty")][Precision(19, 6)] public decimal? OpenQuantity { get; set; }

  [Column("LineStatus")]
  [StringLength(1)]
  public string? LineStatus { get; set; }

  [Column("ShipDate")]
  public DateTime? ShipDate { get; set; }

  [Column("U_beas_requestdel")]
  public DateTime? UBeasRequestDel { get; set; }

  [Column("NumPerMsr")][Precision(19, 6)] public decimal? NumPerMsr { get; set; }

  [Column("Price")][Precision(19, 6)] public decimal? Price { get; set; }

  [Column("Currency")]
  [StringLength(3)]
  public string? Currency { get; set; }

  [Column("Project")]
  [StringLength(20)]
  public string? Project { get; set; }

  [Column("U_beas_ver")]
  [StringLength(20)]
  public string? Version { get; set; }

  [Column("Length1")][Precision(19, 6)] public decimal? Length { get; set; }

  [Column("Width1")][Precision(19, 6)] public decimal? Width { get; set; }

  [Column("Height1")][Precision(19, 6)] public decimal? Height { get; set; }

  /// <summary>
  /// BeasBaseType, BeasBaseDocEntry and BeasBaseLine together point at a base document line.
  /// </summary>
  [Column("U_beas_basetype")]
  [StringLength(20)]
  public string? BeasBaseType { get; set; }

  [Column("U_beas_basedocentry")] public int? BeasBaseDocEntry { get; set; }

  [Column("U_beas_baseline")] public int? BeasBaseLine { get; set; }

  /// <summary>
  /// WoId, WoPosId and WoOperationId are nullable, so a line need not carry them.
  /// </summary>
  [Column("U_belnrid")] public int? WoId { get; set; }

  [Column("U_belposid")] public int? WoPosId { get; set; }

  [Column("U_posid")] public int? WoOperationId { get; set; }
}
