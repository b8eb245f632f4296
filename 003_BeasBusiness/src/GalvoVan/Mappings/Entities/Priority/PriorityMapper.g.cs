using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Priority;

namespace BeasBusiness.Mappings.Entities.Priority;

internal static class PriorityMapper
{
    public static readonly Expression<Func<PriorityDB, PriorityDto>> FromDbToDto =
        db => new PriorityDto
        {
            PriorityId = db.PriorityId.Trim(),
            Description = db.Description,
            CapacityUtilizationPercent = db.CapacityUtilizationPercent,
            TransitionTimePercent = db.TransitionTimePercent,
            PoolFactor = db.PoolFactor,
            ImmediateOrder = db.ImmediateOrder,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
}
