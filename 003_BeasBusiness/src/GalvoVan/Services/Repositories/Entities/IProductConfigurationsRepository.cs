/*
 * Exposes product configurations only as a queryable read, without any write methods.
 */
using BeasBusiness.Models.ProductConfiguration;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IProductConfigurationsRepository
{
    IQueryable<ProductConfigurationDto> Get();
}
