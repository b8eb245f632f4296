/*
 * Projects weight unit rows into DTOs, renaming the unit code and name fields.
 */
using BeasBusiness.Models.WeightUnit;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WeightUnit
{
    internal static class WeightUnitMapper
    {
        /// <summary>
        /// The null check lets a missing name pass through as null rather than failing on Trim.
        /// </summary>
        public static readonly Expression<Func<WeightUnitDB, WeightUnitDto>> FromDBToDTO = db => new WeightUnitDto
        {
            Code = db.UnitCode,
            Name = db.UnitName != null ? db.UnitName.Trim() : null
        };
    }
}
