using System.Reflection;
using BeasBusiness.Models.ChangeLog;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace BeasBusiness.Others.Maintenance;

/// <summary>Change Log records for maintenance objects and plan entries.</summary>
internal static class MaintenanceChangeLog
{
    /// <summary>
    /// Plan entries share this type and are told apart by the plan subtype and the plan id in the
    /// second identifier.
    /// </summary>
    public const string Type = "mtc";
    public const string PlanType2 = "plan";

    /// <summary>Identifies the maintenance object by number only.</summary>
    private const string ObjectKeyColumns = "MaintenanceNr";

    /// <summary>The plan keys: the maintenance object and its assigned number.</summary>
    private const string PlanKeyColumns = "MaintenanceNr,PlanId";

    /// <summary>Builds a record for a newly created object; plan entries pass their assigned number.</summary>
    public static ChangeLogChangeEntry Created(
        int maintenanceNumber,
        string? planId,
        string? currentUser,
        string origin)
        => new()
        {
            Type = Type,
            Type2 = planId is null ? string.Empty : PlanType2,
            Identifier1 = maintenanceNumber.ToString(System.Globalization.CultureInfo.InvariantCulture),
            Identifier2 = planId ?? string.Empty,
            ChangeType = "new",
            KeyField1 = planId is null ? ObjectKeyColumns : PlanKeyColumns,
            User = currentUser,
            OriginDetail = origin
        };

    /// <summary>
    /// Builds the creation record of an object that has none yet (created before the log was
    /// kept), so that its log starts with an entry.
    /// </summary>
    public static ChangeLogChangeEntry Reconstructed(int maintenanceNumber, string origin)
        => Created(maintenanceNumber, null, null, origin);

    /// <summary>
    /// Builds the changed-field records of a tracked entity.
    /// Modified columns with an unchanged value and audit-trail columns are excluded.
    /// </summary>
    public static List<ChangeLogChangeEntry> Changed(
        EntityEntry entry,
        int maintenanceNumber,
        string? planId,
        string? currentUser,
        string origin)
    {
        // Changes are detected first, so that edits made to property values without notifying the
        // tracker show up as modified.
        entry.DetectChanges();

        // A property marked modified but set to an equal value yields no record. Each changed
        // column gets its own record, keyed by that column.
        return entry.Properties
            .Where(property => property.IsModified
                && !Equals(property.OriginalValue, property.CurrentValue))
            .Select(property => (
                Column: ColumnOf(property.Metadata),
                Old: property.OriginalValue,
                New: property.CurrentValue))
            .Where(change => !AuditColumns.Contains(change.Column))
            .Select(change => new ChangeLogChangeEntry
            {
                Type = Type,
                Type2 = planId is null ? string.Empty : PlanType2,
                Identifier1 = maintenanceNumber.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Identifier2 = planId ?? string.Empty,
                ChangeType = "change",
                FieldName = change.Column,
                OldValue = Format(change.Old),
                NewValue = Format(change.New),
                KeyField1 = change.Column,
                User = currentUser,
                OriginDetail = origin
            })
            .ToList();
    }

    /// <summary>Audit-trail columns excluded from change detection (case-insensitive).</summary>
    private static readonly HashSet<string> AuditColumns = new(StringComparer.OrdinalIgnoreCase)
        { "ERFTSTAMP", "ERFUSER", "ANDTSTAMP", "ANDUSER" };

    /// <summary>Column name: the explicit [Column] when present, otherwise the mapped database column.</summary>
    private static string ColumnOf(Microsoft.EntityFrameworkCore.Metadata.IProperty property)
    {
        // An explicit column name takes precedence over the mapped name. Shadow properties have no
        // PropertyInfo, so they use the mapping.
        var attribute = property.PropertyInfo?
            .GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>();

        // The column names are matched against the audit set ignoring case, so differing casing
        // still excludes those columns.
        return attribute?.Name ?? property.GetColumnName();
    }

    /// <summary>
    /// Renders a value for the log in the invariant culture.
    /// DateTime uses second precision; other formattables keep their own representation.
    /// </summary>
    private static string Format(object? value)
        => value switch
        {
            null => string.Empty,
            DateTime dateTime => dateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString() ?? string.Empty
        };
}
