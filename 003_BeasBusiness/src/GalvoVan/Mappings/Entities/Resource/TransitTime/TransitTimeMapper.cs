/*
 * Projects a transit-time row, meaning a source/destination resource pair and its time, into its
 * DTO as an expression tree for LINQ queries.
 */
using BeasBusiness.Models.Resource.TransitTime;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.TransitTime
{
    internal static class TransitTimeMapper
    {
        /// <summary>
        /// Both resource ids are trimmed. TransitTime is copied unchanged, with no unit conversion.
        /// </summary>
        public static readonly Expression<Func<TransitTimeDB, TransitTimeDto>> FromDbToDto = db => new TransitTimeDto
        {
            SourceResourceId = db.SourceResourceId.Trim(),
            DestinationResourceId = db.DestinationResourceId.Trim(),
            TransitTime = db.TransitTime,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
