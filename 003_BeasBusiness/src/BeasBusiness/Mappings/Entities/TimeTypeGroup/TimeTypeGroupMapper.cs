/*
 * Maps a time-type group database row to its DTO by trimming the code and copying the description
 * unchanged.
 */
using BeasBusiness.Models.TimeTypeGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.TimeTypeGroup
{
    internal static class TimeTypeGroupMapper
    {
        /// <summary>
        /// An expression tree, so the projection can be used inside queries and not only in memory.
        /// </summary>
        public static readonly Expression<Func<TimeTypeGroupDB, TimeTypeGroupDto>> FromDbToDto =
            db => new TimeTypeGroupDto
            {
                Code = db.Code.Trim(),
                Description = db.Description
            };
    }
}
