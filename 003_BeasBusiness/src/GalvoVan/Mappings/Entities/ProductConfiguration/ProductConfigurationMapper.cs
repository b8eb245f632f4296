/*
 * Projects product configuration rows onto their DTO, copying variant, item code, description,
 * price list and project code one to one.
 */
using BeasBusiness.Models.ProductConfiguration;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ProductConfiguration
{
    internal static class ProductConfigurationMapper
    {
        /// <summary>
        /// An expression tree so it can be used in a queryable projection; no value is trimmed or
        /// converted.
        /// </summary>
        public static readonly Expression<Func<ProductConfigurationDB, ProductConfigurationDto>> FromDbToDto =
            db => new ProductConfigurationDto
            {
                Variant = db.Variant,
                ItemCode = db.ItemCode,
                Description = db.Description,
                PriceList = db.PriceList,
                ProjectCode = db.ProjectCode
            };
    }
}
