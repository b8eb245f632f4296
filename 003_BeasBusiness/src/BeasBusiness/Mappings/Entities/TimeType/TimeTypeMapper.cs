/*
 * Maps a time-type database row to its DTO, trimming the code and group id and copying the
 * description and both percentage surcharges unchanged.
 */
using BeasBusiness.Models.TimeType;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.TimeType
{
    internal static class TimeTypeMapper
    {
        /// <summary>
        /// An expression tree rather than a delegate, so a query provider can translate it. GroupId
        /// is checked first so that a missing group stays null instead of calling Trim on null.
        /// </summary>
        public static readonly Expression<Func<TimeTypeDB, TimeTypeDto>> FromDbToDto =
            db => new TimeTypeDto
            {
                Code = db.Code.Trim(),
                Description = db.Description,
                GroupId = db.GroupId == null ? null : db.GroupId.Trim(),
                AdditionalCostGkPercent = db.AdditionalCostGkPercent,
                AdditionalCostVkPercent = db.AdditionalCostVkPercent
            };
    }
}
