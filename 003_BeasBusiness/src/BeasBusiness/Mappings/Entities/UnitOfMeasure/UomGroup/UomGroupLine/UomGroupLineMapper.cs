/*
 * Projects unit-group line rows into DTOs as a query-translatable expression. Group entry, line
 * number, unit entry and both quantities are copied unchanged, with no trimming.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

namespace BeasBusiness.Mappings.Entities.UnitOfMeasure.UomGroup.UomGroupLine;

internal static class UomGroupLineMapper
{
    public static readonly Expression<Func<UomGroupLineDB, UomGroupLineDto>> FromDbToDto =
        db => new UomGroupLineDto
        {
            UgpEntry = db.UgpEntry,
            LineNumber = db.LineNumber,
            UomEntry = db.UomEntry,
            UnitQuantity = db.UnitQuantity,
            BaseQuantity = db.BaseQuantity
        };
}
