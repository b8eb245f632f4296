/*
 * Serves the company information record read-only, fetching it from the repository with the
 * request's cancellation token. It returns the record as PascalCase JSON with no null check, so
 * the repository's result is sent unchanged with status 200.
 */
using ValdaVex.Others.Shared;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.CompanyInfo;

[ApiController]
[Route("api/system/company-info")]
[Tags("System Setup")]
public class CompanyInfoController : ControllerBase
{
    private readonly ICompanyInfoRepository companyInfoService;

    public CompanyInfoController(ICompanyInfoRepository companyInfoService)
    {
        this.companyInfoService = companyInfoService;
    }

    /// <summary>
    /// Gets the CompanyInfo singleton row.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(CompanyInfoDto), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get(CancellationToken cancellationToken)
    {
        CompanyInfoDto dto = await companyInfoService.GetAsync(cancellationToken);
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }
}
