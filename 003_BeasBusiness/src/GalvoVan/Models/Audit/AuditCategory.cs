namespace BeasBusiness.Models.Audit;

/// <summary>
/// Categories of audited models, used through nameof() in [Auditable(Category = ...)].
/// Written from the callers.
/// </summary>
public enum AuditCategory
{
    Calculation
}
