/*
 * Reads OSRI through a keyless EF Core entity, so its rows are query-only and untracked. Each row
 * pairs an item and warehouse code with the nullable serial fields IntrSerial, SysSerial and
 * SysNumber and a numeric Status, and 'warehouses' is named as its cover.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SerialNumber;

[Table("OSRI")]
[Keyless]
[NoPermissionResource("Covered by 'warehouses'")]
internal class SerialInWarehouseDB
{
	[Column("ItemCode")]
	[StringLength(50)]
	public string? ItemCode { get; set; }

	[Column("WhsCode")]
	[StringLength(8)]
	public string? WhsCode { get; set; }

	[Column("IntrSerial")]
	[StringLength(40)]
	public string? IntrSerial { get; set; }

	[Column("SysSerial")]
	public int? SysSerial { get; set; }

	[Column("SysNumber")]
	public int? SysNumber { get; set; }

	[Column("Status")]
	public int? Status { get; set; }
}
