/*
 * Shapes error-log data for display. There is one DTO per log entry, a KPI summary, and a log file
 * listing.
 */
using System;

namespace BeasBusiness.Models.ErrorLog;

public class ErrorLogDto
{
    public int Id { get; set; }
    /// <summary>
    /// The strings default to empty where ErrorLogDB allows null, so consumers never see null text
    /// fields. CreatedAt stays nullable.
    /// </summary>
    public string Severity { get; set; } = string.Empty;
    public string ExceptionType { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string StackTrace { get; set; } = string.Empty;
    public string Method { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public int StatusCode { get; set; }
    public string UserCode { get; set; } = string.Empty;
    public string IpAddress { get; set; } = string.Empty;
    public string UserAgent { get; set; } = string.Empty;
    public string ErrorCode { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public DateTime? CreatedAt { get; set; }
}

/// <summary>
/// Error and warning counts over 24-hour, 7-day and 30-day windows, plus the most frequent
/// exception type, path and user.
/// </summary>
public class ErrorLogKpiDto
{
    public int Errors24h { get; set; }
    public int Errors7d { get; set; }
    public int Errors30d { get; set; }
    public int Warnings24h { get; set; }
    public int Warnings7d { get; set; }
    public int Warnings30d { get; set; }
    public string TopExceptionType { get; set; } = string.Empty;
    public string MostAffectedPath { get; set; } = string.Empty;
    /// <summary>
    /// LastErrorAt is held as a string, so formatting is done by whoever fills it.
    /// </summary>
    public string LastErrorAt { get; set; } = string.Empty;
    public string MostAffectedUser { get; set; } = string.Empty;
}

/// <summary>
/// One log file on disk, given by its name, its size in bytes and its last-write time.
/// </summary>
public class LogFileDto
{
    public string FileName { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public DateTime LastModified { get; set; }
}
