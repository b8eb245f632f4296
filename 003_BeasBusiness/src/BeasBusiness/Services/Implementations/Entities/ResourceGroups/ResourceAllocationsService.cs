/*
 * Exposes resource allocations as a read-only, deferred query of DTOs. Rows are read without
 * change tracking and projected by the allocation mapper. The mapper also receives the work order
 * routings set as an untracked queryable, so the projection can draw on routing data. Callers can
 * compose filters onto the returned query before it runs.
 */
using System.Linq;
using System.Security.Claims;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using LinqKit;

using BeasBusiness.Data;
using BeasBusiness.Models;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;


using BeasBusiness.Mappings.Entities.ResourceGroup;
using BeasBusiness.Mappings.Entities.WorkOrder;





using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ResourceGroups
{
    public class ResourceAllocationsService(BeasDbContext beasContext) : IResourceAllocationsRepository
    {
        private readonly BeasDbContext beasContext = beasContext;

        public IQueryable<ResourceAllocationDto> Get()
        {
            // AsExpandable lets LinqKit expand expressions invoked inside the mapper, so the whole
            // projection can translate to SQL as one query.
            return beasContext.ResourceAllocations
                .AsNoTracking()
                .AsExpandable()
                .Select(ResourceAllocationMapper.FromDbToDto(beasContext.WorkOrderRoutings.AsNoTracking()));

        }
    }
}
