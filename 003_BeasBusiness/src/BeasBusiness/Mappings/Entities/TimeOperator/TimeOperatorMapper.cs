/*
 * Projects time operator rows into DTOs, copying Code and Name unchanged, as a translatable
 * expression tree.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.TimeOperator;


namespace BeasBusiness.Mappings.Entities.TimeOperator;

internal static class TimeOperatorMapper
{
    public static readonly Expression<Func<TimeOperatorDB, TimeOperatorDto>> FromDbToDto =
        db => new TimeOperatorDto
        {
            Code = db.Code,
            Name = db.Name
        };
}
