/*
 * Projects a TransitTimeDB row into a TransitTimeDto, trimming both resource ids and copying the
 * transit time and audit fields unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Resource.TransitTime;

namespace BeasBusiness.Mappings.Entities.Resource.TransitTime;

internal static class TransitTimeMapper
{
    public static readonly Expression<Func<TransitTimeDB, TransitTimeDto>> FromDbToDto =
        db => new TransitTimeDto
        {
            SourceResourceId = db.SourceResourceId.Trim(),
            DestinationResourceId = db.DestinationResourceId.Trim(),
            TransitTime = db.TransitTime,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };
}
