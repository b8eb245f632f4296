namespace BeasBusiness.Others.Auth
{
    /// <summary>
    /// Keeps auto-login nonces so each can be used only once.
    /// </summary>
    public interface IAutoLoginNonceCache
    {
        /// <summary>
        /// Returns true only on first use of a nonce for the company; any repeat within its
        /// lifetime returns false.
        /// </summary>
        bool TryConsume(string companyDB, string nonce, DateTimeOffset expiresAt);
    }
}
