/*
 * Exposes resource allocations only as a composable, read-only query.
 */
using BeasBusiness.Models.ResourceGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceAllocationsRepository
{
    IQueryable<ResourceAllocationDto> Get();
}
