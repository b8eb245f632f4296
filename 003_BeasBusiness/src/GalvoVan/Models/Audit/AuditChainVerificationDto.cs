namespace BeasBusiness.Models.Audit;

/// <summary>
/// Result of recomputing the hash chain over a sequence range of BEASWEB_AUDIT_LOG.
/// </summary>
public class AuditChainVerificationDto
{
    /// <summary>True when every verified row recomputed to the stored hash; false on tampering or deletion.</summary>
    public bool IsValid { get; set; }
    /// <summary>Number of rows actually re-hashed.</summary>
    public long TotalRecords { get; set; }
    /// <summary>Lowest SequenceNumber in the verified range.</summary>
    public long FirstSequenceNumber { get; set; }
    /// <summary>Highest SequenceNumber in the verified range.</summary>
    public long LastSequenceNumber { get; set; }
    /// <summary>When this verification ran, UTC.</summary>
    public DateTime VerifiedAtUtc { get; set; }
    /// <summary>Rows that failed verification; empty when IsValid is true.</summary>
    public List<AuditChainBreakDto> Breaks { get; set; } = new();
}

/// <summary>
/// A single row that failed chain verification.
/// </summary>
public class AuditChainBreakDto
{
    /// <summary>SequenceNumber of the failing row.</summary>
    public long SequenceNumber { get; set; }
    /// <summary>SequenceNumber of the prior row (null for the first row in the range).</summary>
    public long? PreviousSequenceNumber { get; set; }
    /// <summary>Human-readable failure reason, e.g. hash mismatch or a gap in SequenceNumber.</summary>
    public string Reason { get; set; } = string.Empty;
    /// <summary>Hash recomputed from the row's current content/previous link; empty on a non-hash break (e.g. a sequence gap).</summary>
    public string ExpectedHash { get; set; } = string.Empty;
    /// <summary>Hash actually stored on the row.</summary>
    public string ActualHash { get; set; } = string.Empty;
}
