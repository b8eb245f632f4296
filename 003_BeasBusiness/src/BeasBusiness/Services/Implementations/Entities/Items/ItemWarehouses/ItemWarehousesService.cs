using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemWarehouses
{
    /// <summary>
    /// Holds the context only; this service defines no members of its own.
    /// </summary>
    public class ItemWarehousesService(BeasDbContext beasContext) : IItemWarehousesRepository
    {
        private readonly BeasDbContext beasContext = beasContext;
    }
}
