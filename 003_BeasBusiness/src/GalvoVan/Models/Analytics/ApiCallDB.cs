/*
 * Maps the BEASWEB_ANALYTICS_APICALLS telemetry table, keyed by the integer Id through both the
 * PrimaryKey attribute and Key; its string columns are nullable here, while ApiCallDto exposes
 * them as non-null strings that default to empty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Analytics;

/// <summary>
/// Telemetry — one row per recorded API call. The public surface exposes
/// <see cref="ApiCallDto"/> instead.
/// </summary>
[Table("BEASWEB_ANALYTICS_APICALLS")]
[PrimaryKey("Id")]
[NotAuditable("Telemetry — analytics API call log")]
[NoPermissionResource("Internal analytics")]
internal class ApiCallDB
{
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    [Column("USERCODE")]
    [StringLength(50)]
    public string? UserCode { get; set; }

    /// <summary>
    /// Ten characters is enough for any standard HTTP method name.
    /// </summary>
    [Column("METHOD")]
    [StringLength(10)]
    public string? Method { get; set; }

    [Column("PATH")]
    [StringLength(500)]
    public string? Path { get; set; }

    /// <summary>
    /// StatusCode and Duration are non-nullable ints, so an unset value persists as 0.
    /// </summary>
    [Column("STATUSCODE")]
    public int StatusCode { get; set; }

    [Column("DURATION")]
    public int Duration { get; set; }

    [Column("ENTITYNAME")]
    [StringLength(100)]
    public string? EntityName { get; set; }

    [Column("OPERATION")]
    [StringLength(20)]
    public string? Operation { get; set; }

    [Column("ENTITYKEY")]
    [StringLength(200)]
    public string? EntityKey { get; set; }

    [Column("SOURCE")]
    [StringLength(20)]
    public string? Source { get; set; }

    /// <summary>
    /// 45 characters fits the longest textual IPv6 address, including the IPv4-mapped form.
    /// </summary>
    [Column("IPADDRESS")]
    [StringLength(45)]
    public string? IpAddress { get; set; }

    [Column("USERAGENT")]
    [StringLength(500)]
    public string? UserAgent { get; set; }

    [Column("VERSION")]
    [StringLength(50)]
    public string? Version { get; set; }

    /// <summary>
    /// Nullable, so a row can be built without a creation time.
    /// </summary>
    [Column("CREATEDATE")]
    public DateTime? CreatedAt { get; set; }
}
