/*
 * Projects a ResourcePlanningDB row into a ResourcePlanningDto, copying every field unchanged
 * except Resource, which is trimmed.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Resource.ResourcePlanning;

namespace BeasBusiness.Mappings.Entities.Resource.ResourcePlanning;

internal static class ResourcePlanningMapper
{
    /// <summary>
    /// Kept as an expression tree rather than a delegate, so a LINQ query provider can translate it
    /// inside a Select; in-memory use needs Compile() first.
    /// </summary>
    public static readonly Expression<Func<ResourcePlanningDB, ResourcePlanningDto>> FromDbToDto =
        db => new ResourcePlanningDto
        {
            Resource = db.Resource.Trim(),
            DateFrom = db.DateFrom,
            DateTo = db.DateTo,
            CapacityHoursPerDay = db.CapacityHoursPerDay,
            MachinePersonCount = db.MachinePersonCount,
            Reason = db.Reason,
            CheckCalendar = db.CheckCalendar,
            DayStartMinutes = db.DayStartMinutes,
            DayEndMinutes = db.DayEndMinutes,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };
}
