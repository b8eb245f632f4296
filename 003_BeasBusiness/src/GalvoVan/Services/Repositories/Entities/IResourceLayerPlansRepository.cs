using GalvoVan.Models.Resource.LayerPlan;

namespace GalvoVan.Services.Repositories.Entities;

public interface IResourceLayerPlansRepository
{
    IQueryable<ResourceLayerPlanDto> Get();
}
