using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.SapUser;

/// <summary>
/// Projection of one SAP user record from OUSR.
///
/// OUSR is SAP-owned: never written by the web app, no patch migrates it.
/// </summary>
[Table("OUSR")]
[NoPermissionResource("OUSR (SAP-owned, read-only)")]
internal class SapUserDB
{
	/// <summary>
	/// Short key; user ids above 32767 cannot be represented.
	/// </summary>
	[Key]
	[Column("USERID")]
	public short UserId { get; set; }

	[Column("USER_CODE")]
	public string? UserCode { get; set; }

	[Column("U_NAME")]
	public string? UserName { get; set; }

	[Column("INTERNAL_K")]
	public short? InternalK { get; set; }

	[Column("Language")]
	public int? Language { get; set; }

	[Column("DomainUser")]
	public string? DomainUser { get; set; }

	/// <summary>
	/// One-character flag; SapUserListDto exposes it as the bool IsSuperuser.
	/// </summary>
	[Column("SUPERUSER")]
	[StringLength(1)]
	public string? Superuser { get; set; }

	[Column("Locked")]
	[StringLength(1)]
	public string? Locked { get; set; }

	/// <summary>
	/// Holds a single group value; USR7 memberships are read through SapUserGroupMembershipDB.
	/// </summary>
	[Column("GROUPS")]
	public short? Groups { get; set; }
}
