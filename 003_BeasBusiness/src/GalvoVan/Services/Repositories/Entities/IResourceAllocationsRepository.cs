using GalvoVan.Models.ResourceGroup;

namespace GalvoVan.Services.Repositories.Entities;

public interface IResourceAllocationsRepository
{
    /// <summary>
    /// Read-only query contract for resource allocations.
    /// </summary>
    IQueryable<ResourceAllocationDto> Get();
}
