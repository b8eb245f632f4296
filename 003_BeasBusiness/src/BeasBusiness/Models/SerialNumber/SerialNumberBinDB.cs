/*
 * Maps OSBQ rows to an EF Core entity keyed by AbsEntry, linking an item to SnBMDAbs and BinAbs
 * numbers, a warehouse code and an on-hand quantity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SerialNumber;

[Table("OSBQ")]
[PrimaryKey(nameof(AbsEntry), new string[]{})]
[NoPermissionResource("Covered by 'warehouses'")]
// Lagerort-Quantität pro Seriennummer
internal class SerialNumberBinDB
{
	[Key]
	[Column("AbsEntry")]
	public int AbsEntry { get; set; }

	[Column("ItemCode")]
	[StringLength(50)]
	public string? ItemCode { get; set; }

	[Column("SnBMDAbs")]
	public int SnBMDAbs { get; set; }

	[Column("BinAbs")]
	public int BinAbs { get; set; }

	[Column("WhsCode")]
	[StringLength(8)]
	public string? WhsCode { get; set; }

	// Precision(19, 6) gives EF Core the decimal column's precision and scale.
	[Column("OnHandQty")]
	[Precision(19, 6)]
	public decimal? OnHandQty { get; set; }


}
