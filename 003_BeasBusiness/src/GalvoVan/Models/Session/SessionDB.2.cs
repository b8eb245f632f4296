/*
 * Maps the BEASWEB_SESSIONS table that records login sessions: the user, where the session came
 * from, its SAP session link, and timestamps for creation, last activity, expiry and revocation.
 * The table is excluded from auditing and from permission resources.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Session;

[Table("BEASWEB_SESSIONS")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Ephemeral user sessions")]
[NoPermissionResource("Internal user session tracking")]
internal class SessionDB
{
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    [Column("USERCODE")]
    [StringLength(50)]
    public string? UserCode { get; set; }
    [Column("USERNAME")]
    [StringLength(100)]
    public string? UserName { get; set; }

    [Column("SAPSESSIONID")]
    [StringLength(100)]
    public string? SapSessionId { get; set; }

    /// <summary>
    /// Holds the stored password value as text of up to 500 characters. Nothing in this class
    /// encrypts or decrypts it.
    /// </summary>
    [Column("ENCRYPTEDPASSWORD")]
    [StringLength(500)]
    public string? EncryptedPassword { get; set; }

    [Column("IPADDRESS")]
    [StringLength(40)]
    public string? IpAddress { get; set; }

    [Column("USERAGENT")]
    [StringLength(500)]
    public string? UserAgent { get; set; }

    /// <summary>
    /// This flag is kept as a one-character string, while SessionDto exposes it as a bool.
    /// </summary>
    [Column("ISACTIVE")]
    [StringLength(1)]
    public string? IsActive { get; set; }

    /// <summary>
    /// The column names CREATEDATE and REVOKEAT differ from their property names, so raw SQL
    /// against this table must use the column names.
    /// </summary>
    [Column("CREATEDATE")]
    public DateTime? CreatedAt { get; set; }

    [Column("LASTACTIVITYAT")]
    public DateTime? LastActivityAt { get; set; }

    [Column("EXPIRESAT")]
    public DateTime? ExpiresAt { get; set; }

    [Column("REVOKEAT")]
    public DateTime? RevokedAt { get; set; }

    [Column("REVOKEDREASON")]
    [StringLength(200)]
    public string? RevokedReason { get; set; }
}
