/*
 * Projects a change log row into an entry object. It renames the number, timestamp and user
 * columns and copies the field name and the old and new values unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ChangeLog;

namespace BeasBusiness.Mappings.Entities.ChangeLog;

internal static class ChangeLogMapper
{
    public static readonly Expression<Func<ChangeLogDB, ChangeLogEntryDto>> FromDbToDto = db => new ChangeLogEntryDto
    {
        ChangeNumber = db.Number,
        ChangeType = db.ChangeType,
        FieldName = db.FieldName,
        OldValue = db.OldValue,
        NewValue = db.NewValue,
        ChangedAt = db.ChangedTimestamp,
        ChangedBy = db.ChangedUser
    };
}
