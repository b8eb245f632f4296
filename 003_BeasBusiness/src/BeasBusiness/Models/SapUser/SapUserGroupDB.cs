using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.SapUser;

/// <summary>
/// One SAP authorization group from OUGR.
///
/// SAP-owned: never written by the web app, no patch migrates it.
/// </summary>
[Table("OUGR")]
[NoPermissionResource("OUGR (SAP-owned, read-only)")]
internal class SapUserGroupDB
{
	/// <summary>
	/// Short key, matching GroupId in USR7 and in the DTOs.
	/// </summary>
	[Key]
	[Column("GroupId")]
	public short GroupId { get; set; }

	[Column("GroupName")]
	public string? GroupName { get; set; }
}
