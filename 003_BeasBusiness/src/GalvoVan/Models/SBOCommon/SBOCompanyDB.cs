using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SBOCommon;

/// <summary>
/// SAP's <c>SRGC</c> — SBO-COMMON company registry. One row per
/// company database, listing the database name + version.
/// Read-only.
/// </summary>
[Table("SRGC")]
[NoPermissionResource("SAP B1 SBO-COMMON registry; system metadata")]
internal class SBOCompanyDB
{
    /// <summary>Database name.</summary>
    [Key]
    [Column("dbName")]
    [StringLength(100)]
    public required string Database { get; set; }

    /// <summary>Company display name.</summary>
    [Column("cmpName")]
    [StringLength(200)]
    public string? Company { get; set; }

    /// <summary>SAP version string.</summary>
    [Column("versStr")]
    [StringLength(13)]
    public string? Version { get; set; }

    /// <summary>DB owner.</summary>
    [Column("dbUser")]
    [StringLength(13)]
    public required string Owner { get; set; }
}
