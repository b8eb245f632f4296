/*
 * Maps OHEM rows to an EF Core entity keyed by EmpId (column empID) that exposes only nullable
 * first and last names of up to 50 characters. It names 'warehouses' as its covering permission
 * resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SapEmployee;

[Table("OHEM")]
[PrimaryKey(nameof(EmpId))]
[NoPermissionResource("Read-only lookup behind a warehouse's storekeeper", CoveredBy = "warehouses")]
internal class SapEmployeeDB
{
	[Key]
	[Column("empID")]
	public int EmpId { get; set; }

	[Column("firstName")]
	[StringLength(50)]
	public string? FirstName { get; set; }

	[Column("lastName")]
	[StringLength(50)]
	public string? LastName { get; set; }
}
