using System.Linq.Expressions;
using BeasBusiness.Models.ChangeLog;

namespace BeasBusiness.Mappings.Entities.ChangeLog;

/// <summary>
/// Manual mapper for ChangeLog entities.
/// Strict 1:1 mapping - no conversions, only parameter name mapping.
/// Number → ChangeNumber, ChangedTimestamp → ChangedAt, ChangedUser → ChangedBy.
/// </summary>
internal static class ChangeLogMapper
{
    /// <summary>
    /// Read-only projection used in queries; there is no reverse mapping, so entries are never
    /// written through this class.
    /// </summary>
    public static readonly Expression<Func<ChangeLogDB, ChangeLogEntryDto>> FromDbToDto =
        db => new()
        {
            ChangeNumber = db.Number,
            ChangeType = db.ChangeType,
            FieldName = db.FieldName,
            OldValue = db.OldValue,
            NewValue = db.NewValue,
            ChangedAt = db.ChangedTimestamp,
            ChangedBy = db.ChangedUser,
            Identifier2 = db.Identifier2
        };
}
