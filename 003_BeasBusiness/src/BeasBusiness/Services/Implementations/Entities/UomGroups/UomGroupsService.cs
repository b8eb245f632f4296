using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.UomGroups
{
    /// <summary>
    /// Holds the context only; it declares no operations of its own.
    /// </summary>
    public class UomGroupsService : IUomGroupsRepository
    {
        private readonly BeasDbContext beasContext;

        public UomGroupsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
