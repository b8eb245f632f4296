/*
 * Exposes resource layer plans only as a composable, read-only query.
 */
using BeasBusiness.Models.Resource.LayerPlan;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceLayerPlansRepository
{
    IQueryable<ResourceLayerPlanDto> Get();
}
