/*
 * Maps calculation price schema rows to DTOs. It uses an expression that a query provider can
 * translate.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Mappings.Entities.BatchCalculation
{
    internal static class CalculationPriceSchemaMapper
    {
        /// <summary>
        /// The seven fields are copied as they are, with no defaults, trimming or conversions.
        /// </summary>
        public static readonly Expression<Func<CalculationPriceSchemaDB, CalculationPriceSchemaDto>> FromDbToDto =
            db => new CalculationPriceSchemaDto
            {
                Nr = db.Nr,
                SortOrder = db.SortOrder,
                HeaderId = db.HeaderId,
                Designation = db.Designation,
                Color = db.Color,
                MarginalCostValue = db.MarginalCostValue,
                FullCostValue = db.FullCostValue
            };
    }
}
