/*
 * Projects forecast rows to DTOs field for field, without trimming, as an expression tree that a
 * query provider can translate.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Forecast;

namespace BeasBusiness.Mappings.Entities.Forecast
{
    internal static class ForecastMapper
    {
        public static readonly Expression<Func<ForecastDB, ForecastDto>> FromDbToDto = db => new ForecastDto
        {
            AbsId = db.AbsId,
            Code = db.Code,
            Name = db.Name,
            StartDate = db.StartDate,
            EndDate = db.EndDate
        };
    }
}
