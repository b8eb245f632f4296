/*
 * Maps the source B1_OinmWithBinTransfer, a set of inventory movement lines, to a keyless internal
 * entity. Each row carries a document reference, business partner, item, in and out quantities,
 * prices with currencies, warehouse and transaction numbers. Its permission coverage is tied to
 * 'inventory-movements' through the NoPermissionResource text.
 */
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Permission;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SapInventoryMovement;

/// <summary>
/// Keyless entities are never change-tracked by Entity Framework Core, so these rows can be queried
/// but not inserted or updated through SaveChanges.
/// </summary>
[Keyless]
[Table("B1_OinmWithBinTransfer")]
[NoPermissionResource("Covered by 'inventory-movements'")]
internal class SapInventoryMovementDB
{
    [Column("BASE_REF")]
    public string? BaseRef { get; set; }
    [Column("DocLineNum")]
    public int DocLineNum { get; set; }
    [Column("DocDate")]
    public DateTime? DocDate { get; set; }
    [Column("CardName")]
    public string? CardName { get; set; }
    [Column("CardCode")]
    public string? CardCode { get; set; }
    [Column("Ref1")]
    public string? Ref1 { get; set; }
    [Column("Ref2")]
    public string? Ref2 { get; set; }
    [Column("Comments")]
    public string? Comments { get; set; }
    [Column("JrnlMemo")]
    public string? JrnlMemo { get; set; }
    [Column("ItemCode")]
    public string? ItemCode { get; set; }
    [Column("Dscription")]
    public string? Description { get; set; }
    /// <summary>
    /// InQty and OutQty are separate nullable columns rather than one signed quantity.
    /// </summary>
    [Column("InQty")]
    public decimal? InQty { get; set; }
    [Column("OutQty")]
    public decimal? OutQty { get; set; }
    [Column("Price")]
    public decimal? Price { get; set; }
    [Column("Currency")]
    public string? Currency { get; set; }
    [Column("PrjCode")]
    public string? ProjectCode { get; set; }
    [Column("InvPLPrice")]
    public decimal? InvPLPrice { get; set; }
    [Column("InvPLCurrency")]
    public string? InvPLCurrency { get; set; }
    [Column("CalcPrice")]
    public decimal? CalcPrice { get; set; }
    [Column("Warehouse")]
    public string? Warehouse { get; set; }
    /// <summary>
    /// DocLineNum, TransNum and TransType are non-nullable ints, so a NULL in any of them makes
    /// loading that row fail.
    /// </summary>
    [Column("TransNum")]
    public int TransNum { get; set; }
    [Column("TransType")]
    public int TransType { get; set; }
    [Column("CreatedBy")]
    public int? CreatedBy { get; set; }
    [Column("UserSign")]
    public int? UserSign { get; set; }
}
