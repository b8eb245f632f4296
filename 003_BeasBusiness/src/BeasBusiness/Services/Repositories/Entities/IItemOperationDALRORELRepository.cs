/*
 * Exposes tools, utilities, parallel resources and alternative resources of item operations as
 * four separate queryable sets that callers can filter and page further.
 */
using System.Linq;
using BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemOperationDALRORELRepository
    {
        IQueryable<ItemOperationToolDto> GetTools();
        IQueryable<ItemOperationUtilityDto> GetUtilities();
        IQueryable<ItemOperationParallelDto> GetParallelResources();
        IQueryable<ItemOperationAlternativeDto> GetAlternativeResources();
    }
}
