namespace BeasBusiness.Others.Audit;

/// <summary>
/// Exception thrown when an entity that requires audit reasoning is modified
/// without providing a reason via the <c>X-Audit-Reason</c> request header.
/// </summary>
public sealed class AuditReasonRequiredException : System.ComponentModel.DataAnnotations.ValidationException
{
    /// <summary>Name of the entity that requires the reason.</summary>
    public string EntityName { get; }

    /// <summary>
    /// Derives from ValidationException, so handlers that catch validation errors also catch this.
    /// </summary>
    public AuditReasonRequiredException(string entityName, string message)
        : base(message)
    {
        EntityName = entityName;
    }
}
