using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ItemAlternatives
{
    /// <summary>
    /// Holds only the context so far; it exposes no members of its own.
    /// </summary>
    public class ItemAlternativesService : IItemAlternativesRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemAlternativesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
