using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GalvoVan.Models.Audit;
using GalvoVan.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Models.BriletroWebSysSetup;

/// <summary>
/// One setting per Code, with its value stored as text of up to 254 characters; numeric settings
/// need parsing.
/// </summary>
[Table("@BEASWEB_SYS_SETUP")]
[Auditable("BriletroWebSysSetup", Category = "System")]
[PrimaryKey(nameof(Code))]
[NoPermissionResource("BriletroWebClient system configuration")]
internal class BriletroWebSysSetupDB
{
 [Key, Column("Code")]
 [StringLength(30)]
 public required string Code { get; set; }

 [Column("Name")]
 [StringLength(100)]
 public string? Name { get; set; }

 [Column("U_briletro_value")]
 [StringLength(254)]
 public string? Value { get; set; }
}
