/*
 * Plain transfer shapes for the legacy API screens: a connection row with bool flags and non-null
 * strings, headline counters, date-labelled chart points, and an environment check that pairs
 * yes/no findings with a list of issues.
 */
using System;
using System.Collections.Generic;

namespace BeasBusiness.Models.LegacyApi;

public class LegacyApiConnectionDto
{
    public int Id { get; set; }
    public int Port { get; set; }
    /// <summary>
    /// Defaults to empty rather than null, unlike the nullable entity column, so readers need no
    /// null check.
    /// </summary>
    public string CompanyDB { get; set; } = string.Empty;
    public bool IsExternal { get; set; }
    public bool IsActive { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastActivityAt { get; set; }
    public DateTime? EndedAt { get; set; }
    public string EndReason { get; set; } = string.Empty;
    public int TotalRequests { get; set; }
}

public class LegacyApiConnectionKpiDto
{
    public int ActiveCount { get; set; }
    public int TotalToday { get; set; }
    public int TotalRequests { get; set; }
}

public class LegacyApiConnectionChartPointDto
{
    /// <summary>
    /// Date is text; its format is whatever the producer writes.
    /// </summary>
    public string Date { get; set; } = string.Empty;
    public int Count { get; set; }
}

public class LegacyApiEnvironmentDto
{
    public bool IsLocalSystem { get; set; }
    public bool IsElevated { get; set; }
    public bool ExecutableExists { get; set; }
    public bool IsNetworkPath { get; set; }
    public bool DriveNotVisible { get; set; }
    public bool CanRead { get; set; }
    public bool RequiresElevation { get; set; }
    public bool IsBlockedByZone { get; set; }
    public string ServiceIdentity { get; set; } = "";
    public string ExecutablePath { get; set; } = "";
    /// <summary>
    /// Starts as an empty list so issues can be added without creating it first.
    /// </summary>
    public List<LegacyApiEnvironmentIssueDto> Issues { get; set; } = new();
}

public class LegacyApiEnvironmentIssueDto
{
    public string Severity { get; set; } = "";
    public string Problem { get; set; } = "";
    public string Fix { get; set; } = "";
}
