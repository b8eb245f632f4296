/*
 * Maps OSRN rows to an EF Core entity keyed by AbsEntry that holds an item's serial identifiers,
 * several nullable dates (manufacture, expiry, receipt, guarantee start and end, creation), a
 * one-character status, notes and the U_beas_ver version. Unlike the other serial tables shown, it
 * is itself a permission resource: 'serial-numbers' in the Inventory category and Batches module,
 * without ReadOnly set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SerialNumber;

[Table("OSRN")]
[PrimaryKey(nameof(AbsEntry), new string[]{})]
[PermissionResource("serial-numbers", Category = "Inventory", Module = "Batches")]
internal class SerialNumberDB
{
	[Key]
	[Column("AbsEntry")]
	public int AbsEntry { get; set; }

	[Column("ItemCode")]
	public string? ItemCode { get; set; }

	[Column("SysNumber")]
	public int? SysNumber { get; set; }

	[Column("DistNumber")]
	public string? DistNumber { get; set; }

	[Column("MnfSerial")]
	public string? MnfSerial { get; set; }

	[Column("LotNumber")]
	public string? LotNumber { get; set; }

	[Column("Location")]
	public string? Location { get; set; }

	[Column("MnfDate")]
	public DateTime? MnfDate { get; set; }

	[Column("ExpDate")]
	public DateTime? ExpDate { get; set; }

	[Column("InDate")]
	public DateTime? InDate { get; set; }

	[Column("GrntStart")]
	public DateTime? GrntStart { get; set; }

	[Column("GrntExp")]
	public DateTime? GrntExp { get; set; }

	[Column("CreateDate")]
	public DateTime? CreateDate { get; set; }

	[Column("Status")]
	[StringLength(1)]
	public string? Status { get; set; }

	[Column("Notes")]
	public string? Notes { get; set; }

	[Column("U_beas_ver")]
	[StringLength(20)]
	public string? Version { get; set; }
}
