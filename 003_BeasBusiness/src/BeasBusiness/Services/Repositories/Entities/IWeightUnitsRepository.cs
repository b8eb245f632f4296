/*
 * Exposes weight units only as a read-only queryable, with no lookup.
 */
using System.Linq;
using BeasBusiness.Models.WeightUnit;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWeightUnitsRepository
    {
        IQueryable<WeightUnitDto> Get();
    }
}
