using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemOperations
{
    /// <summary>
    /// Holds the context for item operations; it has no members of its own yet.
    /// </summary>
    public class ItemOperationsService : IItemOperationsRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemOperationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
