/*
 * Read-only contract exposing resource allocations as a composable query.
 */
using BeasBusiness.Models.ResourceGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceAllocationsRepository
{
    IQueryable<ResourceAllocationDto> Get();
}
