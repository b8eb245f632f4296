namespace BeasBusiness.Services.Repositories.System.Auth;

/// <summary>
/// SAP sessions are cached per web session and company database.
/// </summary>
public interface ISessionRenewalService
{
    /// <summary>
    /// Returns the current SAP session ID for the given web session, transparently renewing it if
    /// the SAP session has expired.
    /// </summary>
    Task<string> GetOrRenewSapSessionAsync(string sessionId, string companyDB);

    /// <summary>
    /// Forces a new SAP login regardless of whether the current one is still valid.
    /// </summary>
    Task<string> ForceRenewSapSessionAsync(string sessionId, string companyDB);

    /// <summary>
    /// Records an externally obtained Service Layer bearer for the given web session.
    /// </summary>
    void RememberServiceLayerBearer(string companyDB, string sessionId, string sapSessionId, DateTime expiresAtUtc);

    /// <summary>
    /// Wipes the cached SAP session ID for this web session, forcing a fresh Service Layer login on the
    /// next call.
    /// </summary>
    void Forget(string companyDB, string sessionId);
}
