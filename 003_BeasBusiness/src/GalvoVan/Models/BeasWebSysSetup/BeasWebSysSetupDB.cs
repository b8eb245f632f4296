/*
 * Maps the @BEASWEB_SYS_SETUP table as an audited key/value store: each Code identifies one
 * setting, Name describes it and Value holds its text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BeasWebSysSetup;

[Table("@BEASWEB_SYS_SETUP")]
[Auditable("BeasWebSysSetup", Category = "System")]
[PrimaryKey(nameof(Code))]
[NoPermissionResource("BeasWebClient system configuration")]
internal class BeasWebSysSetupDB
{
 [Key, Column("Code")]
 [StringLength(30)]
 public required string Code { get; set; }

 [Column("Name")]
 [StringLength(100)]
 public string? Name { get; set; }

 /// <summary>
 /// Value is a nullable string of at most 254 characters.
 /// </summary>
 [Column("U_beas_value")]
 [StringLength(254)]
 public string? Value { get; set; }
}
