using System;

namespace BeasBusiness.Models.Audit;

/// <summary>
/// Marks a Models class deliberately exempt from audit registration, with the
/// rationale embedded as a mandatory constructor argument.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class NotAuditableAttribute : Attribute
{
    /// <summary>Mandatory rationale for excluding this class from audit registration.</summary>
    public string Reason { get; }

    /// <summary>
    /// The reason is a required constructor argument, so an exemption cannot be declared without
    /// one.
    /// </summary>
    public NotAuditableAttribute(string reason) => Reason = reason;
}
