namespace BeasBusiness.Models.SapUser;

/// <summary>
/// One of a user's authorization-group memberships.
/// </summary>
public class SapUserMembershipDto
{
	/// <summary>
	/// Short, matching the OUSR and USR7 key types.
	/// </summary>
	public short UserId { get; set; }
	public short GroupId { get; set; }
	public string GroupName { get; set; } = string.Empty;
}
