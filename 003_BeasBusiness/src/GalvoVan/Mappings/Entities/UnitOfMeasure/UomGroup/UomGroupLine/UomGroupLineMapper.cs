/*
 * Projects a unit-of-measure group line row into its DTO, copying all five fields unchanged.
 */
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

namespace BeasBusiness.Mappings.Entities.UnitOfMeasure.UomGroup.UomGroupLine
{
    internal static class UomGroupLineMapper
    {
        /// <summary>
        /// Held as an expression tree rather than a delegate, so a LINQ provider can translate it.
        /// </summary>
        public static readonly System.Linq.Expressions.Expression<Func<UomGroupLineDB, UomGroupLineDto>> FromDbToDto =
            db => new UomGroupLineDto
            {
                UgpEntry = db.UgpEntry,
                LineNumber = db.LineNumber,
                UomEntry = db.UomEntry,
                UnitQuantity = db.UnitQuantity,
                BaseQuantity = db.BaseQuantity,
            };
    }
}
