using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SapUser;

/// <summary>
/// SAP's <c>OUGR</c> — user group master. Read-only reference data.
/// </summary>
[Table("OUGR")]
[NoPermissionResource("OUGR (SAP-owned, read-only)")]
internal class SapUserGroupDB
{
    /// <summary>
    /// Key used by USR7.GroupId and OUSR.GROUPS.
    /// </summary>
    [Key]
    [Column("GroupId")]
    public short GroupId { get; set; }

    [Column("GroupName")]
    public string? GroupName { get; set; }
}
