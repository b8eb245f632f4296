/*
 * Projects short variant rows into DTOs, copying every field unchanged except Code.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ShortVariant;


namespace BeasBusiness.Mappings.Entities.ShortVariant;

internal static class ShortVariantMapper
{
    /// <summary>
    /// Code is trimmed with no null check. Description, calculation schema and price list pass
    /// through as stored.
    /// </summary>
    public static readonly Expression<Func<ShortVariantDB, ShortVariantDto>> FromDbToDto =
        db => new ShortVariantDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            CalculationSchema = db.CalculationSchema,
            PriceList = db.PriceList
        };
}
