/*
 * Expression tree that copies a milestone row into its DTO field by field, usable in IQueryable
 * Select or compiled.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Milestone;

namespace BeasBusiness.Mappings.Entities.Milestone
{
    internal static class MilestoneMapper
    {
        /// <summary>
        /// Code is the only value trimmed; Description, receipt, user and timestamp fields are
        /// copied exactly as stored.
        /// </summary>
        public static readonly Expression<Func<MilestoneDB, MilestoneDto>> FromDbToDto =
            db => new MilestoneDto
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
                ModifiedUser = db.ModifiedUser
            };
    }
}
