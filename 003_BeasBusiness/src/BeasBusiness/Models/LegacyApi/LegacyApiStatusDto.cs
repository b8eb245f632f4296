/*
 * Status snapshot that repeats the configured limits of LegacyApiSettings beside today's count and
 * one LegacyApiInstanceDto per listed instance.
 */
using System;
using System.Collections.Generic;

namespace BeasBusiness.Models.LegacyApi;

public class LegacyApiStatusDto
{
    public string ExecutablePath { get; set; } = string.Empty;
    public int BasePort { get; set; }
    public int MaxInstancesPerCompany { get; set; }
    public int RequestTimeoutSeconds { get; set; }
    public int StartupTimeoutSeconds { get; set; }
    public int DebugPort { get; set; }
    public int TotalToday { get; set; }
    public List<LegacyApiInstanceDto> Instances { get; set; } = new();
}

public class LegacyApiInstanceDto
{
    public int Port { get; set; }
    public string CompanyDB { get; set; } = string.Empty;
    public bool IsExternal { get; set; }
    public bool IsHealthy { get; set; }
    public bool IsBusy { get; set; }
    /// <summary>
    /// Non-nullable, so an unset value reads as DateTime.MinValue; the names mark these as UTC.
    /// </summary>
    public DateTime StartedAtUtc { get; set; }
    public DateTime LastUsedUtc { get; set; }
}
