/*
 * Declares the class-level marker that opts a backing table into auditing and supplies the entity
 * name and category for its audit rows. Inherited = false means subclasses of a marked class are
 * not marked themselves.
 */
namespace BeasBusiness.Models.Audit;

/// <summary>
/// Marks a Code-First backing class (e.g. the `*DB` classes) as an auditable business/code table
/// whose rows must be recorded to the audit log on Added/Modified/Deleted.
/// <para>
/// Apply to backing `*DB` classes, not to DTO or domain classes.
/// </para>
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class AuditableAttribute : Attribute
{
    /// <summary>
    /// Logical name recorded in the audit row's EntityName column.
    /// Defaults to the decorated class' name when not supplied.
    /// </summary>
    public string? Name { get; }

    /// <summary>
    /// Functional category used to group/filter entities in the audit administration UI
    /// (e.g. "Transactions", "System", "Administration").
    /// </summary>
    public string Category { get; init; } = "Other";

    /// <summary>
    /// The name is optional, so a bare [Auditable] works, and a null Name means the class name is
    /// used instead.
    /// </summary>
    public AuditableAttribute(string? name = null)
    {
        Name = name;
    }
}
