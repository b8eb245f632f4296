using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SapUser;

/// <summary>
/// One row of USR7 -- a user's membership in an authorization group.
///
/// SAP-owned, never written by the web app; nothing patches it here.
/// </summary>
[Table("USR7")]
[PrimaryKey(nameof(UserId), nameof(GroupId))]
[NoPermissionResource("USR7 (SAP-owned, read-only)")]
internal class SapUserGroupMembershipDB
{
	/// <summary>
	/// Composite key with GroupId, so one user appears at most once per group.
	/// </summary>
	[Column("UserId")]
	public short UserId { get; set; }

	[Column("GroupId")]
	public short GroupId { get; set; }
}
