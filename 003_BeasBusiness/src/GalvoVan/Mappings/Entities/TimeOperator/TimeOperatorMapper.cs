/*
 * Projects time-operator rows into DTOs as an expression tree, copying Code and Name without
 * trimming.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.TimeOperator;

namespace BeasBusiness.Mappings.Entities.TimeOperator;

internal static class TimeOperatorMapper
{
    public static readonly Expression<Func<TimeOperatorDB, TimeOperatorDto>> FromDbToDto = db => new TimeOperatorDto
    {
        Code = db.Code,
        Name = db.Name
    };
}
