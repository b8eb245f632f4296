namespace GalvoVan.Others.Audit;

/// <summary>
/// Resolves the per-request identity + audit-metadata that the dynamic audit
/// interceptor stamps onto every captured row
/// (<c>sysCreateUser</c>, <c>sysChangeUserName</c>, <c>sysChangeReason</c>,
/// <c>sysVersion</c>). Implementations read the ASP.NET request scope
/// (JWT claims -&gt; ICurrentUser, X-Briletro-Reason header, X-Briletro-Version header).
/// </summary>
public interface IAuditContext
{
    /// <summary>Current authenticated user's code, or "unknown". Maps to
    /// <c>sysCreateUser</c> / <c>sysChangeUser</c> columns.</summary>
    string GetUserCode();

    /// <summary>Current authenticated user's display name, or "unknown". Maps
    /// to <c>sysChangeUserName</c>.</summary>
    string GetUserName();

    /// <summary>Optional <c>X-Briletro-Reason</c> value, truncated to the configured
    /// limit. Empty string when absent. Maps to <c>sysChangeReason</c>.</summary>
    string GetReason();

    /// <summary>Optional client version (<c>X-Briletro-Version</c>), truncated to
    /// the <c>sysVersion</c> column width. Falls back to the container's
    /// <c>APP_VERSION</c> env var when the header is absent. Empty string when
    /// neither is present.</summary>
    string GetVersion();
}
