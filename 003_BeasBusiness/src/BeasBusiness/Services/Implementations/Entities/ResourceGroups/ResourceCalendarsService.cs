/*
 * Builds a deferred, untracked query of resource calendar DTOs. Each resource calendar entry is
 * left-joined to the factory calendar day sharing its DateId, and the pair is projected through
 * the calendar mapper.
 */
using LinqKit;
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
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;


using BeasBusiness.Mappings.Entities.ResourceGroup;
using BeasBusiness.Mappings.Entities.WorkOrder;





using BeasBusiness.Services.Repositories.Entities;


namespace BeasBusiness.Services.Implementations.Entities.ResourceGroups
{
    public class ResourceCalendarsService(BeasDbContext beasContext) : IResourceCalendarsRepository
    {
        /// <summary>
        /// DefaultIfEmpty keeps entries that have no matching factory day and passes null to the
        /// mapper for them. AsExpandable lets LinqKit inline the Invoke call for SQL translation.
        /// </summary>
        public IQueryable<ResourceCalendarDto> Get() => from rc in beasContext.ResourceCalendars.AsNoTracking().AsExpandable() join fc in beasContext.FactoryCalendars.AsNoTracking() on rc.DateId equals fc.DateId into days from factoryDay in days.DefaultIfEmpty() select ResourceCalendarMapper.FromDbToDto.Invoke(rc, factoryDay);
        private readonly BeasDbContext beasContext = beasContext;
    }
}
