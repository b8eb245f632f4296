/*
 * Serves the system setup record read-only through one GET action. The action passes the request's
 * cancellation token to the repository and serialises whatever comes back with the shared
 * PascalCase JSON options.
 */
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace ValdaVex.Controllers.System.BeasWebSysSetup
{
    [ApiController]
    [Route("api/system/setup")]
    [Tags("System Setup")]
    public class BeasWebSysSetupController : ControllerBase
    {
        private readonly IBeasWebSysSetupRepository beasWebSysSetupService;

        public BeasWebSysSetupController(
            IBeasWebSysSetupRepository beasWebSysSetupService)
        {
            this.beasWebSysSetupService = beasWebSysSetupService;
        }

        /// <summary>
        /// Returns the BEAS_WEB_SYS_SETUP record.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(BeasBusiness.Models.BeasWebSysSetup.BeasWebSysSetupDto), 200)]
        public async Task<ActionResult> Get(CancellationToken cancellationToken)
        {
            var result = await beasWebSysSetupService.GetAsync(cancellationToken);
            // A JsonResult that carries its own serializer options writes the response with those
            // options instead of the app's default output settings.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
