/*
 * Maps RDN1 rows to an EF Core entity with the composite key DocEntry plus LineNum, so several
 * lines share one DocEntry and are told apart by LineNum. Besides the item code, each line carries
 * nullable U_ fields: a base type and base DocEntry, the WoId, WoPosId and WoOperationId ids, and
 * a version string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SalesReturn;

[Table("RDN1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
[NoPermissionResource("Covered by 'sales-returns'")]
internal class SalesReturnLineDB
{
	[Column("DocEntry")]
	public int DocEntry { get; set; }

	[Column("LineNum")]
	public int LineNum { get; set; }

	[Column("ItemCode")]
	[StringLength(50)]
	public string? ItemCode { get; set; }

	[Column("U_beas_basetype")]
	[StringLength(20)]
	public string? BeasBaseType { get; set; }

	[Column("U_beas_basedocentry")]
	public int? BeasBaseDocEntry { get; set; }

	[Column("U_belnrid")]
	public int? WoId { get; set; }

	[Column("U_belposid")]
	public int? WoPosId { get; set; }

	[Column("U_posid")]
	public int? WoOperationId { get; set; }

	[Column("U_beas_ver")]
	[StringLength(50)]
	public string? Version { get; set; }
}
