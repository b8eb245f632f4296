/*
 * Projects a journal database row into a JournalDto as an expression tree rather than a delegate,
 * so it can be passed to an IQueryable Select and translated by the query provider, or compiled
 * for in-memory use.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.Journal;

namespace BeasBusiness.Mappings.Entities.Journal;

/// <summary>
/// Expression-based mapping from BeasJournalDB (BEAS_JOURNAL) to JournalDto.
/// </summary>
internal static class JournalMapper
{
    /// <summary>
    /// Every field is copied unchanged except Type, which is trimmed (" AB " becomes "AB") while
    /// null stays null. It uses an explicit null test because expression trees cannot contain the
    /// ?. operator.
    /// </summary>
    public static readonly Expression<Func<BeasJournalDB, JournalDto>> FromDbToDto = db => new JournalDto
    {
        DocEntry = db.DocEntry,
        DocNum = db.DocNum,
        Type = db.Type != null ? db.Type.Trim() : null,
        DocEntryRef = db.DocEntryRef,
        PositionId = db.PositionId,
        PosId = db.PosId,
        BookingNumber = db.BookingNumber,
        TransactionId = db.TransactionId,
        DocDate = db.DocDate,
        CurrentUser = db.CurrentUser,
        UserField1 = db.UserField1,
        UserField2 = db.UserField2,
        UserField3 = db.UserField3,
        UserField4 = db.UserField4,
        UserField5 = db.UserField5,
        UserField6 = db.UserField6,
        UserField7 = db.UserField7,
        UserField8 = db.UserField8,
        UserField9 = db.UserField9,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser,
        TransactionIdType = db.TransactionIdType
    };
}
