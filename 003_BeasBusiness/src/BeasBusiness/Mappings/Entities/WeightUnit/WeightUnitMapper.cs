/*
 * Projects weight unit rows into DTOs, copying the unit code and a trimmed unit name.
 */
using BeasBusiness.Models.WeightUnit;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WeightUnit
{
    internal static class WeightUnitMapper
    {
        /// <summary>
        /// A null name stays null rather than failing on Trim.
        /// </summary>
        public static readonly Expression<Func<WeightUnitDB, WeightUnitDto>> FromDBToDTO =
            db => new WeightUnitDto
            {
                Code = db.UnitCode,
                Name = db.UnitName == null ? null : db.UnitName.Trim()
            };
    }
}
