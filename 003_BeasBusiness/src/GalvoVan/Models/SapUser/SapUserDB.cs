using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SapUser;

/// <summary>
/// SAP's <c>OUSR</c> — user master. Owned by SAP; read-only here.
/// </summary>
[Table("OUSR")]
[NoPermissionResource("OUSR (SAP-owned, read-only)")]
internal class SapUserDB
{
    /// <summary>
    /// SAP stores ids as short, and USR7 and OUGR use the same type, so joins match.
    /// </summary>
    [Key]
    [Column("USERID")]
    public short UserId { get; set; }

    [Column("USER_CODE")]
    public string? UserCode { get; set; }

    [Column("U_NAME")]
    public string? UserName { get; set; }

    [Column("SUPERUSER")]
    [StringLength(1)]
    public string? Superuser { get; set; }

    /// <summary>
    /// Single-character text flag, not a bool.
    /// </summary>
    [Column("Locked")]
    [StringLength(1)]
    public string? Locked { get; set; }

    /// <summary>
    /// Default group ID — separate from <see cref="SapUserGroupMembershipDB"/>;
    /// the default group is OUSR.<c>GROUPS</c>, the full set is USR7.<c>GroupId</c>.
    /// </summary>
    [Column("GROUPS")]
    public short? Groups { get; set; }
}
