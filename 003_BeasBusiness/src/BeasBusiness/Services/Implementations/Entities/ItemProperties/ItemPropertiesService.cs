using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ItemProperties
{
    /// <summary>
    /// Holds only the context so far; it exposes no members of its own.
    /// </summary>
    public class ItemPropertiesService : IItemPropertiesRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemPropertiesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
