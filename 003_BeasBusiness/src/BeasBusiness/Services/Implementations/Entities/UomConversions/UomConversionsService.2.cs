/*
 * Holds the database context passed to the constructor, the only state of this UomConversion
 * service class that implements its repository interface.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.UomConversions
{
    /// <summary>
    /// Service for UomConversion entity.
    /// </summary>
    public class UomConversionsService : IUomConversionsRepository
    {
        private readonly BeasDbContext beasContext;

        public UomConversionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
