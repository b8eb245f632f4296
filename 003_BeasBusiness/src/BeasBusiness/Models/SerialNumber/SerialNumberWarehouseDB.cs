/*
 * Maps OSRQ rows to an EF Core entity keyed by AbsEntry alone, giving an item's SysNumber,
 * MdAbsEntry, warehouse code and a quantity with precision 19 and scale 6.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SerialNumber;

[Table("OSRQ")]
[PrimaryKey(nameof(AbsEntry), new string[]{})]
[NoPermissionResource("Covered by 'warehouses'")]
// Bestand einer Seriennummer je Lagerort
internal class SerialNumberWarehouseDB
{
	[Key]
	[Column("AbsEntry")]
	public int AbsEntry { get; set; }

	[Column("ItemCode")]
	[StringLength(50)]
	public string? ItemCode { get; set; }

	// SysNumber is a non-nullable int here, so a NULL in this column makes materialization throw,
	// while the OSRI entity reads its SysNumber as nullable.
	[Column("SysNumber")]
	public int SysNumber { get; set; }

	[Column("MdAbsEntry")]
	public int? MdAbsEntry { get; set; }

	[Column("WhsCode")]
	[StringLength(8)]
	public string? WhsCode { get; set; }

	[Column("Quantity")]
	[Precision(19, 6)]
	public decimal? Quantity { get; set; }


}
