/*
 * Maps countries from OCRY as a code of up to three characters and a name, keyed by code. It is
 * marked not auditable and exposed as a read-only permission resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Country;

[Table("OCRY")]
[PrimaryKey(nameof(Code))]
[NotAuditable("Reference table — read-only country lookup")]
[PermissionResource("countries", ReadOnly = true, Module = "SAP Lookups", Category = "Master Data")]
internal class CountryDB
{
	[Key]
	[Column("Code")]
	[StringLength(3)]
	public required string Code { get; set; }

	[Column("Name")]
	[StringLength(100)]
	public string? Name { get; set; }
}
