/*
 * Wire shapes for sessions: a per-session row, dashboard figures, dated counts for a chart, and
 * lifecycle settings whose initializers supply defaults.
 */
namespace BeasBusiness.Models.Session;

/// <summary>
/// Wire shape for a session row. IsActive is exposed as a proper boolean.
/// </summary>
public class SessionDto
{
    public required string Code { get; set; }
    public required string UserCode { get; set; }
    /// <summary>
    /// Non-required strings start empty, so a value that is never assigned serializes as an empty
    /// string rather than null.
    /// </summary>
    public string UserName { get; set; } = string.Empty;
    public string SapSessionId { get; set; } = string.Empty;
    public string IpAddress { get; set; } = string.Empty;
    public string UserAgent { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastActivityAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public DateTime? RevokedAt { get; set; }
    public string? RevokedReason { get; set; }
}

public class SessionKpiDto
{
    public int ActiveCount { get; set; }
    public int TotalToday { get; set; }
    public double AvgSessionDurationMinutes { get; set; }
}

public class SessionChartPointDto
{
    public DateTime Date { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// Configurable session lifecycle settings.
/// </summary>
public class SessionSettings
{
    /// <summary>
    /// A new SessionSettings starts at 30 days, 24 hours and 5 sessions unless these values are
    /// overwritten.
    /// </summary>
    public int SessionExpirationDays { get; set; } = 30;
    public int CleanupExpiredSessionsHours { get; set; } = 24;
    public int MaxSessionsPerUser { get; set; } = 5;
}
