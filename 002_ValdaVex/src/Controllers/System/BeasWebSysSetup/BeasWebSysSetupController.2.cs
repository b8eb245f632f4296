/*
 * Exposes the single BeasWebSysSetup record read-only. The GET action fetches it from the
 * repository with the request's cancellation token and returns it as JSON with PascalCase property
 * names.
 */
using ValdaVex.Others.Shared;
using BeasBusiness.Models.BeasWebSysSetup;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.BeasWebSysSetup;

[ApiController]
[Route("api/system/setup")]
[Tags("System Setup")]
public class BeasWebSysSetupController : ControllerBase
{
    private readonly IBeasWebSysSetupRepository beasWebSysSetupService;

    public BeasWebSysSetupController(IBeasWebSysSetupRepository beasWebSysSetupService)
    {
        this.beasWebSysSetupService = beasWebSysSetupService;
    }

    /// <summary>
    /// Gets the BeasWebSysSetup singleton row.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(BeasWebSysSetupDto), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get(CancellationToken cancellationToken)
    {
        BeasWebSysSetupDto dto = await beasWebSysSetupService.GetAsync(cancellationToken);
        // No null check is made, so whatever the repository returns is serialized as is, with
        // status 200.
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }
}
