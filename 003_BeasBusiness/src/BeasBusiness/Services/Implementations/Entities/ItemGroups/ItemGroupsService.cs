/*
 * Serves item groups as a no-tracking query shaped into ItemGroupDto by the mapper's expression.
 * The query stays composable until enumerated, and nothing it loads is tracked for saving.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ItemGroups
{
    public class ItemGroupsService : IItemGroupsRepository
    {
        public IQueryable<global::BeasBusiness.Models.Item.ItemGroup.ItemGroupDto> Get() => beasContext.ItemGroups.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ItemGroup.ItemGroupMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ItemGroupsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
