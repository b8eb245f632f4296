/*
 * Stores request error telemetry in BEASWEB_ERROR_LOGS and defines the shapes returned to callers:
 * single log rows, summary counts and log file listings. ErrorLogDB keeps every text column
 * nullable, while ErrorLogDto's text properties start as empty strings rather than null. The table
 * is excluded from auditing and is not a permission resource.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ErrorLog;

/// <summary>
/// Id is the only key; the Key attribute on the property repeats this class-level PrimaryKey.
/// </summary>
[Table("BEASWEB_ERROR_LOGS")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Error/exception telemetry")]
            [NoPermissionResource("Internal error logging")]
internal class ErrorLogDB
{
    [System.ComponentModel.DataAnnotations.Key]
    [Column("ID")]
    public int Id { get; set; }
    [Column("SEVERITY")]
    [System.ComponentModel.DataAnnotations.StringLength(10)]
    public string? Severity { get; set; }
    [Column("EXCEPTIONTYPE")]
    [System.ComponentModel.DataAnnotations.StringLength(200)]
    public string? ExceptionType { get; set; }
    [Column("MESSAGE")]
    [System.ComponentModel.DataAnnotations.StringLength(2000)]
    public string? Message { get; set; }
    /// <summary>
    /// StackTrace has no StringLength limit, unlike every other text column here.
    /// </summary>
    [Column("STACKTRACE")]
    public string? StackTrace { get; set; }
    [Column("METHOD")]
    [System.ComponentModel.DataAnnotations.StringLength(10)]
    public string? Method { get; set; }
    [Column("PATH")]
    [System.ComponentModel.DataAnnotations.StringLength(500)]
    public string? Path { get; set; }
    [Column("STATUSCODE")]
    public int StatusCode { get; set; }
    [Column("USERCODE")]
    [System.ComponentModel.DataAnnotations.StringLength(50)]
    public string? UserCode { get; set; }
    /// <summary>
    /// 45 characters fits the longest textual IPv6 form, an IPv4-mapped address.
    /// </summary>
    [Column("IPADDRESS")]
    [System.ComponentModel.DataAnnotations.StringLength(45)]
    public string? IpAddress { get; set; }
    [Column("USERAGENT")]
    [System.ComponentModel.DataAnnotations.StringLength(500)]
    public string? UserAgent { get; set; }
    [Column("CREATEDATE")]
    public DateTime? CreatedAt { get; set; }
}

public class ErrorLogDto
{
    public int Id { get; set; }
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
    public DateTime? CreatedAt { get; set; }
}

/// <summary>
/// Errors and warnings are counted per window of 24 hours, 7 days and 30 days; LastErrorAt is a
/// string, unlike the DateTime CreatedAt on ErrorLogDto, so its format is set by whatever fills it.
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
    public string LastErrorAt { get; set; } = string.Empty;
    public string MostAffectedUser { get; set; } = string.Empty;
}

/// <summary>
/// Lists a log file by name, byte size and last-modified time; it carries no link to ErrorLogDB
/// rows.
/// </summary>
public class LogFileDto
{
    public string FileName { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public DateTime LastModified { get; set; }
}
