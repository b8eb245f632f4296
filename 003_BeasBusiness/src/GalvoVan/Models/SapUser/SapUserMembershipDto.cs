namespace BeasBusiness.Models.SapUser;

/// <summary>
/// One USR7 row joined with the OUGR group name.
/// </summary>
public class SapUserMembershipDto
{
    public short UserId { get; set; }
    public short GroupId { get; set; }
    /// <summary>
    /// Empty when the group has no name in OUGR.
    /// </summary>
    public string GroupName { get; set; } = string.Empty;
}
