/*
 * Defines an expression tree that maps a unit-of-measure conversion row to its DTO. It copies the
 * unit codes, conversion type, formula and created and modified audit fields unchanged, with no
 * trimming or type conversion, so it can be compiled or translated by a LINQ provider.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;

namespace BeasBusiness.Mappings.Entities.UnitOfMeasure.UomConversion
{
    internal static class UomConversionMapper
    {
        //FromDBToDTO (database to DTO) lambda expression
        public static readonly Expression<Func<UomConversionDB, UomConversionDto>>
            FromDBToDTO = db => new UomConversionDto
            {
                FromUomCode = db.FromUomCode,
                ToUomCode = db.ToUomCode,
                ConversionType = db.ConversionType,
                Formula = db.Formula,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };
    }
}
