/*
 * Projects a milestone row into its DTO, trimming only the Code key and copying every other column
 * as stored, including the created and modified timestamps and users.
 */
using BeasBusiness.Models.Milestone;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Milestone;

// Expression projections powering EF Core's IQueryable.Select translation.
internal static class MilestoneMapper
{
    /// <summary>
    /// Description, BitmapName and ReceiptText are not trimmed, unlike Code.
    /// </summary>
    public static readonly Expression<Func<MilestoneDB, MilestoneDto>> FromDbToDto = db => new()
    {
        Code = db.Code.Trim(),
        Description = db.Description,
        BitmapName = db.BitmapName,
        GroupId = db.GroupId,
        ReceiptUser1 = db.ReceiptUser1,
        ReceiptUser2 = db.ReceiptUser2,
        ReceiptText = db.ReceiptText,
        AlarmDay = db.AlarmDay,
        DaysAfter = db.DaysAfter,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser,
    };
}
