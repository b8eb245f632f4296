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
using BeasBusiness.Models.BillOfOperation;
using BeasBusiness.Models.BillOfResource;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkCenter;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.Requests.Entities.ResourceGroup;
using BeasBusiness.Models.Requests.BaseApp;
using BeasBusiness.Models.Responses;
using BeasBusiness.Models.Responses.Sap;

using BeasBusiness.Constants.BaseApp;
using BeasBusiness.Constants.Entities.Resources;
using BeasBusiness.Constants.Sap;

using BeasBusiness.Mappings.Models.WorkOrder;
using BeasBusiness.Mappings.Entities.ResourceGroup;
using BeasBusiness.Mappings.Entities.BillOfResource;
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Mappings.Entities.BillOfOperation;


using BeasBusiness.Actions.Entities.ResourceGroups.Create;
using BeasBusiness.Actions.Entities.ResourceGroups.Update;

using BeasBusiness.Extensions.Models.BillOfResource;
using BeasBusiness.Extensions.Models.BillOfOperation;
using BeasBusiness.Extensions.Models.ResourceGroup;
using BeasBusiness.Extensions.Models.WorkOrder;
using BeasBusiness.Extensions.Models.WorkOrder.WorkOrderRouting;

using BeasBusiness.Helpers.Dates;
using BeasBusiness.Helpers.Validations.Entities.ResourceGroup;

using BeasBusiness.Services.Repositories.Intefaces;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Intefaces.Services;

namespace BeasBusiness.Services.Implementations.Entities.ResourceGroups
{
    /// <summary>
    /// Serves resource allocations as a read-only query for callers to compose further, such as
    /// OData filters; nothing is materialized until the caller enumerates the result.
    /// </summary>
    public class ResourceAllocationsService(BeasDbContext beasContext) : IResourceAllocationsRepository
    {
        private readonly BeasDbContext beasContext = beasContext;

        public IQueryable<ResourceAllocationDto> Get()
        {
            // AsNoTracking keeps results out of the change tracker, so returned rows are never
            // saved back through this context. AsExpandable is needed because the mapper takes the
            // routing query as a parameter; LinqKit expands that expression so the provider can
            // translate it to SQL instead of failing on an unexpandable call.
            return beasContext.ResourceAllocations
                .AsNoTracking()
                .AsExpandable()
                .Select(ResourceAllocationMapper.FromDbToDto(beasContext.WorkOrderRoutings.AsNoTracking()));

        }
    }
}
