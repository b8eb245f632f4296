using System.Security.Claims;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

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
using BeasBusiness.Actions.Entities.ResourceGroups.Delete;


namespace BeasBusiness.Services.Implementations.Entities.ResourceGroups
{
    /// <summary>
    /// Holds the shared data context for resource calendar access; the class declares no members of
    /// its own, so every query or write for calendars comes through the repository interface it
    /// implements.
    /// </summary>
    public class ResourceCalendarsService(BeasDbContext beasContext) : IResourceCalendarsRepository
    {
        /// <summary>
        /// The primary-constructor parameter is copied into a readonly field so the context
        /// reference cannot be swapped after construction; the context's lifetime belongs to
        /// whoever injected it.
        /// </summary>
        private readonly BeasDbContext beasContext = beasContext;
    }
}
