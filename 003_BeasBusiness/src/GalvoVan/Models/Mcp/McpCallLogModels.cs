/*
 * Maps one logged MCP tool call to the BEASWEB_MCP_CALL_LOG table and mirrors it in a public DTO
 * that carries the two outcome codes. The entity class has no access modifier, so it is internal,
 * while the DTO is public. The entity marks ToolName and Outcome as required, so neither can be
 * left unset at construction. The DTO instead defaults ToolName to an empty string and Outcome to
 * OutcomeSuccess.
 */
#nullable enable
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Mcp;

/// <summary>
/// Database entity for a BEAS Web MCP call log entry, mapped to the table
/// 'BEASWEB_MCP_CALL_LOG'.
/// </summary>
[BeasBusiness.Models.Audit.NotAuditable("MCP call telemetry; the changes a call makes are audited on their own entities")]
[NoPermissionResource("MCP call logging")]
[Table("BEASWEB_MCP_CALL_LOG")]
[PrimaryKey(nameof(Id))]
class McpCallLogDB
{
    /// <summary>
    /// Id is named as the key twice, by [Key] here and by [PrimaryKey] on the class, and both
    /// agree.
    /// </summary>
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    [Column("CREATEDATE")]
    public DateTime CreatedAtUtc { get; set; }

    [Column("USERCODE")]
    [StringLength(50)]
    public string? UserCode { get; set; }

    [Column("AUTHMETHOD")]
    [StringLength(20)]
    public string? AuthMethod { get; set; }

    [Column("CLIENTNAME")]
    [StringLength(100)]
    public string? ClientName { get; set; }

    [Column("CLIENTVERSION")]
    [StringLength(50)]
    public string? ClientVersion { get; set; }

    [Column("OAUTHCLIENTID")]
    [StringLength(100)]
    public string? OAuthClientId { get; set; }

    [Column("SESSIONID")]
    [StringLength(100)]
    public string? SessionId { get; set; }

    /// <summary>
    /// The compiler requires ToolName in every object initializer for this entity, so a row cannot
    /// be built without it.
    /// </summary>
    [Column("TOOLNAME")]
    [StringLength(100)]
    public required string ToolName { get; set; }

    /// <summary>
    /// StringLength(4000) sets the configured maximum length of the column and the validation
    /// limit; nothing here shortens longer text.
    /// </summary>
    [Column("ARGUMENTS")]
    [StringLength(4000)]
    public string? Arguments { get; set; }

    /// <summary>
    /// A length of 10 fits both constant values, "OK" (2 characters) and "ERROR" (5 characters).
    /// </summary>
    [Column("OUTCOME")]
    [StringLength(10)]
    public required string Outcome { get; set; }

    [Column("MESSAGE")]
    [StringLength(1000)]
    public string? Message { get; set; }

    /// <summary>
    /// DurationMs is a non-nullable int, so a call that never sets it is stored as 0 ms.
    /// </summary>
    [Column("DURATIONMS")]
    public int DurationMs { get; set; }
}

/// <summary>
/// A data-transfer object for a BEAS Web MCP call log entry.
/// </summary>
public class McpCallLogDto
{
    /// <summary>
    /// Constants for the call outcome values.
    /// </summary>
    public const string OutcomeSuccess = "OK";
    public const string OutcomeError = "ERROR";

    public int Id { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public string? UserCode { get; set; }
    public string? AuthMethod { get; set; }
    public string? ClientName { get; set; }
    public string? ClientVersion { get; set; }
    public string? OAuthClientId { get; set; }
    public string? SessionId { get; set; }
    public string ToolName { get; set; } = string.Empty;
    public string? Arguments { get; set; }
    /// <summary>
    /// A DTO whose Outcome is never assigned reads as a success.
    /// </summary>
    public string Outcome { get; set; } = OutcomeSuccess;
    public string? Message { get; set; }
    public int DurationMs { get; set; }
}
