/*
 * Stores the BeasDbContext handed to its constructor; no queries or methods for item versions are
 * defined here.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemVersions
{
    public class ItemVersionsService : IItemVersionsRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemVersionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
