namespace BeasBusiness.Models.Auth
{
    /// <summary>
    /// How an auto-login attempt resolved.
    /// </summary>
    public enum AutoLoginStatus
    {
        /// <summary>Credentialed attempt rejected (bad credentials or no company access).</summary>
        Rejected,
        /// <summary>Attempt could not complete for an operational reason.</summary>
        CredentialUnavailable,
        /// <summary>Authenticated.</summary>
        Succeeded
    }
}
