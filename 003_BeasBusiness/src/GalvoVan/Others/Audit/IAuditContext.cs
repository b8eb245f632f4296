namespace BeasBusiness.Others.Audit;

/// <summary>
/// Resolves the per-request identity + audit-metadata that the dynamic audit
/// interceptor stamps onto every captured row
/// (<c>sysCreateUser</c>, <c>sysChangeUserName</c>, <c>sysChangeReason</c>,
/// <c>sysVersion</c>). Implementations read the ASP.NET request scope
/// (JWT claims -&gt; ICurrentUser, X-Beas-Reason header, X-Beas-Version header).
/// </summary>
public interface IAuditContext
{
    /// <summary>Current authenticated user's code, or "unknown". Maps to
    /// <c>sysCreateUser</c> / <c>sysChangeUser</c> columns.</summary>
    string GetUserCode();

    /// <summary>Current authenticated user's display name, or "unknown". Maps
    /// to <c>sysChangeUserName</c>.</summary>
    string GetUserName();

    /// <summary>Optional <c>X-Beas-Reason</c> value, truncated to the configured
    /// limit. Empty string when absent. Maps to <c>sysChangeReason</c>.</summary>
    string GetReason();

    /// <summary>Optional client version (<c>X-Beas-Version</c>), truncated to
    /// the <c>sysVersion</c> column width. Falls back to the container's
    /// <c>APP_VERSION</c> env var when the header is absent. Empty string when
    /// neither is present.</summary>
    string GetVersion();
}
