/*
 * Carries one audit log row out to API callers, with the same columns as the stored log plus an
 * Origin marker. SequenceNumber, PreviousHash and Hash let a reader walk the chain in order: each
 * row's Hash covers its own content and the prior row's Hash, and the first row has an empty
 * PreviousHash. Origin starts as OriginWeb, so a row built without setting it reports WEB. Version
 * is never null here and defaults to empty, while the stored column allows null.
 */
namespace BeasBusiness.Models.Audit;

/// <summary>
/// API-facing representation of a single audit log row.
/// </summary>
public class AuditLogDto
{
    /// <summary>Allowed <see cref="Origin"/> values.</summary>
    public const string OriginWeb = "WEB";
    /// <summary>
    /// Origin is a plain nullable string, so these constants name the expected values, but the
    /// property itself accepts any string, including null.
    /// </summary>
    public const string OriginMcp = "MCP";
    /// <summary>Surrogate primary key.</summary>
    public long Id { get; set; }
    /// <summary>Global monotonic sequence number (1, 2, 3...) used by the hash chain.</summary>
    public long SequenceNumber { get; set; }
    /// <summary>Logical entity name (matches [Auditable] name or class name).</summary>
    public string EntityName { get; set; } = string.Empty;
    /// <summary>Business key of the changed row (DocEntry or full code).</summary>
    public string EntityKey { get; set; } = string.Empty;
    /// <summary>Operation kind: A = Added, U = Modified, D = Deleted.</summary>
    public string Operation { get; set; } = string.Empty;
    /// <summary>JSON snapshot of monitored properties before the change; null for Added.</summary>
    public string? OldValues { get; set; }
    /// <summary>JSON snapshot of monitored properties after the change; null for Deleted.</summary>
    public string? NewValues { get; set; }
    /// <summary>JSON array of monitored property names that actually changed; null for Added/Deleted.</summary>
    public string? ChangedProperties { get; set; }
    /// <summary>Code of the acting user.</summary>
    public string UserCode { get; set; } = string.Empty;
    /// <summary>Display name of the acting user; null when unknown.</summary>
    public string? UserName { get; set; }
    /// <summary>When the change was detected, UTC.</summary>
    public DateTime TimestampUtc { get; set; }
    /// <summary>Optional reason captured when the entity's audit config requires it.</summary>
    public string? Reason { get; set; }
    /// <summary>Hash of the previous row; empty for the first row.</summary>
    public string PreviousHash { get; set; } = string.Empty;
    /// <summary>SHA256 of this row's content plus PreviousHash; used to verify the integrity chain.</summary>
    public string Hash { get; set; } = string.Empty;
    /// <summary>App version captured at write time.</summary>
    public string Version { get; set; } = string.Empty;
    /// <summary>Where the change came from: <see cref="OriginWeb"/> (the default) or
    /// <see cref="OriginMcp"/>.</summary>
    public string? Origin { get; set; } = OriginWeb;
    /// <summary>Origin that produced the change; null when not recorded.</summary>
    public string? Source { get; set; }
}
