/*
 * Provides an untracked query over ItemOperationDB rows, projected to ItemOperationDto by
 * ItemOperationMapper.FromDbToDto. Filtering, paging and execution are left to the caller, since
 * nothing is loaded until the query is enumerated.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemOperations
{
    public class ItemOperationsService : IItemOperationsRepository
    {
        public IQueryable<global::BeasBusiness.Models.Item.ItemOperation.ItemOperationDto> Get() => beasContext.Set<global::BeasBusiness.Models.Item.ItemOperation.ItemOperationDB>().AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ItemOperation.ItemOperationMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ItemOperationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
