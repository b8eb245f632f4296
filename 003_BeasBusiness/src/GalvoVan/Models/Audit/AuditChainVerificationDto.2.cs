using System;
using System.Collections.Generic;

namespace BeasBusiness.Models.Audit;

/// <summary>
/// Result of walking the audit chain in sequence order; Breaks is empty when IsValid is true.
/// </summary>
public class AuditChainVerificationDto
{
    /// <summary>True when every chain link verifies; false when at least one gap or break was found.</summary>
    public bool IsValid { get; set; }

    public long TotalRecords { get; set; }
    public long FirstSequenceNumber { get; set; }
    public long LastSequenceNumber { get; set; }
    public DateTime VerifiedAtUtc { get; set; }
    public List<AuditChainBreakDto> Breaks { get; set; } = new();
}

public class AuditChainBreakDto
{
    public long SequenceNumber { get; set; }
    /// <summary>
    /// Null when the break has no predecessor, for example at the first record.
    /// </summary>
    public long? PreviousSequenceNumber { get; set; }
    public string Reason { get; set; } = string.Empty;
    /// <summary>
    /// Hashes are compared as strings, so casing and encoding must match how the log stores them.
    /// </summary>
    public string ExpectedHash { get; set; } = string.Empty;
    public string ActualHash { get; set; } = string.Empty;
}
