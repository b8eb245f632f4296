using BeasBusiness.Models.Auth;

namespace BeasBusiness.Others.Shared.Sap;

/// <summary>
/// Service Layer login lookups: company lists and the login approach.
/// </summary>
public interface ISldClient
{
  /// <summary>
  /// Company list of the Service Layer.
  /// </summary>
  Task<CompanyListResult> GetCompaniesAsync(CancellationToken cancellationToken = default);

  /// <summary>
  /// Company list for a user's credentials.
  /// </summary>
  Task<CompanyListResult> GetUserCompaniesAsync(string account, string password, CancellationToken cancellationToken = default);

  /// <summary>
  /// The authentication method the setup advertises.
  /// </summary>
  Task<LoginApproachDto> GetLoginApproachAsync(CancellationToken cancellationToken = default);
}
