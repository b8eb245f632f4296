/*
 * Entity for BEAS_SYS_SETUP, a key-value table in which each row holds one required text value of
 * up to 1000 characters for a pair of user and variable id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BeasSysSetup;

[Table("BEAS_SYS_SETUP")]
[PrimaryKey(nameof(User), nameof(VariableId))]
[Auditable("BeasSysSetup", Category = "System")]
[NoPermissionResource("BEAS system configuration table")]
internal class BeasSysSetupDB {

    /// <summary>
    /// The key order is user first, then variable id, so a user has at most one row per variable
    /// id.
    /// </summary>
    [Key]
    [Column("BENUTZER")]
    [StringLength(10)]
    public required string User { get; set; }

    [Key]
    [Column("VARIABLE_ID")]
    [StringLength(50)]
    public required string VariableId { get; set; }

    [Column("INHALT")]
    [StringLength(1000)]
    public required string Value { get; set; }

}
