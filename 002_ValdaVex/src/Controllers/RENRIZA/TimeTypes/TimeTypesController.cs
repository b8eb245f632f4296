using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;

namespace ValdaVex.Controllers.RENRIZA.TimeTypes
{
    /// <summary>
    /// Provides API endpoints for managing the time types in the system.
    /// </summary>
    [Route("api/renriza/TimeTypes")]
    [Tags("Time Types")]
    public class TimeTypesController(ITimeTypesRepository timeTypesRepository) : BaseODataController
    {
        // GET: api/TimeTypes
        [HttpGet]
        public ActionResult<IQueryable<BeasBusiness.Models.TimeType.TimeTypeDto>> Get()
        {
            // No permission attribute is applied at class or action level, so this listing is
            // reachable without a specific permission; the query is returned unexecuted for OData.
            return Ok(timeTypesRepository.Get());
        }
    }
}
