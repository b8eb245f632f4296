/*
 * Returns resource layer plans as an untracked, deferred query projected to DTOs by the layer plan
 * mapper, so callers can add filters before it runs against the database.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ResourceLayerPlans
{
    public class ResourceLayerPlansService(BeasDbContext beasContext) : IResourceLayerPlansRepository
    {
        public IQueryable<global::BeasBusiness.Models.Resource.LayerPlan.ResourceLayerPlanDto> Get() => beasContext.ResourceLayerPlans.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.ResourceLayerPlanMapper.FromDbToDto);
        private readonly BeasDbContext beasContext = beasContext;
    }
}
