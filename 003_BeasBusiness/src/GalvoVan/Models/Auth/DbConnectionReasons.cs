namespace BeasBusiness.Models.Auth;

/// <summary>
/// Classified, user-safe failure reasons for SAP / database connection problems.
/// These are what a connection-failure event's <c>Message</c> carries (and so what
/// the Server_Events grid shows) — never the raw provider exception text.
/// The UI (and the auto-login flow) localises them by code via <c>sysDictionary</c>.
/// </summary>
public static class DbConnectionReasons
{
    /// <summary>The database host could not be found (DNS failure).</summary>
    public const string HostNotFound = "DB_HOST_NOT_FOUND";

    /// <summary>The database host resolved but refused the connection.</summary>
    public const string ServerUnreachable = "DB_SERVER_UNREACHABLE";

    /// <summary>The connection or command timed out.</summary>
    public const string Timeout = "DB_CONNECTION_TIMEOUT";

    /// <summary>Authentication against the database failed.</summary>
    public const string AuthFailed = "DB_AUTH_FAILED";

    /// <summary>The database is up, but the company list could not be read (SLD / DB container).</summary>
    public const string CompanyListUnavailable = "DB_COMPANY_LIST_UNAVAILABLE";

    /// <summary>Connection parameters (<c>DbServerType</c> / <c>DbUserName</c>) are missing or empty.</summary>
    public const string NotConfigured = "DB_NOT_CONFIGURED";

    /// <summary>Fallback when the failure could not be classified.</summary>
    public const string Unknown = "DB_UNKNOWN_ERROR";
}
