namespace BeasBusiness.Models.Auth;

/// <summary>
/// The outcome of an auto-SAP-login attempt (`POST auth/auto-login`).
/// </summary>
public enum AutoLoginStatus
{
    /// <summary>No valid nonce for this company — the server refuses to issue SAP B1 credentials blind.</summary>
    Rejected,

    /// <summary>The nonce was valid, but the credential service doesn't return one for this company.</summary>
    CredentialUnavailable,

    /// <summary>SAP credentials were fetched and the SAP session was established.</summary>
    Succeeded,
}
