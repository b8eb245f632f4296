using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.UomGroups
{
    /// <summary>
    /// Holds the context only; it declares no operations of its own.
    /// </summary>
    public class UomGroupsService : IUomGroupsRepository
    {
        public IQueryable<global::BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupDto> Get() => beasContext.UomGroups.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.UnitOfMeasure.UomGroup.UomGroupMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public UomGroupsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
