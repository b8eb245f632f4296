namespace BeasBusiness.Models.SapUser;

/// <summary>Static group lookup row.</summary>
public class SapUserGroupDto
{
    public short GroupId { get; set; }
    /// <summary>
    /// Empty rather than null, even when OUGR has no name.
    /// </summary>
    public string GroupName { get; set; } = string.Empty;
}
