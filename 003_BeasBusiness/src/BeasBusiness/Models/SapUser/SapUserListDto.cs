namespace BeasBusiness.Models.SapUser;

/// <summary>
/// One SAP user in a list -- account, admin trait and how many groups
/// they are in.
/// </summary>
public class SapUserListDto
{
	public short UserId { get; set; }
	public string UserCode { get; set; } = string.Empty;
	public string UserName { get; set; } = string.Empty;
	public bool IsSuperuser { get; set; }
	/// <summary>
	/// Int count, filled by whoever builds the list.
	/// </summary>
	public int GroupCount { get; set; }
}
