/*
 * Exposes weight units as an untracked DTO projection. Because the query is returned unexecuted,
 * callers can filter, sort or page it before it runs against the database.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Data;

namespace BeasBusiness.Services.Implementations.Entities.WeightUnits
{
    public class WeightUnitsService(BeasDbContext beasContext) : IWeightUnitsRepository
    {
        public IQueryable<global::BeasBusiness.Models.WeightUnit.WeightUnitDto> Get() => beasContext.WeightUnits.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WeightUnit.WeightUnitMapper.FromDBToDTO);
        private readonly BeasDbContext beasContext = beasContext;
    }
}
