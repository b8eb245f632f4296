/*
 * Declares the opposite marker for backing classes that are deliberately left out of auditing.
 */
namespace BeasBusiness.Models.Audit;

/// <summary>
/// Documents why a Code-First backing class must NOT be audited, so the decision is explicit and
/// durable against future model drift. Apply to backing `*DB` classes only.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class NotAuditableAttribute : Attribute
{
    public string Reason { get; }

    /// <summary>
    /// The reason is required, so every exclusion carries its justification on the class itself.
    /// </summary>
    public NotAuditableAttribute(string reason)
    {
        Reason = reason;
    }
}
