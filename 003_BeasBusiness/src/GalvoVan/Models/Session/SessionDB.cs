using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Session;

/// <summary>
/// Database model for WEB application user sessions (BEASWEB_SESSIONS table).
/// </summary>
[NoPermissionResource("Internal user session tracking")]
[Table("BEASWEB_SESSIONS")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Ephemeral user sessions")]
class SessionDB
{
    /// <summary>
    /// Gets or sets the unique session identifier.
    /// </summary>
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the user code that owns this session.
    /// </summary>
    [Column("USERCODE"), StringLength(50)]
    public string? UserCode { get; set; }

    /// <summary>
    /// Gets or sets the user display name.
    /// </summary>
    [Column("USERNAME"), StringLength(100)]
    public string? UserName { get; set; }

    /// <summary>
    /// Gets or sets the SAP Business One session identifier.
    /// </summary>
    [Column("SAPSESSIONID"), StringLength(100)]
    public string? SapSessionId { get; set; }

    /// <summary>
    /// Gets or sets the encrypted password.
    /// </summary>
    [Column("ENCRYPTEDPASSWORD"), StringLength(4000)]
    public string? EncryptedPassword { get; set; }

    /// <summary>
    /// Gets or sets the client IP address for this session.
    /// </summary>
    [Column("IPADDRESS"), StringLength(40)]
    public string? IpAddress { get; set; }

    /// <summary>
    /// Gets or sets the client user agent string.
    /// </summary>
    [Column("USERAGENT"), StringLength(500)]
    public string? UserAgent { get; set; }

    /// <summary>
    /// Gets or sets whether this session is currently active.
    /// </summary>
    [Column("ISACTIVE"), StringLength(1)]
    public string? IsActive { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the session was created.
    /// </summary>
    [Column("CREATEDATE")]
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the last activity in this session.
    /// </summary>
    [Column("LASTACTIVITYAT")]
    public DateTime? LastActivityAt { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the session expires.
    /// </summary>
    [Column("EXPIRESAT")]
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the session was revoked.
    /// </summary>
    [Column("REVOKEAT")]
    public DateTime? RevokedAt { get; set; }

    /// <summary>
    /// Gets or sets the reason why the session was revoked.
    /// </summary>
    [Column("REVOKEDREASON"), StringLength(200)]
    public string? RevokedReason { get; set; }
}
