/*
 * Six fixed Reason strings, each with a DB_ prefix that keeps them apart from the SLD_ values in
 * SldReasons.
 */
namespace BeasBusiness.Models.Auth
{
    /// <summary>Machine-readable Reason codes for a failed DB connection attempt.</summary>
    public static class DbConnectionReasons
    {
        /// <summary>
        /// As public const strings, these values are copied into every compiled caller.
        /// </summary>
        public const string HostNotFound = "DB_HOST_NOT_FOUND";
        public const string ServerUnreachable = "DB_SERVER_UNREACHABLE";
        public const string Timeout = "DB_CONNECTION_TIMEOUT";
        public const string AuthFailed = "DB_AUTH_FAILED";
        public const string NotConfigured = "DB_NOT_CONFIGURED";
        public const string Unknown = "DB_UNKNOWN_ERROR";
    }
}
