/*
 * Entity for the @BEASWEB_SYS_SETUP table. Each row is one setting, identified by a Code of up to
 * 30 characters, with an optional Name and an optional string value of up to 254 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BeasWebSysSetup;

[Table("@BEASWEB_SYS_SETUP")]
[PrimaryKey(nameof(Code))]
[Auditable("BeasWebSysSetup", Category = "System")]
[NoPermissionResource("BeasWebClient system configuration")]
internal class BeasWebSysSetupDB {

    [Key]
    [Column("Code")]
    [StringLength(30)]
    public required string Code { get; set; }

    [Column("Name")]
    [StringLength(100)]
    public string? Name { get; set; }

    [Column("U_beas_value")]
    [StringLength(254)]
    public string? Value { get; set; }

}
