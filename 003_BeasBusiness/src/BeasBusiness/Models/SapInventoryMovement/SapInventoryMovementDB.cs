/*
 * Reads movement rows through a keyless EF Core entity, so the rows are query-only: EF Core
 * neither tracks them nor writes them back through SaveChanges. Each row gives a document
 * reference and line, the business partner, the item, incoming and outgoing quantities, prices
 * with their currencies, a project code, the warehouse, the TransNum and TransType numbers and the
 * creating user fields.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SapInventoryMovement;

/// <summary>
/// Inventory-side projection of the <c>B1_OinmWithBinTransfer</c> view.
///
/// Covered by the 'inventory-movements' permission resource.
/// </summary>
[Table("B1_OinmWithBinTransfer")]
[Keyless]
[NoPermissionResource("Covered by 'inventory-movements'")]
internal class SapInventoryMovementDB
{
	[Column("BASE_REF")]
	public string? BaseRef { get; set; }

	/// <summary>
	/// DocLineNum, TransNum and TransType are non-nullable ints, so a NULL in these view columns
	/// makes materialization throw instead of reading as zero.
	/// </summary>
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
	/// Quantities and prices are nullable decimals, so callers must handle null before doing
	/// arithmetic with them.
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

	[Column("TransNum")]
	public int TransNum { get; set; }

	[Column("TransType")]
	public int TransType { get; set; }

	[Column("CreatedBy")]
	public int? CreatedBy { get; set; }

	[Column("UserSign")]
	public int? UserSign { get; set; }
}
