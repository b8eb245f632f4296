namespace BeasBusiness.Models.Auth
{
    /// <summary>Machine-readable Reason codes for SLD lookup failures.</summary>
    public static class SldReasons
    {
        /// <summary>
        /// Returned as reason codes; the values form part of the external contract.
        /// </summary>
        public const string Unreachable = "SLD_UNREACHABLE";
        public const string Error = "SLD_ERROR";
        public const string InvalidCredentials = "SLD_INVALID_CREDENTIALS";
    }

}
