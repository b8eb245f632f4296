/*
 * Builds an expression-tree projection from shipping-type rows to DTOs, so LINQ queries can
 * translate the mapping.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.ShippingType;

namespace BeasBusiness.Mappings.Entities.ShippingType;

internal static class ShippingTypeMapper
{
    /// <summary>
    /// Active is false only when the stored value is "N".
    /// </summary>
    public static readonly Expression<Func<ShippingTypeDB, ShippingTypeDto>> FromDbToDto = db => new ShippingTypeDto
    {
        Code = db.Code,
        Name = db.Name != null ? db.Name.Trim() : null,
        Active = db.Active != "N"
    };
}
