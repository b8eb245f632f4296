namespace BeasBusiness.Models.Audit;

/// <summary>
/// API-facing audit-configuration row for one auditable entity.
/// </summary>
public class AuditConfigDto
{
    /// <summary>Logical entity name (primary key); [Auditable] name or class name.</summary>
    public string EntityName { get; set; } = string.Empty;
    /// <summary>Whether audit logging is on for this entity.</summary>
    public bool IsEnabled { get; set; }
    /// <summary>Whether a change reason must be supplied when modifying this entity.</summary>
    public bool RequiresReason { get; set; }
    /// <summary>Functional category (e.g. Transactions, System) used to group entities in the admin UI.</summary>
    public string Category { get; set; } = "Other";
    /// <summary>When this row was last modified.</summary>
    public DateTime? ModifiedDate { get; set; }
    /// <summary>Who last modified this row; null until first modified.</summary>
    public string? ModifiedBy { get; set; }
}

/// <summary>
/// Partial-update payload for an existing audit-configuration row; only provided fields are applied.
/// </summary>
public class AuditConfigUpdateDto
{
    /// <summary>New IsEnabled value, or null to leave unchanged.</summary>
    public bool? IsEnabled { get; set; }
    /// <summary>New RequiresReason value, or null to leave unchanged.</summary>
    public bool? RequiresReason { get; set; }
}
