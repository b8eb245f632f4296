/*
 * Keeps the database context given to the constructor as the sole state of this UomGroup service
 * class implementing its repository interface.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.UomGroups
{
    /// <summary>
    /// Service for UomGroup entity.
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
