/*
 * Raised before a save when an audited entity requires a reason but the reason is blank;
 * EntityName keeps the raw name.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Others.Audit;

public sealed class AuditReasonRequiredException : ValidationException
{
    public string EntityName { get; }

    public AuditReasonRequiredException(string entityName, string message)
        : base(message)
    {
        EntityName = entityName;
    }
}
