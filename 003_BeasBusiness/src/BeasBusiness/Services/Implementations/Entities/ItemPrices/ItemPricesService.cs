using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ItemPrices
{
    /// <summary>
    /// Holds only the context so far and exposes no members.
    /// </summary>
    public class ItemPricesService : IItemPricesRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemPricesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
