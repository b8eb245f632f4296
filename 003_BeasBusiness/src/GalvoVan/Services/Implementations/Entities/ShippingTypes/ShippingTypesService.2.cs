/*
 * Implements the shipping type repository interface and keeps the database context passed to its
 * constructor; no shown member reads that context yet.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories;

namespace BeasBusiness.Services.Implementations.Entities.ShippingTypes
{
    public class ShippingTypesService : Repositories.Entities.IShippingTypesRepository
    {
        private readonly BeasDbContext beasContext;

        public ShippingTypesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
