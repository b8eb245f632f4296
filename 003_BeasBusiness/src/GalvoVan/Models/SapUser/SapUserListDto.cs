namespace BeasBusiness.Models.SapUser;

/// <summary>
/// Wire shape for the user list row.
/// </summary>
public class SapUserListDto
{
    public short UserId { get; set; }
    public string UserCode { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    /// <summary>
    /// Derived from the single-character SUPERUSER flag.
    /// </summary>
    public bool IsSuperuser { get; set; }
    /// <summary>
    /// Count of USR7 rows, which may not include the OUSR default group.
    /// </summary>
    public int GroupCount { get; set; }
}
