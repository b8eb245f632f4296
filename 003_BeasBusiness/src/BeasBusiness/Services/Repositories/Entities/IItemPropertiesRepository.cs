/*
 * Exposes item properties only as a composable query, with no writes.
 */
using BeasBusiness.Models.ItemProperty;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemPropertiesRepository
    {
        IQueryable<ItemPropertyDto> Get();
    }
}
