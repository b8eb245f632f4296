namespace BeasBusiness.Models.Session;

/// <summary>
/// Data transfer object for a WEB application user session returned to the frontend.
/// </summary>
public class SessionDto
{
    /// <summary>
    /// Gets or sets the unique session identifier string.
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// Gets or sets the user code that owns this session.
    /// </summary>
    public required string UserCode { get; set; }

    /// <summary>
    /// Gets or sets the user display name.
    /// </summary>
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether this session is currently active.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// Gets or sets the client IP address string for this session.
    /// </summary>
    public string IpAddress { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the client user agent string for this session.
    /// </summary>
    public string UserAgent { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the timestamp when the session was created.
    /// </summary>
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the last activity.
    /// </summary>
    public DateTime? LastActivityAt { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the session expires.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the session was revoked.
    /// </summary>
    public DateTime? RevokedAt { get; set; }

    /// <summary>
    /// Gets or sets the reason why the session was revoked.
    /// </summary>
    public string? RevokedReason { get; set; }
}

/// <summary>
/// KPI summary data for active sessions dashboard.
/// </summary>
public class SessionKpiDto
{
    /// <summary>
    /// Gets or sets the number of currently active sessions.
    /// </summary>
    public int ActiveCount { get; set; }

    /// <summary>
    /// Gets or sets the number of sessions started today.
    /// </summary>
    public int TotalToday { get; set; }

    /// <summary>
    /// Gets or sets the average session duration in minutes.
    /// </summary>
    public double AvgSessionDurationMinutes { get; set; }
}

/// <summary>
/// Daily session count for chart visualization.
/// </summary>
public class SessionChartPointDto
{
    /// <summary>
    /// Gets or sets the date for this data point.
    /// </summary>
    public DateTime Date { get; set; }

    /// <summary>
    /// Gets or sets the number of sessions started on this date.
    /// </summary>
    public int Count { get; set; }
}

/// <summary>
/// Session management settings.
/// </summary>
public class SessionSettings
{
    /// <summary>
    /// Gets or sets the number of days until a session expires.
    /// </summary>
    public int SessionExpirationDays { get; set; } = 30;

    /// <summary>
    /// Gets or sets the number of hours after which expired sessions are cleaned up.
    /// </summary>
    public int CleanupExpiredSessionsHours { get; set; } = 24;

    /// <summary>
    /// Gets or sets the maximum number of concurrent sessions per user.
    /// </summary>
    public int MaxSessionsPerUser { get; set; } = 5;

    /// <summary>
    /// Gets or sets whether administrators are automatically logged in.
    /// </summary>
    public bool AutoLoginForAdministrators { get; set; }
}
