namespace BeasBusiness.Models.SapUser;

/// <summary>
/// One SAP user in a lookup render -- the account name a user code
/// resolves to.
/// </summary>
public class SapUserLookupDto
{
	/// <summary>
	/// Int here while the entity column is a short, so values widen on copy.
	/// </summary>
	public int? InternalK { get; set; }
	public string UserCode { get; set; } = string.Empty;
	public string UserName { get; set; } = string.Empty;
}
