/*
 * Exposes unit-of-measure groups only as a composable read-only queryable.
 */
using System.Linq;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IUomGroupsRepository
    {
        IQueryable<UomGroupDto> Get();
    }
}
