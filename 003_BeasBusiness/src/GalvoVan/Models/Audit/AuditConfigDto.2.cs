/*
 * Moves per-entity audit settings between the server and callers. The update type has nullable
 * flags, so a caller can change one setting and leave the other alone.
 */
using System;

namespace BeasBusiness.Models.Audit;

public class AuditConfigDto
{
    public string EntityName { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to "Other", the same default as AuditableAttribute.Category.
    /// </summary>
    public string Category { get; set; } = "Other";
    public bool IsEnabled { get; set; }
    public bool RequiresReason { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? ModifiedBy { get; set; }
}

public class AuditConfigUpdateDto
{
    // null = leave unchanged
    public bool? IsEnabled { get; set; }
    public bool? RequiresReason { get; set; }
}
