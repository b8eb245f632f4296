/*
 * Maps one logged error or warning in BEASWEB_ERROR_LOGS. Each row holds the exception details,
 * the HTTP request it came from, the user and client, and a Synced flag. The table is excluded
 * from auditing and permissions.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ErrorLog;

[Table("BEASWEB_ERROR_LOGS")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Error/exception telemetry")]
[NoPermissionResource("Internal error logging")]
internal class ErrorLogDB
{
    /// <summary>
    /// Id is declared as the key both by Key here and by the class-level PrimaryKey.
    /// </summary>
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    [Column("SEVERITY")]
    [StringLength(10)]
    public string? Severity { get; set; }

    [Column("EXCEPTIONTYPE")]
    [StringLength(200)]
    public string? ExceptionType { get; set; }

    [Column("MESSAGE")]
    [StringLength(2000)]
    public string? Message { get; set; }

    /// <summary>
    /// StackTrace is the only text column without a StringLength limit.
    /// </summary>
    [Column("STACKTRACE")]
    public string? StackTrace { get; set; }

    /// <summary>
    /// Ten characters covers HTTP method names.
    /// </summary>
    [Column("METHOD")]
    [StringLength(10)]
    public string? Method { get; set; }

    [Column("PATH")]
    [StringLength(500)]
    public string? Path { get; set; }

    /// <summary>
    /// Non-nullable, so every row carries a status code, which may be 0 when none was set.
    /// </summary>
    [Column("STATUSCODE")]
    public int StatusCode { get; set; }

    [Column("USERCODE")]
    [StringLength(50)]
    public string? UserCode { get; set; }

    /// <summary>
    /// 45 characters fits the longest textual IPv6 form, including IPv4-mapped addresses.
    /// </summary>
    [Column("IPADDRESS")]
    [StringLength(45)]
    public string? IpAddress { get; set; }

    [Column("USERAGENT")]
    [StringLength(500)]
    public string? UserAgent { get; set; }

    [Column("CREATEDATE")]
    public DateTime? CreatedAt { get; set; }

    [Column("ERRORCODE")]
    [StringLength(100)]
    public string? ErrorCode { get; set; }

    [Column("VERSION")]
    [StringLength(50)]
    public string? Version { get; set; }

    /// <summary>
    /// Single-character flag. It is not carried into ErrorLogDto.
    /// </summary>
    [Column("SYNCED")]
    [StringLength(1)]
    public string? Synced { get; set; }
}
