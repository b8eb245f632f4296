using System;
using System.Linq.Expressions;
using BeasBusiness.Models.ProductConfiguration;

namespace BeasBusiness.Mappings.Entities.ProductConfiguration;

internal static class ProductConfigurationMapper
{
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
