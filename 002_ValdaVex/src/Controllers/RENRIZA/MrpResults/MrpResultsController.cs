/*
 * Exposes MRP results over HTTP as one read-only GET that hands the repository's queryable back
 * inside a 200 response. The whole controller requires Read level on the mrp-scenarios permission
 * key.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValdaVex.Controllers.RENRIZA.MrpResults
{
    /// <summary>
    /// Controller for reading MRP results (read-only)
    /// </summary>
    [Route("api/renriza/MrpResults")]
    [Microsoft.AspNetCore.Http.Tags("MRP Results")]
    [RequirePermission("mrp-scenarios", AccessLevel.Read)]
    public class MrpResultsController : BaseODataController
    {
        private readonly IMrpResultsRepository mrpResultsService;

        /// <summary>
        /// Constructor
        /// </summary>
        public MrpResultsController(IMrpResultsRepository mrpResultsService)
        {
            this.mrpResultsService = mrpResultsService;
        }
        
        /// <summary>
        /// Returns all MRP results
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MrpResultDto>), 200)]
        public ActionResult<IQueryable<MrpResultDto>> Get()
        {
            // The queryable is passed to Ok as it is, and nothing here filters, pages or
            // enumerates it.
            return Ok(mrpResultsService.Get());
        }
    }
}
