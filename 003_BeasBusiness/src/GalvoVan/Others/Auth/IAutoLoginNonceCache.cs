namespace BeasBusiness.Others.Auth;

/// <summary>
/// Process-wide cache of auto-login nonces (<c>POST auth/auto-login</c>),
/// keeping each nonce consume-once per company.
/// </summary>
public interface IAutoLoginNonceCache
{
    /// <summary>
    /// Consume <paramref name="nonce"/> for <paramref name="companyDB"/>, remembering
    /// it until <paramref name="expiresAt"/>. Returns <c>false</c> when the nonce
    /// cannot be consumed.
    /// </summary>
    bool TryConsume(string companyDB, string nonce, DateTimeOffset expiresAt);
}
