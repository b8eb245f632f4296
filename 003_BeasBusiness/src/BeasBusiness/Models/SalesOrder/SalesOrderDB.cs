/*
 * Maps ORDR rows to an internal EF Core entity keyed by DocEntry, with header fields for customer,
 * dates, status, references and comments, plus the U_beas_ columns for personnel, station and
 * version. The class is marked as the 'sales-orders' permission resource in the Sales module, with
 * ReadOnly set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SalesOrder;

[Table("ORDR")]
[PrimaryKey(nameof(DocEntry))]
[PermissionResource("sales-orders", Category = "Documents", Module = "Sales", ReadOnly = true)]
internal class SalesOrderDB
{
	[Key]
	[Column("DocEntry")]
	public int DocEntry { get; set; }

	/// <summary>
	/// DocNum is a separate number from the DocEntry key; only DocEntry identifies the row to EF
	/// Core.
	/// </summary>
	[Column("DocNum")]
	public int DocNum { get; set; }

	/// <summary>
	/// The required modifier makes every object initializer set CardCode, and StringLength(15)
	/// limits it to 15 characters.
	/// </summary>
	[Column("CardCode")]
	[StringLength(15)]
	required public string CardCode { get; set; }

	[Column("CardName")]
	[StringLength(100)]
	public string? CardName { get; set; }

	[Column("DocDate")]
	public DateTime? DocDate { get; set; }

	[Column("DocDueDate")]
	public DateTime? DocDueDate { get; set; }

	[Column("DocStatus")]
	[StringLength(1)]
	public string? DocStatus { get; set; }

	[Column("Confirmed")]
	[StringLength(1)]
	public string? Confirmed { get; set; }

	[Column("CreateDate")]
	public DateTime? CreateDate { get; set; }

	[Column("ObjType")]
	[StringLength(20)]
	public string? ObjType { get; set; }

	[Column("NumAtCard")]
	[StringLength(100)]
	public string? NumAtCard { get; set; }

	[Column("Ref2")]
	[StringLength(11)]
	public string? Reference2 { get; set; }

	[Column("Comments")]
	[StringLength(254)]
	public string? Comments { get; set; }

	[Column("U_beas_pers_id")]
	[StringLength(20)]
	public string? PersonnelId { get; set; }

	[Column("U_beas_station")]
	[StringLength(40)]
	public string? Station { get; set; }

	[Column("U_beas_version")]
	[StringLength(20)]
	public string? BeasVersion { get; set; }
}
