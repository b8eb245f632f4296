/*
 * Read-only contract exposing resource layer plans as a composable query.
 */
using BeasBusiness.Models.Resource.LayerPlan;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceLayerPlansRepository
{
    IQueryable<ResourceLayerPlanDto> Get();
}
