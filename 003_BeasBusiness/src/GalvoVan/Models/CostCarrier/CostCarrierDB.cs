/*
 * Maps cost carriers from BEAS_COSTCARRIER as a code and description, keyed by code. The
 * attributes mark the table as not audited and expose it as a read-only permission resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.CostCarrier;

[Table("BEAS_COSTCARRIER")]
[PrimaryKey(nameof(Code))]
[NotAuditable("Read-only lookup — no CUD")]
[PermissionResource("cost-carriers", ReadOnly = true, Module = "Attendance", Category = "Master Data")]
internal class CostCarrierDB
{
	[Key]
	[Column("COSTCARRIER")]
	[StringLength(20)]
	public required string Code { get; set; }

	[Column("DESCRIPTION")]
	[StringLength(255)]
	public string? Description { get; set; }
}
