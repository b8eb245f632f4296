/*
 * Projects shipping type rows into DTOs as a translatable expression.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ShippingType;


namespace BeasBusiness.Mappings.Entities.ShippingType;

internal static class ShippingTypeMapper
{
    /// <summary>
    /// Active is false only for exactly "N", so null or any other value counts as active. A null
    /// Name stays null.
    /// </summary>
    public static readonly Expression<Func<ShippingTypeDB, ShippingTypeDto>> FromDbToDto =
        db => new ShippingTypeDto
        {
            Code = db.Code,
            Name = db.Name != null ? db.Name.Trim() : null,
            Active = db.Active != "N"
        };
}
