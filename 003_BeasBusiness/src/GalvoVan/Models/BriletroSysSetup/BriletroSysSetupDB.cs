using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GalvoVan.Models.Audit;
using GalvoVan.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Models.BriletroSysSetup;

/// <summary>
/// One value per user and variable; User holds at most 10 characters, and Value is required, up to
/// 1000.
/// </summary>
[Table("BRILETRO_SYS_SETUP")]
[Auditable("BriletroSysSetup", Category = "System")]
[PrimaryKey(nameof(User), nameof(VariableId))]
[NoPermissionResource("BRILETRO system configuration table")]
internal class BriletroSysSetupDB
{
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
