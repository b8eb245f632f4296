using System;

namespace BeasBusiness.Models.Audit;

/// <summary>
/// Marks an audit-managed entity. Entities carrying this attribute participate
/// in the audit log.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class AuditableAttribute : Attribute
{
    /// <summary>
    /// Stable identifier recorded in the log and in the per-entity
    /// configuration (e.g. <c>Auditable("AttendanceReport")</c> on
    /// <c>AttendanceReportDB</c>, no "DB" suffix).
    /// </summary>
    public string? Name { get; }

    /// <summary>
    /// Logical grouping used by the per-entity configuration UI.
    /// </summary>
    public string Category { get; init; } = "Other";

    /// <summary>
    /// Name is optional; when null the audit layer decides the identifier, since no default is set
    /// here.
    /// </summary>
    public AuditableAttribute(string? name = null) => Name = name;
}
