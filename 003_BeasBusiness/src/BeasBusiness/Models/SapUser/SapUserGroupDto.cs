namespace BeasBusiness.Models.SapUser;

/// <summary>
/// One SAP authorization group, where only id and name are of use.
/// </summary>
public class SapUserGroupDto
{
	public short GroupId { get; set; }
	/// <summary>
	/// Defaults to empty so the name is never null.
	/// </summary>
	public string GroupName { get; set; } = string.Empty;
}
