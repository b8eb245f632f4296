/*
 * Builds an expression-tree projection from short-variant rows to DTOs for use as a select in LINQ
 * queries.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.ShortVariant;

namespace BeasBusiness.Mappings.Entities.ShortVariant;

internal static class ShortVariantMapper
{
    /// <summary>
    /// Only Code is trimmed; the other fields are copied as stored.
    /// </summary>
    public static readonly Expression<Func<ShortVariantDB, ShortVariantDto>> FromDbToDto = db => new ShortVariantDto
    {
        Code = db.Code.Trim(),
        Description = db.Description,
        CalculationSchema = db.CalculationSchema,
        PriceList = db.PriceList
    };
}
