/*
 * Projects a journal database row into its DTO as an expression tree that can be composed into
 * LINQ queries. Fields copy across by name, apart from Type, which is trimmed. The expression runs
 * per row wherever a query selects through FromDbToDto.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BeasJournal;

namespace BeasBusiness.Mappings.Entities.BeasJournal;

internal static class BeasJournalMapper
{
    public static readonly Expression<Func<BeasJournalDB, BeasJournalDto>> FromDbToDto = db =>
        new BeasJournalDto()
        {
            DocEntry = db.DocEntry,
            DocNum = db.DocNum,
            Type = db.Type != null && db.Type.Trim() != null
                ? db.Type.Trim()
                : null,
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
