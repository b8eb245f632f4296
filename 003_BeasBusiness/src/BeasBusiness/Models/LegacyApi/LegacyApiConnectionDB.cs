/*
 * EF Core entity for one row of the legacy API connection table: the port and company database it
 * served, activity and end timestamps, an end reason and a request counter. IsExternal and
 * IsActive are stored as nullable one-character strings, while LegacyApiConnectionDto carries them
 * as bool, so mapping between the two must translate the stored character.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.LegacyApi;

[NoPermissionResource("Legacy API process management")]
[NotAuditable("Backend infrastructure — legacy API connection settings")]
[Table("BEASWEB_LEGACYAPI_CONNECTIONS")]
[PrimaryKey(nameof(Id))]
public class LegacyApiConnectionDB
{
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    [Column("PORT")]
    public int Port { get; set; }

    [Column("COMPANYDB")]
    [StringLength(100)]
    public string? CompanyDB { get; set; }

    [Column("ISEXTERNAL")]
    [StringLength(1)]
    public string? IsExternal { get; set; }

    [Column("ISACTIVE")]
    [StringLength(1)]
    public string? IsActive { get; set; }

    [Column("CREATEDATE")]
    public DateTime? CreatedAt { get; set; }

    [Column("LASTACTIVITYAT")]
    public DateTime? LastActivityAt { get; set; }

    [Column("ENDEDAT")]
    public DateTime? EndedAt { get; set; }

    [Column("ENDREASON")]
    [StringLength(100)]
    public string? EndReason { get; set; }

    /// <summary>
    /// Non-nullable, so a new entity starts at 0.
    /// </summary>
    [Column("TOTALREQUESTS")]
    public int TotalRequests { get; set; }
}
