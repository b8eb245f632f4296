/*
 * Maps BEAS_SYS_SETUP rows, one string value per user and variable, as an audited entity under
 * category System that has no permission resource of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BeasSysSetup;

[Table("BEAS_SYS_SETUP")]
[Auditable("BeasSysSetup", Category = "System")]
[PrimaryKey(nameof(User), nameof(VariableId))]
[NoPermissionResource("BEAS system configuration table")]
internal class BeasSysSetupDB
{
	/// <summary>
	/// User and VariableId together form the key, so each user holds at most one value per
	/// variable.
	/// </summary>
	[Key, Column("BENUTZER")]
	[StringLength(10)]
	public required string User { get; set; }
	[Key, Column("VARIABLE_ID")]
	[StringLength(50)]
	public required string VariableId { get; set; }
	[Column("INHALT")]
	[StringLength(1000)]
	public required string Value { get; set; }
}
