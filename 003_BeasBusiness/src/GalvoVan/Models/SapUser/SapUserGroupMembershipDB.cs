using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SapUser;

/// <summary>
/// SAP's <c>USR7</c> — user-group membership map. Composite key
/// (<c>UserId</c>, <c>GroupId</c>). Read-only.
/// </summary>
[Table("USR7")]
[PrimaryKey(nameof(UserId), nameof(GroupId))]
[NoPermissionResource("USR7 (SAP-owned, read-only)")]
internal class SapUserGroupMembershipDB
{
    /// <summary>
    /// Both columns form the key, so one user can appear once per group.
    /// </summary>
    [Column("UserId")]
    public short UserId { get; set; }

    [Column("GroupId")]
    public short GroupId { get; set; }
}
