using System;
using System.Linq.Expressions;
using GalvoVan.Models.ProductConfiguration;

namespace GalvoVan.Mappings.Entities.ProductConfiguration;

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
