using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ItemGroups
{
    /// <summary>
    /// Holds only the context so far; it exposes no members of its own.
    /// </summary>
    public class ItemGroupsService : IItemGroupsRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemGroupsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
