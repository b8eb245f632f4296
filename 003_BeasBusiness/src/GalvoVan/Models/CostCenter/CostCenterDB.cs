/*
 * Maps cost centers from OPRC, keyed by a PrcCode of up to eight characters, with name, dimension
 * code and a one-character locked flag. It is a read-only permission resource without an audit
 * attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.CostCenter;

[Table("OPRC")]
[PrimaryKey(nameof(Code))]
[PermissionResource("cost-centers", ReadOnly = true, Module = "SAP Lookups", Category = "Master Data")]
internal class CostCenterDB
{
	[Key]
	[Column("PrcCode")]
	[StringLength(8)]
	public required string Code { get; set; }

	[Column("PrcName")]
	[StringLength(30)]
	public string? Name { get; set; }

	[Column("DimCode")]
	public short? DimCode { get; set; }

	[Column("Locked")]
	[StringLength(1)]
	public string? Locked { get; set; }
}
