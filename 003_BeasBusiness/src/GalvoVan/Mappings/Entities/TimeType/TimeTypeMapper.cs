/*
 * Projects time type database rows into DTOs, kept as an expression tree that a LINQ query
 * provider can translate instead of running in memory.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.TimeType;

namespace BeasBusiness.Mappings.Entities.TimeType;

internal static class TimeTypeMapper
{
    /// <summary>
    /// A blank GroupId becomes null and any other GroupId is trimmed, so "  " gives null and " A1 "
    /// gives "A1". Description is copied without trimming.
    /// </summary>
    public static readonly Expression<Func<TimeTypeDB, TimeTypeDto>> FromDbToDto = db => new TimeTypeDto
    {
        Code = db.Code.Trim(),
        Description = db.Description,
        GroupId = string.IsNullOrWhiteSpace(db.GroupId) ? null : db.GroupId.Trim(),

        AdditionalCostGkPercent = db.AdditionalCostGkPercent,
        AdditionalCostVkPercent = db.AdditionalCostVkPercent
    };
}
