/*
 * Exposes product configurations as a no-tracking query of DTOs over the injected EF Core context,
 * and Get is its only operation.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;

using BeasBusiness.Data;
using BeasBusiness.Models.Priority;
using BeasBusiness.Mappings.Entities.Priority;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Utils;

namespace BeasBusiness.Services.Implementations.Entities.ProductConfigurations
{
    public class ProductConfigurationsService : IProductConfigurationsRepository
    {
        /// <summary>
        /// The mapping stays an expression so it is translated into the query, and the query only
        /// runs when a caller enumerates it.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.ProductConfiguration.ProductConfigurationDto> Get() => beasContext.ProductConfigurations.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ProductConfiguration.ProductConfigurationMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ProductConfigurationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
