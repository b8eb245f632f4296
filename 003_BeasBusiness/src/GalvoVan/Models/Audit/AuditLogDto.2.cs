/*
 * Read-side copy of one audit log row, field for field with AuditLogDB, including the chained
 * PreviousHash and Hash values. Unlike the entity, every string that is required there starts as
 * an empty string here.
 */
using System;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Audit;

public class AuditLogDto
{
    public long Id { get; set; }
    public long SequenceNumber { get; set; }
    public string EntityName { get; set; } = string.Empty;
    public string EntityKey { get; set; } = string.Empty;
    /// <summary>
    /// Holds a single letter: I, U or D, as recorded in AuditLogDB.
    /// </summary>
    public string Operation { get; set; } = string.Empty;
    public string? OldValues { get; set; }
    public string? NewValues { get; set; }
    public string? ChangedProperties { get; set; }
    public string UserCode { get; set; } = string.Empty;
    public string? UserName { get; set; }
    public DateTime TimestampUtc { get; set; }
    public string? Reason { get; set; }
    public string PreviousHash { get; set; } = string.Empty;
    public string Hash { get; set; } = string.Empty;
    /// <summary>
    /// Never null here, although the AuditLogDB column allows null; it starts as an empty string.
    /// </summary>
    public string Version { get; set; } = string.Empty;
}
