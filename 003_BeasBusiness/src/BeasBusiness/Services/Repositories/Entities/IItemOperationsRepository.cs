/*
 * Exposes item operations as a queryable set for further filtering and paging.
 */
using BeasBusiness.Models.Item.ItemOperation;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemOperationsRepository
    {
        IQueryable<ItemOperationDto> Get();
    }
}
