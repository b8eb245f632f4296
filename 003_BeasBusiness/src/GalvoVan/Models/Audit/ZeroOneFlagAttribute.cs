/*
 * Declares a property marker that tells the audit interceptor which value a NULL stands for in a
 * 0/1 flag column.
 */
namespace BeasBusiness.Models.Audit;

/// <summary>
/// Marks an integer property as a SAP B1 0/1 flag column for the audit interceptor.
/// <para>
/// SAP B1 system tables store several flags (e.g. `ValidFor`) as nullable integers holding 0 or 1.
/// <see cref="NullMeans"/> is the value a NULL in such a column stands for, so a change between
/// NULL and that value is not treated as a modification.
/// </para>
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ZeroOneFlagAttribute : Attribute
{
    /// <summary>
    /// Defaults to 0, so NULL and 0 compare equal; with 1, a change from NULL to 1 is not a
    /// modification.
    /// </summary>
    public ZeroOneFlagAttribute(int nullMeans = 0)
    {
        NullMeans = nullMeans;
    }

    public int NullMeans { get; }
}
