using BeasBusiness.Models.SBOCommon;

namespace BeasBusiness.Models.Auth;

/// <summary>
/// Companies visible to the signed-in user, or diagnostics when querying failed.
/// </summary>
public class CompanyListResult
{
    /// <summary>True when the company query completed; an empty list is still a success.</summary>
    public bool Success { get; set; }
    /// <summary>Companies the user can see; empty on failure.</summary>
    public List<SBOCompanyDto> Companies { get; set; } = new();
    /// <summary>Populated only when the query failed.</summary>
    public DbConnectionFailure? Failure { get; set; }
}
