/*
 * Implements the product-configuration repository contract over a database context that the
 * constructor receives and keeps.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ProductConfiguration;
using BeasBusiness.Models.ProductConfiguration;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ProductConfigurations
{
    /// <summary>
    /// Provides operations for managing product configurations
    /// </summary>
    public class ProductConfigurationsService : IProductConfigurationsRepository
    {
        /// <summary>
        /// Assigned only in the constructor, so one instance always uses the same context.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public ProductConfigurationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
